/*
 * Shows which friends reached each level. Initialize attaches a statistic item to every level
 * button of the given chunks, keyed by button value, then loads the user's friends. If any exist,
 * their statistics are fetched and filtered to the entry for the player's race. The friend ids are
 * then grouped per level and each group goes to that level's item. Both loads report through
 * callbacks, so the items exist before any data arrives.
 */
using System.Collections.Generic;
using System.Linq;
using Norveren.Cloud.User;
using UnityEngine;

public class ChapterStatisticComponent : Norveren.SceneComponent {

	private const string STATISTIC_DATA_ABOUT_IRON = "iron_max_level";
	private const string STATISTIC_DATA_ABOUT_PAPIRUS = "papirus_max_level";

	private List<ChapterButtonsChunk> _chunks;
	private GameObject _statisticPrefab;
	private User _user;
	private Statistics _statistics;
	private UIGrid _gridFullFriendsInfo;
	private List<string> _listWatchedObject = new List<string>();
	/// <summary>
	/// Keyed by level number; Dictionary.Add throws if two buttons share a button value.
	/// </summary>
	private Dictionary<int, ChapterStatisticItemComponent> _dictStatisticItems = new Dictionary<int, ChapterStatisticItemComponent>();
	private Dictionary<int, List<string>> _statisticDataForLevels = new Dictionary<int, List<string>>();

	public void Initialize(List<ChapterButtonsChunk> chunks, UIGrid gridFullFriendsInfo) {
		_gridFullFriendsInfo = gridFullFriendsInfo;
		_chunks = chunks;
		_statisticPrefab = (GameObject)Resources.Load("Statistic");
		foreach(ChapterButtonsChunk chunk in _chunks) {
			_AddStatisticItemToPointsButtonOfCurrentChunk(chunk);
		}
		_listWatchedObject.Add(STATISTIC_DATA_ABOUT_IRON);
		_listWatchedObject.Add(STATISTIC_DATA_ABOUT_PAPIRUS);
		_user = UserStorageComponent.GetInstance().GetUser();
		Friends.Load(_user, _OnLoadFriends);
	}
	void _OnLoadFriends(object obj) {
		if(obj == null) {
			return;
		}
		var result = (List<Friends.InfoFriend>) obj;
		if(_IsListEmpty(result)) {
			return;
		}
		_statistics = new Statistics(_user);
		_statistics.GetFriends(_OnGetFriendsStatisticData);
	}
	private void _OnGetFriendsStatisticData(object obj) {
		List<Dictionary<string, object>> jsonArray = (List<Dictionary<string, object>>)obj;
		var currentWatchedObject = _GetWatchedObject();
		// Keeps only rows whose "object" matches the current race's max-level key.
		jsonArray = jsonArray.Where (x=> currentWatchedObject.Equals (x ["object"].ToString ())).ToList();
		_FormStatisticDataForLevels (jsonArray);
		_SendStatisticDataToStatisticItems ();
	}

	private void _SendStatisticDataToStatisticItems() {
		foreach(var levelNum in _statisticDataForLevels.Keys) {
			// Level numbers that have no button in this chapter are skipped.
			ChapterStatisticItemComponent item;
			if(_dictStatisticItems.TryGetValue(levelNum, out item)) {
				item.SendFriendIds(_statisticDataForLevels[levelNum]);
			}
		}
	}
	string _GetWatchedObject() {
		if ((int)Game.World.GetPlayerRace() == (int)Game.World.PlayerRace.Iron) {
			return STATISTIC_DATA_ABOUT_IRON;
		} else {
			return STATISTIC_DATA_ABOUT_PAPIRUS;
		}
	}
	void _FormStatisticDataForLevels(List<Dictionary<string,object>> data) {
		foreach( var element in data)	{
			// The level is the integer part of "value": "12.0" gives 12; int.Parse throws on a
			// non-numeric value.
			var dataNum =  int.Parse(element ["value"].ToString().Split('.')[0]);
			var friendId = element ["id_friend"].ToString();
			
			if( _statisticDataForLevels.ContainsKey(dataNum) ) {
				_statisticDataForLevels[dataNum].Add( friendId );
			}else{
				var newList = new List<string>();
				newList.Add( friendId );
				_statisticDataForLevels.Add( dataNum, newList );
			}
		}	
	}
	
	bool _IsListEmpty(List<Friends.InfoFriend> result) {
		return result.Count == 0;
	}

	void _AddStatisticItemToPointsButtonOfCurrentChunk(ChapterButtonsChunk currentChunk) {
		// The draggable panel on this object is off while children are added and switched back on
		// after.
		var chunkDragPanel = GetComponent<UIDraggablePanel>();
		chunkDragPanel.enabled = false;

		foreach(LevelPointButton pointButton in currentChunk.GetLevelButtons()) {
			var statisticChild = NGUITools.AddChild(pointButton.gameObject, _statisticPrefab);
			// Moves the item one world unit along negative z.
			statisticChild.transform.position += Vector3.back;
			var statisticItemComponent = statisticChild.GetComponent<ChapterStatisticItemComponent>();
			statisticItemComponent.Initialize(this, pointButton, _gridFullFriendsInfo);
			_dictStatisticItems.Add(pointButton.buttonValue, statisticItemComponent);
		}
		chunkDragPanel.enabled = true;
	}
}
