/*
 * Runs the main menu scene. It starts up the scene and handles the first launch, wires
 * rewarded-video callbacks, and routes menu clicks to scene loads, events for listeners or
 * view-model actions. On the first launch, Start saves a flag and returns before the base start.
 * On later launches, OnStart finds the view model and the daily tasks component and enables the UI
 * camera after a delay. Hero swipes go through the view model, and the resulting race is saved and
 * dispatched as an event.
 */
using UnityEngine;
using Norveren.Event;
using Norveren.Cloud.User;
using System;
using System.Collections.Generic;
using Norveren.Cloud;
using Norveren;
using Norveren.Social;
using System.Text;
using AdColonyAdvertising;
using Game.UI;
using World = Game.World;

public class MainSceneController : Game.SceneController {
    
	public const string EVENT_ON_CLICK_ADCOLONY_BONUS_BUTTON = "on_click_adcolony_bonus_button";    
	public const float DELAY_ENABLE_UICAMERA_COMPONENT_AFTER_START_LEVEL = 1.5f;    
	public const string On_CLICK_BACK_BUTTON = "on_click_back_button";
    public const string ON_CLICK_FAST_BATTLE_BUTTON = "on_click_buttle_button";

    private InternetServiceComponent _internetServiceComponent;
    private bool _isInit;

	public SceneViewModelComponent sceneViewModel;

	private SocialComponent _socialComponent;
	private Game.UI.Dialog _notInternet;

	[SerializeField]
	public GameObject _buttonHolderOne;
	[SerializeField]
	public GameObject _buttonHolderTwo;

	[SerializeField]
	public GameObject buttonBack;
	[SerializeField]
	public GameObject buttonOptions;
	[SerializeField]
	public GameObject _tutorialPanel;
	[SerializeField]
	private GameObject _flashingLabel;
	[SerializeField]
	private GameObject _inventoryPanel;
	[SerializeField]
	private GameObject _dailyTasksPanel;

	private bool _isKeyUp = false;
	private bool _isKeyDown = false;

	private SharePost _sharePost;

	private static bool _isSoomlaInit;

	private DailyTasksComponent _dailyTaskComponent;
	private AdColonyComponent _adColonyComponent;

	private void OnClickTapTutorialButton() {
		Debug.Log ("MainSceneController::OnClickTapTutorialButton [Tap to screen]");
		_flashingLabel.SetActive (false);
		LoadScene ("TutorialSingle");
	}

	private bool _IsFirstExec() {
		// Any stored value other than the string "true", including a missing key, counts as a
		// first run.
		return PlayerPrefs.GetString ("gameWasPlayed", string.Empty) != "true";
	}

	private void _OnFirstExec() {
		FindObjectOfType<MoneyIndicator> ().enabled = false;
		World.SetPlayerRace (World.Race.IRON);
		_SetAsRunned ();
	}

	private void _SetAsRunned () {
		PlayerPrefs.SetString ("gameWasPlayed", "true");
		PlayerPrefs.Save ();
	}

	public override void Start () {
		World.InitializeScreenParameters ();
		World.InstantiateGoogleAnalitic ();
		_InitializeAdColonyComponent ();
        
		// On the first run the base Start is skipped, and the UI camera is enabled at once instead
		// of after the usual delay.
		if (_IsFirstExec ()) 
		{
			_OnFirstExec ();
			_EnableUICameraAfterStartLevel ();
			return;
		}
        
		base.Start ();
	}
    
	protected override void OnStart() {
        
		base.OnStart();

        _internetServiceComponent = InternetServiceComponent.GetInstance();
        
		InitializeMoneyIndicator (moneyIndicator);
        
		if (World.IsFirstStartMainMenuScene ())
        {
        	OnFirstStartMainMenuScene ();
        	World.SetFirstStartMainMenuScene (false);
		}

        // The tutorial panel stays visible only while the first-run flag is not yet saved.
        if (!_IsFirstExec())
        {
			_tutorialPanel.SetActive(false);
        }

        // Input through the UI camera stays off for 1.5 seconds after the scene starts.
        Invoke("_EnableUICameraAfterStartLevel", DELAY_ENABLE_UICAMERA_COMPONENT_AFTER_START_LEVEL);
		sceneViewModel = (SceneViewModelComponent)GetSceneComponent("SceneViewModelComponent");
		_dailyTaskComponent = GetComponentInChildren<DailyTasksComponent>();
	}
    
	private void _InitializeAdColonyComponent() {

		_adColonyComponent = GetComponentInChildren<MainSceneAdColonyComponent>();

		// Without the component an error is logged and no video callbacks are registered.
		if (!_IsAdColonyComponentExist()) {
			return;
		}

		_adColonyComponent.AddListener("on_ads_finished_success", _OnAdsFinishedSuccess);
		_adColonyComponent.AddListener("on_ads_failed", _OnAdsFailed);
		_adColonyComponent.AddListener("on_ads_dont_available", _OnVideoDontAvailable);
	}

	private bool _IsAdColonyComponentExist() {
		if (_adColonyComponent == null) {
			Debug.LogError("ShopControllet::_InitializeAdColonyAdvertisingComponent [AdColony Advertising Component is missing on scene]");
			return false;
		}
		return true;
	}

	private void _EnableUICameraAfterStartLevel() {
		// This needs a scene object named exactly "Camera" that has a UICamera.
		GameObject.Find("Camera").GetComponent<UICamera>().enabled = true;
	}

	private void Update() {
		// In the editor, O clears all saved prefs, so the next launch is treated as a first run
		// again.
		if(Application.isEditor && Input.GetKeyUp(KeyCode.O))
		{
			PlayerPrefs.DeleteAll();
		}

		if(Input.GetKeyUp(KeyCode.M))
		{
			User user = UserStorageComponent.GetInstance().GetUser();
			Statistics _staistics = new Statistics(user);
			_staistics.GetWatchingObjects(_OnGetStatisticData);
			_staistics.GetFriends(_OnGetStatisticData);
		}

		if(Input.GetKeyUp(KeyCode.I))
		{
			Search _search = new Search();
			List<string> _ids = new List<string>();
			_ids.Add("1234567890123456");
			_search.SearchUser(2, _OnSearch, _ids);
		}
	}

	private void _OnGetStatisticData(object statisticData) {

	}

	private void _OnSearch(object userData)
	{
		Debug.Log("_OnSearch Users!!!!!!!!!!!!!!! " + MiniJSON.Json.Serialize(userData));
		Norveren.Cloud.User.Push _push = new Norveren.Cloud.User.Push();
		_push.Send(UserStorageComponent.GetInstance().GetUser(), 300, "Test message!", null);
	}

	private void OnSwipeHero(SwipeDirection swipeDirection) {
		sceneViewModel.OnSwipe(swipeDirection);
		// The race is read back from the hero now centered, so the swipe must finish updating the
		// panel index before this line.
		World.SetPlayerRace(sceneViewModel.GetCurrentRace());
		Dispatch(EVENT_ON_CHANGE_RACE, new GameEvent(World.GetPlayerRace().ToString().ToLower()));
	}

	public void OnClickSwipeToLeft() {
		this.OnSwipeHero(SwipeDirection.Left);
	}

	public void OnClickSwipeToRight() {
		this.OnSwipeHero(SwipeDirection.Right);
	}

	public void OnClickCloseInventory() {
		// This sends a release to the sliding panel, which settles it by its drag-distance rules.
		sceneViewModel.contentManager.slidingPanel.OnPress(false);
	}

	public void OpenDailyTaskPanel() {
		sceneViewModel.contentManager.slidingPanel.OnPress(false);
	}

	public void OnClickDailyTasksButton() {
		Debug.Log ("Daily Tasks");
		_inventoryPanel.SetActive(false);
		_dailyTasksPanel.SetActive(true);
	}

	public void OnClickInventoryButton() {
		Debug.Log ("Inventory");
		_inventoryPanel.SetActive(true);
		_dailyTasksPanel.SetActive(false);
	}
    
	public void OnClickSingleButton() {
		ShowPreloader();
        
		int _number_chapter = (int)World.GetPlayerRace();
        
		// The chapter key comes from the race's enum value; for example, a race with value 1
		// stores "Chapter_1".
		PlayerPrefs.SetString("chapterName", "Chapter_" + _number_chapter);
		PlayerPrefs.Save();

		LoadScene("Chapter");
	}
    
	public void OnClickShopButton() {
        
		Dispatch (EVENT_ON_ENTER_SHOP, new GameEvent());

		_LoadShop ();
	}
    
	public void OnClickShopButtonFromInventory() {
        
		Dispatch (EVENT_ON_ENTER_SHOP_FROM_INVENTORY, new GameEvent());

		_LoadShop ();
	}
    
	private void _LoadShop() {
		ShowPreloader ();
		LoadScene ("Shop");
	}

    public void OnClickFastBattleButton()
    {
        GameEvent _event = new GameEvent();
        Dispatch(ON_CLICK_FAST_BATTLE_BUTTON, _event);
		sceneViewModel.contentManager.HideButtons(_buttonHolderOne);
    }

    public void OnClickBackButton()
    {
		sceneViewModel.contentManager.HideButtons(_buttonHolderTwo);
        GameEvent _event = new GameEvent();
        Dispatch(On_CLICK_BACK_BUTTON, _event);
    }

	public void OnClickArenaButton() {
		ShowPreloader();
		LoadScene("OnlinePlayboard");
	}

	public void OnClickPapirusRaceButton() {
		World.SetPlayerRace(World.Race.PAPIRUS);
		OnClickSingleButton();
	}

	public void OnClickIronRaceButton() {
		World.SetPlayerRace(World.Race.IRON);
		OnClickSingleButton();
	}

	public void OnClickFriendsButton() {
		ShowPreloader();
		LoadScene("Friends");
	}

	public void OnClickWebButton() {
		Debug.Log ("OnClickWebButton");
		Application.OpenURL("http://forum-host.example/forums/");
	}

	public void OnClickFacebookButton() {
        
		if (!InternetServiceComponent.GetInstance().IsInternetEnabled()){

			// The no-internet dialog is created once and then reshown with scaling on later
			// clicks.
			if (_notInternet != null)
			{
				_notInternet.ShowDialogWithScaling();
				return;
			}
            
			_notInternet = Game.UI.Dialog.CreateInstance("NotInternet");
			_notInternet.AddListener("on_click_exit_imternet_dialog", _OnClickExitButtonInternetDialog);
			_notInternet.AddListener("on_click_settings", _OnClickSettingsButtonInternetDialog);
			return;
		}
        
		_socialComponent = World.GetSocialComponentInstance ();
		
		// A post-success listener is attached to this share post, and _OnPostSuccess removes it
		// after showing the thanks message.
		_sharePost = new SharePost (null, 0, null, null, true);
		_sharePost.AddListener ("on_post_success", _OnPostSuccess);
    	
	}

	private void _OnPostSuccess (GameEvent evt) {
		ShowError (World.GetLang ("Thank you for\nSharing"));
		_sharePost.RemoveListener ("on_post_success", _OnPostSuccess);
	}

	private void _OnClickSettingsButtonInternetDialog (GameEvent evt) {
        
		Settings ();
	}

	private void _OnClickExitButtonInternetDialog (GameEvent evt) {
        
		_notInternet.HideDialogWindow ();
	}

	public void OnClickAdColonyBonusButton () {
        
		_adColonyComponent.PlayAdvertisingVideo (false, false);
		Dispatch (EVENT_ON_CLICK_ADCOLONY_BONUS_BUTTON, new GameEvent ());
	}

	private void _OnAdsFinishedSuccess(GameEvent evnt) {
		// A completed video grants the current day's gift through the daily tasks component.
		_dailyTaskComponent.RewardPlayerWithCurrentDayGift(true);
	}

	private void _OnAdsFailed(GameEvent evnt) {
		ShowError(World.GetLang("Sorry, something went wrong and the view wasn't counted."));
	}

	private void _OnVideoDontAvailable(GameEvent evnt) {
		ShowError(World.GetLang("Sorry, there are no available videos at the moment. Please, try again later"));
	}
}
