using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// The opponent has joined the room. The packet says which player this side is, 1 or 2, and the
/// opponent's race; both are needed before the armies are arranged and the turns start. From here
/// on the connections of both players are watched, so a lost one can be reconnected.
/// </summary>
public class JoinGameCommand : GameCommand
{
    public JoinGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        controller.playerIndex = Convert.ToInt32(packet["player"]);
        controller.opponentsRace = packet["race"].ToString();
        Game.World.SetOpponentRace((Game.World.Race)Convert.ToInt32(controller.opponentsRace));
        controller.InitializeReconnecorComponent();
    }
}
