using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Lays out the armies from the server's arrangement: the player's units with their classes, and
/// the opponent's army with its classes hidden. The first arrangement builds the units and a
/// re-deal changes the classes of the units already standing there. Each arrangement opens the
/// board and starts the countdown to the round.
/// </summary>
public class ArrangeUnitsCommand : GameCommand
{
    private Grid _grid;

    public ArrangeUnitsCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        _grid = Grid.GetInstance();
        string playerRace = ((int)Game.World.GetPlayerRace()).ToString();

        _grid.ArrangePlayerUnits(playerRace, _GetPlayerUnits(packet));
        // The opponent's army is built only once, always in rows 1 and 2, and its classes are
        // revealed later by the fights.
        _grid.ArrangeOpponentUnitsForArena(controller.opponentsRace);

        controller.HideLoadingPanel();
        controller.GetGameTimer().FirstStartTimer();
    }

    /// <summary>
    /// Each entry of "units" is {"r": row, "c": column, "unit": class}, with 1-based coordinates.
    /// It becomes (column, row, class, common prefab), as the grid takes it.
    /// </summary>
    private List<Vector4> _GetPlayerUnits (System.Collections.IDictionary packet)
    {
        var units = new List<Vector4>();

        foreach (IDictionary unit in (IList)packet["units"])
        {
            var row = Convert.ToInt32(unit["r"]);
            var col = Convert.ToInt32(unit["c"]);
            var unitClass = Convert.ToInt32(unit["unit"]);
            units.Add(new Vector4(col, row, unitClass, UnitBase.TypeUnitPrefab.COMMON));
        }

        return units;
    }
}
