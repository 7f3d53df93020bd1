using UnityEngine;
using Norveren.Event;
using static Game.World;
using System.Collections.Generic;

/// <summary>
/// One popup for either the player's or the enemy's race, chosen by isPlayerRace, which also
/// decides whether values go under "race" or "enemy". Initialize shows the level's race through
/// Grid and EditorLevelsController name lookups. Choosing "Knight" or "Egiptian" stores the
/// matching Race number as a string and dispatches EVENT_ON_SELECT_RACE with it.
/// </summary>
public class RaceRedactorComponent : BaseRedactorComponent, IRedactorComponent {
	public const string EVENT_ON_SELECT_RACE = "on_select_race_redactor";

	public bool 		isPlayerRace;

	private UIPopupList _popUpListRace;

	private EditorLevelsController _radactorController;

	private Dictionary<string, object> _data = new Dictionary<string, object>();

  /// <summary>
  /// Race enum values written as integer strings, the form stored in _data and sent in events.
  /// </summary>
  private string _numberRaceIron = ((int)Race.IRON).ToString();
  private string _numberRacePapirus = ((int)Race.PAPIRUS).ToString();

	//-----------------------------------------------------------------------------
	public Dictionary<string, object> GetData() {
		return _data;
	}

	public void Initialize(Dictionary<string, object> levelData) {
		_radactorController = (EditorLevelsController) EditorLevelsController.GetInstance();

		// The popup is set up once, and a later Initialize reuses it.
		if (_popUpListRace == null) {
			_popUpListRace = GetComponent<UIPopupList>();
			_popUpListRace.onSelectionChange += _OnSelectionChangeRace;
			_popUpListRace.items.Add("Knight");
			_popUpListRace.items.Add("Egiptian");
		}

		if (isPlayerRace) {
			string playerRace = levelData["race"].ToString();
			Write(_data, "race", playerRace);
			string nameRace = Grid.GetInstance().GetRaceString(playerRace);
			var raceName = _radactorController.GetRaceNameForMenu(nameRace);

			_popUpListRace.selection = raceName;
		}
		else {
			string enemyRace = levelData["enemy"].ToString();
			Write(_data, "enemy", enemyRace);
			string nameRace = Grid.GetInstance().GetRaceString(enemyRace);
			var raceName = _radactorController.GetRaceNameForMenu(nameRace);

			_popUpListRace.selection = raceName;
		}
	}

	public void SetRace(Race race) {
		// Selects the enum's name in the popup and writes the race as an int rather than a string.
		_popUpListRace.selection = race.ToString();

		if (isPlayerRace) {
		  Write(_data, "race", (int)race);
		} else {
		  Write(_data, "enemy", (int)race);
		}
	}

	private void _OnSelectionChangeRace(string item) {
		// Items other than these two names write and dispatch nothing.
		if(item == "Knight" && isPlayerRace) {
		  Write(_data, "race", _numberRaceIron);
			Dispatch(EVENT_ON_SELECT_RACE,new GameEvent(_numberRaceIron));
		}
		if(item == "Knight" && !isPlayerRace) {
		  Write(_data, "enemy", _numberRaceIron);
			Dispatch(EVENT_ON_SELECT_RACE,new GameEvent(_numberRaceIron));
		}

		if(item == "Egiptian" && isPlayerRace){
		  Write(_data, "race", _numberRacePapirus);
			Dispatch(EVENT_ON_SELECT_RACE,new GameEvent(_numberRacePapirus));
		}
		if(item == "Egiptian" && !isPlayerRace){
		  Write(_data, "enemy", _numberRacePapirus);
			Dispatch(EVENT_ON_SELECT_RACE,new GameEvent(_numberRacePapirus));
		}
	}
}
