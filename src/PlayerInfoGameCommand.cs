/*
 * When player info arrives, dispatches an event saying whether the turn belongs to the local
 * player, but only while the round has not ended. The turn belongs to the local player when "turn"
 * reads "self".
 */
using UnityEngine;
using System.Collections;
using Norveren.Event;

public class PlayerInfoGameCommand : GameCommand 
{
    public const string EVENT_ON_RECEIVE_PLAYER_INFO = "on_receive_player_info";
    
    public PlayerInfoGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        // The controller field is replaced by the scene controller singleton; the cast throws if
        // that singleton is not an OnlinePlayerController.
        controller = (OnlinePlayerController)Norveren.SceneController.GetInstance();

        bool isPlayerTurn = packet["turn"].ToString().Equals("self");
        if (controller.IsRoundEnded() == false)
        {
            controller.Dispatch(EVENT_ON_RECEIVE_PLAYER_INFO, new GameEvent(isPlayerTurn));
        }
    }
}
