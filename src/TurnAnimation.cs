/*
 * Resolves one move between a source cell and a target cell, choosing the animations and sounds
 * and deciding which units survive. The first constructor works out the winner itself with
 * ChoseWinner; the second takes it from the caller as winCell. Units move by reassigning Cell.unit
 * references: a winning attacker replaces the target's unit, and a losing one is cleared from its
 * cell and destroyed after a second. With a null winner the attacker only runs toward the occupied
 * cell. Both constructors need a unit on fromCell.
 */
using UnityEngine;

public class TurnAnimation
{
    Grid _grid;
    SoundFight _soundFight;
    Unit _unitThatAttack;

    public TurnAnimation()
    {
    }

    public TurnAnimation(Grid grid, Cell fromCell, Cell toCell, bool fullAnim = false)
    {
        // Records the attacker's last from and to cells before anything below can clear
        // fromCell.unit.
        _SetLastStrokedCells(fromCell, toCell);

        fromCell.DisableCellShadowed();
        toCell.DisableCellShadowed();

        if (_soundFight == null)
            _soundFight = new SoundFight(this,grid);

        _grid = grid;

        // A hole on the target swallows the attacker: the hole animates, and the attacker runs in
        // and is destroyed.
        if(toCell.unit != null && toCell.unit.IsHole())
        {
            toCell.unit.PlayAttackAnimation();
            fromCell.unit.PlayAnimationOnce(0);
            MoveUnitToDie(fromCell, toCell);
        }

        else if (toCell.unit == null)
        {
            fromCell.unit.PlayAnimationOnce(0);
            MoveUnit(fromCell, toCell);
        }
        else if (ChoseWinner(fromCell, toCell) == null)
        {
            
            // ChoseWinner gives null for a present unit only when it is none of paper, scissors or
            // stone. A king target is changed by ChangeUnitTo and destroyed 0.6 seconds later, and
            // the king attack animation plays only in Pvp mode.
            if (toCell.unit.IsKing())
            {
                // Forcing fullAnim makes the attacker play animation 0 below instead of being
                // reset to the front-facing animation 8.
                fullAnim = true;
                toCell.unit.ChangeUnitTo(200, 1, true, true, true);
                if(grid.GetGameMode()==Grid.GameMode.Pvp)
                    fromCell.unit.PlayKingAttackAnimation(0.5f);
                if (toCell.unit != null)
                    toCell.unit.DestroyYourself(0.6f);
            }

            if (!fullAnim)
            {
                fromCell.unit.classString = "None";
                fromCell.unit.unitDirection = "Front";
                fromCell.unit.visibilityString = "Front";
                fromCell.unit.PlayAnimationOnce(8);
            }
            else
                fromCell.unit.PlayAnimationOnce(0);

            // The attacker runs toward the target but stays in fromCell, since no cell references
            // change on this path.
            MoveUnitToOccupiedCell(fromCell, toCell, 0.12f);
        }
        else if (ChoseWinner(fromCell, toCell) == fromCell)
        {
            _soundFight.PlaySoundFight(fromCell, toCell);
            fromCell.unit.PlayAttackAnimation();
            if (!fullAnim)
            {
                toCell.unit.classString = "None";
                toCell.unit.unitDirection = "Front";
                toCell.unit.visibilityString = "Front";
                toCell.unit.PlayAnimationOnce(8, toCell);
            }
            else
                toCell.unit.PlayAnimationOnce(0);
            // Moves the attacker's reference to toCell and schedules the defender's removal.
            MoveUnit(fromCell, toCell);
        }
        else if (ChoseWinner(fromCell, toCell) == toCell)
        {
            _soundFight.PlaySoundFight(fromCell, toCell);
            toCell.unit.PlayAttackAnimation();
            if (!fullAnim)
            {
                fromCell.unit.classString = "None";
                fromCell.unit.unitDirection = "Front";
                fromCell.unit.visibilityString = "Front";
                fromCell.unit.PlayAnimationOnce(8,toCell);
            }
            else
                fromCell.unit.PlayAnimationOnce(0);
            // disableRun is true, so the losing attacker stays where it is and is removed without
            // running into the cell.
            MoveUnitToDie(fromCell, toCell, true);
        }
    }

    public TurnAnimation(Grid grid, Cell fromCell, Cell toCell, Cell winCell)
    {
        fromCell.DisableCellShadowed();
        toCell.DisableCellShadowed();

        _SetLastStrokedCells(fromCell, toCell);

        if (_soundFight == null)
            _soundFight = new SoundFight(this, grid);

        _grid = grid;

        if (toCell.unit != null && toCell.unit.IsHole())
        {
            toCell.unit.PlayAttackAnimation();
            fromCell.unit.PlayAnimationOnce(0);
            MoveUnitToDie(fromCell, toCell);
        }

        else if (toCell.unit == null)
        {
            fromCell.unit.PlayAnimationOnce(0);
            MoveUnit(fromCell, toCell);
        }

        else if (winCell == null)
        {

            // Unlike the first constructor, this king path plays the king attack in every game
            // mode and keeps animation 8 for the attacker.
            if (toCell.unit.IsKing())
            {
                fromCell.unit.PlayKingAttackAnimation(0.5f);
                if (toCell.unit != null)
                    toCell.unit.DestroyYourself(0.6f);
            }

            fromCell.unit.classString = "None";
            fromCell.unit.unitDirection = "Front";
            fromCell.unit.visibilityString = "Front";
            fromCell.unit.PlayAnimationOnce(8);

            MoveUnitToOccupiedCell(fromCell, toCell, 0.5f);
        }

        else if (winCell == fromCell)
        {
            _soundFight.PlaySoundFight(fromCell, toCell);
            fromCell.unit.PlayAttackAnimation();
            toCell.unit.classString = "None";
            toCell.unit.unitDirection = "Front";
            toCell.unit.visibilityString = "Front";
            toCell.unit.PlayAnimationOnce(8,toCell);
            MoveUnit(fromCell, toCell);
        }
        else if (winCell == toCell)
        {
            _soundFight.PlaySoundFight(fromCell, toCell);
            toCell.unit.PlayAttackAnimation();
            fromCell.unit.classString = "None";
            fromCell.unit.unitDirection = "Front";
            fromCell.unit.visibilityString = "Front";
            // Against a defender that IsNone, the attacker runs onto the target before it is
            // removed; against any other defender it is removed in place.
            if (toCell.unit.IsNone())
            {                
                fromCell.unit.PlayAnimationOnce(8);
                MoveUnitToDie(fromCell, toCell, false);
                return;
            }
            fromCell.unit.PlayAnimationOnce(8,toCell);
            MoveUnitToDie(fromCell, toCell, true);
        }
    }

    //------------------------------------GENERIC---------------------------------

    private void _SetLastStrokedCells(Cell fromCell, Cell toCell)
    {
        // Needs a unit on fromCell; that unit's list is replaced with exactly the pair fromCell,
        // toCell.
        if (fromCell != null && toCell != null)
        {
            fromCell.unit.lastStrokedCells.Clear();
            fromCell.unit.lastStrokedCells.Add(fromCell);
            fromCell.unit.lastStrokedCells.Add(toCell);
        }
    }

    //------------------------------------MOVEMENTS-------------------------------

    public void MoveUnit(Cell fromCell, Cell toCell)
    {
        // The run and the reference move both start here; _MoveUnitCouroutine is a plain method
        // call, so the cell references change right away.
        fromCell.unit.PlayUnitMoveSound();

        _grid.ResetSelection();
        fromCell.unit.RunToPosition(toCell.transform.position, 0.12f);
        _MoveUnitCouroutine(fromCell, toCell);
    }

    public void MoveUnitToDie(Cell fromCell, Cell toCell, bool disableRun = false)
    {
        fromCell.unit.PlayUnitMoveSound();

        _grid.ResetSelection();

        // While running, the unit's own cell field points at toCell, but toCell.unit still holds
        // the defender.
        if (!disableRun)
        {
            fromCell.unit.cell = toCell;
            fromCell.unit.RunToPosition(toCell.transform.position, 0.12f);
        }

        _MoveUnitToDieCouroutine(fromCell, toCell);
    }

    public void MoveUnitToOccupiedCell(Cell fromCell, Cell toCell, float delay = 0.12f)
    {
        // Changes visuals only: neither cell's unit reference is touched.
        fromCell.unit.PlayUnitMoveSound();
        _grid.ResetSelection();
        fromCell.unit.RunToPosition(toCell.transform.position, delay);
    }
    
    //--------------------------------------BATTLE-------------------------------

    public Cell ChoseWinner(Cell fromCell, Cell toCell)
    {
        // Rock-paper-scissors from the defender's side: scissors beat paper, stone beats scissors,
        // paper beats stone. Any other attacker, including one of the same kind, loses to the
        // defender; for example, stone attacking stone returns toCell. Null means an empty target
        // or a defender of another kind.
        Cell winner = null;
        if (toCell.unit != null)
        {
            if (toCell.unit.IsPaper())
            {
                if (fromCell.unit.IsScissors())
                {
                    winner = fromCell;
                }
                else if (fromCell.unit.IsStone())
                {
                    winner = toCell;
                }
                else
                {
                    winner = toCell;
                }
            }
            else if (toCell.unit.IsScissors())
            {
                if (fromCell.unit.IsPaper())
                {
                    winner = toCell;
                }
                else if (fromCell.unit.IsStone())
                {
                    winner = fromCell;
                }
                else
                {
                    winner = toCell;
                }
            }
            else if (toCell.unit.IsStone())
            {
                if (fromCell.unit.IsPaper())
                {
                    winner = fromCell;
                }
                else if (fromCell.unit.IsScissors())
                {
                    winner = toCell;
                }
                else
                {
                    winner = toCell;
                }
            }
        }
        return winner;
    }

    private void _MoveUnitCouroutine(Cell fromCell, Cell toCell)
    {
        // Any unit already on the target is destroyed after one second, but its reference is
        // replaced at once.
        if (toCell.unit != null)
            toCell.unit.DestroyYourself(1f);

        toCell.unit = fromCell.unit;
        

        fromCell.unit = null;
        toCell.unit.SetUnitMoved();
        _grid.ResetSelection();
    }

    private void _MoveUnitToDieCouroutine(Cell fromCell, Cell toCell)
    {
        // The attacker is held in a field because fromCell.unit is cleared before the timed
        // destroy.
        _unitThatAttack = fromCell.unit;
        fromCell.unit = null;
        _unitThatAttack.DestroyYourself(1f);
    }
}
