/*
 * Keeps one connection to the cloud API: Connect authenticates with the configured app id and
 * secret, and on success stores the returned session id in the shared ApiClient so that later Api
 * calls are signed. Api wraps the caller's handler so that a 401 reply saves the request and
 * re-authenticates; after a successful reconnect the saved request is sent again. Unauthorised
 * replies to both auth and Api calls share one static counter, and after three in a row
 * EVENT_ON_FAIL_CONNECT is dispatched instead of another retry. The connection flag and the
 * counter are static and shared process-wide.
 */
using System;
using System.Collections.Generic;

using Norveren.Event;

using UnityEngine;

namespace Norveren.Cloud {
	
	public class App : EventDispatcher{
		public const string STATUS_ERROR_BAD_REQUEST		  = "400";
	    public const string STATUS_ERROR_UNAUTHORIZED		  = "401";
	    public const string STATUS_ERROR_SIGNIN  			  = "402";
		public const string STATUS_ERROR_PERMISSIONS 		  = "403";
	    public const string STATUS_ERROR_NOT_FOUND			  = "404";
		public const string STATUS_ERROR_REQUIRED_FIELDS	  = "419";
		public const string STATUS_ERROR_FIELD_INVALID		  = "420";
	    public const string STATUS_ERROR_SYSTEM_EXCEPTION	  = "500";
		
		public const string EVENT_ON_FAIL_CONNECT = "on_fail_connect_cloud";
		
		private const string ADRESS_AUTORIZE_APP			  = "/auth/";
		/// <summary>
		/// The number of consecutive 401 replies after which retries stop and the failure event is
		/// dispatched.
		/// </summary>
		private const int MAX_COUNT_FAIL_CONNECT = 3;
		private static volatile App _instance;
		
		private readonly string _appId;
		private readonly string _appSecret;
		
		private ApiClient _apiClient;
		private static bool _isConnected = false;
		
		private string _lastBadUrlRequest = string.Empty;
		private Dictionary<string, object> _lastBadParametersRequest = new Dictionary<string, object>();
		
		private ApiClient.HandlerReceive _lastBadOnReceive;
		private ApiClient.HandlerPostReceive _lastBadOnPostReceive;
		
		private ApiClient.HandlerPostReceive _OnConnected;
		
		private App(string appId, string appSecret)
		{
			
			_appId = appId;
			_appSecret = appSecret;
		}
		
		private static readonly object _lock = new object();
		
		/// <summary>
		/// Connect returns once the auth request is queued; _isConnected turns true only later, in
		/// OnReceiveAuth.
		/// </summary>
		public static App Connect(ApiClient.HandlerPostReceive OnConnected = null)
		{
			if(!_IsConnected()){
				lock(_lock)
				{
					if(!_IsConnected()){
						return Auth(NorverenCloudSettings.GetAppId(),NorverenCloudSettings.GetAppSecret(),OnConnected);
					}	
				}
			}
			
			throw new Exception("Already Connected");
		}
		
		private static int _countFailConnect = 0;
		
		private static App Auth(string applicationId, string applicationSecret, ApiClient.HandlerPostReceive OnConnected = null)
		{
			string adressAutorizeApp = ApiClient.SERVER_URL + ADRESS_AUTORIZE_APP;
			
			Dictionary<string, object> queryParameters = new Dictionary<string, object>();
			// A fresh ApiClient has no sid, so the auth query goes out without sig and sid. Only
			// the first call stores this client in the instance; on reconnects the original client
			// is kept, and it is the one that later receives the new sid.
			ApiClient apiClient = new ApiClient(applicationId, applicationSecret);
			
			if (_instance == null) {
				_instance = new App(applicationId,applicationSecret);
				_instance._apiClient = apiClient;
			}
			
			// The key is the MD5 hex of appId + "_" + appSecret, read from the instance.
			string keyHesh = _instance._GetKeyHeshAutorize();
			
			queryParameters.Add("id", applicationId);
			queryParameters.Add("key", keyHesh);
			
			apiClient.Get(adressAutorizeApp,queryParameters,OnReceiveAuth, OnConnected);
			
			if(OnConnected!=null){
				_instance._OnConnected = OnConnected;
				}
			
			return _instance;
		}

		/// <summary>
		/// On success the sid goes into the instance's ApiClient, any request saved after a 401 is
		/// replayed, and OnConnected runs once and is then cleared.
		/// </summary>
		private static void OnReceiveAuth(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnConnected){
			
			if(result.ContainsKey("error")){
				_instance._HandlerErrorAuthResponse(result);
				return;
			}
			
			_isConnected = true;
			
			_instance._apiClient.SetSid((string)result["sid"]);
			_instance._AcceptBadRequestAfterReconnect();
			
			if(OnConnected!=null){
				OnConnected(null);
				_instance._OnConnected = null;
			}
		}
		
		private void _AcceptBadRequestAfterReconnect(){
			if(_IsBadRequestExist()){
				Api(_instance._lastBadUrlRequest, _instance._lastBadParametersRequest, _instance._lastBadOnReceive, _instance._lastBadOnPostReceive);
				_ResetBadApiRequest();
			}	
		}
		
		private bool _IsBadRequestExist(){
			return !string.IsNullOrEmpty(_instance._lastBadUrlRequest);
		}
		
		private static void _ResetBadApiRequest(){			
			_instance._lastBadUrlRequest = string.Empty;
		}
		
		/// <summary>
		/// A 401 counts toward the retry limit; any other code ends the attempt at once, with the
		/// failure event and a reset counter. The code is cast to string, which matches the
		/// synthetic "500" packets that AsynkRequest builds.
		/// </summary>
		private void _HandlerErrorAuthResponse(Dictionary<string, object> result){
			Dictionary<string, object> error = (Dictionary<string, object>)result["error"];
				
			string code = (string)error["code"];
			if(_instance._IsErrorUnAuthorize(code)){
				_instance._HandlerErrorUnAuthorize();	
			} else {
				_instance._ResetCountFailConnectCloud();
				_instance.Dispatch(App.EVENT_ON_FAIL_CONNECT, new GameEvent());
				_OnConnected = null;
			}
		}
		
		/// <summary>
		/// Trace: the first two 401 replies in a row raise the counter to 1 and then 2, and each
		/// time the code clears the connected flag and calls Connect again with the saved callback;
		/// the third reply reaches MAX_COUNT_FAIL_CONNECT and dispatches the failure event instead.
		/// </summary>
		private void _HandlerErrorUnAuthorize(){
			_countFailConnect++;
			if(_instance._IsLimitFailConnectCloud()){
				_instance._ResetCountFailConnectCloud();
				_instance.Dispatch(App.EVENT_ON_FAIL_CONNECT, new GameEvent());
				_OnConnected = null; 
			} else {
				_Reset();
				Connect(_OnConnected);
			}
		}
		
		private bool _IsErrorUnAuthorize(string code){
			return code == STATUS_ERROR_UNAUTHORIZED;
		}
		
		private bool _IsLimitFailConnectCloud(){
			return _countFailConnect == MAX_COUNT_FAIL_CONNECT;
		}
		
		private void _ResetCountFailConnectCloud(){
			_countFailConnect = (int) Vector2.zero.x;
		}
		
		private string _GetKeyHeshAutorize(){
			string appId = _instance.GetAppId();
			string appSecret = _instance.GetAppSecret();
			
			return _instance._apiClient.GetMd5Hash(appId+"_"+appSecret);
		}
		
		private static bool _IsConnected(){
			return _isConnected;
		}
		
		/// <summary>
		/// Requires a completed Connect. Without a handler, the request is sent as is and a 401
		/// reply is not retried. With a handler, the wrapper forwards every non-401 reply and
		/// resets the fail counter; a 401 stores the request and starts re-authentication. Only the
		/// most recently stored request is replayed after reconnecting.
		/// </summary>
		public static void Api(string url, Dictionary<string, object> parameters, ApiClient.HandlerReceive OnReceive = null, ApiClient.HandlerPostReceive OnPostReceive = null)
		{
			if(!_IsConnected()){
				throw new Exception("First of all used method connected");
			}
			
			if(OnReceive == null)
			{
				_instance._apiClient.Get(url,parameters);
				return;
			}
			
			ApiClient.HandlerReceive handlerOnReceive = OnReceive;
			
			OnReceive = null;
			OnReceive += delegate(Dictionary<string, object> result, ApiClient.HandlerPostReceive onPostReceiver) {
				bool mustBeReconnected = false;
				
				if(_instance._IsErrorResult(result)){
					string errorCode = _instance._GetErrorCode(result);
					mustBeReconnected = _instance._IsErrorUnAuthorize(errorCode);
				}
				
				if(!mustBeReconnected)
				{	
					_instance._ResetCountFailConnectCloud();
					handlerOnReceive(result, onPostReceiver);
				}
				else{
					_instance._SaveBadRequest(url, parameters, handlerOnReceive, OnPostReceive);
					_instance._HandlerErrorUnAuthorize();
				}
			};
			
			_instance._apiClient.Get(url, parameters, OnReceive, OnPostReceive);
		}
		
		private string _GetErrorCode(Dictionary<string, object> result){
			Dictionary<string, object> error = (Dictionary<string, object>)result["error"];
				
			string errorCode = error["code"].ToString();
			
			return errorCode;
		}
		
		private bool _IsErrorResult(Dictionary<string, object> result){
			return result.ContainsKey("error");
		}
		
		private void _SaveBadRequest(string url, Dictionary<string, object> parameters, ApiClient.HandlerReceive OnReceive, ApiClient.HandlerPostReceive OnPostReceive){
			_instance._lastBadUrlRequest = url;
			_instance._lastBadParametersRequest = parameters;
			_instance._lastBadOnReceive = OnReceive;
			_instance._lastBadOnPostReceive = OnPostReceive;
		}
		
		private void _Reset(){
			_isConnected = false;
		}
		
		public static App GetInstance()
		{
			if (_instance == null)
			{
				return null;
			}
		
			return _instance;
		}
		
		public string GetAppId(){
			return _appId;
		}
		
		public string GetAppSecret(){
			return _appSecret;
		}
		
		public ApiClient GetApiClient(){
			return _instance._apiClient;
		}
	}
	
	public class AppException
	{
	}
}
