/*
 * Runs a Gomoku round on a board of GomokuCell children and restarts it after each result. Start
 * creates the Gomoku model, subscribes to its lose, win, tie and AI-move events, hands the model
 * to every cell and starts a round with the AI moving first. Each result shows a label, and after
 * 2 seconds the cells are cleared, the model is reset and a new round begins.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class TicTacGameComponent : Norveren.SceneComponent
{
	//--------------------  CONST  --------------------
	private const float RESTART_GAME_DELAY = 2f;


	//--------------------  SERIALIZED FIELD  --------------------
	[SerializeField] private UILabel infoLabel;

	//--------------------  PRIVATE FIELD  --------------------
	private Gomoku _gomoku;

	private List<GomokuCell> _gomokuCells;

	//--------------------  MEHODS  --------------------
	private void Start()
	{
		//--------------------  CREATE GOMOKU  --------------------
		_gomoku = new Gomoku();

		_gomoku.AddListener("event_on_player_lose", _OnPlayerLose);
		_gomoku.AddListener("event_on_player_win", _OnPlayerWin);
		_gomoku.AddListener("event_on_tie", _OnTie);
		_gomoku.AddListener("event_on_ai_move", _OnAiMove);

		//--------------------  INIT ITEMS  --------------------
		_gomokuCells = GetComponentsInChildren<GomokuCell>().ToList();

		foreach (GomokuCell gomokuCell in _gomokuCells)
		{
			gomokuCell.Initialize(_gomoku);
		}

		_InitializeGomoku();
	}

	private void _InitializeGomoku()
	{
		_gomoku.InitializeField();
		_gomoku.AiMove();
	}

	//--------------------  EVENTS  --------------------
	private void _OnAiMove(Norveren.Event.GameEvent evt)
	{
		// The event carries the moved cell's coordinates as a Vector2. Find returns null when no
		// cell has those coordinates, and the next call would then throw.
		var movedCell = (Vector2) evt.Target;
		Debug.Log("OnAiMove " + movedCell);

		var gc = _gomokuCells.Find(x => x.coordinates == movedCell);
		gc.EnableItemForAI();
	}

	private void _OnPlayerWin(Norveren.Event.GameEvent someevent)
	{
		infoLabel.text = Game.World.GetLang("You Win");
		infoLabel.gameObject.SetActive(true);

		// Invoke finds the method by its name string, so renaming _HandleGameFinished stops the
		// restart without a compile error.
		Invoke("_HandleGameFinished", RESTART_GAME_DELAY);
	}

	private void _OnTie(Norveren.Event.GameEvent someevent)
	{
		infoLabel.text = Game.World.GetLang("Tie");
		infoLabel.gameObject.SetActive(true);

        Invoke("_HandleGameFinished", RESTART_GAME_DELAY);
    }

	private void _OnPlayerLose(Norveren.Event.GameEvent someevent)
	{
		infoLabel.text = Game.World.GetLang("You Lose");
		infoLabel.gameObject.SetActive(true);

        Invoke("_HandleGameFinished", RESTART_GAME_DELAY);
	}

	//--------------------  COMMON METHODS  --------------------
	private void _HandleGameFinished()
	{
		infoLabel.gameObject.SetActive(false);
		// The cells are cleared and the model's flags reset before InitializeField and the AI's
		// opening move, in the same order as the first round in Start.
		_RestartGame();

		_gomoku.AllowPlayerMove();
		_gomoku.ReactivateGame();
		_InitializeGomoku();
    }

	private void _RestartGame()
	{
		foreach (GomokuCell gomokuCell in _gomokuCells)
		{
			gomokuCell.DisableItems();
		}
    }
}
