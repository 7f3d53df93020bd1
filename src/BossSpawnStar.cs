/*
 * Places up to three stars on random empty cells as a boss's health falls below 80%, 50% and 20%.
 * It listens for the boss's health-bar event and keeps the next threshold in _currentSpawnPoint.
 * After each star is placed, the following threshold is taken from a stack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Norveren.Event;

public class BossSpawnStar : EventDispatcher {

	private const float FIRST_POINT_SPAWN_STAR = 0.8f;
	private const float SECOND_POINT_SPAWN_STAR = 0.5f;
	private const float THIRD_POINT_SPAWN_STAR = 0.2f;
	private float _currentSpawnPoint;
	private int _spawnedStartCount;
	private Stack<float> _stackSpawnStarPoint = new Stack<float> ();
	public BossSpawnStar(BossComponent boss)
	{
		_InitializeSpawnStarPoint ();
		boss.AddListener(BossComponent.EVENT_UPDATE_HEALTH_BAR, _OnUpdateBossHealthBar);
	}
	/// <summary>
	/// Pushed in reverse order so that the first Pop yields 0.8.
	/// </summary>
	private void _InitializeSpawnStarPoint() {
		_stackSpawnStarPoint.Push (THIRD_POINT_SPAWN_STAR);
		_stackSpawnStarPoint.Push (SECOND_POINT_SPAWN_STAR);
		_stackSpawnStarPoint.Push (FIRST_POINT_SPAWN_STAR);
		_currentSpawnPoint = _stackSpawnStarPoint.Pop();
	}
	
	private void _OnUpdateBossHealthBar(GameEvent evt){
		var percentHealth = (float)evt.Target;
		if (_IsTimeToSpawnStar (percentHealth)) {
			_SpawnStarOnRandomEmptyCell();
		}
	}
	private bool _IsTimeToSpawnStar(float percentHealth) {
		return _currentSpawnPoint > percentHealth;
	}
	private void _UpdateCurrentSpawnPoint() {
		if (_IsSpawnAllStars ()) {
			return;
		}
		_currentSpawnPoint = _stackSpawnStarPoint.Pop();
	}

	/// <summary>
	/// Places at most one star per event, and the threshold advances only when a cell is found. A
	/// fall from 0.85 to 0.45 places one star; the next update at 0.45 then places another against
	/// the 0.5 threshold.
	/// </summary>
	private void _SpawnStarOnRandomEmptyCell() {
		if (_IsSpawnAllStars ()) {
			return;
		}
		Grid grid = Grid.GetInstance();
		SinglePlayerController controller = (SinglePlayerController)Norveren.SceneController.GetInstance();
		Cell cell = grid.FindRandomEmptyCell ();
		if (grid.IsExistObject (cell)) {
			cell.SetStarred (true,controller.GetStarGrid());

			_spawnedStartCount++;
			_UpdateCurrentSpawnPoint();
		}
	}
	/// <summary>
	/// Three matches the number of thresholds pushed onto the stack.
	/// </summary>
	private bool _IsSpawnAllStars() {
		return _spawnedStartCount == 3;
	}
	
}
