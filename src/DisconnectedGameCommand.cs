using UnityEngine;
using Norveren.Event;

public class DisconnectedGameCommand : GameCommand
{
    public const string EVENT_ON_OPPONENT_LIVED = "on_opponent_lived";

    /// <summary>
    /// The server lost the opponent's connection. The reconnect code then checks whether the
    /// opponent is really gone and, if no answer comes, ends the match as left by the opponent.
    /// </summary>
    public DisconnectedGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        controller.Dispatch(EVENT_ON_OPPONENT_LIVED, new GameEvent());
    }
}
