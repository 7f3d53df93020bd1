using System.Collections.Generic;
using Norveren.Event;

/// <summary>
/// Watches a single-player match for its end and tells how it ended. It follows the unit deaths
/// that the controller announces with "on_destroy_any_unit" (dispatched when a death begins, while
/// the dying unit may still stand in its cell):
/// a king's death loses the game for its side; the boss's death loses it for the opponent; the
/// death of the player's last warrior loses it for the player, who has nothing left to move; on a
/// boss level the death of the opponent's last warrior loses it for the opponent. Only the first
/// ending is reported.
/// </summary>
public class DetectorGameFinishedComponent : EventDispatcher
{
    public const string EVENT_ON_PLAYER_LOST_WITH_DEATH_KING = "on_player_lost_with_death_king";
    public const string EVENT_ON_PLAYER_LOST_WITH_DEATH_ALL_UNITS = "on_player_lost_with_death_all_units";
    public const string EVENT_ON_OPPONENT_LOST_WITH_BOSS = "on_opponent_lost_with_boss";
    public const string EVENT_ON_OPPONENT_KING_DEATH = "on_opponent_king_death";
    public const string EVENT_ON_OPPONENT_LOST_WITH_BOSS_DEAD = "on_opponent_lost_with_boss_dead";

    private SinglePlayerController _controller;
    private Grid _grid;
    private List<UnitBase> _dyingUnits = new List<UnitBase>();

    public DetectorGameFinishedComponent(SinglePlayerController controller)
    {
        _controller = controller;
        _grid = controller.GetGrid();
        _controller.AddListener(UnitBase.EVENT_ON_DESTROY_ANY_UNIT, _OnDestroyAnyUnit);
    }

    private void _OnDestroyAnyUnit(GameEvent evt)
    {
        UnitBase unitBase = (UnitBase)evt.Target;
        _dyingUnits.Add(unitBase);
        if (unitBase.IsBoss())
        {
            _FinishGame(EVENT_ON_OPPONENT_LOST_WITH_BOSS_DEAD, unitBase);
            return;
        }
        Unit unit = (Unit)unitBase;
        if (unit.IsKing())
        {
            _HandleKingDeath(unit);
            return;
        }
        if (unit.IsAllied())
        {
            _HandlePlayerUnitDeath(unit);
            return;
        }
        _HandleOpponentUnitDeath(unit);
    }

    private void _HandleKingDeath(Unit king)
    {
        if (king.IsAllied())
        {
            _FinishGame(EVENT_ON_PLAYER_LOST_WITH_DEATH_KING, king);
        }
        else
        {
            _FinishGame(EVENT_ON_OPPONENT_KING_DEATH, king);
        }
    }

    private void _HandlePlayerUnitDeath(Unit unit)
    {
        if (_HasWarriors(true) == false)
        {
            _FinishGame(EVENT_ON_PLAYER_LOST_WITH_DEATH_ALL_UNITS, unit);
        }
    }

    /// <summary>
    /// On a boss level the opponent's army has no king (SinglePlayerController drops it), so its
    /// last warrior's death is its defeat. Elsewhere an opponent without warriors only passes its
    /// turns, and the player still has to take its king.
    /// </summary>
    private void _HandleOpponentUnitDeath(Unit unit)
    {
        if (_grid.IsExistObject(_controller.GetBoss()) == false)
        {
            return;
        }
        if (_HasWarriors(false) == false)
        {
            _FinishGame(EVENT_ON_OPPONENT_LOST_WITH_BOSS, unit);
        }
    }

    /// <summary>
    /// Counts the warriors (neither king nor hole) of one side that stand on the board and are not
    /// dying; frozen ones count.
    /// </summary>
    private bool _HasWarriors(bool isAllied)
    {
        foreach (Cell cell in _grid.GetCells().Values)
        {
            if (cell.HasUnit() == false || _dyingUnits.Contains(cell.unit))
            {
                continue;
            }
            if (cell.unit.IsAllied() == isAllied && cell.unit.IsWarrior())
            {
                return true;
            }
        }
        return false;
    }

    private void _FinishGame(string eventType, UnitBase deadUnit)
    {
        _controller.RemoveListener(UnitBase.EVENT_ON_DESTROY_ANY_UNIT, _OnDestroyAnyUnit);
        Dispatch(eventType, new GameEvent(deadUnit));
    }
}
