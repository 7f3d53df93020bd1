using System.Collections.Generic;
using UnityEngine;

namespace Norveren.Cloud.User
{
	/// <summary>
	/// A cloud account: its id and the session token that every per-user request carries. An
	/// account is found by its code (the device id or the social network's user id) within one
	/// network.
	/// </summary>
	public class User
	{
		private readonly string _id;
		private readonly string _token;

		public User(string id, string token)
		{
			_id = id;
			_token = token;
		}

		public string GetId()
		{
			return _id;
		}

		public string GetToken()
		{
			return _token;
		}

		/// <summary>
		/// The callback gets the User, or null when the server answers with an error (no such
		/// account, or a wrong password).
		/// </summary>
		public static void LogIn(string code, string password, string networkId, ApiClient.HandlerPostReceive OnLogIn)
		{
			Dictionary<string, object> fieldsForm = _CreateForm(code, password, networkId);

			string URL = "https://api.cloud.example/user/login/";

			App.Api(URL, fieldsForm, _OnReceiveUser, OnLogIn);
		}

		/// <summary>
		/// Creates the account; the callback gets the new User, or null on an error (for example
		/// when the code is already taken in that network).
		/// </summary>
		public static void SignUp(string code, string password, string networkId, ApiClient.HandlerPostReceive OnSignUp)
		{
			Dictionary<string, object> fieldsForm = _CreateForm(code, password, networkId);

			string URL = "https://api.cloud.example/user/signup/";

			App.Api(URL, fieldsForm, _OnReceiveUser, OnSignUp);
		}

		private static Dictionary<string, object> _CreateForm(string code, string password, string networkId)
		{
			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();

			fieldsForm.Add("code", code);
			fieldsForm.Add("password", password);
			fieldsForm.Add("id_network", networkId);

			return fieldsForm;
		}

		/// <summary>
		/// A successful response holds "user" with "id" and "token".
		/// </summary>
		private static void _OnReceiveUser(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPostReceive)
		{
			string error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty)
			{
				Debug.Log("User::_OnReceiveUser [" + error + "]");
				OnPostReceive(null);
				return;
			}

			Dictionary<string, object> user = (Dictionary<string, object>)result["user"];

			OnPostReceive(new User(user["id"].ToString(), user["token"].ToString()));
		}
	}
}
