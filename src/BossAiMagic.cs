/*
 * Chooses target cells for a boss's magic and places items and barriers on the grid.
 * AttackPlayerWithMagic builds a list of candidate cells and can drop one cell from it. It then
 * picks a cell at random and either shoots the unit there or applies the magic to the empty cell.
 * SpawnItem and SpawnBarrier each act on one random empty cell and do nothing when the grid
 * reports none.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BossAiMagic : AiMagic {

	public const string BOSS_ITEM = "Capsule";

	public BossAiMagic(MagicSupport opponentMagic) : base (opponentMagic, null){
	}

	/// <summary>
	/// excludeCell lets a second attack in the same turn avoid the cell that the first attack
	/// returned.
	/// </summary>
	public Cell AttackPlayerWithMagic(MagicEffect bossMagic, Cell excludeCell = null) {
		Cell cell = FindCellToAttack(excludeCell);
		currentMagic = bossMagic;
		if (cell.HasUnit ()) {
			ShootBossMagic (currentMagic, cell);
			return cell;
		}
		opponentMagic.ApplyMagicInEmptyCell (currentMagic, cell);
        return cell;
		
	}
			
	public void SpawnItem(){
		Cell cell = grid.FindRandomEmptyCell ();
		if (!grid.IsExistObject (cell)) {
			return;
		}
		cell.EnableItem (BOSS_ITEM, 0);
	}

	public Cell FindCellToAttack(Cell excludeCell = null)
	{
		List<Cell> cellsToAttack = _GetListCellsAllowedForAttack ();
		if (grid.IsListCellsExist(cellsToAttack)) {
			_ExcludeCellFromListCells(ref cellsToAttack,excludeCell);
			// After the in-place Shuffle, element 0 serves as the random pick.
			cellsToAttack.Shuffle ();
			return cellsToAttack [0];
		}
		return null;
	}
	private void _ExcludeCellFromListCells(ref List<Cell> cellsToAttack,Cell excludeCell){
		if (excludeCell != null && cellsToAttack.Contains(excludeCell)) {
			cellsToAttack.Remove(excludeCell);
		}
	}
	/// <summary>
	/// Starts from the base class's warrior cells. It then adds every grid cell that does not hold
	/// the boss, is not blocked or starred, and is either empty or holds an allied king or hole.
	/// </summary>
	private List<Cell> _GetListCellsAllowedForAttack() {
		List<Cell> cellsToAttack = GetPlayersWarriorsCells ();
		foreach (Cell cell in grid.GetCells ().Values) {
			if (cell.HasBoss() || cell.IsBlocked() || cell.IsStarred()) {
				continue;
			}
			if (!cell.HasUnit ()) {
				cellsToAttack.Add (cell);
				continue;
			}
			if (_IsPlayerKingOrHoleInCell (cell)) {
				cellsToAttack.Add(cell);	
			}
		}
		return cellsToAttack;
	}
	private bool _IsPlayerKingOrHoleInCell(Cell cell) {
		return cell.unit.IsAllied () && (cell.unit.IsKing () || cell.unit.IsHole ());
	}
	public void SpawnBarrier(){
		Cell cell = grid.FindRandomEmptyCell ();
		if (!grid.IsExistObject (cell)) {
			return;
		}
		cell.SetBlocked (true);
	}
}
