/*
 * Runs a 3x3 noughts-and-crosses game between a player (CROSS) and a rule-based AI (ZERO), holding
 * the board in fieldOfCell keyed by 1-based Vector2 coordinates. MakeMove writes the player's
 * cross and takes the turn away. AiMove then picks a cell in priority order (own winning line,
 * blocking line, free corner, any empty cell), writes a zero and dispatches EVENT_ON_AI_MOVE.
 * After each placement _CheckGameFinished sums every row, column and diagonal, then dispatches a
 * win, lose or tie event and sets _isGameFinished. InitializeField must run before any move, and
 * AllowPlayerMove must be called to give the turn back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Norveren.Event;
using UnityEngine;

public class Gomoku : EventDispatcher
{
	public const string EVENT_PLAYER_WIN = "event_on_player_win";
	public const string EVENT_PLAYER_LOSE = "event_on_player_lose";
	public const string EVENT_TIE = "event_on_tie";
	public const string EVENT_ON_AI_MOVE = "event_on_ai_move";

	private const int ONE = 1;
	private const int TWO = 2;
	private const int THREE = 3;

	public const int EMPTY = 0;
	public const int CROSS = 1;
	/// <summary>
	/// Cell values are chosen so a line's sum names its owner: three crosses sum to 3 and three
	/// zeros to 30, while any mix (e.g. 1+1+10 = 12) matches neither win total.
	/// </summary>
	public const int ZERO = 10;

	private const int WIN_SUMM_CROSS = 3;
	private const int WIN_SUMM_ZERO = 30;
	public const int SIZE_FIELD_X = 3;
	public const int SIZE_FIELD_Y = 3;

	private bool _isGameFinished;

	/// <summary>
	/// The four corner cells, offered by _ApllyStartStroke as fallback moves; the centre (2,2) is
	/// not among them.
	/// </summary>
	private Vector2 _leftDownCell = new Vector2(ONE, ONE);
	private Vector2 _leftUpCell = new Vector2(ONE, THREE);
	private Vector2 _rightDownCell = new Vector2(THREE, ONE);
	private Vector2 _rightUpCell = new Vector2(THREE, THREE);

	/// <summary>
	/// Holds the nine cells only after InitializeField; reading a cell before that throws
	/// KeyNotFoundException from the dictionary indexer.
	/// </summary>
	public Dictionary<Vector2, int> fieldOfCell = new Dictionary<Vector2, int>();

	/// <summary>
	/// Vector2.zero serves as the "no cell" marker here and for the target cell, because board
	/// coordinates start at 1 and (0,0) is never a real cell.
	/// </summary>
	private Vector2 _winCellForAi = Vector2.zero;
	private List<Vector2> _startStrokes = new List<Vector2>();
	/// <summary>
	/// True while the player may move; MakeMove clears it and AllowPlayerMove sets it again.
	/// </summary>
	private bool _isPlayerStroke = true;

	public void InitializeField()
	{
		// Clearing first lets the board be rebuilt for a new game, since Add throws on a duplicate
		// key; the turn and finished flags are left as they are.
		fieldOfCell.Clear();
		for (int x = ONE; x <= SIZE_FIELD_X; x++) {
			for (int y = ONE; y <= SIZE_FIELD_Y; y++) {
				fieldOfCell.Add(new Vector2(x, y), EMPTY);
			}
		}
	}

	public void MakeMove(Vector2 coordinates)
	{
		// Only the turn is checked here; whether the cell is empty or the game is over is left to
		// the caller (GomokuCell guards both).
		if (_isPlayerStroke == false) {
			Debug.Log("PLAYER RETURN");
			return;
		}
		Debug.Log(coordinates.x + " " + coordinates.y);

		// The indexer setter adds a new key for coordinates outside the nine made by
		// InitializeField, so only board coordinates should be passed.
		fieldOfCell[coordinates] = CROSS;
		Debug.Log("MAKE MOVE = " + coordinates);
		_CheckGameFinished();
		// The flag is cleared after the finish check, so even a winning move leaves the player
		// without the turn.
		_isPlayerStroke = false;
	}

	public void AiMove()
	{
		if (_isGameFinished) {
			return;
		}
		// Reset before the scan because the zero-line checks only ever set _winCellForAi, and
		// _CheckGameFinished also calls them, which can leave an old value behind.
		_winCellForAi = Vector2.zero;
		Vector2 targetCellForMove = Vector2.zero;
		_CalculateAiTargetCell(ref targetCellForMove);
		// A cell completing the AI's own line beats a blocking cell; e.g. zeros at (1,2) and (3,2)
		// with (2,2) empty make (2,2) the move even if another line holds two crosses.
		if (_IsExistWinCell()) {
			_SetCoordinatesAiMove(_winCellForAi);
			return;
		}
		if (_IsMoveCellCalculated(targetCellForMove)) {
			_SetCoordinatesAiMove(targetCellForMove);
			return;
		}
		bool state = false;
		_ApllyStartStroke(ref state);
		if (state) {
			return;
		}
		bool status = false;
		_ApplyStrokeInEmptyCell(ref status);
		if (status) {
			return;
		}
		// Reached only when no empty cell is left, so the board is checked again for a line or a
		// tie.
		_CheckGameFinished();
	}

	/// <summary>
	/// Every line is scanned and each hit overwrites the ref argument, so the result is the last
	/// matching line in the order rows, columns, first diagonal, second diagonal; a winning cell is
	/// also written here.
	/// </summary>
	private void _CalculateAiTargetCell(ref Vector2 targetCellForMove)
	{
		for (int row = ONE; row <= SIZE_FIELD_Y; row++) {
			_CalculateRow(ref targetCellForMove, row);
		}

		for (int column = ONE; column <= SIZE_FIELD_X; column++) {
			_CalculateColumn(ref targetCellForMove, column);
		}
		_CalculateFirstDiagonal(ref targetCellForMove);
		_CalculateSecondDiagonal(ref targetCellForMove);
	}

	private static bool _IsMoveCellCalculated(Vector2 moveCell)
	{
		return moveCell != Vector2.zero;
	}

	private bool _IsExistWinCell()
	{
		return _winCellForAi != Vector2.zero;
	}

	private void _ApplyStrokeInEmptyCell(ref bool status)
	{
		// Where is lazy, so Count and First below each enumerate the current board; the chosen
		// cell is the first empty one the dictionary yields.
		IEnumerable<KeyValuePair<Vector2, int>> matches =
			fieldOfCell.Where(x => x.Value == EMPTY); 
		
		if(_IsMatchesExist(matches))
		{
			Vector2 moveCell = matches.First().Key;
			_SetCoordinatesAiMove(moveCell);
			status = true;
			return;
		}
		status = false;
	}
	
	private bool _IsMatchesExist(IEnumerable<KeyValuePair<Vector2, int>> matches)
	{
		return matches.Count() > 0;
	}

	/// <summary>
	/// Collects the empty corners, passes them through the Shuffle extension and takes the first;
	/// state reports whether a move was placed, so AiMove can fall through to any empty cell.
	/// </summary>
	private void _ApllyStartStroke(ref bool state)
	{
		_startStrokes.Clear();
		if (_IsEmptyCell(_leftDownCell)) {
			_startStrokes.Add(_leftDownCell);
		}
		if (_IsEmptyCell(_leftUpCell)) {
			_startStrokes.Add(_leftUpCell);
		}
		if (_IsEmptyCell(_rightUpCell)) {
			_startStrokes.Add(_rightUpCell);
		}
		if (_IsEmptyCell(_rightDownCell)) {
			_startStrokes.Add(_rightDownCell);
		}
		_startStrokes.Shuffle();
		if (_IsExistList(_startStrokes)) {
			_SetCoordinatesAiMove(_startStrokes[0]);
			state = true;
			return;
		}
		state = false;
	}

	private bool _IsExistList(IList list)
	{
		return list.Count > 0;
	}


	private bool _IsEmptyCell(Vector2 coordinates)
	{
		return fieldOfCell[coordinates] == EMPTY;
	}

	/// <summary>
	/// Every AI placement goes through here, so the board write, the event carrying the cell and
	/// the finish check happen together and in that order.
	/// </summary>
	private void _SetCoordinatesAiMove(Vector2 moveCell)
	{
		fieldOfCell[moveCell] = ZERO;
		Dispatch(EVENT_ON_AI_MOVE, new GameEvent(moveCell));
		_CheckGameFinished();
	}
	
	/// <summary>
	/// The tie check runs after the line checks. On a full board that also holds a winning line,
	/// only the win or loss event is dispatched.
	/// </summary>
	private void _CheckGameFinished()
	{
		// Rows select cells by y and columns by x; each line's values are summed against the win
		// totals, returning at the first finished line so one call fires at most one event.
		IEnumerable<KeyValuePair<Vector2, int>> matches;
		for (int row = ONE; row <= SIZE_FIELD_Y; row++) {
			matches = fieldOfCell.Where(x => (int)x.Key.y == row);
			if (_IsGameFinished(_SummValuesOfCollections(matches))) {
				return;
			}
		}

		for (int column = ONE; column <= SIZE_FIELD_X; column++) {
			matches = fieldOfCell.Where(x => (int)x.Key.x == column);
			if (_IsGameFinished(_SummValuesOfCollections(matches))) {
				return;
			}
		}

		// The diagonal helpers are reused for their returned matches (the cells of one type on
		// that line, summing to 3 or 30 when full); moveCell is a throwaway local, though the zero
		// variants may still set _winCellForAi.
		Vector2 moveCell = Vector2.zero;
		matches = _CalculateFirstDiagonalForTypeCross(ref moveCell);
		if (_IsGameFinished(_SummValuesOfCollections(matches))) {
			return;
		}

		matches = _CalculateFirstDiagonalForTypeZero(ref moveCell);
		if (_IsGameFinished(_SummValuesOfCollections(matches))) {
			return;
		}

		matches = _CalculateSecondDiagonalForTypeCross(ref moveCell);
		if (_IsGameFinished(_SummValuesOfCollections(matches))) {
			return;
		}

		matches = _CalculateSecondDiagonalForTypeZero(ref moveCell);
		if (_IsGameFinished(_SummValuesOfCollections(matches))) {
			return;
		}

		matches = fieldOfCell.Where(x => x.Value == EMPTY);
		if (_IsMatchesExist(matches) == false) {
			_isGameFinished = true;
			Dispatch(EVENT_TIE, new GameEvent());
		}
	}

	/// <summary>
	/// Acts as both test and action: a matching total sets _isGameFinished and dispatches the event
	/// before returning true.
	/// </summary>
	private bool _IsGameFinished(int summ)
	{
		if (summ == WIN_SUMM_CROSS) {
			_isGameFinished = true;
			Dispatch(EVENT_PLAYER_WIN, new GameEvent());
			return true;
		}
		if (summ == WIN_SUMM_ZERO) {
			_isGameFinished = true;
			Dispatch(EVENT_PLAYER_LOSE, new GameEvent());
			return true;
		}
		return false;
	}

	private int _SummValuesOfCollections(IEnumerable<KeyValuePair<Vector2, int>> matches)
	{
		int summ = 0;
		foreach (KeyValuePair<Vector2, int> match in matches) {
			summ = summ + match.Value;
		}
		return summ;
	}

	/// <summary>
	/// The player's threat is checked before the AI's own chance on the same line; only the zero
	/// check records _winCellForAi.
	/// </summary>
	private void _CalculateRow(ref Vector2 moveCell, int row)
	{
		_CalculeteRowForTypeCross(ref moveCell, row);
		_CalculateRowForTypeZero(ref moveCell, row);
	}

	/// <summary>
	/// Fires only when the row holds exactly two zeros and exactly one empty cell; with two zeros
	/// and a cross the empty count is zero and nothing is set.
	/// </summary>
	private IEnumerable<KeyValuePair<Vector2, int>> _CalculateRowForTypeZero(ref Vector2 moveCell, int row)
	{
		IEnumerable<KeyValuePair<Vector2, int>> matches = fieldOfCell.Where(x => (int)x.Key.y == row && x.Value == ZERO);
		if (_IsMatchesContainsTwoElements(matches)) {
			IEnumerable<KeyValuePair<Vector2, int>> cells = fieldOfCell.Where(x => (int)x.Key.y == row && x.Value == EMPTY);
			if (_IsMatchesContainsOneElement(cells)) {
				moveCell = cells.First().Key;
				_winCellForAi = moveCell;
			}
		}
		return matches;
	}

	private bool _IsExistMatchesThreeElement(IEnumerable<KeyValuePair<Vector2, int>> matches)
	{
		return matches.Count() == THREE;
	}

	/// <summary>
	/// Same test for crosses, giving the cell that blocks the player; it writes moveCell only.
	/// </summary>
	private IEnumerable<KeyValuePair<Vector2, int>> _CalculeteRowForTypeCross(ref Vector2 moveCell, int row)
	{
		IEnumerable<KeyValuePair<Vector2, int>> matches = fieldOfCell.Where(
			x => (int)x.Key.y == row && x.Value == CROSS);
		if (_IsMatchesContainsTwoElements(matches)) {
			IEnumerable<KeyValuePair<Vector2, int>> cells =
				fieldOfCell.Where(x => (int)x.Key.y == row && x.Value == EMPTY);
			if (_IsMatchesContainsOneElement(cells) == true) {
				moveCell = cells.First().Key;
			}
		}
		return matches;
	}

	private static bool _IsMatchesContainsOneElement(IEnumerable<KeyValuePair<Vector2, int>> cells)
	{
		return cells.Count() == ONE;
	}

	private static bool _IsMatchesContainsTwoElements(IEnumerable<KeyValuePair<Vector2, int>> matches)
	{
		return matches.Count() == TWO;
	}

	private void _CalculateColumn(ref Vector2 moveCell, int column)
	{
		_CalculateColumnForTypeCross(ref moveCell, column);
		_CalculateColumnForTypeZero(ref moveCell, column);
	}

	private IEnumerable<KeyValuePair<Vector2, int>> _CalculateColumnForTypeZero(ref Vector2 moveCell, int column)
	{
		IEnumerable<KeyValuePair<Vector2, int>> matches =
			fieldOfCell.Where(x => (int)x.Key.x == column && x.Value == ZERO);
		if (_IsMatchesContainsTwoElements(matches)) {
			IEnumerable<KeyValuePair<Vector2, int>> cells =
				fieldOfCell.Where(x => (int)x.Key.x == column && x.Value == EMPTY);
			if (_IsMatchesContainsOneElement(cells) == true) {
				moveCell = cells.First().Key;
				_winCellForAi = moveCell;
			}
		}
		return matches;
	}

	private IEnumerable<KeyValuePair<Vector2, int>> _CalculateColumnForTypeCross(ref Vector2 moveCell, int column)
	{
		IEnumerable<KeyValuePair<Vector2, int>> matches =
			fieldOfCell.Where(x => (int)x.Key.x == column && x.Value == CROSS);
		if (_IsMatchesContainsTwoElements(matches)) {
			IEnumerable<KeyValuePair<Vector2, int>> cells =
				fieldOfCell.Where(x => (int)x.Key.x == column && x.Value == EMPTY);
			if (_IsMatchesContainsOneElement(cells) == true) {
				moveCell = cells.First().Key;
			}
		}
		return matches;
	}

	private void _CalculateFirstDiagonal(ref Vector2 moveCell)
	{
		_CalculateFirstDiagonalForTypeCross(ref moveCell);
		_CalculateFirstDiagonalForTypeZero(ref moveCell);
	}

	/// <summary>
	/// The first diagonal is the cells with x == y: (1,1), (2,2), (3,3).
	/// </summary>
	private IEnumerable<KeyValuePair<Vector2, int>> _CalculateFirstDiagonalForTypeZero(ref Vector2 moveCell)
	{
		IEnumerable<KeyValuePair<Vector2, int>> matches =
			fieldOfCell.Where(x => x.Key.x == x.Key.y && x.Value == ZERO);
		if (_IsMatchesContainsTwoElements(matches)) {
			IEnumerable<KeyValuePair<Vector2, int>> cells =
				fieldOfCell.Where(x => x.Key.x == x.Key.y && x.Value == EMPTY);
			if (_IsMatchesContainsOneElement(cells) == true) {
				moveCell = cells.First().Key;
				_winCellForAi = moveCell;
			}
		}
		return matches;
	}

	private IEnumerable<KeyValuePair<Vector2, int>> _CalculateFirstDiagonalForTypeCross(ref Vector2 moveCell)
	{
		IEnumerable<KeyValuePair<Vector2, int>> matches =
			fieldOfCell.Where(x => x.Key.x == x.Key.y && x.Value == CROSS);
		if (_IsMatchesContainsTwoElements(matches)) {
			IEnumerable<KeyValuePair<Vector2, int>> cells =
				fieldOfCell.Where(x => x.Key.x == x.Key.y && x.Value == EMPTY);
			if (_IsMatchesContainsOneElement(cells) == true) {
				moveCell = cells.First().Key;
			}
		}
		return matches;
	}

	private void _CalculateSecondDiagonal(ref Vector2 moveCell)
	{
		_CalculateSecondDiagonalForTypeCross(ref moveCell);
		_CalculateSecondDiagonalForTypeZero(ref moveCell);
	}

	private IEnumerable<KeyValuePair<Vector2, int>> _CalculateSecondDiagonalForTypeZero(ref Vector2 moveCell)
	{
		// The second diagonal is listed cell by cell: (1,3), (2,2), (3,1).
		IEnumerable<KeyValuePair<Vector2, int>> matches = fieldOfCell.Where(
			x => ((x.Key.x == ONE && x.Key.y == THREE) || (x.Key.x == TWO && x.Key.y == TWO) ||
				  (x.Key.x == THREE && x.Key.y == ONE)) && x.Value == ZERO);
		if (_IsMatchesContainsTwoElements(matches)) {
			IEnumerable<KeyValuePair<Vector2, int>> cells = fieldOfCell.Where(
				x => ((x.Key.x == ONE && x.Key.y == THREE) || (x.Key.x == TWO && x.Key.y == TWO) ||
					  (x.Key.x == THREE && x.Key.y == ONE)) && x.Value == EMPTY);
			if (_IsMatchesContainsOneElement(cells) == true) {
				moveCell = cells.First().Key;
				_winCellForAi = moveCell;
			}
		}
		return matches;
	}

	private IEnumerable<KeyValuePair<Vector2, int>> _CalculateSecondDiagonalForTypeCross(ref Vector2 moveCell)
	{
		IEnumerable<KeyValuePair<Vector2, int>> matches = fieldOfCell.Where(
			x => ((x.Key.x == ONE && x.Key.y == THREE) || (x.Key.x == TWO && x.Key.y == TWO) ||
				  (x.Key.x == THREE && x.Key.y == ONE)) && x.Value == CROSS);
		if (_IsMatchesContainsTwoElements(matches)) {
			IEnumerable<KeyValuePair<Vector2, int>> cells = fieldOfCell.Where(
				x => ((x.Key.x == ONE && x.Key.y == THREE) || (x.Key.x == TWO && x.Key.y == TWO) ||
					  (x.Key.x == THREE && x.Key.y == ONE)) && x.Value == EMPTY);
			if (_IsMatchesContainsOneElement(cells) == true) {
				moveCell = cells.First().Key;
			}
		}
		return matches;
	}

	public bool IsAllowPlayerMove()
	{
		return _isPlayerStroke;
	}

	/// <summary>
	/// Hands the turn back to the player; in the shown code GomokuCell.EnableItemForAI calls it.
	/// </summary>
	public void AllowPlayerMove()
	{
		_isPlayerStroke = true;
	}

	public bool IsGameFinished()
	{
		return _isGameFinished;
	}

	/// <summary>
	/// Only clears the finished flag; the board must be reset separately with InitializeField.
	/// </summary>
	public void ReactivateGame()
	{
		_isGameFinished = false;
	}
}
