/*
 * Replays an opponent's spell on the shared grid. The constructor reads "position", the "turn"
 * number and an optional "result", defaulting to "noresult", then dispatches on the spell name
 * under "position". There are four spell handlers, and an unrecognised name does nothing. Each
 * handler turns r1/c1 into a grid cell and passes it to the magic support from the controller's
 * magic handler. Teleport also resolves a second, target cell.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class OpponentUseMagicGameCommand : GameCommand
{
    private Grid _grid;

    public OpponentUseMagicGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base (controller, packet)
    {
        _grid = Grid.GetInstance();
        var positions = (Dictionary<string, object>)packet["position"];
        string result;

        if (packet.Contains("result"))
        {
            result = (string)packet["result"];
        } else {
            result = "noresult";
        }

        // This win type is fixed in the code and is not read from the packet.
        var winType = "4";
        int newTurn = Convert.ToInt32(packet["turn"]);
        // The spell name sits inside the position dictionary, not at the top level of the packet,
        // and must be a string for the cast.
        var magicName = (string)positions["name"];

        if (magicName == "fireball")
        {
            OnOpponentUseFireball(positions, newTurn, result, winType);
        } else if (magicName == "lightning")
        {
            OnOpponentUseLightning(positions, newTurn, result, winType);
        } else if (magicName == "freeze")
        {
            OnOpponentUseFreeze(positions, newTurn, result, winType);
        } else if (magicName == "teleport")
        {
            OnOpponentUseTeleport(positions, newTurn, result, winType);
        }
    }

    /// <summary>
    /// The cell is looked up with the column as x and the row as y, as in the other grid lookups.
    /// </summary>
    public void OnOpponentUseFireball (IDictionary positions, int newTurn, string result, string win_type)
    {
        var row1 = Convert.ToInt32(positions["r1"]);
        var col1 = Convert.ToInt32(positions["c1"]);
        var handler = controller.GetHandlerMagic();
        var magicSupport = handler.GetMagicSupport();
        var cell = _grid.GetCellByCoordinates(new Vector2(col1, row1));

        magicSupport.ApplyFireballMagic(cell);
    }

    public void OnOpponentUseLightning (IDictionary positions, int newTurn, string result, string win_type)
    {
        var row1 = Convert.ToInt32(positions["r1"]);
        var col1 = Convert.ToInt32(positions["c1"]);
        var handler = controller.GetHandlerMagic();
        var magicSupport = handler.GetMagicSupport();
        var cell = _grid.GetCellByCoordinates(new Vector2(col1, row1));

        magicSupport.ApplyLightningMagic(cell);
    }

    public void OnOpponentUseFreeze (IDictionary positions, int newTurn, string result, string win_type)
    {
        var row1 = Convert.ToInt32(positions["r1"]);
        var col1 = Convert.ToInt32(positions["c1"]);
        var handler = controller.GetHandlerMagic();
        var magicSupport = handler.GetMagicSupport();
        var cell = _grid.GetCellByCoordinates(new Vector2(col1, row1));

        magicSupport.ApplyFreezeMagic(cell);
    }

    /// <summary>
    /// When the controller's playerIndex is 2, both target coordinates are shifted by one before
    /// lookup. For example r2=3, c2=4 becomes the vector (5, 4). The source coordinates are never
    /// shifted.
    /// </summary>
    public void OnOpponentUseTeleport (IDictionary positions, int newTurn, string result, string win_type)
    {
        var row1 = Convert.ToInt32(positions["r1"]);
        var col1 = Convert.ToInt32(positions["c1"]);
        int fiveStep = 0;

        if (controller.playerIndex == 2)
        {
            fiveStep = 1;
        }
        var row2 = Convert.ToInt32(positions["r2"]) + fiveStep;
        var col2 = Convert.ToInt32(positions["c2"]) + fiveStep;
        var handler = controller.GetHandlerMagic();
        var magicSupport = handler.GetMagicSupport();
        var cell = _grid.GetCellByCoordinates(new Vector2(col1, row1));
        var targetCell = _grid.GetCellByCoordinates(new Vector2(col2, row2));

        magicSupport.TeleportUnit(cell, targetCell);
    }
}
