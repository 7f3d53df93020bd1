/*
 * Static helpers that add, bulk-add, remove and list a user's friends by posting forms to that
 * user's friends endpoints, with the user's id in the URL and the token in the form. Both Add
 * overloads and Remove pass null as handler and callback, so their outcome is never reported to
 * the caller. AddBulk forwards the raw response to an optional callback. Load parses the "friends"
 * array into InfoFriend records, or passes null after logging when the API client reports an
 * error.
 */
using UnityEngine;
using Norveren.Cloud.User;
using MiniJSON;
using System.Collections.Generic;
using System;


namespace Norveren.Cloud.User {
	public class Friends 
	{
		/// <summary>
		/// Filled by OnReceiveLoadListFriend: the avatar fields hold the raw response values, and
		/// the rest hold ToString results.
		/// </summary>
		public class InfoFriend {
			public string id_friend;
			public string id_friend_code;
			public string name;
			public string first_name;
			public string last_name;
			public object avatar;
			public object avatar_hesh;
		}

		public Friends ()
		{
		}
		
		public static void Add ( User user, int idFriend) {

			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();

			string userId = user.GetId ();
			string token = user.GetToken ();
			
			string URL = "https://api.cloud.example/user/" + userId + "/friends/add/";

			fieldsForm.Add("id_friend", idFriend);
			fieldsForm.Add("token", token);

			App.Api(URL, fieldsForm, null, null);

		}

		public static void Add ( User user, List<int> idFriends) {

			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();
			
			string userId = user.GetId ();
			string token = user.GetToken ();
			
			string URL = "https://api.cloud.example/user/" + userId + "/friends/add/";
			
			// This overload puts the whole List<int> under the same "id_friend" key that the
			// single overload uses for one int; how it is encoded is left to App.Api.
			fieldsForm.Add("id_friend", idFriends);
			fieldsForm.Add("token", token);
			
			App.Api(URL, fieldsForm, null, null);
			
		}

		public static void AddBulk ( User user, List<int> idsFriends, ApiClient.HandlerPostReceive OnAddFriends = null) {

			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();
			
			string userId = user.GetId ();
			string token = user.GetToken ();
			
			string URL = "https://api.cloud.example/user/" + userId + "/friends/bulk/add/";
			
			// The bulk endpoint expects the ids under "friendsIDs", not "id_friend".
			fieldsForm.Add("friendsIDs", idsFriends);
			fieldsForm.Add("token", token);
			
			App.Api(URL, fieldsForm, OnReceiveAddedFriends, OnAddFriends);
			
		}
		
		private static void OnReceiveAddedFriends ( Dictionary<string, object> result, ApiClient.HandlerPostReceive onpostreceive ) 
		{
			// The check is needed because AddBulk's callback defaults to null.
			if (onpostreceive != null)
			{
				onpostreceive(result);
			}
		}

		public static void Load (User user, ApiClient.HandlerPostReceive OnLoad = null)
		{

			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();
			
			string userId = user.GetId ();
			string token = user.GetToken ();

			string URL = "https://api.cloud.example/user/" + userId + "/friends/";
	
			fieldsForm.Add("token", token);
			
			App.Api(URL, fieldsForm, OnReceiveLoadListFriend, OnLoad);

		}

		private static void OnReceiveLoadListFriend ( Dictionary<string, object> result, ApiClient.HandlerPostReceive OnLoad = null ) {

			string error = string.Empty;

			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) {
				Debug.LogException(new Exception(error));
				if (OnLoad != null) OnLoad(null);
				return;
			}

			List<InfoFriend> infoFriends = new List<Friends.InfoFriend>();

			List<object> friends = (List<object>)result["friends"];

			foreach ( object friend in friends ) {

				Dictionary<string, object> f = (Dictionary<string, object>)friend;
				InfoFriend info = new Friends.InfoFriend();

				// ToString throws on a null value, so a single friend with any of these five
				// fields null aborts the whole load; the avatar fields are copied as they are and
				// may be null.
				info.id_friend = f["id_friend"].ToString();
				info.id_friend_code = f["id_friend_code"].ToString();
				info.name = f["name"].ToString();
				info.first_name = f["first_name"].ToString();
				info.last_name = f["last_name"].ToString();
				info.avatar = f["avatar"];
				// The response key "avatar_hash" is stored in the field avatar_hesh.
				info.avatar_hesh = f["avatar_hash"];
				infoFriends.Add( info );
			}

			if (OnLoad != null) OnLoad(infoFriends);
		}
		
		public static void Remove ( User user, int idFriend) {
			
			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();
			
			string userId = user.GetId ();
			string token = user.GetToken ();
			
			string URL = "https://api.cloud.example/user/" + userId + "/friends/remove/";
			
			fieldsForm.Add("id_friend", idFriend);
			fieldsForm.Add("token", token);
			
			App.Api(URL, fieldsForm, null, null);
			
		}
	}
}
