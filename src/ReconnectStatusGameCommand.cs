/*
 * Handles reconnect handshake keys under packet["params"]. "responce" dispatches the
 * opponent-response event. "request" dispatches the reconnect-success event and answers with
 * SendMessageAboutSuccessReconnect(false, 0). "turn" sets CurrentTurn directly. The keys are
 * checked independently, so one packet can trigger several of these in that order.
 */
using UnityEngine;
using System;
using System.Collections;

public class ReconnectStatusGameCommand : GameCommand 
{
    public const string EVENT_THAT_OPPONENT_RESPONCE_TO_PLAYER  = "event_that_opponent_responce_to_player";
    public const string EVENT_THAT_OPPONENT_RECONNECT_SUCCESS = "event_that_opponent_reconnect_success";
    
    public ReconnectStatusGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        IDictionary parameters = (IDictionary)packet["params"];

        if (parameters.Contains("responce"))
        {
            controller.Dispatch(EVENT_THAT_OPPONENT_RESPONCE_TO_PLAYER, new Norveren.Event.GameEvent());
        }

        if (parameters.Contains("request"))
        {
            controller.Dispatch(EVENT_THAT_OPPONENT_RECONNECT_SUCCESS, new Norveren.Event.GameEvent());
            controller.serverInteractor.SendMessageAboutSuccessReconnect(false, 0);
        }

        if (parameters.Contains("turn"))
        {
            controller.CurrentTurn = Convert.ToInt32(parameters["turn"]);
        }
    }
}
