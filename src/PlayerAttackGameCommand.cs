/*
 * Applies the server's verdict on the local player's own attack, using the from/to cells the grid
 * already holds. The constructor normalises win_type and passes the packet's "result" to
 * OnPlayerAttack. That method highlights the stroke and clears the move-confirm wait. It then
 * either resolves a fresh attack as win, lose, tie or finish, or, while a tie fight is running,
 * settles that fight through HandleTieResultEvent. The tie branch sets isInFight and areAttacked
 * on the controller, and those flags later decide which grid handler settles the fight.
 */
using UnityEngine;

public class PlayerAttackGameCommand : GameCommand 
{
    private Grid _grid;
    private const float DELAY_REMOVE_UNIT = 0.5f;
    private const float DELAY_SHOW_FROZEN_ANIMATION = 0.5f;

    public PlayerAttackGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        _grid = Grid.GetInstance();
        var winType = _GetWinType(packet);
        OnPlayerAttack((string)packet["result"], winType);
    }

    /// <summary>
    /// When no fight is running and the result is none of the four known strings, only the
    /// highlight and the confirm-flag reset take effect.
    /// </summary>
    public void OnPlayerAttack (string result, string win_type)
    {
        _InitializeCellsOfCurrentStrokeInGrid();
        controller.isWaitingForMoveConfirm = false;

        // While isInFight is true, every result goes to tie resolution instead of being treated as
        // a new attack.
        if (!controller.isInFight)
        {
            if (IsWinResult(result))
            {
                _HandleWinResult();
            } else if (IsLoseResult(result))
            {
                _HandlePlayerAttackAndLose(win_type);
            } else if (IsTieResult(result))
            {
                _HandlerPlayerTie();
            } else if (result == "finish")
            {
                _HandleResultFinish();
            }
        } else {
            HandleTieResultEvent(result, win_type);
        }
    }

    /// <summary>
    /// The target unit becomes weapon index 4, with a swap count of 1 and an extra probability of 0
    /// from Vector2.zero.x. Its removal is scheduled before the attacker moves into the occupied
    /// cell; the opponent's finish does these two steps the other way round. The king then plays
    /// its attack animation, and game over reports the player's own index.
    /// </summary>
    private void _HandleResultFinish ()
    {
        PlayerPrefs.SetString("PLAYER_WIN", "1");
        var indexWeapon = 4;
        var swapCount = (int)Vector2.one.x;
        var extraProbability = Vector2.zero.x;

        _grid.cellToMoveTo.unit.ChangeUnitTo(indexWeapon, swapCount, true, false, extraProbability);
        _grid.RemoveUnitByCoordinates(_grid.cellToMoveTo.coordinates, DELAY_REMOVE_UNIT);
        _grid.MoveUnitToOccupiedCell(_grid.cellToMoveFrom, _grid.cellToMoveTo, string.Empty, true);
        _grid.GetPlayersKingCell().unit.PlayKingAttackAnimation(0.2f);
        controller.GameOverEventHandler(controller.playerIndex.ToString());
    }

    /// <summary>
    /// Unlike the opponent's tie, the tie weapon comes from the source cell, and areAttacked is
    /// false because the local player attacked.
    /// </summary>
    private void _HandlerPlayerTie ()
    {
        var index = 100;
        var swapCount = (int)Vector2.one.x;

        _grid.cellToMoveFrom.unit.ChangeUnitTo(index, swapCount, true, true, true);
        _grid.cellToMoveTo.unit.ChangeUnitTo(index, swapCount, true, true, true);
        _grid.LastTieWeapon = _grid.cellToMoveFrom.unit.unitClass;

        controller.ShowTiePanel();
        _grid.ShowFrozenFightAnimation(_grid.cellToMoveFrom, _grid.cellToMoveTo, DELAY_SHOW_FROZEN_ANIMATION);
        controller.isInFight = true;
        controller.areAttacked = false;
    }

    private void _HandlePlayerAttackAndLose (string win_type)
    {
        if (win_type.Equals(5.ToString()))
        {
            _HandlePlayerLoseToHole();
        } else {
            _HandlePlayerLoseToWarrior(win_type);
        }
    }

    /// <summary>
    /// A parsable win_type, for example "2", becomes the defender's class. Otherwise the defender
    /// is left unchanged, and the turn changes with no delay.
    /// </summary>
    private void _HandlePlayerLoseToWarrior (string win_type)
    {
        int unitIndex;
        var swapCount = (int)Vector2.one.x;
        if (int.TryParse(win_type, out unitIndex))
        {
            _grid.cellToMoveTo.unit.ChangeUnitTo(unitIndex, swapCount, true, true, true);
        }

        var animation = new TurnAnimation(_grid, _grid.cellToMoveFrom, _grid.cellToMoveTo, _grid.cellToMoveTo);
        controller.DelayChangeTurn(0f);
    }

    /// <summary>
    /// Here the animation is created before the defender switches to index 5, the reverse of the
    /// opponent's hole handler.
    /// </summary>
    private void _HandlePlayerLoseToHole ()
    {
        var animation = new TurnAnimation(_grid, _grid.cellToMoveFrom, _grid.cellToMoveTo, _grid.cellToMoveTo);
        _grid.ResetSelection();
        var swapCount = (int)Vector2.one.x;
        _grid.cellToMoveTo.unit.ChangeUnitTo(5, swapCount, true, true, true);
        controller.DelayChangeTurn(0f);
    }

    /// <summary>
    /// Only the attacking source unit switches to index 100, and the source cell is passed as the
    /// animation's last argument.
    /// </summary>
    private void _HandleWinResult ()
    {
        var index = 100;
        var swapCount = (int)Vector2.one.x;
        _grid.cellToMoveFrom.unit.ChangeUnitTo(index, swapCount, true, true, true);
        var animation = new TurnAnimation(_grid, _grid.cellToMoveFrom, _grid.cellToMoveTo, _grid.cellToMoveFrom);
        controller.DelayChangeTurn(0f);
    }

    /// <summary>
    /// This relies on cellToMoveFrom and cellToMoveTo having been set when the player chose the
    /// move. Previous player highlights are cleared first, and null cells are skipped.
    /// </summary>
    private void _InitializeCellsOfCurrentStrokeInGrid ()
    {
        _grid.ClearPlayerCellHighLights();

        if (_grid.cellToMoveFrom != null)
        {
            _grid.cellToMoveFrom.SetHighlight(true);
            _grid.movedPlayerCells.Add(_grid.cellToMoveFrom);
        }

        if (_grid.cellToMoveTo != null)
        {
            _grid.cellToMoveTo.SetHighlight(true);
            _grid.movedPlayerCells.Add(_grid.cellToMoveTo);
        }
    }

    /// <summary>
    /// For "win" and "lose", areAttacked picks the grid handler. With areAttacked true, "win" calls
    /// HandleAttakerUnitLose and "lose" calls HandleAttackerUnitWin; with it false they are the
    /// other way round. "tie" shows the panel again and keeps the fight running. Any other result
    /// leaves isInFight true.
    /// </summary>
    public void HandleTieResultEvent (string result, string win_type)
    {
        if (result == "win")
        {
            controller.Dispatch("on_finished_tie", new Norveren.Event.GameEvent());

            if (controller.areAttacked)
            {
                _grid.HandleAttakerUnitLose(_grid.cellToMoveFrom, _grid.cellToMoveTo, win_type);
            } else {
                _grid.HandleAttackerUnitWin(_grid.cellToMoveFrom, _grid.cellToMoveTo, win_type);
            }

            controller.isInFight = false;
            _grid.HideFrozenFightAnimation();
            controller.ShowWhosTurnNotification();
        } else if (result == "lose")
        {
            controller.Dispatch("on_finished_tie", new Norveren.Event.GameEvent());

            if (controller.areAttacked)
            {
                _grid.HandleAttackerUnitWin(_grid.cellToMoveFrom, _grid.cellToMoveTo, win_type);
            } else {
                _grid.HandleAttakerUnitLose(_grid.cellToMoveFrom, _grid.cellToMoveTo, win_type);
            }

            controller.isInFight = false;
            _grid.HideFrozenFightAnimation();
            controller.ShowWhosTurnNotification();
        } else if (result == "tie")
        {
            controller.ShowTiePanel();
            controller.isInFight = true;
        }
    }

    private bool IsOpponentMoveNotificationPacket (System.Collections.IDictionary packet) 
    {
        return packet.Contains("position");
    }

    private bool IsResultOfPlayersAttack (System.Collections.IDictionary packet)
    {
        return packet.Contains("status") && packet.Contains("result");
    }

    /// <summary>
    /// Convert.ToString accepts numeric values, so an int 3 becomes "3". A boolean still becomes
    /// "false" whatever its value.
    /// </summary>
    private string _GetWinType (System.Collections.IDictionary packet)
    {
        if (packet.Contains("win_type"))
        {
            if (packet["win_type"].GetType() == typeof(bool))
            {
                return "false";
            }
            return System.Convert.ToString(packet["win_type"]);
        }
        return "nowintype";
    }

    private bool IsWinResult (string result)
    {
        return result == "win";
    }

    private bool IsStrokeConfirmationPacket (System.Collections.IDictionary packet)
    {
        return packet.Contains("status") && !packet.Contains("result");
    }

    private bool IsFightResultNotificationPacket (System.Collections.IDictionary packet)
    {
        return packet.Contains("result") && !packet.Contains("status");
    }

    private bool IsLoseResult (string result)
    {
        return result == "lose";
    }

    private bool IsTieResult (string result)
    {
        return result == "tie";
    }
}
