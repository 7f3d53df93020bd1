/*
 * Tracks a daily-task streak and grants the gift for the day reached. On start, the gift list is
 * parsed from saved PlayerPrefs JSON or from bundled defaults. The view is then labelled, and the
 * stored completion record is compared with today's day of year to keep, reopen or reset progress.
 * A pending reward flag in PlayerPrefs makes the component add that day's products to user
 * storage; the flag is cleared once storage reports the items updated. Each storage refresh also
 * fetches a new gift list, which is only saved for the next initialization.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Norveren;
using Game.UI;

using MiniJSON;
using Norveren.Event;
using Game;

public class DailyTasksComponent : SceneComponent
{
	public const int STARS_VALUE_TO_COMLETE_DAILY_TASK = 10;
	public const string COLLECTED_STARS_KEY = "collected_stars";
	/// <summary>
	/// Holds "lastCompletedDay:lastPlayedDayOfYear", for example "3:99"; the default "0" means no
	/// task was ever completed.
	/// </summary>
	public const string COMPLETED_DAILY_TASK_KEY = "daily_task_completed";
	/// <summary>
	/// Day of year stamped when an uncompleted first task cycle begins; compared with today to drop
	/// stars collected on an earlier day.
	/// </summary>
	private const string PLAYER_STARTED_FIRST_DAILY_TASK = "player_started_first_daily_task";
	public const string REWARD_PLAYER_KEY = "reward_player";
	public const string LAST_COMPLETED_DAILY_TASK_KEY = "last_completed_daily_task_day";
	public const string CURRENT_DAY_KEY = "current_day_key";
	private const string GIFT_DATA_KEY = "listGiftsData";
	private const string MONEY = "money";

	[SerializeField]
	private DailyTaskViewSceneComponent _dailyTaskView;

	private int _collectedStars;
	private int _lastCompletedDailyTaskDay;
	private int _lastPlayedDay;

	private List<DailyTask.Gift> _gifts = new List<DailyTask.Gift>();
	private UserStorageComponent _userStorage;
	private MainSceneController _sceneController;
	private RandomGiftMagic _randomGiftMagic;
	/// <summary>
	/// True while an items update sent by a reward awaits its confirmation event, so a storage
	/// refresh does not grant the same reward again.
	/// </summary>
	private bool _isRewardInProgress;

	public override void OnStart() 
	{
		_sceneController = (MainSceneController) Norveren.SceneController.GetInstance();
		_randomGiftMagic = new RandomGiftMagic();
		Initialize();
	}

	public void Initialize()
	{
		_InitializeGiftsData();

		World.GetInstance().AddListener("on_finish_updating_storage", _OnFinishUpdatingStorage);

		// A reward left pending from the last session is granted before progress is written back,
		// using the gift index just loaded.
		if (PlayerPrefs.HasKey(REWARD_PLAYER_KEY)) 
		{
			RewardPlayerWithCurrentDayGift();
		}

		// Persists the day possibly reset or reopened during progress initialization, together
		// with today's day of year.
		PlayerPrefs.SetInt(LAST_COMPLETED_DAILY_TASK_KEY, _lastCompletedDailyTaskDay);
		PlayerPrefs.SetInt(CURRENT_DAY_KEY, System.DateTime.Now.DayOfYear);

		enabled = true;
	}

	private void _InitializeGiftsData()
	{
		string path = "TextFiles/DailyTasksDefaultGifts";
		TextAsset _defaultGiftValuesTextAsset=(TextAsset)Resources.Load(path);
		string _defaultGiftValuesString = _defaultGiftValuesTextAsset.ToString();

		// Saved data from an earlier fetch wins over the bundled defaults. Either way, the list
		// must be built before labels and progress use it.
		if (PlayerPrefs.HasKey(GIFT_DATA_KEY)) 
		{
			string _giftInfoString = _GetSavedGiftsData();
			
			_CreateGiftsListFromData(_giftInfoString);
			_InitializeDailyTaskLabels();
			_InitializePlayerProgress();
			_InitializeCollectedStars();
		}
		else 
		{
			_CreateGiftsListFromData(_defaultGiftValuesString);
			_InitializeDailyTaskLabels();
			_InitializePlayerProgress();
			_InitializeCollectedStars();
		}
	}

	/// <summary>
	/// Expects {"values":[{"id","day","reward":{product: amount}}]}; entries are appended, so list
	/// order gives the index used by the view labels and by rewards.
	/// </summary>
	private void _CreateGiftsListFromData(string _giftInfoString)
	{
		Dictionary<string, object > _dataDictionary = Json.Deserialize(_giftInfoString) as Dictionary<string,object>;
		List<object> _jsonGiftList = (List<object>) _dataDictionary["values"];
		
		foreach (object _dataObject in _jsonGiftList) 
		{
			Dictionary<string, object > _giftDictionary = _dataObject as Dictionary<string, object>;
			DailyTask.Gift _giftData = new DailyTask.Gift();
			_giftData.id = (string) _giftDictionary["id"];
			_giftData.day = (string) _giftDictionary["day"];
			_giftData.reward = (Dictionary<string, object>) _giftDictionary["reward"];

			_gifts.Add(_giftData);
		}
	}

	private void _OnFinishUpdatingStorage(GameEvent evnt)
	{
		// Skipped while a reward update is in flight, since _OnUpdateItems clears the flag itself
		// once that update is confirmed.
		if (PlayerPrefs.HasKey(REWARD_PLAYER_KEY) && !_isRewardInProgress) 
		{
			RewardPlayerWithCurrentDayGift();
			PlayerPrefs.DeleteKey(REWARD_PLAYER_KEY);
		}

		_UpdateGiftsData();
	}

	private void _UpdateGiftsData() 
	{
		DailyTask _tasks = new DailyTask();
		_tasks.GetGiftValues(_OnRecieveGiftList);
	}

	private void _OnRecieveGiftList( object gifts ) 
	{
		if (gifts == null) 
		{
			return;
		}

		Dictionary<string, object> _dataDictionary = gifts as Dictionary<string, object>;
		// The fetched list is only saved, not applied to _gifts, so it takes effect on the next
		// initialization.
		_SaveListGiftsData(_dataDictionary);
	}

	private void _InitializeDailyTaskLabels() 
	{
		for (int i = 0; i < _gifts.Count; i++) 
		{
			_dailyTaskView.InitializeDaysLabels(_gifts[i], i, this);
		}
	}

	private void _InitializePlayerProgress() 
	{
		bool _isPlayerOnSameDay;
		_InitializeLastCompletedDailyTaskDay(out _isPlayerOnSameDay);
		_dailyTaskView.InitializeTimer();
		_dailyTaskView.InitializeDailyTasksViewDueToCurrentPlayerProgress(_lastCompletedDailyTaskDay, _isPlayerOnSameDay);
	}

	private void _InitializeCollectedStars() 
	{
		_collectedStars = PlayerPrefs.GetInt(COLLECTED_STARS_KEY, 0);
		_dailyTaskView.InitializeCollectedStarsLabel(_collectedStars);
	}

	private void _InitializeLastCompletedDailyTaskDay(out bool isPlayerOnSameDay) 
	{
		string _dailyTaskData = PlayerPrefs.GetString(COMPLETED_DAILY_TASK_KEY, "0");

		if (_IsPlayerDidNotCompletedTasks(_dailyTaskData)) 
		{
			Debug.Log("DailyTasksComponent::_InitializeLastCompletedDailyTaskDay [Player didn't complete any daily task yet]");
			_collectedStars = PlayerPrefs.GetInt(COLLECTED_STARS_KEY, 0);
			_dailyTaskView.InitializeCollectedStarsLabel(_collectedStars);
			_CheckIfPlayerStartedButNotFinishedFirstDailyTask();
			PlayerPrefs.SetInt(PLAYER_STARTED_FIRST_DAILY_TASK, System.DateTime.Now.DayOfYear);

			_lastCompletedDailyTaskDay = 0;
			isPlayerOnSameDay = false;
		} 
		else 
		{
			// Splits for example "3:99" into last completed day 3 and last played day 99.
			string[] _dataParts = _dailyTaskData.Split(':');
			_lastCompletedDailyTaskDay = Convert.ToInt32(_dataParts[0]);
			_lastPlayedDay = Convert.ToInt32(_dataParts[1]);

			// Missed is checked before same day. With today at 101 and last played at 99, the gap
			// is 2, which is greater than 1, so the streak resets; a gap of exactly 1 falls
			// through to reopening.
			if (_IsPlayerMissDailyTask()) 
			{
				Debug.Log("DailyTasksComponent::_InitializeLastCompletedDailyTaskDay [Player missed daily task]");
				_ResetProgress();
				PlayerPrefs.SetInt(PLAYER_STARTED_FIRST_DAILY_TASK, System.DateTime.Now.DayOfYear);
				isPlayerOnSameDay = false;
				_InitializeCollectedStars();
			}
			else if (_IsPlayerOnSameDay()) 
			{
				Debug.Log("DailyTasksComponent::_InitializeLastCompletedDailyTaskDay [Player completed daily task and on same day now]");
				isPlayerOnSameDay = true;
			} 
			else 
			{
				Debug.Log("DailyTasksComponent::_InitializeLastCompletedDailyTaskDay [Player completed previous daily task and now next day]");
				isPlayerOnSameDay = false;
				_ReOpenLastDailyTask();
			}
		}
	}

	private bool _IsPlayerDidNotCompletedTasks(string dailyTaskData) 
	{
		return dailyTaskData == "0";
	}

	private bool _IsPlayerMissDailyTask() 
	{
		return System.DateTime.Now.DayOfYear - _lastPlayedDay > 1;
	}

	private bool _IsPlayerOnSameDay() 
	{
		return _lastPlayedDay == System.DateTime.Now.DayOfYear;
	}

	private void _ReOpenLastDailyTask() 
	{
		if (_IsPlayerCompletedLastDailyTask()) 
		{
			// With 7 task days and 7 completed, the index drops to 6, so the last day stays
			// current instead of running past the list.
			_lastCompletedDailyTaskDay = _dailyTaskView.GetDailyTaskDaysCount() - 1;
		}
	}

	private void _CheckIfPlayerStartedButNotFinishedFirstDailyTask() 
	{
		if (!PlayerPrefs.HasKey(PLAYER_STARTED_FIRST_DAILY_TASK)) 
		{
			return;
		}

		// Stars survive only if the first task was started today. A start on an earlier day means
		// that cycle lapsed, so stars are cleared and the label is refreshed.
		if (_IsPlayerStartedFirstDailyTaskAndOnSameDayNow()) 
		{
			return;
		}

		PlayerPrefs.DeleteKey(COLLECTED_STARS_KEY);
		_InitializeCollectedStars();
	}

	private bool _IsPlayerStartedFirstDailyTaskAndOnSameDayNow() 
	{
		int _currentDay = PlayerPrefs.GetInt(PLAYER_STARTED_FIRST_DAILY_TASK);
		return (_currentDay == System.DateTime.Now.DayOfYear);
	}

	private bool _IsPlayerCompletedLastDailyTask() 
	{
		return _lastCompletedDailyTaskDay >= _dailyTaskView.GetDailyTaskDaysCount();
	}

	/// <summary>
	/// The four predicates split rewards by whether a money key is present and whether there is one
	/// entry or more; an empty reward matches none of them.
	/// </summary>
	public bool IsOnlyMoneyGift( DailyTask.Gift gift ) 
	{
		return gift.reward.ContainsKey(MONEY) && gift.reward.Count == 1;
	}

	public bool IsOnlyOneMagicGift( DailyTask.Gift gift ) 
	{
		return !gift.reward.ContainsKey(MONEY) && gift.reward.Count == 1;
	}

	public bool IsMoneyAndMagicGift( DailyTask.Gift gift ) 
	{
		return gift.reward.ContainsKey(MONEY) && gift.reward.Count > 1;
	}

	public bool IsAllMagicGift( DailyTask.Gift gift ) 
	{
		return !gift.reward.ContainsKey(MONEY) && gift.reward.Count > 1;
	}

	private void _ResetProgress() 
	{
		_lastCompletedDailyTaskDay = 0;
		PlayerPrefs.DeleteKey(COMPLETED_DAILY_TASK_KEY);
		_ResetStars();
		PlayerPrefs.DeleteKey(REWARD_PLAYER_KEY);
	}

	private void _ResetStars() 
	{
		PlayerPrefs.DeleteKey(COLLECTED_STARS_KEY);
	}

	private void _SaveListGiftsData(Dictionary<string, object> listGifts)
	{
		PlayerPrefs.SetString(GIFT_DATA_KEY, MiniJSON.Json.Serialize(listGifts));
	}

	private string _GetSavedGiftsData()
	{
		string _gifts = PlayerPrefs.GetString(GIFT_DATA_KEY, "empty");
		if (_gifts.Equals("empty")) 
		{
			throw new Exception("No saved Gifts");
		}
		
		return _gifts;
	}

	public void RewardPlayerWithCurrentDayGift( bool isDoubleBonus = false ) 
	{
		Debug.Log("DailyTasksComponent::RewardPlayerWithCurrentDayGift");

		_userStorage = UserStorageComponent.GetInstance();

		List<Norveren.Cloud.Shop.Product> _products = new List<Norveren.Cloud.Shop.Product>( );
		Dictionary<string, int> _productsGift = new Dictionary<string, int>();

		// The reached day is one-based, so last completed day 3 grants _gifts[2]. Amounts are read
		// as double and truncated, so 2.7 becomes 2.
		foreach (string key in _gifts[_lastCompletedDailyTaskDay - 1 ].reward.Keys) 
		{
			int amountProduct = (int) Convert.ToDouble(_gifts[_lastCompletedDailyTaskDay - 1 ].reward[key]);
			string keyProduct = key;

			_productsGift.Add(keyProduct, amountProduct);
			
			Norveren.Cloud.Shop.Product _product = UserStorageComponent.GetInstance().GetProduct(keyProduct);

			_products.Add( _product );

			_userStorage.AddProductCount(_product, amountProduct);
		}

		_dailyTaskView.ActivateDailyTaskGiftDialog(_productsGift, isDoubleBonus);
		// Registered before UpdateItems is called, so a confirmation raised during that call is
		// still received.
		_userStorage.AddListener("on_update_concrete_items", _OnUpdateItems);
		// Only an update that is really sent is awaited; a storage refresh replaces unsent counts.
		_isRewardInProgress = _userStorage.UpdateItems(_products);
	}

	private void _OnUpdateItems(GameEvent evnt)
	{
		// Confirmation clears the pending flag so the reward is not granted again on the next
		// start, then synchronizes storage.
		PlayerPrefs.DeleteKey(REWARD_PLAYER_KEY);
		_isRewardInProgress = false;
		_userStorage.Synchronize();
	}
}
