/*
 * Dispatches the surrender event unless the round has ended. The event argument is true when the
 * packet has a "status" entry, which the helper treats as the local player having surrendered.
 */
using UnityEngine;
using Norveren.Event;

public class SurrendGameCommand : GameCommand 
{
    public const string EVENT_ON_SURRENDED = "on_surrended";

    public SurrendGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        if (controller.IsRoundEnded() == false)
        {
            Debug.Log("SurrendGameCommand");
            bool isSelfSurrended = _IsPlayerSurrended(packet);

            controller.Dispatch(EVENT_ON_SURRENDED, new GameEvent(isSelfSurrended));
        }
    }

    private bool _IsPlayerSurrended (System.Collections.IDictionary packet)
    {
        return packet.Contains("status");
    }
}
