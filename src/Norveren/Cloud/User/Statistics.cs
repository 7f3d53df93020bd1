/*
 * Requests two statistics lists from a sandbox host: watched objects and a user's friends. Each
 * handler reads the "items" array, casts every entry to a dictionary and passes the resulting list
 * to the callback, or null after logging when the API client reports an error. GetFriends puts the
 * user's id in the path and sends the token, while GetWatchingObjects sends an empty form to a
 * fixed URL.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using Norveren.Cloud;

namespace Norveren.Cloud.User {
	public class Statistics 
	{
		private User _user;
		private const string ADRESS_STATISTICS_WATCHING_OBJECTS = "/statistics/objects/";
		private const string ADRESS_STATISTIC_FRIENDS = "/statistics/friends/";

		public Statistics (User user) 
		{
			_user = user;
		}
		
		public void GetWatchingObjects ( ApiClient.HandlerPostReceive OnGetWatchingObjects ) {
			
			var form = new Dictionary<string, object>();
			
			string URL = "https://api.cloud.sandbox.example/user/statistics/objects/";
			
			App.Api(URL, form, _OnReceiveWatchingObjects, OnGetWatchingObjects);
		}	

		private void _OnReceiveWatchingObjects ( Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPostReceive ) 
		{
			string error = string.Empty;
			
			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) {
				// This error is logged as a warning, while the friends handler logs its error as
				// an exception; both callbacks are called without a null check.
				Debug.LogWarning(new Exception(error));
				OnPostReceive(null);
				return;
			}

			// The cast throws if a successful response lacks "items", and each entry must be a
			// JSON object or the per-item cast throws.
			List<object> items = (List<object>)result["items"];
			
			List<Dictionary<string, object>> listWatchingObjects = new List<Dictionary<string, object>>();

			foreach ( object item in items ) {
				Dictionary<string, object> currentItem = (Dictionary<string, object>)item;

				listWatchingObjects.Add(currentItem);
			}
			
			OnPostReceive(listWatchingObjects);
		}

		public void GetFriends ( ApiClient.HandlerPostReceive OnGetFriends ) 
		{
			string userId = _user.GetId ();
			string token = _user.GetToken ();

			var form = new Dictionary<string, object>();
			
			// For user id "42" this gives the sandbox host followed by
			// "/user/42/statistics/friends/".
			string URL = "https://api.cloud.sandbox.example/user/" + userId + ADRESS_STATISTIC_FRIENDS;
			form.Add("token", token);

			App.Api(URL, form, _OnReceiveFriends, OnGetFriends);
		}
		
		private void _OnReceiveFriends ( Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPostReceive ) 
		{
			
			string error = string.Empty;
			
			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) {
				Debug.LogException(new Exception(error));
				OnPostReceive(null);
				return;
			}

			List<object> items = (List<object>)result["items"];
			
			List<Dictionary<string, object>> listFriends = new List<Dictionary<string, object>>();
			
			foreach ( object item in items ) {
				Dictionary<string, object> currentItem = (Dictionary<string, object>)item;
				
				listFriends.Add(currentItem);
			}

			OnPostReceive(listFriends);
		}
	}
}
