// Stand-in of the Facebook Unity SDK: FB signs in the account this machine's settings name, plus the plain types the copied SDK files in src/Facebook need.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// A Facebook implementation for one platform.
    /// </summary>
    public interface IFacebook
    {
    }

    /// <summary>
    /// The component that holds the platform's Facebook implementation.
    /// </summary>
    public abstract class FacebookGameObject : MonoBehaviour
    {
        public IFacebook Facebook { get; set; }
    }

    /// <summary>
    /// The SDK's entry point, against this machine's settings instead of Facebook: the account
    /// that GAME_SOCIAL_ACCOUNT names logs in (without it the login is cancelled) and the friends
    /// GAME_SOCIAL_FRIENDS names are its friends. Results are dictionaries given to the callback on
    /// the next frame: "cancelled" or "error" keys when it failed.
    /// </summary>
    public static class FB
    {
        private static bool _isInitialized;
        private static string _userId;

        public static bool IsInitialized
        {
            get { return _isInitialized; }
        }

        public static bool IsLoggedIn
        {
            get { return _userId != null; }
        }

        public static void Init(Action onInitComplete)
        {
            _isInitialized = true;
            PluginCallbacks.NextFrame(() =>
            {
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        /// <summary>
        /// Answers "access_token" and "user_id", or "cancelled" when no account is set.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<IDictionary<string, object>> callback)
        {
            SocialSetting.User account = SocialSetting.Account();
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (account == null)
            {
                result["cancelled"] = true;
            }
            else
            {
                result[LoginResult.AccessTokenKey] = "token-" + account.id;
                result[LoginResult.UserIdKey] = account.id;
            }

            PluginCallbacks.NextFrame(() =>
            {
                _userId = account != null ? account.id : _userId;
                Answer(callback, result);
            });
        }

        public static void LogOut()
        {
            _userId = null;
        }

        /// <summary>
        /// "me?..." answers the account's "id", "name" and "picture" (its avatar link);
        /// "me/friends?..." answers "data", a list of such entries for the friends.
        /// </summary>
        public static void API(string query, Action<IDictionary<string, object>> callback)
        {
            string path = (query ?? string.Empty).Split('?')[0].Trim('/');
            Dictionary<string, object> result = new Dictionary<string, object>();
            SocialSetting.User account = SocialSetting.Account();

            if (!IsLoggedIn || account == null || account.id != _userId)
            {
                result["error"] = "not logged in";
            }
            else if (path == "me")
            {
                result = ToEntry(account);
            }
            else if (path == "me/friends")
            {
                List<object> data = new List<object>();
                foreach (SocialSetting.User friend in SocialSetting.Friends())
                {
                    data.Add(ToEntry(friend));
                }
                result["data"] = data;
            }
            else
            {
                result["error"] = "unknown path " + path;
            }

            PluginCallbacks.NextFrame(() => Answer(callback, result));
        }

        /// <summary>
        /// There is nobody to send a request to.
        /// </summary>
        public static void AppRequest(string message)
        {
        }

        /// <summary>
        /// Posts to the wall of the account logged in: answers the post's "id", or "error" when
        /// that account is not the one the setting names (any more).
        /// </summary>
        public static void ShareLink(string link, string name, string description, string picture, Action<IDictionary<string, object>> callback)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            SocialSetting.User account = SocialSetting.Account();
            if (!IsLoggedIn || account == null || account.id != _userId)
            {
                result["error"] = "not logged in";
            }
            else
            {
                result["id"] = _userId + "_" + link;
            }
            PluginCallbacks.NextFrame(() => Answer(callback, result));
        }

        private static Dictionary<string, object> ToEntry(SocialSetting.User user)
        {
            Dictionary<string, object> entry = new Dictionary<string, object>();
            entry["id"] = user.id;
            entry["name"] = user.name;
            entry["picture"] = user.avatarUrl;
            return entry;
        }

        private static void Answer(Action<IDictionary<string, object>> callback, Dictionary<string, object> result)
        {
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Base of the loaders that pick a platform's Facebook component.
        /// </summary>
        public abstract class CompiledFacebookLoader : MonoBehaviour
        {
            protected abstract FacebookGameObject FBGameObject { get; }
        }
    }

    /// <summary>
    /// Finds the SDK's components on its one kept object.
    /// </summary>
    public static class ComponentFactory
    {
        private const string OBJECT_NAME = "UnityFacebookSDKPlugin";

        private static GameObject _holder;

        public enum IfNotExist
        {
            AddNew
        }

        public static T GetComponent<T>(IfNotExist ifNotExist = IfNotExist.AddNew) where T : MonoBehaviour
        {
            if (_holder == null)
            {
                _holder = new GameObject(OBJECT_NAME);
                UnityEngine.Object.DontDestroyOnLoad(_holder);
            }

            T component = _holder.GetComponent<T>();
            if (component == null)
            {
                component = _holder.AddComponent<T>();
            }
            return component;
        }
    }

    /// <summary>
    /// Keys of a login result.
    /// </summary>
    public class LoginResult
    {
        public const string PermissionsKey = "permissions";
        public const string ExpirationTimestampKey = "expiration_timestamp";
        public const string AccessTokenKey = "access_token";
        public const string UserIdKey = "user_id";
    }

    public static class Utilities
    {
        /// <summary>
        /// Seconds since the Unix epoch.
        /// </summary>
        public static long TotalSeconds(DateTime date)
        {
            return (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}

namespace Facebook.Unity.Canvas
{
    /// <summary>
    /// The web-player Facebook component.
    /// </summary>
    public class CanvasFacebookGameObject : FacebookGameObject
    {
    }

    /// <summary>
    /// The web-player Facebook implementation.
    /// </summary>
    public class CanvasFacebook : IFacebook
    {
    }
}
