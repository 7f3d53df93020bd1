/*
 * Dispatches the reconnect event unless the round has ended. The event argument is true when the
 * packet has a "status" entry, which the helper treats as the local player having reconnected.
 */
using UnityEngine;
using System.Collections;
using Norveren.Event;

public class ReconnectGameCommand : GameCommand 
{
    public const string EVENT_ON_RECONNECTED = "on_reconnected";
    
    public ReconnectGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        // The controller is taken from the scene controller singleton; the cast throws if it is a
        // different type.
        controller = (OnlinePlayerController)Norveren.SceneController.GetInstance();

        if (controller.IsRoundEnded() == false)
        {
            bool isReconnected = _IsReconnectedPlayer(packet);

            controller.Dispatch(EVENT_ON_RECONNECTED, new GameEvent(isReconnected));
        }
    }

    private bool _IsReconnectedPlayer (System.Collections.IDictionary packet)
    {
        return packet.Contains("status");
    }
}
