/*
 * Runs the friends screen, from choosing a social platform to starting an online match with a
 * friend. OnInit shows a platform chooser unless a choice was saved in PlayerPrefs, and then
 * _Initialize checks the internet and logs in through the social component. After login it loads
 * the app friends. For two platforms it also asks the cloud which friends play the game, and it
 * builds two grids of rows: in-game and not-in-game. Platform buttons save the choice and rerun
 * _Initialize after clearing the old rows. Logout and login failures reset the saved platform to
 * "Native".
 */
using System.Collections.Generic;

using Facebook.MiniJSON;

using Game;
using Game.UI;
using Norveren.Cloud.User;
using Norveren.Event;
using Norveren.Social;

using UnityEngine;

public class FriendsSceneController : SceneController
{
    /// <summary>
    /// Loaded once in OnInit and instantiated once per friend in AppendFriendsListItem.
    /// </summary>
    public const string PREFAB_PATH_FRIEND_LIST_ITEM = "Prefabs/FriendsChapterList";
    public const string INVITE_MESSAGE = "Join the challenge and fight with your friends in this exciting contest game";

    private SocialComponent _socialComponent;
    /// <summary>
    /// Keyed by friend code; these same keys are sent to the cloud search and matched against its
    /// returned "code" values. It is filled by the app_friends_complete event.
    /// </summary>
    private Dictionary<string, Friend> _friends;

    private string _friendName = string.Empty;
    private string _friendId = string.Empty;
    [SerializeField]private UILabel _notifyNoAccount;
	/// <summary>
	/// Blocks repeat invite sends; it is set in OnClickInviteButton and cleared two seconds later
	/// by _UnBlockInviteButton.
	/// </summary>
	private bool _isClickInvaitButton;

    private bool _isShowGameFriend = true;

    public UIGrid friendsNotInGameGrid;
    public UIGrid friendsInGameGrid;
    public GameObject inviteButton;
    public GameObject inviteFriendsLabelHolder;

    public GameObject panelSocialPlatform;

    /// <summary>
    /// Limits _CreateFriendList to building the rows once per initialization;
    /// _DeactiveSwitcherSocialPlatform resets it before initializing again.
    /// </summary>
    private bool _isAlreadyLoadedAppFriends = false;
    private Dialog _notInternetDialog;

    private Dialog _notFriendDialog;

    private InternetServiceComponent _internetService;

    private Object _friendListItemObject;

    protected override void OnInit()
    {
        base.OnInit();

        _friendListItemObject = Resources.Load(PREFAB_PATH_FRIEND_LIST_ITEM);
        // This replaces whatever panelSocialPlatform held with a fresh instance of the chooser
        // prefab.
        _CreateSocialPlatformDialog();

        // Only the key's presence matters, since _DeactiveSwitcherSocialPlatform stores an empty
        // string under it. Without the key the chooser stays visible, and loading waits for a
        // platform button.
        if(PlayerPrefs.HasKey("NOT FIRST PLATFORM CHOOSE"))
        {
            panelSocialPlatform.SetActive(false);

            _Initialize();
        }

    }

    private void _CreateSocialPlatformDialog()
    {
        string prefix = string.Empty;

        // The prefix is always "AndroidDialog", so the loaded path is
        // "Prefabs/SwitchSocialPlatformAndroidDialog".
        prefix = "AndroidDialog";

        string path = "Prefabs/SwitchSocialPlatform" + prefix;

        panelSocialPlatform = (GameObject)GameObject.Instantiate(Resources.Load(path));
    }

    private void _Initialize()
    {
        // "Native" means no social account, so no preloader is shown and nothing is loaded.
        if (World.GetSocialPlatform() == "Native")  return;

        ShowPreloader();

        _internetService = InternetServiceComponent.GetInstance();
        // The listener is registered before CheckInternet is called, so a result dispatched during
        // that call is still received.
        _internetService.AddListener("on_internet_state_completed", _OnCheckInternet);
        _internetService.CheckInternet();
    }
    
    private void OnDestroy()
    {
        base.OnDestroy();

        // _internetService stays null when _Initialize never ran or returned early for "Native".
        if(_IsExistInternetService())
        {
            _internetService.RemoveListener("on_internet_state_completed", _OnCheckInternet);
        }

        // Removes each listener added in _InitializeSocialComponent, so its callbacks stop
        // reaching this destroyed controller.
        if(_socialComponent != null)
        {
            _socialComponent.RemoveListener("api_login_success", OnSocialApiLoginSuccess);
            _socialComponent.RemoveListener("api_login_error", OnSocialLoginError);
            _socialComponent.RemoveListener("api_prepare_login", OnSocialPrepareLogin);
            _socialComponent.RemoveListener("app_friends_complete", OnSocialAppFriendsLoad);
            _socialComponent.RemoveListener("on_fail_login", _OnFailLogin);
            _socialComponent.RemoveListener("on_fail_login_google_plus", _OnFailLoginGooglePlus);
            _socialComponent.RemoveListener("on_user_cancelled_permissions", _OnUserCanceledPermissions);
            _socialComponent.RemoveListener("on_cancel_login", _OnCancelLogin);
        }

        GameUser.GetInstanse().RemoveListener("on_repeated_login", _OnRepeatedLogin);
    }
    private bool _IsExistInternetService()
    {
        return _internetService != null;
    }
    private void _OnCheckInternet(GameEvent evt)
    {
        // The listener removes itself, so each CheckInternet call is answered once.
        _internetService.RemoveListener("on_internet_state_completed", _OnCheckInternet);
        // The event target carries the internet state as a bool.
        bool isInternetEnabled = (bool)evt.Target;

        if(!isInternetEnabled)
        {
            _HandlerNoInternet();

            return;
        }

        _InitializeSocialComponent();
    }

    /// <summary>
    /// On first use the dialog is created and its exit and settings buttons are wired; later calls
    /// show the same instance again instead of creating another.
    /// </summary>
    private void _HandlerNoInternet()
    {
        HidePreloader();

        if(_notInternetDialog != null)
        {
            _notInternetDialog.ShowDialogWithScaling();

            return;
        }

        _notInternetDialog = Dialog.CreateInstance("NotInternet");
        _notInternetDialog.AddListener("on_click_exit_imternet_dialog", _OnClickExitButton);
        _notInternetDialog.AddListener("on_click_settings", _OnClickSettingsButton);
    }

    private void _InitializeSocialComponent()
    {
        _socialComponent = World.GetSocialComponentInstance();

        Debug.Log("_socialComponent " + _socialComponent);

        // Every response listener is attached before Login is called, so no login result is
        // missed.
        _socialComponent.AddListener("api_login_success", OnSocialApiLoginSuccess);
        _socialComponent.AddListener("api_login_error", OnSocialLoginError);
        _socialComponent.AddListener("api_prepare_login", OnSocialPrepareLogin);
        _socialComponent.AddListener("app_friends_complete", OnSocialAppFriendsLoad);
        _socialComponent.AddListener("on_fail_login", _OnFailLogin);
        _socialComponent.AddListener("on_fail_login_google_plus", _OnFailLoginGooglePlus);
        _socialComponent.AddListener("on_user_cancelled_permissions", _OnUserCanceledPermissions);
        GameUser.GetInstanse().AddListener("on_repeated_login", _OnRepeatedLogin);

        _socialComponent.AddListener("on_cancel_login", _OnCancelLogin);

        OnPreSocialLoginHandler();
        _socialComponent.Login(string.Empty);
    }
    /// <summary>
    /// A cancelled login logs out to "Native", reopens the platform chooser and drops the preloader
    /// at once.
    /// </summary>
    private void _OnCancelLogin(GameEvent evt)
    {        
        OnClickExitAccountButton();
        OnClickSwitchPlatworm();

        HidePreloaderImidiate();
    }
   private void _OnUserCanceledPermissions(GameEvent evt)
    {
        string text = "\n\nYou does not allow access to your public permissions and friends.";
        text += "Go to Settings > General > Reset and then reset the Location & Privacy";

        ShowError(text);
    }
    private void _OnRepeatedLogin(GameEvent evt)
    {
        OnRepeatedLogin();
    }
    private void OnSocialPrepareLogin(GameEvent evt)
    {
    }
    private void _OnClickSettingsButton(GameEvent evt)
    {
        Settings();
    }
    /// <summary>
    /// Handles a login error the same way as a cancel: log out, reopen the chooser and hide the
    /// preloader.
    /// </summary>
    private void OnSocialLoginError(GameEvent evt)
    {
        OnClickExitAccountButton();
        OnClickSwitchPlatworm();

        HidePreloaderImidiate();
    }

    private void _OnClickExitButton(GameEvent evt)
    {
        ShowPreloader();
        
        LoadScene("Main");
    }
    public void OnClickExitButton()
    {
        ShowPreloader();

        LoadScene("Main");
    }

    /// <summary>
    /// The listener removes itself, so a repeated success event does not request the friends again.
    /// </summary>
    protected void OnSocialApiLoginSuccess(GameEvent evt)
    {
        _socialComponent.RemoveListener("api_login_success", OnSocialApiLoginSuccess);

        Debug.Log("FriendsSceneController::OnSocialApiLoginSuccess");

        // Removing before adding keeps a single app_friends_complete subscription, since
        // _InitializeSocialComponent already added one.
        _socialComponent.RemoveListener("app_friends_complete", OnSocialAppFriendsLoad);
        _socialComponent.AddListener("app_friends_complete", OnSocialAppFriendsLoad);

        _socialComponent.LoadAppFriends("id,name", 100);
    }

    /// <summary>
    /// The friends are stored, and the listener removes itself. For "GooglePlus" and "Facebook",
    /// the friend codes are sent to the cloud search under the network id. The rows are built later
    /// in OnSearchUsers. On other platforms IsGameFriend keeps the value the social component
    /// delivered, and the list is built at once.
    /// </summary>
    protected void OnSocialAppFriendsLoad(GameEvent evt)
    {
        _socialComponent.RemoveListener("app_friends_complete", OnSocialAppFriendsLoad);

        _friends = (Dictionary<string, Friend>)evt.Target;

        Debug.Log("OnSocialAppFriendsLoad [friendsCount ] :" + _friends.Count);

        if(World.GetSocialPlatform() == "GooglePlus" || World.GetSocialPlatform() == "Facebook")
        {

            Search friendUserCloudSearch = new Search();

            List<string> friendCodes = new List<string>();

            foreach (string friendSerialCod in _friends.Keys)
            {
                friendCodes.Add(friendSerialCod);  
            }
            // With no friends there is nothing to search, so the list is built empty; if logged
            // in, that leads to the no-friends dialog.
            if(friendCodes.Count == 0 )
            {
                _CreateFriendList();

                return;
            }

            int networkId = World.GetInstance().GetNetworkId();

            friendUserCloudSearch.SearchUser(networkId,OnSearchUsers, friendCodes);
            
            return;
        }

        _CreateFriendList();
    }

    /// <summary>
    /// Each response entry carries a "code" and an "id". Codes found in _friends mark that friend
    /// as a game friend, and codes not in _friends are ignored. For example, with keys a, b and c
    /// and a response containing only b, only b goes to the in-game grid.
    /// </summary>
    void OnSearchUsers(object obj)
    {
        List<string> friendsSerialCodes = new List<string>();
        List<int> idsFriends = new List<int>();

        var responseArray = (List<Dictionary<string, object>>)obj;
        Debug.Log("OnSearCH " + Json.Serialize(obj));

        foreach(Dictionary<string, object> dataParameters in responseArray)
        {
            Debug.Log("OnSearchUsers" + dataParameters["code"]);

            friendsSerialCodes.Add(dataParameters["code"].ToString());  
            idsFriends.Add(int.Parse(dataParameters["id"].ToString()));
        }
        
       
        foreach (string friendSerialCod in friendsSerialCodes )
        {
            if(_friends.ContainsKey(friendSerialCod))
            {
                _friends[friendSerialCod].IsGameFriend = true;
            }
        }

        User user = UserStorageComponent.GetInstance().GetUser();

        // Every returned id is added to the current user's cloud friends; the null callback means
        // the result is not awaited.
        _UpdateCloudFriends(idsFriends, user);

        _CreateFriendList();
    }

    private void _UpdateCloudFriends(List<int> idsFriends, User user)
    {
        Norveren.Cloud.User.Friends.AddBulk(user, idsFriends, null);
    }

    /// <summary>
    /// With the default empty email the mail client opens with no recipient and the subject already
    /// filled in.
    /// </summary>
    private void _SendMailInvite(string email = "")
    {
        Application.OpenURL("mailto:"+email+"?subject=BattleBoard&body=");
    }

    /// <summary>
    /// Each friend goes into one grid according to IsGameFriend. Reposition runs after all rows are
    /// added so each grid lays them out at once. A later call after the first build only hides the
    /// preloader.
    /// </summary>
    private void _CreateFriendList()
    {
        Debug.Log("FriendsSceneController::_CreateFriendList");
        if(!_isAlreadyLoadedAppFriends)
        {
            _isAlreadyLoadedAppFriends = true;
            Debug.Log("FriendsSceneController::_CreateFriendList [AppendFriendsList]");
            foreach (Friend friend in _friends.Values)
            {
                AppendFriendsListItem(friend);
            }
            
            friendsInGameGrid.Reposition();
            friendsNotInGameGrid.Reposition();

            inviteButton.SetActive(true);

            // The no-friends check runs only when logged in.
            if(_socialComponent.IsLogin())
            {
                _CheckToastNotFriend(); 
            }
        }

        HidePreloader();
    }

    private void _CheckToastNotFriend()
    {
        Debug.Log("FriendSceneController::_CheckToastNotFriend");

        if(!_IsFriendsExistInListFriends())
        {
            Debug.Log("FriendSceneController::_CheckToastNotFriend [Create Dialog NoFriends]");
            _notFriendDialog = Dialog.CreateInstance("NoFriends");
            _notFriendDialog.AddListener("on_click_invite_button", _OnClickInviteButton);
            _notFriendDialog.AddListener("on_click_switch_platform", _OnClickSwitchPlatform);
            _notFriendDialog.AddListener("on_click_close_dialog", _OnClickReturnButton);
        }
    }

    /// <summary>
    /// Returns true if any loaded friend is marked as a game friend.
    /// </summary>
    private bool _IsFriendsExistInListFriends()
    {
        foreach (Friend tmpFriend in _friends.Values)
        {
            if(tmpFriend.IsGameFriend)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// On "GooglePlus" the button toggles between the in-game and not-in-game lists instead of
    /// sending an invite. On "GameCenter" it closes the no-friends dialog and shows an error. On
    /// other platforms it sends one localized invite request, and further clicks are ignored for
    /// two seconds.
    /// </summary>
    public void OnClickInviteButton()
    {
        if(_IsGooglePlusAccount())
        {
            _SwitchTypeFriend();

            return;
        }

        if(_IsGameCenterAccount())
        {
            _DestroyNoFriendDialog();

            string customText = World.GetLang("Sorry, there is no opportunity to invite friends, change the account");
            ShowError(customText);

            return;
        }
		
		if(_isClickInvaitButton)	return;
		
		_isClickInvaitButton = true;

        string INVITE_MESSAGE = "Join the challenge and fight with your friends in this exciting contest game";
        INVITE_MESSAGE = World.GetLang(INVITE_MESSAGE);


        _socialComponent.SendInviteRequest(INVITE_MESSAGE);

		
		// The string must match the method name _UnBlockInviteButton, because Invoke finds the
		// method by name.
		Invoke("_UnBlockInviteButton",2.0f);
    }

    private void _DestroyNoFriendDialog()
    {
        if(_notFriendDialog != null)
        {
            GameObject.DestroyImmediate(_notFriendDialog.gameObject);
        }
    }
    private bool _IsGooglePlusAccount()
    {
        return World.GetSocialPlatform() == "GooglePlus";
    }
    
    private bool _IsGameCenterAccount()
    {
        return World.GetSocialPlatform() == "GameCenter";
    }

    /// <summary>
    /// The grids' parent containers are toggled, not the grids themselves.
    /// _DeactiveSwitcherSocialPlatform starts them as in-game on and not-in-game off, so each
    /// toggle keeps them opposite, and the invite label flips along with them.
    /// </summary>
    private void _SwitchTypeFriend()
    {
        if(World.GetSocialPlatform() != "GooglePlus") return;
        
        List<Friend> notGameFriends = new List<Friend>();

        foreach (Friend tmpFriend in _friends.Values)
        {
            if(!tmpFriend.IsGameFriend)
            {
                notGameFriends.Add(tmpFriend);
            }
        } 

        // hack для случая, когда нет друзей.
        // При условиях:
        // 1. авторизован в google plus
        // 2. список друзей не содержит друзей
        // 3. переключиться на список вне игры
        // 4. пустой список будет
        // 5. нужно послать письмо по почте
        if(notGameFriends.Count == 0)
        {
          _SendMailInvite();

          return;
        }

        GameObject gridFriends =  friendsInGameGrid.gameObject.transform.parent.gameObject;
        GameObject gridNoFriends = friendsNotInGameGrid.gameObject.transform.parent.gameObject;
        
        gridFriends.SetActive(!gridFriends.activeSelf);
        gridNoFriends.SetActive(!gridNoFriends.activeSelf);

        inviteFriendsLabelHolder.SetActive(!inviteFriendsLabelHolder.activeSelf);

        // Updates the no-friends dialog to match whichever list is now visible.
        _CheckToEnableOrDisableNonFriendsWindow();
    }

    /// <summary>
    /// The no-friends dialog is shown only while the in-game container is active and no friend is a
    /// game friend; otherwise an existing dialog is hidden.
    /// </summary>
    private void _CheckToEnableOrDisableNonFriendsWindow()
    {
        if (friendsInGameGrid.transform.parent.gameObject.activeSelf && !_IsFriendsExistInListFriends())
        {
            _notFriendDialog.ShowDialogWithScaling();
            
            return;
        }
        
        if(_notFriendDialog != null)
        {
            _notFriendDialog.HideDialogWindow();
        }
    }

    /// <summary>
    /// Appends the friends list item.
    /// </summary>
    /// <param name="friend">Friend.</param>
    protected void AppendFriendsListItem(Friend friend) {

        Debug.Log("FriendsSceneController::AppendFriendsListItem [FRIEND NAME] = " + friend.Get("name"));

        // The row is parented under the grid chosen by IsGameFriend. The listener's event name is
        // the same literal as FriendsListItemComponent.ON_CLICK, and it picks the handler for that
        // grid.
        GameObject obj = (GameObject)Instantiate(_friendListItemObject);
        FriendsListItemComponent component = obj.GetComponent<FriendsListItemComponent>();

        if(!friend.IsGameFriend)
        {
            Debug.Log("FriendsSceneController::AppendFriendsListItem [AddListener OnClickFriendsNonInGameListItem]");
            obj.transform.parent = friendsNotInGameGrid.transform;

 
            component.AddListener("friends_list_item_click", _OnClickFriendsNonInGameListItem);
        }
        else
        {
            Debug.Log("FriendsSceneController::AppendFriendsListItem [AddListener OnClickFriendsInGameListItem]");
            obj.transform.parent = friendsInGameGrid.transform;

            component.AddListener("friends_list_item_click", OnClickFriendsInGameListItem);
        }

        // After reparenting, the row is reset to the grid's origin, and the grid's Reposition call
        // in _CreateFriendList then places it.
        obj.transform.localPosition = Vector3.zero;
        // SetFriend runs last and starts the avatar load.
        component.SetFriend(friend);
    }

    /// <summary>
    /// Clicking a friend who is not in the game opens a mail invite addressed to that friend's
    /// "email" field.
    /// </summary>
    protected void _OnClickFriendsNonInGameListItem (GameEvent evt)
    {
        Debug.Log("FriendsSceneController::OnClickFriendsNonInGameListItem");
        Friend friend = (Friend)evt.Target;

        _SendMailInvite(friend.Get("email"));
    }

    /// <summary>
    /// Stores the friend's name and id and turns on social mode in World. On every platform except
    /// "GameCenter" it also sets the avatar link. It then asks for confirmation; choosing yes leads
    /// to OnClickInviteYes.
    /// </summary>
    public void OnClickFriendsInGameListItem(GameEvent evt)
    {

        Friend friend = (Friend)evt.Target;
        _friendName   = friend.Get("name");
        _friendId     = friend.GetID();

        World.SetEnabledSocialMode(_friendId, _friendName);

        if(World.GetSocialPlatform() != "GameCenter")
        {
            World.SocialFriendAvatarLink = friend.Get("avatar_link");
        }

        string text = World.GetLang("Would you like to play with {0}?", _friendName);
        Dialog dialog = Dialog.CreateInstance("Exit");
        dialog.SetText(text);
        dialog.AddListener("on_click_yes", OnClickInviteYes);
    }

    /// <summary>
    /// Internet is checked again here. When online, EVENT_ON_SENT_INVITE is dispatched before the
    /// online playboard scene loads. When offline, the preloader is hidden and the no-internet
    /// dialog is shown or created, as in _HandlerNoInternet.
    /// </summary>
    public void OnClickInviteYes(GameEvent evt)
    {
        Debug.Log("FriendsSceneController::OnClickInviteYes");
        ShowPreloader();
        if(InternetServiceComponent.GetInstance().IsInternetEnabled())
        {   
            Dispatch(EVENT_ON_SENT_INVITE, new GameEvent());

            LoadScene ("OnlinePlayboard");
            return;
        }

        HidePreloader();

        if(_notInternetDialog != null)
        {
            _notInternetDialog.ShowDialogWithScaling();
        }
        else
        {
            _notInternetDialog = Dialog.CreateInstance("NotInternet");
            _notInternetDialog.AddListener("on_click_exit_imternet_dialog", _OnClickExitButton);
            _notInternetDialog.AddListener("on_click_settings", _OnClickSettingsButton);
        }
    }


    public void StartMultiplayer()
    {
        LoadScene ("OnlinePlayboard");
    }

    /// <summary>
    /// Clears the social mode and avatar link that OnClickFriendsInGameListItem set before
    /// returning to Main.
    /// </summary>
    public void OnClickReturnButton()
    {
        World.SetDisabledSocialMode();
        World.SocialFriendAvatarLink = string.Empty;
        ShowPreloader ();
        LoadScene("Main");
    }

    /// <summary>
    /// Closing the chooser while still on "Native" shows the no-account notice.
    /// </summary>
    public void OnClickReturnButtonAccountWindow()
    {
        panelSocialPlatform.SetActive(false);

        if(World.GetSocialPlatform() == "Native")
        {
            _SwitchNotifyNoAccount(true);
        }

    }


    /// <summary>
    /// Logs out and saves "Native". Deleting the chooser key makes the next OnInit show the chooser
    /// again. The rows are cleared, and World.GetSocialComponentInstance is called again without
    /// keeping the returned instance.
    /// </summary>
    public void OnClickExitAccountButton()
    {
        Debug.Log("FriendsSceneController::OnClickExitAccountButton");
        if(_socialComponent != null)
        {
            _socialComponent.Logout();
        }

        GameObject.DestroyImmediate(_socialComponent);


        PlayerPrefs.SetString("SocialPlatform", "Native");
        PlayerPrefs.DeleteKey("NOT FIRST PLATFORM CHOOSE");
     

        _DestroyOldFriendList();
      
        World.GetSocialComponentInstance();
        panelSocialPlatform.SetActive(false);
        
        _SwitchNotifyNoAccount(true);

    }

    /// <summary>
    /// Resets to "Native" and hides the chooser like a logout, but it neither logs out nor clears
    /// the rows.
    /// </summary>
    private void _OnFailLoginGooglePlus( GameEvent evnt)
    {

        HidePreloaderImidiate();

        Debug.Log("FriendsSceneController::_OnFailLoginGooglePlay");

        GameObject.DestroyImmediate(_socialComponent);


        PlayerPrefs.SetString("SocialPlatform", "Native");
        PlayerPrefs.DeleteKey("NOT FIRST PLATFORM CHOOSE");

        World.GetSocialComponentInstance();
        panelSocialPlatform.SetActive(false);

        _SwitchNotifyNoAccount(true);

    }

    private void _SwitchNotifyNoAccount(bool state)
    {
        _notifyNoAccount.gameObject.SetActive(state);
    }

    private void _OnClickReturnButton(GameEvent evnt)
    {
        _notFriendDialog.HideDialogWindow();

        OnClickReturnButton();
    }

    private void _OnClickInviteButton(GameEvent evnt)
    {
        OnClickInviteButton();
    }

    private void _OnClickSwitchPlatform(GameEvent evnt)
    {
        _notFriendDialog.HideDialogWindow();

        OnClickSwitchPlatworm();
    }

    private void _UnBlockInviteButton()
    {
        _isClickInvaitButton = false;
    }
	
    /// <summary>
    /// Saves the platform, hides the no-account notice and starts loading for that platform.
    /// </summary>
    public void OnClickGooglePlus()
    {
        Debug.Log("SocialPlatform == GooglePlus");
        _SwitchNotifyNoAccount(false);
        PlayerPrefs.SetString("SocialPlatform", "GooglePlus");


        _DeactiveSwitcherSocialPlatform();

    }

    public void OnClickFacebook()
    {
        Debug.Log("SocialPlatform == Facebook");
                       _SwitchNotifyNoAccount(false);
        PlayerPrefs.SetString("SocialPlatform", "Facebook");

        _DeactiveSwitcherSocialPlatform();
    }

    public void OnClickGameCenter()
    {
        Debug.Log("FriendSceneController::OnClickGameCenter");
                _SwitchNotifyNoAccount(false);
        PlayerPrefs.SetString("SocialPlatform", "GameCenter");

        _DeactiveSwitcherSocialPlatform();
    }

    /// <summary>
    /// Destroys the instance World returns, saves "Native" and removes the chooser key so the
    /// chooser appears on the next OnInit, then shows a localized error whose close handler does
    /// nothing.
    /// </summary>
    private void _OnFailLogin(GameEvent evt)
    {
        HidePreloaderImidiate();

        GameObject.DestroyImmediate(World.GetSocialComponentInstance());
        
        PlayerPrefs.SetString("SocialPlatform", "Native");
        PlayerPrefs.DeleteKey("NOT FIRST PLATFORM CHOOSE");

        string customText = World.GetLang("Fail to authorize GameCenter");
        ShowError(customText).AddListener("on_click_close_dialog",_OnCloseFailAuthDialog);
    }

    private void _OnCloseFailAuthDialog(GameEvent evt)
    {

    }

    /// <summary>
    /// Unlike the other platform buttons, this one leaves the no-account notice as it is.
    /// </summary>
    public void OnClickTweeter()
    {
        PlayerPrefs.SetString("SocialPlatform", "Tweeter");

        _DeactiveSwitcherSocialPlatform();     
    }


    public void OnClickSwitchPlatworm()
    {
        panelSocialPlatform.SetActive(true);
    }

    /// <summary>
    /// Marks the chooser as done and resets the view to the in-game list. It then removes the old
    /// rows and clears the loaded flag, so _Initialize builds a fresh list for the newly saved
    /// platform.
    /// </summary>
    private void _DeactiveSwitcherSocialPlatform()
    {
        PlayerPrefs.SetString("NOT FIRST PLATFORM CHOOSE", string.Empty);
        panelSocialPlatform.SetActive(false);

        inviteFriendsLabelHolder.SetActive(false);

        friendsInGameGrid.transform.parent.gameObject.SetActive(true);
        friendsNotInGameGrid.transform.parent.gameObject.SetActive(false);

       _DestroyOldFriendList();

       _isAlreadyLoadedAppFriends = false;
       _Initialize();
    }

    /// <summary>
    /// DestroyImmediate removes the rows at once, so a rebuild in the same frame does not see the
    /// old ones.
    /// </summary>
    private void _DestroyOldFriendList()
    {
        FriendsListItemComponent[] itemsNotInGame = friendsNotInGameGrid.GetComponentsInChildren<FriendsListItemComponent>();

        foreach(FriendsListItemComponent itemNotInGame in itemsNotInGame)
        {
            GameObject.DestroyImmediate(itemNotInGame.gameObject);
        }

        FriendsListItemComponent[] itemsInGame = friendsInGameGrid.GetComponentsInChildren<FriendsListItemComponent>();

        foreach(FriendsListItemComponent item in itemsInGame)
        {
            GameObject.DestroyImmediate(item.gameObject);
        }
    }
}
