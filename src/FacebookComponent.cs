using System.Collections;
using System.Collections.Generic;
using Assets.Libs.NorverenSDK.Social;
using Facebook.Unity;
using Norveren.Event;
using Norveren.Social;
using UnityEngine;

/// <summary>
/// Facebook as the social platform, through the Facebook SDK. A login the player cancels ends in
/// EVENT_ON_CANCEL_LOGIN; a successful one reads the player's id, name and picture before
/// EVENT_ON_API_LOGIN_SUCCESS. Wall posts end in EventAboutPost, or EVENT_ON_POST_TO_WALL_CLOSE when
/// cancelled.
/// </summary>
public class FacebookComponent : SocialComponent
{
	/// <summary>
	/// Read permissions asked for when Login gets no scope.
	/// </summary>
	public const string DEFAULT_SCOPE = "public_profile,user_friends";

	private string[] _permissions;

	public override void Init()
	{
		if (FB.IsInitialized)
		{
			_OnInitComplete();
			return;
		}

		FB.Init(_OnInitComplete);
	}

	public override bool IsInit()
	{
		return FB.IsInitialized;
	}

	public override bool IsLogin()
	{
		return FB.IsLoggedIn;
	}

	/// <summary>
	/// scope is a comma-separated list of read permissions.
	/// </summary>
	public override void Login(string scope = "")
	{
		Dispatch(EVENT_ON_API_PREPARE_LOGIN, new GameEvent(this));

		if (scope == string.Empty)
		{
			scope = DEFAULT_SCOPE;
		}
		_permissions = scope.Split(',');

		if (FB.IsInitialized)
		{
			_LogIn();
			return;
		}

		FB.Init(_LogIn);
	}

	public override void Logout()
	{
		FB.LogOut();
	}

	/// <summary>
	/// Each friend keeps "id", "name", "avatar_link" and "email" (Facebook gives no e-mail, so it
	/// is empty).
	/// </summary>
	public override void LoadAppFriends(string fields = "id,name", int limit = 100)
	{
		FB.API("me/friends?fields=" + fields + ",picture&limit=" + limit, _OnLoadAppFriends);
	}

	public override void SendInviteRequest(string invateMessage = "")
	{
		FB.AppRequest(invateMessage);
	}

	public override void PostToWall(WallPost post)
	{
		FB.ShareLink(post.Link, post.LinkName, post.LinkDescription, post.Picture, _OnPostToWall);
	}

	public override void LoadAvatar(SocialUser user, CallbackDelegate callback, int? width = null, int? height = null)
	{
		StartCoroutine(_LoadAvatar(user.Get("avatar_link"), callback));
	}

	/// <summary>
	/// Reports the end of a wall post, also for posts made outside the SDK (the web canvas).
	/// </summary>
	public void EventAboutPost(bool success)
	{
		if (success)
		{
			Dispatch(EVENT_ON_POST_TO_WALL_SUCCESS, new GameEvent(this));
			return;
		}

		Dispatch(EVENT_ON_POST_TO_WALL_ERROR, new GameEvent(this));
	}

	private void _OnInitComplete()
	{
		Dispatch(EVENT_ON_API_INIT_COMPLETE, new GameEvent(this));
	}

	private void _LogIn()
	{
		FB.LogInWithReadPermissions(_permissions, _OnLogIn);
	}

	private void _OnLogIn(IDictionary<string, object> result)
	{
		if (result.ContainsKey("cancelled"))
		{
			Debug.Log("FacebookComponent::_OnLogIn [Cancelled]");
			Dispatch(EVENT_ON_CANCEL_LOGIN, new GameEvent(this));
			return;
		}

		if (result.ContainsKey("error"))
		{
			Debug.Log("FacebookComponent::_OnLogIn [Error " + result["error"] + "]");
			Dispatch(EVENT_ON_API_LOGIN_ERROR, new GameEvent(this));
			return;
		}

		UserToken = result["access_token"].ToString();

		FB.API("me?fields=id,name,picture", _OnLoadUser);
	}

	private void _OnLoadUser(IDictionary<string, object> result)
	{
		if (result.ContainsKey("error"))
		{
			Debug.Log("FacebookComponent::_OnLoadUser [Error " + result["error"] + "]");
			Dispatch(EVENT_ON_API_LOGIN_ERROR, new GameEvent(this));
			return;
		}

		UserId = result["id"].ToString();
		UserName = result["name"].ToString();
		UserAvatarLink = result["picture"].ToString();

		Dispatch(EVENT_ON_API_LOGIN_SUCCESS, new GameEvent(this));
	}

	private void _OnLoadAppFriends(IDictionary<string, object> result)
	{
		Dictionary<string, Friend> friends = new Dictionary<string, Friend>();

		foreach (object item in (List<object>)result["data"])
		{
			Dictionary<string, object> data = (Dictionary<string, object>)item;

			Dictionary<string, object> friendData = new Dictionary<string, object>();
			friendData.Add("id", data["id"].ToString());
			friendData.Add("name", data["name"].ToString());
			friendData.Add("avatar_link", data["picture"].ToString());
			friendData.Add("email", string.Empty);

			Friend friend = new Friend(friendData);
			friends[friend.GetID()] = friend;
		}

		Dispatch(EVENT_ON_LOAD_APP_FRIENDS_COMPLETE, new GameEvent(friends));
	}

	private void _OnPostToWall(IDictionary<string, object> result)
	{
		if (result.ContainsKey("cancelled"))
		{
			Dispatch(EVENT_ON_POST_TO_WALL_CLOSE, new GameEvent(this));
			return;
		}

		EventAboutPost(!result.ContainsKey("error"));
	}

	/// <summary>
	/// The callback gets the downloaded Texture2D.
	/// </summary>
	private IEnumerator _LoadAvatar(string url, CallbackDelegate callback)
	{
		WWW www = new WWW(url);
		yield return www;

		callback(www.texture);

		Dispatch(EVENT_ON_LOAD_PICTURE, new GameEvent(this));
	}
}
