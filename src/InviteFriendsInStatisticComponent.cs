using UnityEngine;
using System.Collections.Generic;
using Norveren.Event;
using Norveren.Social;
using Norveren.Cloud.User;
using Norveren.Cloud;
using Norveren;

using Game.UI;
using Game;

[RequireComponent(typeof(StatisticComponent))]
public class InviteFriendsInStatisticComponent : SceneComponent
{
    private const string NAME_GOOGLE_PLUS_BUTTON = "GooglePlus";
    private const string NAME_GAMECENTER_BUTTON = "GameCenter";
    private const string NAME_FACEBOOK_BUTTON = "Facebook";
    private const string RETURN_BUTTON_ACCOUNT_WINDOW = "ReturnButtonAccountWindow";
    private const string EXIT_ACCOUNT_BUTTON = "ExitAccountButton";

    private GameObject _panelSocialPlatform;
	private SocialComponent _socialComponent;
	private Dictionary<string, Friend> _friends;

	public void OnClickLoginButton() 
	{
		_socialComponent = World.GetSocialComponentInstance();
		
		if (_socialComponent is NativeComponent) 
		{
			if (_panelSocialPlatform != null) 
			{
				_panelSocialPlatform.SetActive(true);
				return;
			}

			_CreateSocialPlatformDialog();
		}
		else if (_socialComponent.IsLogin())
		{
			string messageInviteFriends = "Join the challenge and fight with your friends in this exciting contest game";
			messageInviteFriends = World.GetLang(messageInviteFriends);
			_SendInviteRequest(messageInviteFriends);
		}
		else 
		{
			_InitializeSocialComponent();	
		}
	}

	public void OnClickInviteButton() 
	{
		OnClickLoginButton();
	}

	private void _SendInviteRequest( string message ) 
	{
		if (_IsGameCenterAccount()) 
		{
			string errorMessage = "Sorry, there is no opportunity to invite friends, change the account";
			errorMessage = World.GetLang(errorMessage);
			Dialog _dialogErrorNoAvaliableInvite = ( (MainSceneController) Norveren.SceneController.GetInstance() ).ShowError(errorMessage);
			_dialogErrorNoAvaliableInvite.AddListener("on_click_close_dialog", _OnCloseDialogNoAvaliableInviteFriends);

			return;
		}

		_socialComponent.SendInviteRequest( message );
	}

	private void _OnCloseDialogNoAvaliableInviteFriends( GameEvent evt ) 
	{
		if (_panelSocialPlatform != null) 
		{
			_panelSocialPlatform.SetActive(true);
			return;
		}

		_CreateSocialPlatformDialog();
	}

	private bool _IsGameCenterAccount() 
	{
		return World.GetSocialPlatform() == NAME_GAMECENTER_BUTTON;
	}

	private void _CreateSocialPlatformDialog() 
	{
		string _platformName = string.Empty;

		#if UNITY_ANDROID
		_platformName = "AndroidDialog";
		#elif UNITY_IOS
		_platformName = "";
		#endif
		
		var _pathPrefab = "Prefabs/SwitchSocialPlatform" + _platformName;
		_panelSocialPlatform = (GameObject) Instantiate(Resources.Load(_pathPrefab));
		_panelSocialPlatform.transform.localPosition = new Vector3(_panelSocialPlatform.transform.position.x, _panelSocialPlatform.transform.position.y, -2.05f);
		_SettingsPanelSocialPlatform();
	}

	private void _SettingsPanelSocialPlatform() 
	{
		Transform _buttonFacebook = _panelSocialPlatform.transform.FindChild(NAME_FACEBOOK_BUTTON);
		Transform _buttonGooglePlus = _panelSocialPlatform.transform.FindChild(NAME_GOOGLE_PLUS_BUTTON);
		Transform _buttonGameCenter = _panelSocialPlatform.transform.FindChild(NAME_GAMECENTER_BUTTON);
		Transform _buttonReturn = _panelSocialPlatform.transform.FindChild(RETURN_BUTTON_ACCOUNT_WINDOW);
		Transform _buttonExitAccount = _panelSocialPlatform.transform.FindChild(EXIT_ACCOUNT_BUTTON);
		_buttonReturn.gameObject.SetActive(false);

		UIButtonMessage _buttonClickMessageFacebook = _buttonFacebook.gameObject.AddComponent<UIButtonMessage>();
		_buttonClickMessageFacebook.functionName = "OnClickFacebook";
		_buttonClickMessageFacebook.target = gameObject;
		Destroy(_buttonFacebook.GetComponent<SimpleButton>());

		UIButtonMessage _buttonClickMessageGooglePlus = _buttonGooglePlus.gameObject.AddComponent<UIButtonMessage>();
		_buttonClickMessageGooglePlus.functionName = "OnClickGooglePlus";
		_buttonClickMessageGooglePlus.target = gameObject;
		Destroy(_buttonGooglePlus.GetComponent<SimpleButton>());

		UIButtonMessage _buttonClickMessageExitAccount = _buttonExitAccount.gameObject.AddComponent<UIButtonMessage>();
		_buttonClickMessageExitAccount.functionName = "_OnClickExitAccountButton";
		_buttonClickMessageExitAccount.target = gameObject;
		Destroy(_buttonExitAccount.GetComponent<SimpleButton>());
		
		if (_buttonGameCenter != null) 
		{
			UIButtonMessage _buttonClickMessageGameCenter = _buttonGameCenter.gameObject.AddComponent<UIButtonMessage>();
			_buttonClickMessageGameCenter.functionName = "OnClickGameCenter";
			_buttonClickMessageGameCenter.target = gameObject;
			Destroy(_buttonGameCenter.GetComponent<SimpleButton>());
		}
	}

	public void OnClickGooglePlus() 
	{
		GetComponent<StatisticComponent>().EnablePreloader();
		PlayerPrefs.SetString("SocialPlatform", NAME_GOOGLE_PLUS_BUTTON);
		_InitializeSocialComponent();
		_panelSocialPlatform.SetActive(false);
	}

	public void OnClickFacebook() 
	{
		GetComponent<StatisticComponent>().EnablePreloader();
		PlayerPrefs.SetString("SocialPlatform", NAME_FACEBOOK_BUTTON);
		_InitializeSocialComponent();
		_panelSocialPlatform.SetActive(false);
	}

	public void OnClickGameCenter() 
	{
		GetComponent<StatisticComponent>().EnablePreloader();
		Debug.Log("FriendSceneController::OnClickGameCenter");
		PlayerPrefs.SetString("SocialPlatform", NAME_GAMECENTER_BUTTON);
		_InitializeSocialComponent();
		_panelSocialPlatform.SetActive(false);
	}

	private void _InitializeSocialComponent() 
	{
		_socialComponent = World.GetSocialComponentInstance();
		
		_socialComponent.AddListener("api_login_success",OnSocialApiLoginSuccess );
		_socialComponent.AddListener("api_login_error",OnSocialLoginError );
		_socialComponent.AddListener("on_fail_login", _OnFailLogin);
		_socialComponent.AddListener("on_fail_login_google_plus", _OnFailLoginGooglePlus);
		_socialComponent.AddListener("on_user_cancelled_permissions", _OnUserCanceledPermissions);
		_socialComponent.AddListener("on_cancel_login", _OnCancelLogin);
		
		_socialComponent.Login(string.Empty);
	}

	private void _OnUserCanceledPermissions( GameEvent evt ) 
	{
		_HandlerFailLoginToSocialPlatform();
	}

	private void _OnCancelLogin( GameEvent evt ) 
	{
		_HandlerFailLoginToSocialPlatform();
	}

	private void _OnClickExitAccountButton() 
	{
		if (_socialComponent != null) 
		{
			_socialComponent.Logout();
		}

		_panelSocialPlatform.SetActive(false);
		GetComponent<StatisticComponent>().Initialize();
	}

	private void _OnFailLogin( GameEvent evt ) 
	{
		_HandlerFailLoginToSocialPlatform();
	}

	private void OnSocialLoginError(GameEvent someevent) 
	{
		_HandlerFailLoginToSocialPlatform();
	}

	protected void OnSocialApiLoginSuccess(GameEvent evt)
	{
		Debug.Log("ON LOGIN SUCCESS");
		
		_socialComponent.RemoveListener("api_login_success",OnSocialApiLoginSuccess );
		_socialComponent.RemoveListener("app_friends_complete",OnSocialAppFriendsLoad );
		_socialComponent.AddListener("app_friends_complete",OnSocialAppFriendsLoad );
        _socialComponent.LoadAppFriends("id,name", 100);
		
	}

	protected void OnSocialAppFriendsLoad(GameEvent evt)
	{
		_socialComponent.RemoveListener("app_friends_complete", OnSocialAppFriendsLoad);
		_friends = (Dictionary<string, Friend>) evt.Target;
		
		if (World.GetSocialPlatform() != "Native") 
		{
			Search _searching = new Search();
			List<string> _codeIds = new List<string>();
			
			foreach (KeyValuePair<string, Friend> _friendItem in _friends) 
			{
				_codeIds.Add( _friendItem.Key );
			}

			if (_codeIds.Count == 0) 
			{
				_RefreshStatistic();
				return;
			}

			int _networkId = World.GetInstance().GetNetworkId();
			_searching.SearchUser(_networkId, OnSearchUsers, _codeIds );
		}
	}

	private void OnSearchUsers(object obj)
	{
		List<string> _codes = new List<string>();
		List<int> _ids = new List<int>();

		List<Dictionary<string, object>> _users = ( (List<Dictionary<string, object>>) obj );

		foreach (Dictionary<string, object> _userData in _users) 
		{
			Debug.Log("OnSearchUsers" + _userData["code"].ToString());
			_codes.Add( _userData["code"].ToString() );
			_ids.Add( int.Parse(_userData["id"].ToString()) );
		}

		User _user = UserStorageComponent.GetInstance().GetUser();

		_UpdateCloudFriends( _ids, _user );
	}

	private void _UpdateCloudFriends( List<int> idsFriends, User user ) 
	{
		Friends.AddBulk(user, idsFriends, OnUpdateCloudFriends);
	}

	private void OnUpdateCloudFriends( object obj ) 
	{
		_RefreshStatistic();
	}

	private void _RefreshStatistic() 
	{
		Debug.Log("InviteFriendsInStatisticComponent::_RefreshStatistic");
		GetComponent<StatisticComponent>().Initialize();
	}

	private void _OnFailLoginGooglePlus( GameEvent evnt ) 
	{
		_HandlerFailLoginToSocialPlatform();
	}

	private void _HandlerFailLoginToSocialPlatform() 
	{
		DestroyImmediate(_socialComponent);
		PlayerPrefs.SetString("SocialPlatform", "Native");
		World.GetSocialComponentInstance();

		string errorMessage = "Couldn't connect to social network, please try again";
		var dialogError = ( (MainSceneController) Norveren.SceneController.GetInstance() ).ShowError(errorMessage);
		dialogError.AddListener("on_click_close_dialog", _OnCloseDialogFailLogin);
	}

	private void _OnCloseDialogFailLogin(GameEvent evnt) 
	{
		if (_panelSocialPlatform == null) 
		{
			_CreateSocialPlatformDialog();
			return;
		}

		_panelSocialPlatform.SetActive(true);
	}
}
