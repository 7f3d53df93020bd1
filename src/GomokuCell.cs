/*
 * Links one clickable board cell to a shared Gomoku instance: a click shows X, records the move,
 * disables the collider and, after half a second, asks for the AI's reply.
 */
using Norveren;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class GomokuCell : SceneComponent
{
	private const float AI_MOVE_DELAY = .5f;

	public Vector2 coordinates;
	
	private Gomoku _gomoku;

	public void Initialize(Gomoku gomoku)
	{
		_gomoku = gomoku;
	}

	private void OnClick()
	{
		if (_gomoku.IsGameFinished()) {
			return;
		}
		
		if (_gomoku.IsAllowPlayerMove() == false) {
			return;
		}

		_EnableItemForPlayer();
		_gomoku.MakeMove(coordinates);
		GetComponent<BoxCollider>().enabled = false;
		
		// Invoke finds the method by its name string, so renaming _OnPlayerMove stops the delayed
		// AI move.
		Invoke("_OnPlayerMove",AI_MOVE_DELAY);
	}

	private void _EnableItemForPlayer()
	{
		transform.FindChild("X").gameObject.SetActive(true);
	}

	public void EnableItemForAI()
	{
		transform.FindChild("O").gameObject.SetActive(true);
		// Disabling the collider keeps a cell taken by the AI from being clicked; DisableItems
		// turns it back on.
		GetComponent<BoxCollider>().enabled = false;
		_gomoku.AllowPlayerMove();
	}

	public void DisableItems()
	{
		transform.FindChild("O").gameObject.SetActive(false);
		transform.FindChild("X").gameObject.SetActive(false);
		GetComponent<BoxCollider>().enabled = true;
	}

	private void _OnPlayerMove()
	{
		_gomoku.AiMove();
	}
}
