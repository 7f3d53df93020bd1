// Part of the stand-in of the Unity engine: Social (GameCenter), signed in from GAME_SOCIAL_ACCOUNT ("id|name|avatarUrl") with the friends GAME_SOCIAL_FRIENDS names.
using System;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static LocalUser user;

        public static ILocalUser localUser
        {
            get { return user ?? (user = new LocalUser(Environment.GetEnvironmentVariable("GAME_SOCIAL_ACCOUNT"))); }
        }

        /// <summary>
        /// This stub always hands back an empty array, unlike Unity, which loads the achievements
        /// from the social platform.
        /// </summary>
        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(new IAchievement[0]);
        }

        /// <summary>
        /// Nothing is stored here: the ID and the progress are ignored, and the callback gets only
        /// whether the user is signed in.
        /// </summary>
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(localUser.authenticated);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            callback?.Invoke(localUser.authenticated);
        }

        /// <summary>
        /// Shows nothing in this stub, unlike Unity, which opens the platform's achievements view.
        /// </summary>
        public static void ShowAchievementsUI()
        {
        }

        public static void ShowLeaderboardUI()
        {
        }

        internal static void Reset()
        {
            user = null;
        }

        // The account the setting names, signed in by Authenticate (on the next frame); without the setting, nobody.
        // Its friends are the ones GAME_SOCIAL_FRIENDS names.
        private sealed class LocalUser : ILocalUser
        {
            private readonly bool _known;

            internal LocalUser(string setting)
            {
                string[] parts = (setting ?? "").Split('|');
                _known = parts[0].Length > 0;
                id = parts[0];
                userName = parts.Length > 1 ? parts[1] : "";
            }

            public string id { get; }

            public string userName { get; }

            public Texture2D image
            {
                get { return null; }
            }

            public bool authenticated { get; private set; }

            public IUserProfile[] friends
            {
                get { return authenticated ? SocialSetting.Friends().Select(f => (IUserProfile)new Friend(f.id, f.name)).ToArray() : new IUserProfile[0]; }
            }

            public void Authenticate(Action<bool> callback)
            {
                PluginCallbacks.NextFrame(() =>
                {
                    authenticated = _known;
                    callback?.Invoke(authenticated);
                });
            }

            public void LoadFriends(Action<bool> callback)
            {
                callback?.Invoke(authenticated);
            }
        }

        private sealed class Friend : IUserProfile
        {
            internal Friend(string id, string userName)
            {
                this.id = id;
                this.userName = userName;
            }

            public string id { get; }

            public string userName { get; }

            public Texture2D image
            {
                get { return null; }
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }

        string userName { get; }

        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }

        IUserProfile[] friends { get; }

        void Authenticate(Action<bool> callback);

        void LoadFriends(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; }

        bool completed { get; }

        double percentCompleted { get; }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
        }

        /// <summary>
        /// Calls back with true without resetting anything in this stub.
        /// </summary>
        public static void ResetAllAchievements(Action<bool> callback)
        {
            callback?.Invoke(true);
        }
    }
}
