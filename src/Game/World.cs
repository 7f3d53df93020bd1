using Norveren.Cloud;
using Norveren.Event;
using Norveren.Social;
using UnityEngine;
using CloudUser = Norveren.Cloud.User.User;

namespace Game
{
    /// <summary>
    /// The game's global state and event hub: texts, races, the social platform and its component,
    /// the friend of a social match, and the start-up that brings up the cloud account and its
    /// storage. Everything is static except the event table and the members that use it.
    ///
    /// Start-up (OnInit, once per run): GameUser is created while the internet state is still
    /// unknown, so it only reads its saved identity; the first internet check follows. Online, the
    /// app connects to the cloud, "on_first_check_internet" (true) is dispatched and GameUser logs
    /// in; each cloud user it reports refreshes the storage between "on_start_updating_storage"
    /// and "on_finish_updating_storage". Offline, or when the cloud does not answer,
    /// "on_first_check_internet" (false) is dispatched and nothing reaches the cloud until the
    /// internet comes back.
    /// </summary>
    public class World : EventDispatcher
    {
        public enum Race
        {
            IRON = 0,
            PAPIRUS = 1,
            KOHR_AH = IRON
        }

        public enum PlayerRace
        {
            Iron = 0,
            Papirus = 1
        }

        public const string EVENT_ON_FIRST_CHECK_INTERNET = "on_first_check_internet";
        public const string EVENT_ON_START_UPDATING_STORAGE = "on_start_updating_storage";
        public const string EVENT_ON_FINISH_UPDATING_STORAGE = "on_finish_updating_storage";
        public const string EVENT_ON_CREATE_SOCIAL_COMPONENT = "on_create_social_component";

        public const string SOCIAL_PLATFORM_NATIVE = "Native";
        public const string SOCIAL_PLATFORM_FACEBOOK = "Facebook";
        public const string SOCIAL_PLATFORM_GOOGLE_PLUS = "GooglePlus";
        public const string SOCIAL_PLATFORM_GAME_CENTER = "GameCenter";

        /// <summary>
        /// Cloud network ids of the platforms; any other platform counts as Native.
        /// </summary>
        public const int NETWORK_ID_NATIVE = 0;
        public const int NETWORK_ID_FACEBOOK = 1;
        public const int NETWORK_ID_GOOGLE_PLUS = 2;
        public const int NETWORK_ID_GAME_CENTER = 3;

        /// <summary>
        /// Seconds the cloud has to accept the app before the game goes on offline.
        /// </summary>
        public const float MAX_TIME_CONNECT_CLOUD = 10f;

        private const string APP_LINK = "http://app.example/store/";
        private const string APP_PICTURE = "http://app.example/images/app.png";

        /// <summary>
        /// The friend of a social match; empty when there is none.
        /// </summary>
        public static string SocialFriendId = string.Empty;
        public static string SocialFriendName = string.Empty;
        public static string SocialFriendAvatarLink = string.Empty;
        public static string FriendCloudId = string.Empty;

        private static World _instance;

        private static bool _isInit;
        private static bool _isFirstCheckInternetDispatched;
        private static bool _isCloudConnecting;
        private static bool _isCloudConnected;

        private static Race? _playerRace;
        private static Race _opponentRace = Race.IRON;

        private static bool _isSocialMode;
        private static bool _isFirstStartMainMenuScene = true;

        private static GameObject _socialObject;
        private static SocialComponent _socialComponent;
        private static string _socialComponentPlatform;

        private GameUser _gameUser;
        private CloudUser _refreshedUser;
        private DailyTaskProgressManager _dailyTaskProgressManager;

        private World()
        {
            _dailyTaskProgressManager = new DailyTaskProgressManager();
            AddListener(DailyTaskProgressManager.EVENT_ON_UPDATE_DAILY_PROGRESS, _OnUpdateDailyProgress);
        }

        public static World GetInstance()
        {
            if (_instance == null)
            {
                _instance = new World();
            }
            return _instance;
        }

        /// <summary>
        /// Called by every scene as it starts; only the first call does anything.
        /// </summary>
        public static void OnInit()
        {
            if (_isInit)
            {
                return;
            }
            _isInit = true;

            World world = GetInstance();
            InternetServiceComponent internetService = InternetServiceComponent.GetInstance();

            world._InitializeGameUser();

            internetService.AddListener(InternetServiceComponent.EVENT_ON_CHECK_COMPLETED, world._OnFirstCheckInternet);
            internetService.AddListener(InternetServiceComponent.EVENT_ON_INTERNET_STATE_CHANGE, world._OnChangeInternetState);
            internetService.CheckInternet();
        }

        #region Texts

        /// <summary>
        /// The texts are written in English in the code, so a key is its own text. With args it is
        /// formatted: GetLang("Play with {0}?", "Ann") gives "Play with Ann?".
        /// </summary>
        public static string GetLang(string key, params object[] args)
        {
            if (args.Length == 0)
            {
                return key;
            }
            return string.Format(key, args);
        }

        #endregion

        #region Races

        /// <summary>
        /// Until a race is set in this run, it is the one saved by the last run (Iron at first).
        /// </summary>
        public static Race GetPlayerRace()
        {
            if (_playerRace == null)
            {
                int race;
                int.TryParse(PlayerPrefs.GetString("playersRace", "0"), out race);
                _playerRace = (Race)race;
            }
            return _playerRace.Value;
        }

        /// <summary>
        /// Saves the race as the scenes read it: "playersRace" is its number ("0", "1"), which
        /// picks the chapter and the magic panel; "playersRaceString" is the name of its hero in the
        /// main menu ("Iron", "Papirus").
        /// </summary>
        public static void SetPlayerRace(Race race)
        {
            _playerRace = race;
            PlayerPrefs.SetString("playersRace", ((int)race).ToString());
            PlayerPrefs.SetString("playersRaceString", race == Race.PAPIRUS ? "Papirus" : "Iron");
            PlayerPrefs.Save();
        }

        public static Race GetOpponentRace()
        {
            return _opponentRace;
        }

        public static void SetOpponentRace(Race race)
        {
            _opponentRace = race;
        }

        #endregion

        #region Device

        public static Settings.Performance GetPerformance()
        {
            return Settings.Performance.HIGH;
        }

        /// <summary>
        /// Keeps the screen on: a match can wait long for the opponent without a touch.
        /// </summary>
        public static void InitializeScreenParameters()
        {
            Screen.sleepTimeout = -1;
        }

        /// <summary>
        /// Creates the analytics object that Norveren.Analitic.Analitic sends through.
        /// </summary>
        public static void InstantiateGoogleAnalitic()
        {
            GoogleAnalyticsV4.getInstance();
        }

        public static void ResetTime()
        {
            Time.timeScale = 1f;
        }

        public static bool IsFirstStartMainMenuScene()
        {
            return _isFirstStartMainMenuScene;
        }

        public static void SetFirstStartMainMenuScene(bool isFirstStart)
        {
            _isFirstStartMainMenuScene = isFirstStart;
        }

        public static string GetAppLink()
        {
            return APP_LINK;
        }

        public static string GetAppPicture()
        {
            return APP_PICTURE;
        }

        #endregion

        #region Social

        public static string GetSocialPlatform()
        {
            return PlayerPrefs.GetString("SocialPlatform", SOCIAL_PLATFORM_NATIVE);
        }

        /// <summary>
        /// The component of the current platform, kept on one object across scenes. A new one is
        /// made when there is none, when it was destroyed, or when the platform has changed (the
        /// old one is destroyed then); "on_create_social_component" announces it.
        /// </summary>
        public static SocialComponent GetSocialComponentInstance()
        {
            string platform = GetSocialPlatform();

            if (_socialComponent != null && _socialComponentPlatform == platform)
            {
                return _socialComponent;
            }

            if (_socialComponent != null)
            {
                Object.Destroy(_socialComponent);
            }

            if (_socialObject == null)
            {
                _socialObject = new GameObject("SocialComponent");
                Object.DontDestroyOnLoad(_socialObject);
            }

            _socialComponent = _AddSocialComponent(platform);
            _socialComponentPlatform = platform;

            GetInstance().Dispatch(EVENT_ON_CREATE_SOCIAL_COMPONENT, new GameEvent(_socialComponent));

            return _socialComponent;
        }

        private static SocialComponent _AddSocialComponent(string platform)
        {
            switch (platform)
            {
                case SOCIAL_PLATFORM_FACEBOOK:
                    return _socialObject.AddComponent<FacebookComponent>();
                case SOCIAL_PLATFORM_GOOGLE_PLUS:
                    return _socialObject.AddComponent<GooglePlusComponent>();
                case SOCIAL_PLATFORM_GAME_CENTER:
                    return _socialObject.AddComponent<GameCenterComponent>();
                default:
                    return _socialObject.AddComponent<NativeComponent>();
            }
        }

        /// <summary>
        /// The cloud network of the current platform, in which the cloud account is found by the
        /// platform's user id.
        /// </summary>
        public int GetNetworkId()
        {
            switch (GetSocialPlatform())
            {
                case SOCIAL_PLATFORM_FACEBOOK:
                    return NETWORK_ID_FACEBOOK;
                case SOCIAL_PLATFORM_GOOGLE_PLUS:
                    return NETWORK_ID_GOOGLE_PLUS;
                case SOCIAL_PLATFORM_GAME_CENTER:
                    return NETWORK_ID_GAME_CENTER;
                default:
                    return NETWORK_ID_NATIVE;
            }
        }

        /// <summary>
        /// A social match is one against the given friend instead of a random opponent.
        /// </summary>
        public static bool IsSocialMode()
        {
            return _isSocialMode;
        }

        public static void SetEnabledSocialMode(string friendId, string friendName)
        {
            _isSocialMode = true;
            SocialFriendId = friendId;
            SocialFriendName = friendName;
        }

        public static void SetDisabledSocialMode()
        {
            _isSocialMode = false;
            SocialFriendId = string.Empty;
            SocialFriendName = string.Empty;
        }

        /// <summary>
        /// The persistent client of the invite server, created on the first call from its prefab,
        /// which holds the server's address.
        /// </summary>
        public InviteServiceSceneComponent GetInviteServiceInstance()
        {
            if (InviteServiceSceneComponent.instance != null)
            {
                return InviteServiceSceneComponent.instance;
            }

            GameObject inviteService = (GameObject)Object.Instantiate(Resources.Load("Prefabs/InviteService"));
            return inviteService.GetComponent<InviteServiceSceneComponent>();
        }

        #endregion

        #region Start-up

        /// <summary>
        /// With the internet already known to be up, GameUser would call the cloud from its
        /// constructor before the app is connected, so it is then created once the app is.
        /// </summary>
        private void _InitializeGameUser()
        {
            if (InternetServiceComponent.GetInstance().IsInternetEnabled())
            {
                return;
            }
            _ListenGameUser();
        }

        private void _ListenGameUser()
        {
            _gameUser = GameUser.GetInstanse();
            _gameUser.AddListener(GameUser.EVENT_ON_CLOUD_USER_INIT, _OnCloudUserInit);
            _gameUser.AddListener(GameUser.EVENT_ON_CLOUD_USER_REGISTER, _OnCloudUserInit);
        }

        private void _OnFirstCheckInternet(GameEvent evt)
        {
            InternetServiceComponent.GetInstance().RemoveListener(InternetServiceComponent.EVENT_ON_CHECK_COMPLETED, _OnFirstCheckInternet);

            if (!(bool)evt.Target)
            {
                _DispatchFirstCheckInternet(false);
                return;
            }

            _ConnectCloud();
        }

        /// <summary>
        /// When the internet comes back after an offline start, the cloud is connected then.
        /// </summary>
        private void _OnChangeInternetState(GameEvent evt)
        {
            if (!(bool)evt.Target || _isCloudConnected || _isCloudConnecting)
            {
                return;
            }
            _ConnectCloud();
        }

        /// <summary>
        /// App reports an auth error or a failed request with EVENT_ON_FAIL_CONNECT; a request that
        /// never ends reports nothing, hence the time limit.
        /// </summary>
        private void _ConnectCloud()
        {
            _isCloudConnecting = true;

            App app = App.Connect(_OnConnectCloud);
            app.RemoveListener(App.EVENT_ON_FAIL_CONNECT, _OnFailConnectCloud);
            app.AddListener(App.EVENT_ON_FAIL_CONNECT, _OnFailConnectCloud);

            Tantrum.Timer.InvokeTimeout(_OnConnectCloudTimeout, MAX_TIME_CONNECT_CLOUD);
        }

        private void _OnConnectCloud(object obj)
        {
            Tantrum.Timer.CancelInvoke(_OnConnectCloudTimeout);

            if (_isCloudConnected)
            {
                return;
            }
            _isCloudConnecting = false;
            _isCloudConnected = true;

            _DispatchFirstCheckInternet(true);

            // The push service starts with the cloud: it registers this device for each cloud
            // user GameUser reports and hands push invites (the one the app was started with
            // first) to the invite service.
            PushMessagesService.GetInstance();

            if (_gameUser == null)
            {
                _ListenGameUser();
                return;
            }
            _gameUser.Relogin();
        }

        private void _OnFailConnectCloud(GameEvent evt)
        {
            Tantrum.Timer.CancelInvoke(_OnConnectCloudTimeout);

            _isCloudConnecting = false;
            _isCloudConnected = false;

            _DispatchFirstCheckInternet(false);
        }

        private void _OnConnectCloudTimeout()
        {
            Debug.Log("World::_OnConnectCloudTimeout [Cloud does not answer]");
            _OnFailConnectCloud(new GameEvent());
        }

        private void _DispatchFirstCheckInternet(bool isOnline)
        {
            if (_isFirstCheckInternetDispatched)
            {
                return;
            }
            _isFirstCheckInternetDispatched = true;

            Dispatch(EVENT_ON_FIRST_CHECK_INTERNET, new GameEvent(isOnline));
        }

        /// <summary>
        /// A sign-up reports the same user as registered and then as initialized; its storage is
        /// refreshed once. The invite server learns the user's id.
        /// </summary>
        private void _OnCloudUserInit(GameEvent evt)
        {
            CloudUser user = (CloudUser)evt.Target;

            if (user == _refreshedUser)
            {
                return;
            }
            _refreshedUser = user;

            Dispatch(EVENT_ON_START_UPDATING_STORAGE, new GameEvent(user));
            UserStorageComponent.GetInstance().Refresh(user);

            _RegisterInInviteService(user);
        }

        /// <summary>
        /// A new service registers itself as it starts; a running one is told the new id.
        /// </summary>
        private void _RegisterInInviteService(CloudUser user)
        {
            if (InviteServiceSceneComponent.instance == null)
            {
                GetInviteServiceInstance();
                return;
            }
            InviteServiceSceneComponent.instance.SetCloudId(user.GetId());
        }

        /// <summary>
        /// Called by UserStorageComponent each time the storage matches the cloud.
        /// </summary>
        public void OnSynkhronizeStorage(GameEvent evt)
        {
            Dispatch(EVENT_ON_FINISH_UPDATING_STORAGE, evt);
        }

        private void _OnUpdateDailyProgress(GameEvent evt)
        {
            _dailyTaskProgressManager.UpdateProgress((int)evt.Target);
        }

        #endregion
    }
}
