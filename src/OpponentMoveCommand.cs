/*
 * Applies an opponent's move, received as a packet, to the shared grid singleton. The constructor
 * reads the "position" coordinates, the "turn" number and the optional "result" and "win_type"
 * entries, replacing missing ones with "noresult" and "nowintype", then calls OnOpponentMove. That
 * method first stores and highlights the move's cells on the grid. It then branches on the result
 * string to a plain move, a fight outcome, a tie or a finish. Each branch changes unit classes
 * through ChangeUnitTo, starts an animation and schedules the turn change on the controller. The
 * cells it stores in cellToMoveFrom and cellToMoveTo, and the fight flags it sets, stay on the
 * grid and controller for the commands that settle a tie.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class OpponentMoveCommand : GameCommand
{
    /// <summary>
    /// Delay handed to ShowFrozenFightAnimation when the result is a tie.
    /// </summary>
    private const float DELAY_SHOW_FROZEN_ANIMATION = 0.5f;
    private Grid _grid;
    /// <summary>
    /// Delay handed to RemoveUnitByCoordinates in the finish branch.
    /// </summary>
    private float DELAY_REMOVE_UNIT = 0.4f;
    /// <summary>
    /// Index string handed to GameOverEventHandler when the opponent finishes the game; the
    /// player's own finish passes the player index instead.
    /// </summary>
    private const string LOSE_INDEX = "100";

    /// <summary>
    /// All work happens at construction. "position" must be a Dictionary&lt;string, object&gt; and
    /// "turn" must convert to int, or the cast or conversion throws before any grid change.
    /// </summary>
    public OpponentMoveCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        _grid = Grid.GetInstance();
        var positions = (Dictionary<string, object>)packet["position"];
        string result = _FormResult(packet);
        string win_type = _FormWinType(packet);
        int newTurn = Convert.ToInt32(packet["turn"]);
        OnOpponentMove(positions, newTurn, result, win_type);
    }

    /// <summary>
    /// A missing "result" yields "noresult", which matches no branch in OnOpponentMove and so
    /// becomes a plain move. A present value must be a string or the cast throws.
    /// </summary>
    private string _FormResult (System.Collections.IDictionary packet)
    {
        string result = "noresult";

        if (packet.Contains("result"))
        {
            return (string)packet["result"];
        }

        return result;
    }

    /// <summary>
    /// A boolean win_type becomes "false" whatever its value, so true also gives "false". Any other
    /// value must already be a string for the cast to succeed. A missing entry gives "nowintype".
    /// </summary>
    private string _FormWinType (System.Collections.IDictionary packet)
    {
        if (packet.Contains("win_type"))
        {
            string win_type;
            if (packet["win_type"].GetType() == typeof(bool))
            {
                win_type = "false";
            } else {
                win_type = (string)packet["win_type"];
            }

            return win_type;
        }

        return "nowintype";
    }

    /// <summary>
    /// Positions are read as rows and columns, but grid lookups take Vector2(column, row) while
    /// MoveUnit takes the row first. For example r1=2, c1=5 becomes the vector (5, 2).
    /// </summary>
    public void OnOpponentMove (IDictionary positions, int newTurn, string result, string win_type)
    {
        var row1 = Convert.ToInt32(positions["r1"]);
        var col1 = Convert.ToInt32(positions["c1"]);
        var row2 = Convert.ToInt32(positions["r2"]);
        var col2 = Convert.ToInt32(positions["c2"]);

        Debug.Log("OpponentMoveCommand::OnOpponentMove [row1: " + row1 + "col1: " + col1 + "row2 " + row2+ "col2 " + col2 + "]");

        // The branch handlers read cellToMoveFrom and cellToMoveTo, so the cells must be stored
        // before the branch is chosen.
        _InitializeCellsOfCurrentStrokeInGrid(col1, row1, col2, row2);

        // The result names are routed inversely: "lose" goes to the handler for the opponent's
        // winning attack, and "win" goes to the one for its losing attack.
        if (result == "lose")
        {
            _HandleOpponentAttackAndWin(win_type, col1, row1, col2, row2);
        } else if (result == "win")
        {
            _HandleOpponentAttackAndLose(newTurn, win_type, col1, row1, col2, row2);
        } else if (IsTieResult(result))
        {
            _HandleTieResult(col1, row1, col2, row2);
        } else if (IsFinishResult(result))
        {
            _HandleFinishResult(win_type);
        } else {
            _grid.MoveUnit(row1, col1, row2, col2, string.Empty, true);
            controller.DelayChangeTurn(0.3f);
        }
    }

    /// <summary>
    /// Both the general stroke fields and the opponent stroke fields get the same cells. Old
    /// opponent highlights are cleared first, so only the latest move stays marked. A lookup that
    /// returns null is still stored but is neither highlighted nor added to movedOpponentCells.
    /// </summary>
    private void _InitializeCellsOfCurrentStrokeInGrid (int col1, int row1, int col2, int row2)
    {
        _grid.cellToMoveFrom = _grid.GetCellByCoordinates(new Vector2(col1, row1));
        _grid.cellToMoveTo = _grid.GetCellByCoordinates(new Vector2(col2, row2));

        _grid.cellToMoveOpponentFrom = _grid.GetCellByCoordinates(new Vector2(col1, row1));
        _grid.cellToMoveOpponentTo = _grid.GetCellByCoordinates(new Vector2(col2, row2));

        _grid.ClearOpponenCellHighLights();
        
        if (_grid.cellToMoveOpponentFrom != null)
        {
            _grid.cellToMoveOpponentFrom.SetHighlight(true);
            _grid.movedOpponentCells.Add(_grid.cellToMoveOpponentFrom);
        }

        if (_grid.cellToMoveOpponentTo != null)
        {
            _grid.cellToMoveOpponentTo.SetHighlight(true);
            _grid.movedOpponentCells.Add(_grid.cellToMoveOpponentTo);
        }

    }

    /// <summary>
    /// Convert.ToInt32 needs a numeric win_type here, so "nowintype" or "false" would throw. The
    /// moving unit is placed on the occupied target before the target cell's unit is removed after
    /// the delay. Game over is then raised, and the turn change follows two seconds later.
    /// </summary>
    private void _HandleFinishResult (string win_type)
    {
        PlayerPrefs.SetString("OPPONENT_WIN", "1");
        var unitIndex = Convert.ToInt32(win_type);
        _grid.cellToMoveFrom.unit.ChangeUnitTo(unitIndex, 1, true, false, true);
        _grid.MoveUnitToOccupiedCell(_grid.cellToMoveFrom, _grid.cellToMoveTo, string.Empty, true);
        _grid.RemoveUnitByCoordinates(_grid.cellToMoveTo.coordinates, DELAY_REMOVE_UNIT);
        controller.GameOverEventHandler(LOSE_INDEX);
        controller.DelayChangeTurn(2f);
    }

    /// <summary>
    /// Both fighting units switch to index 100 with a swap count of 1. Setting isInFight and
    /// areAttacked to true makes later tie results treat the opponent as the attacker.
    /// </summary>
    private void _HandleTieResult (int col1, int row1, int col2, int row2)
    {
        var index = 100;
        // Vector2.one.x is 1, so swapCount is 1.
        var swapCount = (int)Vector2.one.x;
        _grid.cellToMoveFrom = _grid.GetCellByCoordinates(new Vector2(col1, row1));
        _grid.cellToMoveTo = _grid.GetCellByCoordinates(new Vector2(col2, row2));
        
        _grid.cellToMoveFrom.unit.ChangeUnitTo(index, swapCount, true, true, true);
        _grid.cellToMoveTo.unit.ChangeUnitTo(index, swapCount, true, true, true);
        // The tie weapon is read from the destination unit, the one attacked here. The player's
        // own tie reads it from the source cell instead.
        _grid.LastTieWeapon = _grid.cellToMoveTo.unit.unitClass;
        controller.ShowTiePanel();
        _grid.ShowFrozenFightAnimation(_grid.cellToMoveFrom, _grid.cellToMoveTo, DELAY_SHOW_FROZEN_ANIMATION);
        controller.isInFight = true;
        controller.areAttacked = true;
    }

    private void _HandleOpponentAttackAndLose (int newTurn, string win_type, int col1, int row1, int col2, int row2)
    {
        // A win_type of "5" takes the separate hole branch. Any other value is shown as the unit
        // index when it parses as one.
        if (IsHoleWin_type(win_type))
        {
            _HandleOpponentLoseToHole(col1, row1, col2, row2);
        } else {
            _HandleOpponentLoseToWarrior(newTurn, win_type, col1, row1, col2, row2);
        }
    }

    /// <summary>
    /// A win_type that parses as an int, for example "3", becomes the target unit's class. "false"
    /// or "nowintype" fail the parse and leave the unit unchanged. This branch sets the turn from
    /// the packet's "turn" value after two seconds.
    /// </summary>
    private void _HandleOpponentLoseToWarrior (int newTurn, string win_type, int col1, int row1, int col2, int row2)
    {
        _grid.cellToMoveFrom = _grid.GetCellByCoordinates(new Vector2(col1, row1));
        _grid.cellToMoveTo = _grid.GetCellByCoordinates(new Vector2(col2, row2));
        int unitIndex;
        if (int.TryParse(win_type, out unitIndex))
        {
            _grid.cellToMoveTo.unit.ChangeUnitTo(unitIndex, 1, true, true, true);
        }
        var animation = new TurnAnimation(_grid, _grid.cellToMoveFrom, _grid.cellToMoveTo, _grid.cellToMoveTo);
        controller.DelaySetCurrentTurn(newTurn, 2f);
    }

    /// <summary>
    /// The target unit becomes index 5, the same value IsHoleWin_type tests for. The selection is
    /// then reset and the turn changes with no delay.
    /// </summary>
    private void _HandleOpponentLoseToHole (int col1, int row1, int col2, int row2)
    {
        _grid.cellToMoveFrom = _grid.GetCellByCoordinates(new Vector2(col1, row1));
        _grid.cellToMoveTo = _grid.GetCellByCoordinates(new Vector2(col2, row2));
        _grid.cellToMoveTo.unit.ChangeUnitTo(5, 1, true, true, true);
        var animation = new TurnAnimation(_grid, _grid.cellToMoveFrom, _grid.cellToMoveTo, _grid.cellToMoveTo);
        _grid.ResetSelection();
        controller.DelayChangeTurn(0f);
    }

    /// <summary>
    /// win_type must be numeric or Convert.ToInt32 throws. The class is applied to the attacking
    /// source unit, and the source cell is passed as the animation's last argument, where the
    /// losing branches pass the target.
    /// </summary>
    private void _HandleOpponentAttackAndWin (string win_type, int col1, int row1, int col2, int row2)
    {
        _grid.cellToMoveFrom = _grid.GetCellByCoordinates(new Vector2(col1, row1));
        _grid.cellToMoveTo = _grid.GetCellByCoordinates(new Vector2(col2, row2));
        var unitIndex = Convert.ToInt32(win_type);
        var swapCount = (int)Vector2.one.x;
        _grid.cellToMoveFrom.unit.ChangeUnitTo(unitIndex, swapCount, true, true, true);

        var animation = new TurnAnimation(_grid, _grid.cellToMoveFrom, _grid.cellToMoveTo, _grid.cellToMoveFrom);

        controller.DelayChangeTurn(2f);
    }

    /// <summary>
    /// The match is exact string equality, so "5" matches but "05" or " 5" do not.
    /// </summary>
    protected bool IsHoleWin_type (string win_type)
    {
        return win_type.Equals(5.ToString());
    }

    protected bool IsTieResult (string result)
    {
        return result == "tie";
    }

    protected bool IsFinishResult (string result)
    {
        return result == "finish";
    }
}
