/*
 * Sends a push message from a user to a recipient id by posting to the user's push endpoint. The
 * message is wrapped in a {"message": ...} object and serialized to a JSON string before sending.
 * The handler logs the whole response as JSON and forwards it unchecked to the optional callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Norveren.Cloud.User;

namespace Norveren.Cloud.User {
	public class Push 
	{
		public Push ()
		{
		}

		public void Send (User user, int idrecipient, string message, ApiClient.HandlerPostReceive OnSendPushMessage = null) {

			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();

			string userId = user.GetId ();
			string token = user.GetToken ();
			
			string URL = "https://api.cloud.example/user/" + userId + "/push/add/";
			
			fieldsForm.Add("recipient", idrecipient);

			IDictionary<string, string> objectDict = new Dictionary<string, string>();
			objectDict.Add("message", message);

			fieldsForm.Add("object", MiniJSON.Json.Serialize(objectDict));
			fieldsForm.Add("token", token);

			App.Api(URL, fieldsForm, _OnReceive, OnSendPushMessage);
		}

		private static void _OnReceive ( Dictionary<string, object> result, ApiClient.HandlerPostReceive onpostreceive = null) 
		{
			Debug.Log("Push::_OnReceive [ " + MiniJSON.Json.Serialize(result) + "]" );

			if (onpostreceive != null) {
				onpostreceive(result);
			}
		}
	}
}
