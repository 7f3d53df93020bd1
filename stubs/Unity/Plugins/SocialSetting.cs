// Stand-in helper shared by the sign-in stand-ins (Soomla Profile, Facebook SDK, Unity's Social): reads the account and friends this machine's settings name.
using System;
using System.Collections.Generic;

/// <summary>
/// GAME_SOCIAL_ACCOUNT = "id|name|avatarUrl" is the account that signs in (none: every sign-in
/// is cancelled); GAME_SOCIAL_FRIENDS = "id|name|avatarUrl;id|name|avatarUrl" are its friends.
/// </summary>
internal static class SocialSetting
{
    public const string ACCOUNT = "GAME_SOCIAL_ACCOUNT";
    public const string FRIENDS = "GAME_SOCIAL_FRIENDS";

    internal sealed class User
    {
        public string id;
        public string name;
        public string avatarUrl;
    }

    /// <summary>
    /// The account named by the setting, or null.
    /// </summary>
    public static User Account()
    {
        return Parse(Environment.GetEnvironmentVariable(ACCOUNT));
    }

    public static List<User> Friends()
    {
        List<User> friends = new List<User>();
        string setting = Environment.GetEnvironmentVariable(FRIENDS) ?? string.Empty;
        foreach (string entry in setting.Split(';'))
        {
            User friend = Parse(entry);
            if (friend != null)
            {
                friends.Add(friend);
            }
        }
        return friends;
    }

    /// <summary>
    /// "id|name|avatarUrl"; without an id there is no user.
    /// </summary>
    private static User Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        string[] parts = text.Split('|');
        User user = new User();
        user.id = parts[0].Trim();
        user.name = parts.Length > 1 ? parts[1].Trim() : string.Empty;
        user.avatarUrl = parts.Length > 2 ? parts[2].Trim() : string.Empty;
        return user.id.Length > 0 ? user : null;
    }
}
