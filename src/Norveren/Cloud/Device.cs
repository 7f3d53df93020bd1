/*
 * Builds request forms for registering and unregistering a device and for sending a push message
 * on behalf of one user, and posts each through App.Api with a private response handler plus the
 * caller's callback. Every handler asks the API client for an error message; if there is one it
 * logs and calls the callback with null, otherwise it passes on the response (for Register, only
 * its "item" entry). The user's id goes into the URL path and its token into the form, so the user
 * must already hold both. The platform is always "android", set by the constructor.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using Norveren.Cloud.User;

namespace Norveren.Cloud {

	public class Device
	{
		private Norveren.Cloud.User.User _user;
		private string _platform = string.Empty;

		public Device ( Norveren.Cloud.User.User user ) {
			_user = user;
			_platform = "android";
		}

		public void Register ( string deviceId,  ApiClient.HandlerPostReceive OnRegisterer, bool unique = false ) 
		{
			var form = new Dictionary<string, object>();

			form.Add("id", deviceId);
			form.Add("token", _user.GetToken ());
			form.Add("platform", _platform);
			// The "unique" key is added, as the string "1", only when requested; otherwise it is
			// left out rather than sent as "0".
			if ( unique ) {
				form.Add("unique", "1");
			}

			string URL = "https://api.cloud.example/user/" + _user.GetId () + "/device/register/";

			App.Api(URL, form, _OnReceiveRegisterer, OnRegisterer);
		}

		private void _OnReceiveRegisterer ( Dictionary<string, object> result, ApiClient.HandlerPostReceive OnRegisterer ) 
		{
			string error = string.Empty;

			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) 
			{
				UnityEngine.Debug.LogError("Error register divice");
				OnRegisterer(null);
				return;
			}
			// The cast throws if a successful response lacks "item" or holds something other than
			// a JSON object there.
			Dictionary<string, object> item = (Dictionary<string, object>)result["item"];
			OnRegisterer(item);
		}

		public void UnRegister (string deviceId, ApiClient.HandlerPostReceive OnUnRegisterer ) {
			var form = new Dictionary<string, object>();

			form.Add("id", deviceId);
			form.Add("token", _user.GetToken ());
			form.Add("platform", _platform);
			
			string URL = "https://api.cloud.example/user/" + _user.GetId () + "/device/unregister/";

			App.Api(URL, form, _OnUnReceiveRegisterer, OnUnRegisterer);	
		}

		private void _OnUnReceiveRegisterer (Dictionary<string, object> result, ApiClient.HandlerPostReceive OnUnRegisterer) 
		{
			string error = string.Empty;
			
			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) {
				UnityEngine.Debug.LogError("Error unregisterer divice");
				OnUnRegisterer(null);
				return;
			}
			
			OnUnRegisterer(result);
		}

		public void PushMessage ( string recipientId, string message, ApiClient.HandlerPostReceive OnPush ) {
			var objectDict = new Dictionary<string, object>();
			// The message is percent-escaped before being nested under "object", so for example a
			// space reaches the server as "%20".
			string messageEncode = Uri.EscapeDataString(message);

			objectDict.Add("message", messageEncode);

			var form = new Dictionary<string, object>();

			form.Add("recipient", recipientId);

			form.Add("object", objectDict);
			
			form.Add("token", _user.GetToken());
			
			string URL = "https://api.cloud.example/user/" + _user.GetId() + "/push/add/";

			App.Api(URL, form, _OnUnReceivePush, OnPush);
		}

		/// <summary>
		/// The callback is called without a null check on both paths, so OnPush must not be null.
		/// </summary>
		private void _OnUnReceivePush (Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPush) 
		{
			string error = string.Empty;
			
			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) {
				UnityEngine.Debug.LogError("Error unregisterer divice");
				OnPush(null);
				return;
			}
			
			OnPush(result);
		}
	}
}
