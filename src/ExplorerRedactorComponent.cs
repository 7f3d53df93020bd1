/*
 * Builds the level editor's explorer panel: a scrolling grid of level buttons, a race popup and a
 * storage path label, all fed by EditorLevelsController and PlayerPrefs. Initialize reads the
 * level table and fills the grid with a "New" button followed by one button per level key, and
 * each button reports back through _OnSelectLevel. Picking another level or race writes the choice
 * to PlayerPrefs and reloads the loaded scene. The editor therefore rebuilds itself from the
 * stored preferences instead of updating in place.
 */
using UnityEngine;
using System;
using static Game.World;
using System.Collections.Generic;

using Norveren;
using Norveren.Event;

public class ExplorerRedactorComponent : SceneComponent {

	public UIDraggablePanel draggablePanel;
	public UIPopupList popUpRace;
	public UILabel labelOfButtonCurrentLevel;
	public UILabel labelPath;

	//--------------------------------------------------------------------------
	private string RACE_INT_OF_KNIGHT = "0";
	private string RACE_INT_OF_PAPIRUS = "1";

	private EditorLevelsController _editorLevelsController;

	private Dictionary<string, object> _levelsInfo;

	private GameObject _resourceButtonLevel;

	private UIGrid _gridButtonsLevel;
	//--------------------------------------------------------------------------

	public void Initialize () {
		_gridButtonsLevel = draggablePanel.GetComponentInChildren<UIGrid>();
		_resourceButtonLevel = (GameObject)Resources.Load("Prefabs/ItemLevel");
		_editorLevelsController = (EditorLevelsController) EditorLevelsController.GetInstance();

		labelPath.text = _editorLevelsController.GetPathExternalStorage();

		_InitializePopUpRace();
		_levelsInfo = _editorLevelsController.ReadDataLevels();

		_InitializeListLevelButtons();

		// Shows the level stored under "RedactorLevel", or "1" when nothing has been stored yet.
		labelOfButtonCurrentLevel.text = PlayerPrefs.GetString("RedactorLevel","1");
	}

	private void _InitializePopUpRace() {
		popUpRace.items.Add(_GetNameIronRace());
		popUpRace.items.Add(_GetNamePapirusRace());
		_SetPopUpRace();
		popUpRace.onSelectionChange += _OnSelectionChangeRace;
	}

	private void _InitializeListLevelButtons() {
		GameObject gridObj = _gridButtonsLevel.gameObject;
		// The "New" button is added first so it heads the grid, and level buttons follow in the
		// dictionary's key order.
		GameObject item = NGUITools.AddChild(gridObj, _resourceButtonLevel);
		item.GetComponent<ItemLevelComponent>().Initialize("New", _OnSelectLevel);
		foreach (string key in _levelsInfo.Keys) {
			item = NGUITools.AddChild(gridObj, _resourceButtonLevel);
			item.GetComponent<ItemLevelComponent>().Initialize(key, _OnSelectLevel);
		}
		// Asks the UIGrid to lay out the newly added children.
		_gridButtonsLevel.repositionNow = true;
	}

	public void OnClickButtonCurrentLevel() {
		_SwitchDraggablePanelLevels();
	}

	private void _SwitchDraggablePanelLevels(){
		draggablePanel.gameObject.SetActive(!draggablePanel.gameObject.activeSelf);
	}

	private void _OnSelectLevel(GameEvent evt) {
		string level = (string)evt.Target;
		// Choosing the level that is already stored does nothing; any other level is stored and
		// the scene is reloaded to load it.
		if (level.Equals("New")) {
			_editorLevelsController.OnClickButtonSaveNewLevel();
		}
		else {
			if (PlayerPrefs.GetString("RedactorLevel", "1") != level) {
				PlayerPrefs.SetString("RedactorLevel", level);
				Application.LoadLevel(Application.loadedLevel);
			}
		}
	}

	private void _SetPopUpRace() {
		// A missing preference defaults to "0"; any stored value other than RACE_INT_OF_KNIGHT
		// selects the papirus name.
		if (PlayerPrefs.GetString("playerRaceRedactor", "0") == RACE_INT_OF_KNIGHT) {
			var playerRace = _GetNameIronRace();
			popUpRace.selection = playerRace;
		}
		else {
			var playerRace = _GetNamePapirusRace();
			popUpRace.selection = playerRace;
		}
	}

	private string _GetNamePapirusRace() {
		var nameRace = Grid.GetInstance().GetRaceString(RACE_INT_OF_PAPIRUS);
		var nicknameOfRace = _editorLevelsController.GetRaceNameForMenu(nameRace);
		return nicknameOfRace;
	}

	private string _GetNameIronRace() {
		var nameRace = Grid.GetInstance().GetRaceString(RACE_INT_OF_KNIGHT);
		var nicknameOfRace = _editorLevelsController.GetRaceNameForMenu(nameRace);
		return nicknameOfRace;
	}

	private void _OnSelectionChangeRace(string item) {
		if(item == "Knight")
		{
			// The scene reloads only when the stored race actually changes, so reselecting the
			// current race just rewrites the preference.
			if (!_IsIronRace()) {
				_SetRaceIron();
				_ReloadLevel();
			}
			_SetRaceIron();
		}
		else
		{
			if (!_IsPapirusRace()) {
				_SetRacePapirus();
				_ReloadLevel();
			}
			_SetRacePapirus();
		}
	}

	private bool _IsIronRace() {
		// Compares the stored string with the enum value written as an integer string.
		int number = Convert.ToInt32(Race.IRON);
		return PlayerPrefs.GetString("playerRaceRedactor").Equals(number.ToString());
	}

	private bool _IsPapirusRace() {
		int number = Convert.ToInt32(Race.PAPIRUS);
		return PlayerPrefs.GetString("playerRaceRedactor").Equals(number.ToString());
	}

	private void _SetRaceIron() {
		PlayerPrefs.SetString("playerRaceRedactor","0");
	}

	private void _SetRacePapirus() {
		PlayerPrefs.SetString("playerRaceRedactor","1");
	}

	private void _ReloadLevel() {
		Application.LoadLevel(Application.loadedLevel);
	}

	private void _OnSelectionChangeLevel(string item) {
		if(item.Equals("New"))
		{
			_editorLevelsController.OnClickButtonSaveNewLevel();
		}
		else
		{	
			if(PlayerPrefs.GetString("RedactorLevel","1") != item){
				PlayerPrefs.SetString("RedactorLevel", item);
				Application.LoadLevel(Application.loadedLevel);
			}
		}
	}

}
