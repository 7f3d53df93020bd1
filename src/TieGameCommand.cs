/*
 * Settles a tie fight from the server's follow-up result. It uses the from/to cells left on the
 * grid and the areAttacked flag set when the tie began. "win" and "lose" call a grid handler, end
 * the fight and hide the frozen-fight animation, while "tie" shows the panel again and keeps the
 * fight running. Unlike HandleTieResultEvent in the attack command, this path neither dispatches
 * "on_finished_tie" nor shows the turn notification.
 */
using UnityEngine;
using System.Collections;
using System;

public class TieGameCommand : GameCommand
{
    private Grid _grid;
    
    public TieGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        _grid = Grid.GetInstance();
        var win_type = GetWinType(packet);
        var newTurn = Convert.ToInt32(packet["turn"]);

        OnTieResult((string)packet["result"], win_type, newTurn);
    }
    
    /// <summary>
    /// A boolean becomes "false" whatever its value, a missing entry becomes "nowintype", and any
    /// other value goes through Convert.ToString, so 3 becomes "3".
    /// </summary>
    private string GetWinType (System.Collections.IDictionary packet)
    {
        string win_type = string.Empty;
        
        if (packet.Contains("win_type"))
        {
            if (packet["win_type"].GetType() == typeof(bool))
            {
                win_type = "false";
            } else {
                win_type = Convert.ToString(packet["win_type"]);
            }
        } else {
            win_type = "nowintype";
        }
        
        return win_type;
    }
    
    public void OnTieResult (string result, string win_type, int newTurn)
    {
        // The log reads both cells' coordinates, so both grid cells must be set when this command
        // arrives.
        Debug.Log ("OnTIE:" + _grid.cellToMoveFrom.coordinates + "  " + _grid.cellToMoveTo.coordinates);
        
        if (result == "win")
        {
            // With areAttacked true the opponent was the attacker, so "win" calls
            // HandleAttakerUnitLose; with it false, "win" calls HandleAttackerUnitWin.
            if (controller.areAttacked)
            {
                _grid.HandleAttakerUnitLose(_grid.cellToMoveFrom, _grid.cellToMoveTo, win_type);
            } else {
                _grid.HandleAttackerUnitWin(_grid.cellToMoveFrom, _grid.cellToMoveTo, win_type);
            }
            
            controller.isInFight = false;
            _grid.HideFrozenFightAnimation();
        } else if (result == "lose")
        {
            if (controller.areAttacked)
            {
                Debug.Log ("unitFromCell is null :" + (_grid.cellToMoveFrom.unit == null));
                Debug.Log ("unitToCell is null :" + (_grid.cellToMoveTo.unit == null));
                _grid.HandleAttackerUnitWin(_grid.cellToMoveFrom, _grid.cellToMoveTo, win_type);
            } else {
                _grid.HandleAttakerUnitLose(_grid.cellToMoveFrom, _grid.cellToMoveTo, win_type);
            }
            
            controller.isInFight = false;
            _grid.HideFrozenFightAnimation();
        } else if (result == "tie")
        {
            controller.ShowTiePanel();
            controller.isInFight = true;
        }
    }
}
