/*
 * Chooses and plays the clash sound when one unit meets another in a rock-paper-scissors fight.
 * PlaySoundFight skips empty cells and hole or king targets, asks the shared TurnAnimation which
 * cell wins, and passes the winner's unit, or the attacker's unit on a tie, to _PlaySound.
 * _PlaySound maps weapon and outcome to a SoundManager clip. PlaySoundDoubleTie instead reads the
 * weapon code the Grid stored for the last tie.
 */
using UnityEngine;

public class SoundFight
{
    /// <summary>
    /// Only the scissors-win clip waits this long, in seconds, before it plays; every other clip
    /// starts with zero delay.
    /// </summary>
    const float DELAY_SCISSORS_PAPER_SOUND = 0.5f;

    enum ResultStroke { Win, Lose, Tie };
    TurnAnimation _turnAnimation;
    SoundManager _soundManager;
    Grid _grid;

    public SoundFight(TurnAnimation turnAnimation, Grid grid)
    {
        this._soundManager = SoundManager.GetInstanse();
        this._turnAnimation = turnAnimation;
        this._grid = grid;
    }

    public void PlaySoundFight(Cell fromCell, Cell toCell)
    {
        if (fromCell == null || toCell == null)
        {
            return;
        }

        if (fromCell.unit == null || toCell.unit == null)
        {

            return;
        }

        if (toCell.unit.IsHole() || toCell.unit.IsKing())
        {
            return;
        }

        // A null winner is read as a tie; both units then hold the same weapon, so the attacker's
        // unit is enough to pick the tie clip.
        Cell winnerCell = this._turnAnimation.ChoseWinner(fromCell, toCell);

        if (winnerCell != null)
        {
            _PlaySound(winnerCell.unit, ResultStroke.Win);
            return;
        }
        _PlaySound(fromCell.unit, ResultStroke.Tie);
    }

    public void PlaySoundDoubleTie()
    {
        // Codes 1, 2 and 3 select the scissors, stone and paper tie clips; 0 and any other value
        // play nothing.
        int weapon = this._grid.LastTieWeapon;
        if(this._grid.LastTieWeapon == 0)
        {
            return;
        }
        if (weapon == 1)
        {
            _soundManager.PlayOneShotAudio(_soundManager.scissorsScissors, 0f);
            return;
        }

        if (weapon == 2)
        {
            _soundManager.PlayOneShotAudio(_soundManager.stoneStone, 0f);
            return;
        }

        if (weapon == 3)
        {
            _soundManager.PlayOneShotAudio(_soundManager.paperPaper, 0f);
            return;
        }
    }

    /// <summary>
    /// A Win is keyed by the winner's weapon, so a winning stone plays the stone-scissors clip.
    /// Lose has no branch, and a unit with no scissors, stone or paper weapon plays nothing.
    /// </summary>
    void _PlaySound(Unit unit, ResultStroke result)
    {
        if (unit.IsScissors() && result == ResultStroke.Win)
        {
            Debug.Log("PLAY SCISOR PAPER");
            _soundManager.PlayOneShotAudio(_soundManager.scissorsPaper, DELAY_SCISSORS_PAPER_SOUND);

            return;
        }
        if (unit.IsScissors() && result == ResultStroke.Tie)
        {
            Debug.Log("PLAY SCISSOR SCISSOR");
            _soundManager.PlayOneShotAudio(_soundManager.scissorsScissors, 0f);
            
            return;
        }

        if (unit.IsStone() && result == ResultStroke.Win)
        {
            Debug.Log("PLAY STONE SCISSOR");
            _soundManager.PlayOneShotAudio(_soundManager.stoneScissors, 0f);
            
            return;
        }
        if (unit.IsStone() && result == ResultStroke.Tie)
        {
            Debug.Log("PLAY STONE STONE");
            _soundManager.PlayOneShotAudio(_soundManager.stoneStone, 0f);
            
            return;
        }
        if (unit.IsPaper() && result == ResultStroke.Win)
        {
            Debug.Log("PLAY PAPER STONE");
            _soundManager.PlayOneShotAudio(_soundManager.paperStone, 0f);
            
            return;
        }
        if (unit.IsPaper() && result == ResultStroke.Tie)
        {
            Debug.Log("PLAY PAPER PAPER");
            _soundManager.PlayOneShotAudio(_soundManager.paperPaper, 0f);
            
            return;
        }
    }
}
