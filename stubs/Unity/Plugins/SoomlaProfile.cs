// Stand-in of the Soomla Profile plugin (social sign-in): logs in the account this machine's settings name and lists its friends.
using System;
using System.Collections.Generic;

namespace Soomla.Profile
{
    /// <summary>
    /// A social network.
    /// </summary>
    public sealed class Provider
    {
        public static readonly Provider GOOGLE = new Provider("google");

        private readonly string _name;

        private Provider(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// A user of a social network.
    /// </summary>
    public class UserProfile
    {
        public Provider Provider { get; set; }
        public string ProfileId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string AvatarLink { get; set; }
        public string Email { get; set; }
    }

    /// <summary>
    /// One page of a listing.
    /// </summary>
    public class SocialPageData<T>
    {
        public List<T> PageData { get; set; }
    }

    /// <summary>
    /// The plugin's answers. These are static delegate fields: callers compare them with null and
    /// set them to null.
    /// </summary>
    public static class ProfileEvents
    {
        public static Action<UserProfile, bool, string> OnLoginFinished;
        public static Action<Provider, string, bool, string> OnLoginFailed;
        public static Action<Provider, string> OnLoginCancelled;
        public static Action<Provider, bool, string> OnGetContactsStarted;
        public static Action<Provider, SocialPageData<UserProfile>, string> OnGetContactsFinished;
    }

    /// <summary>
    /// Sign-in against this machine's settings: GAME_SOCIAL_ACCOUNT = "id|name|avatarUrl" is the
    /// account that logs in (without it every login is cancelled), and GAME_SOCIAL_FRIENDS =
    /// "id|name|avatarUrl;id|name|avatarUrl" are its contacts. Answers come on the next frame.
    /// </summary>
    public static class SoomlaProfile
    {
        private static readonly Dictionary<Provider, UserProfile> _loggedIn = new Dictionary<Provider, UserProfile>();

        public static bool IsLoggedIn(Provider provider)
        {
            return _loggedIn.ContainsKey(provider);
        }

        public static UserProfile GetStoredUserProfile(Provider provider)
        {
            UserProfile profile;
            return _loggedIn.TryGetValue(provider, out profile) ? profile : null;
        }

        public static void Login(Provider provider, string payload = "", object reward = null)
        {
            SocialSetting.User account = SocialSetting.Account();

            PluginCallbacks.NextFrame(() =>
            {
                if (account == null)
                {
                    if (ProfileEvents.OnLoginCancelled != null)
                    {
                        ProfileEvents.OnLoginCancelled(provider, payload);
                    }
                    return;
                }

                UserProfile profile = ToProfile(provider, account);
                _loggedIn[provider] = profile;
                if (ProfileEvents.OnLoginFinished != null)
                {
                    ProfileEvents.OnLoginFinished(profile, false, payload);
                }
            });
        }

        public static void Logout(Provider provider)
        {
            _loggedIn.Remove(provider);
        }

        public static void GetContacts(Provider provider, bool fromStart = false, string payload = "")
        {
            List<UserProfile> friends = new List<UserProfile>();
            foreach (SocialSetting.User friend in SocialSetting.Friends())
            {
                friends.Add(ToProfile(provider, friend));
            }

            PluginCallbacks.NextFrame(() =>
            {
                if (ProfileEvents.OnGetContactsStarted != null)
                {
                    ProfileEvents.OnGetContactsStarted(provider, fromStart, payload);
                }

                SocialPageData<UserProfile> page = new SocialPageData<UserProfile>();
                page.PageData = friends;
                if (ProfileEvents.OnGetContactsFinished != null)
                {
                    ProfileEvents.OnGetContactsFinished(provider, page, payload);
                }
            });
        }

        /// <summary>
        /// The name splits into first and last name at its first space.
        /// </summary>
        private static UserProfile ToProfile(Provider provider, SocialSetting.User user)
        {
            int space = user.name.IndexOf(' ');

            UserProfile profile = new UserProfile();
            profile.Provider = provider;
            profile.ProfileId = user.id;
            profile.FirstName = space < 0 ? user.name : user.name.Substring(0, space);
            profile.LastName = space < 0 ? string.Empty : user.name.Substring(space + 1);
            profile.AvatarLink = user.avatarUrl;
            profile.Email = string.Empty;
            return profile;
        }
    }
}
