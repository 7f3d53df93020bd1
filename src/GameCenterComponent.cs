/*
 * Implements the social component on Apple Game Center through Unity's Social API, reporting
 * results to listeners as dispatched events. Login starts a 20-second fallback timer and calls
 * Authenticate; the authentication callback cancels the timer and fills UserId and UserName, while
 * a timer that fires first dispatches a failed login. Achievements are cached in a field refreshed
 * by Social.LoadAchievements after successful progress reports or a reset, and progress updates
 * read that cache to add to current completion and to skip achievements already complete. Friend
 * loading, score reporting and the built-in UIs go ahead only on platform success or with an
 * authenticated user.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using System.Collections.Generic;
using Norveren;
using Norveren.Event;
using Norveren.Social;
using Assets.Libs.NorverenSDK.Social;

public class GameCenterComponent : SocialComponent
{
    /// <summary>
    /// Seconds Login waits for the authentication callback before dispatching EVENT_ON_FAIL_LOGIN.
    /// </summary>
    public const float MAX_TIME_AUTHENTICATE = 20.0f;

    /// <summary>
    /// Cache of the last loaded achievements; null before the first load, after an empty load, or
    /// after clearing.
    /// </summary>
    private IAchievement[] achievements;

    public GameCenterComponent ()
    {
    }

    public override bool IsInit()
    {
        return true;
    }

    public override bool  IsLogin()
    {
        return _IsUserAutenticated();
    }

    public override void Login(string scope = "")
    {
        _ListenAuthenticateProcess();
        Social.localUser.Authenticate(_ProcessAuthenticationSuccess);
    }

    //Set a timer for 20 seconds for the user to complete authentication
    private void _ListenAuthenticateProcess()
    {
        // The timer is found by method name, so renaming _HandlerFailAuthenticate stops it from
        // firing.
        Invoke("_HandlerFailAuthenticate", MAX_TIME_AUTHENTICATE);
    }

    private void _RemoveListenAuthenticateProcess()
    {
        CancelInvoke("_HandlerFailAuthenticate");
    }

    /// <summary>
    /// Fires only if the authentication callback has not cancelled it in time; a callback arriving
    /// later still runs, so a success event can follow this failure event.
    /// </summary>
    private void _HandlerFailAuthenticate()
    {
        Dispatch(EVENT_ON_FAIL_LOGIN, new GameEvent());
    }

    public override void LoadAppFriends(string fields="id,name", int limit = 100)
    {
        Dictionary<string, Friend> containerFriends = new Dictionary<string, Friend>();

        // The container is filled and dispatched only on success; on failure no event is sent at
        // all.
        Social.localUser.LoadFriends(success => 
            {
                if (success) {
                    Debug.Log("Loaded " + Social.localUser.friends.Length + " friends");
                    _CreateFriendList(containerFriends);
                    GameEvent eventComplete = new GameEvent(containerFriends);
                    Dispatch(EVENT_ON_LOAD_APP_FRIENDS_COMPLETE, eventComplete);
                }
            });
    }
    
    private void _CreateFriendList(Dictionary<string, Friend> containerFriends)
    {
        foreach (var item in Social.localUser.friends) {
            // The avatar texture is stored under avatar, which LoadAvatar reads back.
            var friend = new Friend(new Dictionary<string, object>(){ {"id",item.id}, {"name",item.userName}, {"avatar", item.image} });
            friend.IsGameFriend = true;
            // Dictionary.Add throws ArgumentException if two friends share an id.
            containerFriends.Add(item.id, friend);
            Debug.Log("GameCenterComponent::_LoadFriends [NAME]=" + item.userName + "[ID]=" + item.id);
        }
    }

    public override void SendInviteRequest(string invateMessage = "")
    {
        Debug.Log("GameCenterComponent::SendInviteRequest [Not implement]");
        // Opens a mail link with no recipient and the message as body, letting the user choose
        // whom to invite.
        Application.OpenURL("mailto:?subject=Invite to BattleBoard&body=" + invateMessage);
    }

    public override void LoadAvatar(SocialUser user, CallbackDelegate callback, int? width=null, int? height=null)
    {
        // Reads the texture stored by _CreateFriendList; the callback runs before
        // EVENT_ON_LOAD_PICTURE is dispatched, and width and height are not used.
        Texture2D avatar = (Texture2D)user.GetObject("avatar");
        callback(avatar);
        string event_type = EVENT_ON_LOAD_PICTURE;
        Dispatch(event_type, new GameEvent());
    }

    public override void PostToWall(WallPost obj)
    {
        Debug.Log("GameCentert::PostToWall [Not implement]");
    }

    private bool _IsUserAutenticated()
    {
        if (Social.localUser.authenticated) {
            return true;
        } else {
            Debug.Log("GameCenterComponent::_IsUserAutenticated [User is non Authenticated]");
            return false;
        }
    }

    //Process the authentication result
    private void _ProcessAuthenticationSuccess (bool success)
    {
        // The fallback timer is cancelled first so it does not also report a failure after this
        // result.
        _RemoveListenAuthenticateProcess();
        if (success) {
            // User fields are set before the events so listeners can read them, and init-complete
            // is dispatched before login-success.
            UserId = Social.localUser.id;
            UserName = Social.localUser.userName;
            Debug.Log("GameCenterComponent::_IsProcessAuthenticationSuccess [User Authenticated, Checking achievements]");
            Dispatch(EVENT_ON_API_INIT_COMPLETE, new GameEvent());
            GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
            Dispatch(EVENT_ON_API_LOGIN_SUCCESS, new GameEvent());
        } else {
            Dispatch(EVENT_ON_FAIL_LOGIN, new GameEvent());
            Debug.Log("GameCenterComponent::_ProcessAuthenticationSuccess [Failed to Authenticate]");
        }
    }

    //Load achievements from GameCenter
    private void _LoadAchievements()
    {
        Social.LoadAchievements (_ProcessLoadedAchievements);
    }

    //Process the loaded achievements
    private void _ProcessLoadedAchievements(IAchievement[] achievements)
    {
        // The cache is cleared before each load, so an empty result leaves it null instead of
        // keeping stale entries.
        _ClearAchievementsList();

        if (achievements.Length > 0) {
            Debug.Log ("GameCenterComponent::ProcessLoadedAchievements [Got " + achievements.Length + " achievements]");
            this.achievements = achievements;
            return;
        }

        Debug.Log ("GameCenterComponent::ProcessLoadedAchievements [No achievements found]");
    }

    //Clear loaded achievements list
    private void _ClearAchievementsList()
    {
        if (achievements != null) {
            achievements = null;
        }
    }

    //Display the standard achievements UI
    public void ShowAchievementUI()
    {
        if (_IsUserAutenticated()) {
            Social.ShowAchievementsUI();
        }
    }
    
    //Display the standard leaderboards UI
    public void ShowLeaderboardUI()
    {
        if (_IsUserAutenticated()) {
            Social.ShowLeaderboardUI();
        }
    }

    //Reset all achievements
    public void ResetAchievements()
    {
        // On success the handler reloads the cache so the cleared completion states are read
        // again.
        GameCenterPlatform.ResetAllAchievements(_ResetAchievementsHandler);
    }

    //Handler for resetting achievements on GameCenter
    private void _ResetAchievementsHandler(bool status)
    {
        if (status) {
            _LoadAchievements();
            Debug.Log("GameCenterComponent::_ResetAchievementsHandler [Achievements successfully resetted]");
            return;
        }

        Debug.Log("GameCenterComponent::_ResetAchievementsHandler [Achievements reset failure]");
    }

    //Report a score to a leaderboard
    public void ReportScore (long score, string leaderBoardID)
    {
        if (_IsUserAutenticated ()) {
            Debug.Log ("GameCenterComponent::ReportScore [Reporting score " + score + " on leaderboard " + leaderBoardID + "]");

            Social.ReportScore(score, leaderBoardID, (bool success) => {
                Debug.Log(success ? "GameCenterComponent::ReportScore [Reported score successfully]" : "GameCenterComponent::ReportScore [Failed to report score]");
            });
        }
    }

    //Update a achievement with an specified percentage to add
    public bool AddAchievementProgress (string achievementID, float percentageToAdd)
    {
        // Reported progress is absolute, so the cached percentage is added in: a cached 40 plus 25
        // reports 65. Without a cached entry, percentageToAdd alone is reported.
        IAchievement achievement = _GetAchievement (achievementID);

        if (achievement != null) {
            return _ReportAchievementProgress(achievementID, (float)achievement.percentCompleted + percentageToAdd);
        }

        return _ReportAchievementProgress(achievementID, percentageToAdd);
    }

    //Gets an achievement object with specified identifier
    private IAchievement _GetAchievement(string achievementID)
    {
        // Returns null when nothing is cached or no id matches exactly.
        if (achievements == null) {
            return null;
        }

        foreach (IAchievement achievement in achievements) {
            if (achievement.id == achievementID) {
                return achievement;
            }
        }

        return null;
    }

    //Report an achievement progress
    private bool _ReportAchievementProgress(string achievementID, float progressCompleted)
    {
        // Returns false without reporting when no user is authenticated, and true without
        // reporting when the cached achievement is already complete.
        if (!_IsUserAutenticated()) {
            return false;
        }

        if (_IsAchievementComplete (achievementID)) {
            return true;
        }

        bool success = true;

        Social.ReportProgress(achievementID, progressCompleted, (bool result) => {
            if (result) {
                success = true;
                // A successful report reloads the cache so later additions start from the new
                // percentage.
                _LoadAchievements();
                Debug.Log("GameCenterComponent::ReportAchievementProgress [Successfully reported progress]");
                return;
            }

            success = false;
            Debug.Log("GameCenterComponent::ReportAchievementProgress [Failed to report progress]");

        });

        return success;
    }

    //Asserts if an achievement is complete
    private bool _IsAchievementComplete(string achievementID)
    {
        // Only cached data is checked, so an achievement absent from the cache counts as not
        // complete.
        if (achievements == null) {
            return false;
        }

        foreach (IAchievement achievement in achievements) {
            if (achievement.id == achievementID && achievement.completed) {
                return true;
            }
        }

        return false;
    }
}
