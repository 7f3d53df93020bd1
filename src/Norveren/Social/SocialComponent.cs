using System.Collections.Generic;
using Assets.Libs.NorverenSDK.Social;
using Norveren.Event;
using UnityEngine;

namespace Norveren.Social
{
	/// <summary>
	/// The player's account on a social platform: login, friends, invites, wall posts and avatars.
	/// Results arrive as events (friends as EVENT_ON_LOAD_APP_FRIENDS_COMPLETE with a Dictionary of
	/// id to Friend) and avatars through the callback. A platform overrides what it does
	/// differently; these defaults are the "Native" platform, the device's own account: it logs in
	/// at once with the device id and has no friends, invites, posts or avatars.
	/// </summary>
	public class SocialComponent : SceneComponent
	{
		public const string EVENT_ON_API_INIT_COMPLETE = "api_init_complete";
		public const string EVENT_ON_API_PREPARE_LOGIN = "api_prepare_login";
		public const string EVENT_ON_API_LOGIN_SUCCESS = "api_login_success";
		public const string EVENT_ON_API_LOGIN_ERROR = "api_login_error";
		public const string EVENT_ON_CANCEL_LOGIN = "on_cancel_login";
		public const string EVENT_ON_FAIL_LOGIN = "on_fail_login";
		public const string EVENT_ON_FAIL_LOGIN_GOOGLE_PLUS = "on_fail_login_google_plus";
		public const string EVENT_ON_LOAD_APP_FRIENDS_COMPLETE = "app_friends_complete";
		public const string EVENT_ON_LOAD_PICTURE = "api_load_picture";
		public const string EVENT_ON_POST_TO_WALL_SUCCESS = "api_post_to_wall_success";
		public const string EVENT_ON_POST_TO_WALL_ERROR = "api_post_to_wall_error";
		public const string EVENT_ON_POST_TO_WALL_CLOSE = "api_post_to_wall_close";

		public delegate void CallbackDelegate(object result);

		public string UserId = string.Empty;
		public string UserName = string.Empty;
		public string UserToken = string.Empty;
		public string UserAvatarLink = string.Empty;

		private bool _isLogin;

		public virtual void Init()
		{
			Dispatch(EVENT_ON_API_INIT_COMPLETE, new GameEvent(this));
		}

		public virtual bool IsInit()
		{
			return true;
		}

		public virtual bool IsLogin()
		{
			return _isLogin;
		}

		/// <summary>
		/// UserId is set before the success event.
		/// </summary>
		public virtual void Login(string scope = "")
		{
			Dispatch(EVENT_ON_API_PREPARE_LOGIN, new GameEvent(this));

			UserId = SystemInfo.deviceUniqueIdentifier;
			_isLogin = true;

			Dispatch(EVENT_ON_API_LOGIN_SUCCESS, new GameEvent(this));
		}

		public virtual void Logout()
		{
			_isLogin = false;
		}

		public virtual void LoadAppFriends(string fields = "id,name", int limit = 100)
		{
			Dictionary<string, Friend> friends = new Dictionary<string, Friend>();
			Dispatch(EVENT_ON_LOAD_APP_FRIENDS_COMPLETE, new GameEvent(friends));
		}

		public virtual void SendInviteRequest(string invateMessage = "")
		{
			Debug.Log("SocialComponent::SendInviteRequest [No social platform]");
		}

		public virtual void PostToWall(WallPost post)
		{
			Debug.Log("SocialComponent::PostToWall [No social platform]");
		}

		public virtual void LoadAvatar(SocialUser user, CallbackDelegate callback, int? width = null, int? height = null)
		{
			Debug.Log("SocialComponent::LoadAvatar [No social platform]");
		}
	}
}
