/*
 * Keeps one persistent server connection that registers the current cloud user and turns incoming
 * invite messages into an accept-challenge dialog. Start registers OnReceive for EVENT_RECEIVE
 * through OnInit, reads the cloud id and calls Connect. OnConnect then sends a "register" message,
 * and SetCloudId sends another when the id changes. Received JSON goes from OnReceive to
 * OnInviteRequest, which stores a valid invite in _request. Update shows the dialog on the next
 * frame and clears the request, and OnAccept switches to the online board or shows a login error.
 */
using System.Collections.Generic;
using Norveren;
using Norveren.Cloud;
using Norveren.Event;
using Norveren.Network;
using Facebook.MiniJSON;
using UnityEngine;

namespace Game
{
    public class InviteServiceSceneComponent : ServerComponent
    {
        /// <summary>
        /// Dispatched by OnAccept just before the online board scene is loaded.
        /// </summary>
        public const string EVENT_ON_INVITE_ACCEPT = "on_invite_accept";

        /// <summary>
        /// Set by the first Awake. Any later copy of this component destroys its own GameObject.
        /// </summary>
        public static InviteServiceSceneComponent instance;
        /// <summary>
        /// Sent as "id_user" in each registration message. It stays empty until Start or SetCloudId
        /// assigns it.
        /// </summary>
        private string _cloudUserId = string.Empty;

        /// <summary>
        /// The pending invite. Non-null means Update will show the dialog on its next run.
        /// OnInviteRequest writes it and _CleanRequest resets it.
        /// </summary>
        private Dictionary<string, object> _request;


        private void Awake()
        {
            // Uses UnityEngine.Object's bool conversion, which is false for both null and
            // destroyed objects, so a destroyed instance can be replaced.
            if (instance)
            {
                DestroyImmediate(gameObject);
                return;
            }

            // This class is persistent across scenes
            DontDestroyOnLoad(gameObject);
            instance = this;
        }

        public void Start()
        {
            // OnInit adds the OnReceive listener before Connect is called.
            OnInit();
            OnStart();

            _cloudUserId = GameUser.GetInstanse().GetCloudId();
            Debug.Log("_cloudUserId " + _cloudUserId);

            // Registration is not sent here. OnConnect sends it once the connection reports in.
            Connect();
        }

        /// <summary>
        /// Replaces the id and sends a registration at once, without waiting for OnConnect.
        /// </summary>
        public void SetCloudId(string cloudId)
        {
            _cloudUserId = cloudId;
            Debug.Log("_cloudUserId " + _cloudUserId);

            _SendRegistryRequest();
        }

        public override void OnInit()
        {
            base.OnInit();

            AddListener(EVENT_RECEIVE, OnReceive);
        }

        /// <summary>
        /// Only the receive path stores invites. Dialog creation happens here, once per stored
        /// request.
        /// </summary>
        protected void Update()
        {
            if (_HasRequestForProcessing())
            {
                Debug.Log("_HasRequestForProcessing::request = " + _request);
                _OnInviteHandle();
            }
        }

        /// <summary>
        /// Passes the whole request dictionary to the dialog's InviteDialogSceneComponent. It then
        /// clears _request so the same invite is not shown again on the next frame.
        /// </summary>
        private void _OnInviteHandle()
        {
            Debug.Log("InviteServiceSceneComponent::_OnInviteHandle");

            Game.UI.Dialog dialog = Game.UI.Dialog.CreateInstance("InviteFriends");
            dialog.GetComponent<InviteDialogSceneComponent>().Init(_request);

            // "name" is known to be present from _IsValideInviteRequest. The cast expects its
            // value to be a string.
            string text = World.GetLang("Would you like to accept challenge from {0}?", (string)_request["name"]);
            dialog.SetText(text);
            dialog.ShowDialogWithScaling();

            _CleanRequest();
        }

        /// <summary>
        /// Reads "id_social_friend" and "name" from parameters; _IsValideInviteRequest does not
        /// check "id_social_friend". On the "Native" platform it only shows the login error.
        /// </summary>
        public void OnAccept(Dictionary<string, object> parameters)
        {
            if (World.GetSocialPlatform() == "Native")
            {
                SceneController controller = (SceneController) Norveren.SceneController.GetInstance();

                string message = World.GetLang("Please, log in the Social Account with Battle Board to play with your friends");
                controller.ShowError(message);

                return;
            }

            Debug.Log("PARAMS = " + Json.Serialize(parameters));
            Debug.Log("InviteServiceSceneComponent::OnAccept");

            World.SetEnabledSocialMode((string)parameters["id_social_friend"], (string)parameters["name"]);
            // Listeners run before LoadScene is called.
            Dispatch(EVENT_ON_INVITE_ACCEPT, new GameEvent());
            ((SceneController) Norveren.SceneController.GetInstance()).LoadScene("OnlinePlayboard");
        }


        public void OnRegisterRequest(Dictionary<string, object> parameters)
        {
        }

        /// <summary>
        /// A second valid invite that arrives before Update runs overwrites the first. For example,
        /// two invites received in one frame show only the later one.
        /// </summary>
        public void OnInviteRequest(Dictionary<string, object> parameters)
        {
            Debug.Log("InviteServiceSceneComponent::OnInviteRequest");

            if (!_IsValideInviteRequest(parameters))
                return;
            _request = parameters;
        }


        private bool _HasRequestForProcessing()
        {
            return _request != null;
        }

        /// <summary>
        /// Очистка Request - иначе он будет вызывать срабатывания много раз
        /// </summary>
        private void _CleanRequest()
        {
            _request = null;
        }

        #region Callback

        public void OnReceive(GameEvent evt)
        {
            // evt.Target must render as a JSON object. A top-level JSON array would fail the cast
            // to Dictionary.
            string request = evt.Target.ToString();
            Dictionary<string, object> parameters = (Dictionary<string, object>) Json.Deserialize(request);
            // Only the presence of "type" is checked, never its value. OnInviteRequest then also
            // requires "to", "from" and "name".
            if (!parameters.ContainsKey("type"))
            {
                Debug.Log("InviteServiceSceneComponent::OnReceive [Not found 'type' in request]");
                return;
            }


            OnInviteRequest(parameters);
        }


        #endregion

        #region Events

        /// <summary>
        /// Checks the three keys in order, logs the first one missing and returns false. Values are
        /// not inspected.
        /// </summary>
        private bool _IsValideInviteRequest(Dictionary<string, object> parameters)
        {
            if (!parameters.ContainsKey("to"))
            {
                Debug.Log("InviteServiceSceneComponent::_IsValideRequest [Not found 'to' in request]");
                return false;
            }

            if (!parameters.ContainsKey("from"))
            {
                Debug.Log("InviteServiceSceneComponent::_IsValideRequest [Not found 'from' in request]");
                return false;
            }

            if (!parameters.ContainsKey("name"))
            {
                Debug.Log("InviteServiceSceneComponent::_IsValideRequest [Not found 'name' in request]");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Отправка регистрационного запроса на сервер
        /// </summary>
        private void _SendRegistryRequest()
        {
            string appId = App.GetInstance().GetAppId();
            string appSecret = App.GetInstance().GetAppSecret();

            // The signature is the MD5 hash of the app id followed directly by the app secret. For
            // example, id "12" and secret "ab" hash the text "12ab".
            string phrase = string.Concat(appId, appSecret);
            string sig = App.GetInstance().GetApiClient().GetMd5Hash(phrase);

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("id_app", appId);
            parameters.Add("sig", sig);
            parameters.Add("id_user", _cloudUserId);
            parameters.Add("type", "register");

            // Sent through the inherited SendMessage overload that takes a dictionary.
            SendMessage(parameters);
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Runs on every connect, so each reconnection registers the user again.
        /// </summary>
        public override void OnConnect(GameEvent evt)
        {
            _SendRegistryRequest();
        }

        #endregion
    }
}
