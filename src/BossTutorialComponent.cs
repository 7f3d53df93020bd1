using UnityEngine;
using Norveren.Event;
using Game.UI;

/// <summary>
/// Added on the first boss level only: when the boss appears it explains the boss in two tips and
/// pauses play until the player has read them.
/// </summary>
public class BossTutorialComponent : Norveren.SceneComponent
{
	const float DELAY_SHOW_STEP = 0f;
	const string TEXT_FIRST_STEP = "Beware, a boss has come to the battlefield! Every few turns it strikes your units with magic, blocks cells with barriers and drops items on the field.";
	const string TEXT_SECOND_STEP = "Step onto an item with your unit or strike the boss with magic to wound it; an item taken by the enemy heals it. Destroy the boss or all of its warriors to win!";

	private Dialog _dialog;
	private Grid _grid;
	private OnClickListenerComponent _continueButton;

	private void Awake () {
		_grid = Grid.GetInstance ();

		_grid.AddListener ("on_instantiate_boss", _OnInstantiateBoss);
	}

	private void _OnInstantiateBoss (GameEvent evt) {
		// Only the first boss instantiated shows the tips.
		_grid.RemoveListener ("on_instantiate_boss", _OnInstantiateBoss);

		Invoke ("_FirstTutorialStep", DELAY_SHOW_STEP);
	}

	private void _FirstTutorialStep () {
		_dialog = Dialog.CreateInstance ("Tutorial");

		_dialog.SetText (Game.World.GetLang (TEXT_FIRST_STEP));

		_dialog.ShowDialogWithScaling ();

		_continueButton = _dialog.gameObject.GetComponentInChildren<OnClickListenerComponent> ();

		_continueButton.AddListener ("on_click_by_colider", _OnClickContinueFirstStep);

		// Pauses all scaled-time play until the last tip is closed.
		Time.timeScale = 0f;
	}

	private void _OnClickContinueFirstStep (GameEvent evt) {
		_continueButton.RemoveListener ("on_click_by_colider", _OnClickContinueFirstStep);

		_dialog.SetText (Game.World.GetLang (TEXT_SECOND_STEP));

		_continueButton.AddListener ("on_click_by_colider", _OnClickContinueSecondStep);
	}

	private void _OnClickContinueSecondStep (GameEvent evt) {
		_continueButton.RemoveListener ("on_click_by_colider", _OnClickContinueSecondStep);

		Game.World.ResetTime ();

		_dialog.HideDialogWindow ();
	}
}
