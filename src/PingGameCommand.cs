/*
 * Handles ping traffic carried under packet["params"]. A "request" marks the opponent active,
 * answers with SendPing(false) and dispatches the request event. A "responce" marks the opponent
 * active, cancels the controller's pending Invoke of "HandlerOpponentCloseGameForce" and
 * dispatches the response event. If both keys are present, both branches run in that order.
 */
using UnityEngine;
using System.Collections;
using Norveren.Event;

public class PingGameCommand : GameCommand
{
    public const string EVENT_RECEIVE_PING_RESPONCE = "on_receive_ping_responce";
    public const string EVENT_RECEIVE_PING_REQUEST = "on_receive_ping_request";

    private ServerInteraction _serverInteraction;
    private GameServerPlayersActivity _gameServerPlayersActivity;

	public PingGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller)
	: base(controller, packet)
	{
        _serverInteraction = controller.serverInteractor;
        // The activity component is optional; when GetComponent returns null, the activity flag is
        // simply not set.
        _gameServerPlayersActivity = controller.GetComponent<GameServerPlayersActivity>();
        
        IDictionary parameters = (IDictionary)packet["params"];

        if (parameters.Contains("request"))
        {
            bool isRecconect = false;

            if (_gameServerPlayersActivity != null)
            {
                _gameServerPlayersActivity.SetGameServerOpponentActivity(true);
            }

            _serverInteraction.SendPing(isRecconect);

            controller.Dispatch(EVENT_RECEIVE_PING_REQUEST, new GameEvent());
        }

        if (parameters.Contains("responce"))
        {
            if (_gameServerPlayersActivity != null)
            {
                _gameServerPlayersActivity.SetGameServerOpponentActivity(true);
            }

            // CancelInvoke with a method name stops a pending Invoke of that method on the
            // controller, so a timely response prevents that scheduled call.
            controller.CancelInvoke("HandlerOpponentCloseGameForce");

            controller.Dispatch(EVENT_RECEIVE_PING_RESPONCE, new GameEvent());
        }
	}
}
