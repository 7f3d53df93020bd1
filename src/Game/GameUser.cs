/*
 * Keeps the player's account identity and signs it into the cloud service. The singleton's
 * constructor loads a cached user id or falls back to the device identifier, saves it to
 * PlayerPrefs and logs in. A failed login falls back to sign-up. A successful one stores the cloud
 * id and token and raises EVENT_ON_CLOUD_USER_INIT, after a social profile update on non-Native
 * platforms. A later social login replaces the id and repeats the cloud login unless it matches
 * the cached id.
 */
using UnityEngine;
using System;
using Norveren;
using Norveren.Event;
using Norveren.Social;
using Norveren.Cloud;
using Norveren.Cloud.User;

namespace Game
{
    
    public class GameUser:EventDispatcher
    {

        public const string EVENT_ON_CLOUD_USER_INIT = "on_cloud_user_init";
        public const string EVENT_ON_CLOUD_USER_REGISTER = "on_cloud_user_register";
        public const string EVENT_ON_REPEATED_LOGIN = "on_repeated_login";
        public const string EVENT_LOGIN_SOCIAL_PLATFORM = "on_login_social_platform"; 

        private static GameUser _instance;

        private SocialComponent _socialComponent;

        private SocialProfile _socialProfile;

        private Norveren.Cloud.User.User _cloudUser;

        private string _type = string.Empty;
        private string _userId = string.Empty;
        private string _userPassword = string.Empty;


        private string _cloudUserId = string.Empty;
        private string _cloudUserToken = string.Empty;
        private string _cloudNetworkId = string.Empty;

        
        
        /// <summary>
        /// Private, so instances come only from GetInstanse; the constructor already starts the
        /// cloud login.
        /// </summary>
        private GameUser()
        {
           _OnInit();
        }

        /// <summary>
        /// The social-component listener is added only after the constructor has started the first
        /// cloud login.
        /// </summary>
        public static GameUser GetInstanse()
        {
            if (_instance == null) {
               _instance = new GameUser();
               World.GetInstance().AddListener("on_create_social_component",_instance._OnCreateSocialComponent);
               return _instance;
            }
            return _instance;
        }

        private void _OnCreateSocialComponent(GameEvent evt)
        {
            _socialComponent = (SocialComponent)evt.Target;
            _socialComponent.AddListener("api_login_success",_OnSocialLoginSuccess);
        }

        public void Relogin()
        {
            _OnCloudUserInit();
        }

        private void _OnInit()
        {
            _type = _GetCurrentType();
            OnNativeInit();
        }
        /// <summary>
        /// Order matters: cached values are read first, the device identifier is used only if no id
        /// survived, and the values are written back before logging in. The password is set equal
        /// to the id on both paths.
        /// </summary>
        public void OnNativeInit()
        {
            if (_IsCached()) {
              Debug.Log("OnNativeInit [_IsCached] "+_IsCached());
              _OnInitFromCache();
            }
            if (!hasId()) {
               _userId = SystemInfo.deviceUniqueIdentifier;
                _userPassword = SystemInfo.deviceUniqueIdentifier;
                _cloudNetworkId = World.GetInstance().GetNetworkId().ToString();
                Debug.Log("NO HAS:: USER_ID = "+_userId+" networkId = "+_cloudNetworkId);
            }
            _SyncSettings();
            _OnCloudUserInit(); 
        }

        /// <summary>
        /// A null id and an empty id both count as having no id.
        /// </summary>
        public bool hasId()
        {
            return (_userId != null && !_userId.Equals(string.Empty));
        }

        /// <summary>
        /// An empty cached id removes the user, network and cloud user keys, so the
        /// device-identifier path in OnNativeInit takes over.
        /// </summary>
        private void _OnInitFromCache()
        {
            Debug.Log("_OnInitFromCache [USER_ID]= "+PlayerPrefs.GetString("USER_ID"));
            _userId = PlayerPrefs.GetString("USER_ID");
            if (!hasId()) {
                Debug.LogWarning("GameUser::_OnInitFromCache [Empty User ID]");
                PlayerPrefs.DeleteKey("USER_ID");
                PlayerPrefs.DeleteKey("CLOUD_NETWORK_ID");
                PlayerPrefs.DeleteKey("CLOUD_USER_ID");
                return;
            }
            _userPassword = _userId;
            _cloudNetworkId = PlayerPrefs.GetString("CLOUD_NETWORK_ID");
        }

        private bool _IsCached()
        {
            return PlayerPrefs.HasKey("USER_ID");
        }

       

        private void _SyncSettings()
        {
            
            Debug.Log("_SyncSettings [UserId]"+_userId);
            PlayerPrefs.SetString("USER_ID",_userId);
            PlayerPrefs.SetString("USER_PASSWORD",_userPassword);
            PlayerPrefs.SetString("CLOUD_NETWORK_ID",_cloudNetworkId);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Cached cloud values are read only while CLOUD_USER_ID exists. Without internet the
        /// method stops before logging in, and Relogin runs it again later.
        /// </summary>
        private void _OnCloudUserInit()
        {
            if (PlayerPrefs.HasKey("CLOUD_USER_ID")) {
                _cloudUserId  =  PlayerPrefs.GetString("CLOUD_USER_ID");
                _cloudUserToken =  PlayerPrefs.GetString("CLOUD_USER_TOKEN");
                _cloudNetworkId = PlayerPrefs.GetString("CLOUD_NETWORK_ID");

            }
            if (!InternetServiceComponent.GetInstance().IsInternetEnabled()) {
                Debug.Log("GAMEUSER[NO INTERNET]");
                return;
            }
            Debug.Log("GameUser::OnCloud User Init [code]= "+_userId+" networkId ="+_cloudNetworkId);
            Norveren.Cloud.User.User.LogIn(_userId,_userPassword,_cloudNetworkId,_OnCloudUserLoginResponse);
        }


        /// <summary>
        /// A null user means the login failed; this is treated as a new account and answered with a
        /// sign-up that uses the same credentials.
        /// </summary>
        private void _OnCloudUserLoginResponse(object user)
        {
            if (user == null) {
               Norveren.Cloud.User.User.SignUp(_userId,_userPassword,_cloudNetworkId,_OnCloudUserSignupResponse);
               return; 
            }
            Norveren.Cloud.User.User cloudUser = (Norveren.Cloud.User.User)user;
            _cloudUser = cloudUser;
            _cloudUserToken =  cloudUser.GetToken();
            _cloudUserId = cloudUser.GetId();
            _SyncCloudUserSettings();
        }

        /// <summary>
        /// A failed sign-up throws. A successful one raises EVENT_ON_CLOUD_USER_REGISTER before the
        /// settings are saved, and the init event follows after that.
        /// </summary>
        private void _OnCloudUserSignupResponse(object user)
        {
            if (user == null) {
               throw new System.Exception("CloudSignup user error"); 
            }
            Norveren.Cloud.User.User cloudUser = (Norveren.Cloud.User.User)user;
            _cloudUser = cloudUser;
            _cloudUserToken =  cloudUser.GetToken();
            _cloudUserId = cloudUser.GetId();
            GameEvent evt = new GameEvent();
            evt.Target = cloudUser;
            Dispatch(EVENT_ON_CLOUD_USER_REGISTER,evt);
            _SyncCloudUserSettings();
        }

        private void _SyncCloudUserSettings()
        {
            PlayerPrefs.SetString("CLOUD_USER_ID",_cloudUserId);
            PlayerPrefs.SetString("CLOUD_USER_TOKEN",_cloudUserToken);
            PlayerPrefs.SetString("CLOUD_NETWORK_ID",_cloudNetworkId);
            PlayerPrefs.Save();
            // Native skips the profile fetch and raises the init event at once; other platforms
            // raise it from the profile update callback.
            if (World.GetSocialPlatform() == "Native") {
              _OnUpdateSocialProfile();
              return; 
            }
             _UpdateSocialProfile();
        }

        private void _UpdateSocialProfile()
        {
            _socialProfile = new SocialProfile(_cloudUser);
            _socialProfile.Update(_OnUpdateSocialProfile);
        }

        private void _OnUpdateSocialProfile()
        {
            _DispatchCloudUserInit();
        }

        private void _DispatchCloudUserInit()
        {
            GameEvent evt = new GameEvent(_cloudUser);
            Dispatch(EVENT_ON_CLOUD_USER_INIT,evt);
        }

        /// <summary>
        /// USER_TYPE defaults to Native when no value is stored.
        /// </summary>
        private string _GetCurrentType()
        {
            if (PlayerPrefs.HasKey("USER_TYPE")) {
                return PlayerPrefs.GetString("USER_TYPE");
            }
            return "Native";
        }

        /// <summary>
        /// Throws unless a social component has been created and reports a logged-in user.
        /// </summary>
        public void PostToSocialWall(Assets.Libs.NorverenSDK.Social.WallPost wallPost)
        {
            if (_socialComponent == null) {
                throw new System.Exception("Social Component not initialize.");
            }
            if (!_socialComponent.IsLogin()) {
                throw new System.Exception("Social Component user not login.");
            }
            _socialComponent.PostToWall(wallPost);
        }

        /// <summary>
        /// The social user id replaces both the id and the password. A match with the cached
        /// USER_ID is reported as a repeated login and changes nothing else. Otherwise the new id
        /// is saved and CLOUD_USER_ID is deleted, so _OnCloudUserInit skips the old cached cloud
        /// values. It then logs in with the fresh network id, which _SyncCloudUserSettings writes
        /// to PlayerPrefs after a successful login.
        /// </summary>
        private void _OnSocialLoginSuccess(GameEvent evt)
        {   
            _userId = _socialComponent.UserId;
            _userPassword = _socialComponent.UserId; 
            Debug.Log("GameUser::_OnSocialLoginSuccess [userId = "+_userId+"]");
            if (_userId == PlayerPrefs.GetString("USER_ID")) {
                Debug.Log("GameUser::_OnSocialLoginSuccess [REPEATED LOGIN]");
                Dispatch(EVENT_ON_REPEATED_LOGIN,new GameEvent(this));
                return;
            }
            string type = World.GetSocialPlatform();
            Dispatch(EVENT_LOGIN_SOCIAL_PLATFORM,new GameEvent(type));
            _SyncSettings();
            PlayerPrefs.DeleteKey("CLOUD_USER_ID");
            _cloudNetworkId = World.GetInstance().GetNetworkId().ToString();
            _OnCloudUserInit();  
        }

        

        /// <summary>
        /// These getters return in-memory values; the cloud id and token stay empty until they are
        /// loaded from the cache or from a login.
        /// </summary>
        public string GetId()
        {
          return _userId;
        }
        public string GetPassword()
        {
          return _userPassword;
        }
        public string GetCloudId()
        {
            return _cloudUserId;
        }
        public string GetCloudToken(){
            return _cloudUserToken;
        }
        public string GetNetworkId()
        {
          return _cloudNetworkId;
        }
       
    }
}
