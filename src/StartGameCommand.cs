/*
 * When the packet's "round" reads "begin", starts the round: it hides the toast, sets the current
 * turn with no delay, marks the round as started and initialises the magic panels. Any other round
 * value, "wait" included, does nothing.
 */
using UnityEngine;
using System;
using System.Collections;

public class StartGameCommand : GameCommand
{
    public StartGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base (controller, packet)
    {
        if (IsBeginRoundPacket(packet))
        {
            Debug.Log ("Round begins");
            var turn = Convert.ToInt32(packet["turn"]);
            OnStartRound(turn);
        }
    }

    private void OnStartRound (int turnValue)
    {
        ToastNotification.GetInstance().Hide();
        controller.DelaySetCurrentTurn(turnValue, 0f);
        controller.isRoundStarted = true;
        controller.GetHandlerMagic().InitializeMagicPanels();
    }

    private bool IsWaitForBeginRoundPacket (System.Collections.IDictionary packet)
    {
        return (string)packet["round"] == "wait";
    }

    private bool IsBeginRoundPacket (System.Collections.IDictionary packet)
    {
        // "round" must be a string or the cast throws.
        return (string)packet["round"] == "begin";
    }
}
