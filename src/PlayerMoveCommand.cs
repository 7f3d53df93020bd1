/*
 * Confirms the local player's own move. When the packet status is 200 and no tie fight is running,
 * the command highlights the stored from/to cells, schedules an immediate turn change, clears the
 * confirm wait and moves the unit. Any other status leaves the grid untouched.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerMoveCommand : GameCommand
{
    private Grid _grid;
    
    public PlayerMoveCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet) 
    {
        Debug.Log ("PlayerMoveCommand");

        _grid = Grid.GetInstance();

        // Convert.ToInt32 accepts the status either as the number 200 or as the string "200".
        var status = Convert.ToInt32(packet["status"]);

        if (controller.isInFight == false && status == 200)
        {
            ApplyPlayersMove();
        }
    }

    public void ApplyPlayersMove ()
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

        Debug.Log ("ApplyPlayersMove");
        controller.DelayChangeTurn(0f);
        controller.isWaitingForMoveConfirm = false;
        // This overload takes the stored cells directly, where the opponent's move passes row and
        // column numbers.
        _grid.MoveUnit(_grid.cellToMoveFrom, _grid.cellToMoveTo, string.Empty, true);
    }
}
