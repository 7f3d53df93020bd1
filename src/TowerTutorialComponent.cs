/*
 * Shows a one-time tutorial dialog about the ice tower the first time the grid raises
 * "on_instantiate_tower". Handling that event removes the listener, schedules the dialog step by
 * name, and shows the localized text. It then freezes scaled time until the dialog's continue
 * button is clicked, which calls World.ResetTime and hides the dialog.
 */
using UnityEngine;
using Norveren.Event;
using Game.UI;

public class TowerTutorialComponent : Norveren.SceneComponent
{
	const float DELAY_SHOW_STEP = 0f;
	const string TEXT_FIRST_STEP = "Dear friend, beware of the ice tower! It freezes all the units, who move around it, be careful!";
	private BossComponent _bossComponent;

	private Dialog _dialog;
	private Grid _grid;

	public TowerTutorialComponent () {}

	private void Awake () {
		_grid = Grid.GetInstance ();

		_grid.AddListener ("on_instantiate_tower", _OnInstantiateTower);
	}

	private void _OnInstantiateTower (GameEvent evt) {
		// Unsubscribing first makes the tutorial run only for the first tower.
		_grid.RemoveListener ("on_instantiate_tower", _OnInstantiateTower);
		
		Invoke ("_FirstTutorialStep", DELAY_SHOW_STEP);
	}
		
	private void _FirstTutorialStep () {
		_dialog = Dialog.CreateInstance ("Tutorial");

		string text = Game.World.GetLang (TEXT_FIRST_STEP);

		_dialog.SetText (text);

		_dialog.ShowDialogWithScaling ();

		// The tutorial prefab must have an OnClickListenerComponent in its children, or the next
		// line throws.
		OnClickListenerComponent continueButton = _dialog.gameObject.GetComponentInChildren<OnClickListenerComponent> ();

		continueButton.AddListener ("on_click_by_colider", _OnClickContinueButton);

		// With timeScale at 0, scaled-time gameplay stops until the continue handler resets time.
		Time.timeScale = 0f;
	}

	private void _OnClickContinueButton (GameEvent evt) {
		Game.World.ResetTime ();

		_dialog.HideDialogWindow ();
	}
}
