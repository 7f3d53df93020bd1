/*
 * Notifies the controller of an opponent tie through OnOpponentTie, but only when the packet has a
 * "player" entry.
 */
using UnityEngine;
using System;

public class OpponentTieGameCommand : GameCommand
{
    public OpponentTieGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        if (packet.Contains("player"))
        {
            controller.OnOpponentTie();
        }
    }
}
