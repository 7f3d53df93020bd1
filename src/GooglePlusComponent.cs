/*
 * Connects the game's social layer to Google sign-in through SoomlaProfile and reports every
 * outcome as a named event dispatched from this component. Login fires a prepare event and starts
 * a 20-second timer. It then either copies the stored profile at once or waits for SoomlaProfile's
 * login callback, and that callback stops the timer and reports success or error. If nothing
 * arrives in time, the timer dispatches the Google+ login failure event. Friend loading and avatar
 * loading are also asynchronous and finish with their own events.
 */
using System.Collections;
using System.Collections.Generic;
using Norveren.Event;
using Norveren.Social;
using Soomla.Profile;
using UnityEngine;

public class GooglePlusComponent : SocialComponent
{
	public const float MAX_TIME_AUTHENTICATE = 20f;
	public const string DEFAULT_AVATAR_LINK = "https://lh3.googleusercontent.com/-KEWkN0uMKOc/AAAAAAAAAAI/AAAAAAAAAAA/FisS_qJButw/s46-c-k-no/photo.jpg";

	UserProfile _userProfile;

	public GooglePlusComponent()
	{

	}

	/// <summary>
	/// Static, so every instance shares the flag; once any instance runs Init, IsInit stays true
	/// for all of them.
	/// </summary>
	private static bool _isInitApi = false;

	/// <summary>
	/// Both branches fire the init-complete event, so listeners get it on every call, not only the
	/// first.
	/// </summary>
	public override void Init()
	{
		if (!_isInitApi)
		{
			_isInitApi = true;

			OnApiInitComplete();
		}
		else
		{
			OnApiInitComplete();
		}
	}

	public override bool IsInit()
	{
		return _isInitApi;
	}

	protected void OnApiInitComplete()
	{
		this._FireEvent(SocialComponent.EVENT_ON_API_INIT_COMPLETE);
	}

	public override bool IsLogin()
	{
		return SoomlaProfile.IsLoggedIn(Provider.GOOGLE);
	}

	/// <summary>
	/// The timeout is armed before anything else, and both the already-logged-in path and
	/// OnApiLogin cancel it; the scope argument is not used.
	/// </summary>
	public override void Login(string scope = "")
	{
		Debug.Log("GooglePlusComponent::Login");

		this._ListenAuthenticateProcess();

		// Removes handlers left by an earlier attempt so the subscriptions below are not added a
		// second time.
		this._ClearEvents();
		string eventType = SocialComponent.EVENT_ON_API_PREPARE_LOGIN;
		_FireEvent(eventType);

		if (SoomlaProfile.IsLoggedIn(Provider.GOOGLE))
		{
			this._ClearEvents();

			this._RemoveListenAuthenticateProcess();

			Debug.Log("GooglePlusComponent::Login[ALREADY LOGIN]");

			// Each value is read from SoomlaProfile's stored profile; UserToken and UserId both
			// get the ProfileId, and UserName is first and last name joined by one space.
			this.UserToken = SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).ProfileId;
			this.UserId = SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).ProfileId;
			string fullName = SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).FirstName + " " + SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).LastName;
			this.UserName = fullName;
			this.UserAvatarLink = SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).AvatarLink;
			eventType = SocialComponent.EVENT_ON_API_LOGIN_SUCCESS;

			this._FireEvent(eventType);
		}
		else
		{
			// A failed login only logs; the failure event then comes from the timeout set above.
			ProfileEvents.OnLoginFailed += this.OnLoginFail;
			ProfileEvents.OnLoginFinished += OnApiLogin;

			SoomlaProfile.Login(Provider.GOOGLE, string.Empty, null);
		}
	}

	private void _ClearEvents()
	{
		// Assigns null instead of removing single handlers, which drops every subscriber to these
		// two events, including any added outside this class.
		if (ProfileEvents.OnLoginFailed != null)
			ProfileEvents.OnLoginFailed = null;

		if (ProfileEvents.OnLoginFinished != null)
			ProfileEvents.OnLoginFinished = null;
	}

	void _ListenAuthenticateProcess()
	{
		// Invoke finds the method by its name string, so renaming _HandlerFailAuthenticate stops
		// the timeout without any error.
		this.Invoke("_HandlerFailAuthenticate", MAX_TIME_AUTHENTICATE);
	}

	void _RemoveListenAuthenticateProcess()
	{
		this.CancelInvoke("_HandlerFailAuthenticate");
	}

	void _HandlerFailAuthenticate()
	{
		this._ClearEvents();

		// The event is sent with an empty GameEvent, unlike _FireEvent, which passes this
		// component as the sender.
		this.Dispatch(SocialComponent.EVENT_ON_FAIL_LOGIN_GOOGLE_PLUS, new GameEvent());
	}

	public override void Logout()
	{
		SoomlaProfile.Logout(Provider.GOOGLE);
	}

	void OnLoginFail(Provider arg1, string arg2, bool b, string arg4)
	{
		UnityEngine.Debug.Log("LoginFail: " + arg2 + " : " + arg4);
	}

	/// <summary>
	/// Success is judged by asking SoomlaProfile again rather than by the callback arguments; if
	/// that check fails, the error event is fired.
	/// </summary>
	void OnApiLogin(UserProfile userProfile, bool b, string arg3)
	{
		Debug.Log("GooglePlusComponent::OnApiLogin");

		this._ClearEvents();

		this._RemoveListenAuthenticateProcess();

		string eventType = SocialComponent.EVENT_ON_API_LOGIN_ERROR;

		if (SoomlaProfile.IsLoggedIn(Provider.GOOGLE))
		{
			Debug.Log("GooglePlusComponent::OnApiLogin [ID] = " + SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).ProfileId);

			this.UserToken = SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).ProfileId;
			Debug.Log("Google [UserToken] = " + SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).ProfileId);

			this.UserId = SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).ProfileId;

			string fullName = SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).FirstName + " " + SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).LastName;
			this.UserName = fullName;

			this.UserAvatarLink = SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).AvatarLink;
			Debug.Log("Google [AVATAR_LINK] = " + SoomlaProfile.GetStoredUserProfile(Provider.GOOGLE).AvatarLink);
			
			eventType = SocialComponent.EVENT_ON_API_LOGIN_SUCCESS;
		}

		this._FireEvent(eventType);
	}

	/// <summary>
	/// The fields and limit arguments are not used. Each handler unsubscribes itself when it runs,
	/// so a later call subscribes again cleanly.
	/// </summary>
	public override void LoadAppFriends(string fields = "id,name", int limit = 100)
	{
		ProfileEvents.OnGetContactsStarted += OnGetContactStarted;
		ProfileEvents.OnGetContactsFinished += this.OnLoadAppFriends;
		SoomlaProfile.GetContacts(Provider.GOOGLE, false, string.Empty);
	}

	void OnGetContactStarted(Provider arg1, bool arg2, string arg3)
	{
		ProfileEvents.OnGetContactsStarted -= OnGetContactStarted;
	}

	protected void OnLoadAppFriends(Provider provider, SocialPageData<UserProfile> listUsers, string payload)
	{
		ProfileEvents.OnGetContactsFinished -= this.OnLoadAppFriends;

		Dictionary<string, Friend> listFriends = new Dictionary<string, Friend>();

		// Builds the dictionary shape that Friend reads. It is keyed by the friend's id, and
		// Dictionary.Add throws ArgumentException if two contacts have the same id.
		foreach (UserProfile userProfile in listUsers.PageData)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("first_name", userProfile.FirstName);
			UnityEngine.Debug.Log("first_name" + userProfile.FirstName);
			dictionary.Add("last_name", userProfile.LastName);
			dictionary.Add("email", userProfile.Email);

			string fullName = userProfile.FirstName + " " + userProfile.LastName;
			dictionary.Add("name", fullName);

			string avatarSrc = userProfile.AvatarLink;
			// A link of exactly 4 characters is replaced by DEFAULT_AVATAR_LINK; any other length
			// is kept as it is.
			if (userProfile.AvatarLink.Length == 4)
			{
				avatarSrc = GooglePlusComponent.DEFAULT_AVATAR_LINK;
			}
			dictionary.Add("avatar_link", avatarSrc);

			dictionary.Add("id", userProfile.ProfileId);
			UnityEngine.Debug.Log("id" + userProfile.ProfileId);

			Friend friend = new Friend(dictionary);
			string key = friend.GetID();

			listFriends.Add(key, friend);
		}

		GameEvent gameEvent = new GameEvent(listFriends);
		this.Dispatch(SocialComponent.EVENT_ON_LOAD_APP_FRIENDS_COMPLETE, gameEvent);
	}

	public override void SendInviteRequest(string invateMessage = "")
	{
		Debug.Log("GooglePlusComponent::SendInviteRequest [Not implement]");
		// Opens an empty mail draft with a fixed subject; the message argument is not used.
		Application.OpenURL("mailto:?subject=BattleBoard&body=");
	}

	/// <summary>
	/// The avatar URL comes from the user's "avatar_link" entry; width and height are ignored.
	/// </summary>
	public override void LoadAvatar(SocialUser user, SocialComponent.CallbackDelegate callback, int? width = null, int? height = null)
	{
		Debug.Log("Google::LoadAvatar");
		string urlAvatar = user.Get("avatar_link");

		Debug.Log("Link = " + user.Get("avatar_link"));

		base.StartCoroutine(this._LoadPictureEnumerator(urlAvatar, callback));
	}

	/// <summary>
	/// Runs as a coroutine: it waits for the download, passes the texture to the callback, and only
	/// then dispatches EVENT_ON_LOAD_PICTURE with an empty event.
	/// </summary>
	IEnumerator _LoadPictureEnumerator(string url, SocialComponent.CallbackDelegate callback)
	{
		WWW www = new WWW(url);
		yield return www;

		Debug.Log("Google::LoadAvatar[callback]");

		callback.Invoke(www.texture);

		string eventType = SocialComponent.EVENT_ON_LOAD_PICTURE;
		GameEvent gameEvent = new GameEvent();
		this.Dispatch(eventType, gameEvent);
	}

	public override void PostToWall(Assets.Libs.NorverenSDK.Social.WallPost obj)
	{
		Debug.Log("GooglePlusComponent::PostToWall [Not implement]");
	}

	void _FireEvent(string eventType)
	{
		GameEvent gameEvent = new GameEvent((IEventDispatcher)this);
		this.Dispatch(eventType, gameEvent);
	}

	/// <summary>
	/// Stops pending avatar downloads so their callbacks do not run after the component is
	/// destroyed.
	/// </summary>
	void OnDestroy()
	{
		this.StopAllCoroutines();
	}
}
