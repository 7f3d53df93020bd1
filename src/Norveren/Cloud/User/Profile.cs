/*
 * Keeps a cached copy of one user's profile fields and refreshes it from the server. Set posts new
 * values and Get fetches a profile; both handlers take the "profile" object from the response,
 * overwrite the cached first name, last name, name, avatar and avatar hash, then call the optional
 * callback with that object. On an error message they pass an Exception to the callback instead,
 * so callers must check the argument's type. Getters return what was last cached, which is null
 * before any successful call.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using MiniJSON;
using Norveren.Cloud.User;
using Norveren.Cloud;

namespace Norveren.Cloud.User
{
	public class Profile {
		
		private readonly User _user;
		private string _firstName;
		private string _lastName;
		private string _name;
		private object _avatar;
		private object _avatarHash;

		public Profile(User user) 
		{
			_user = user;
		}

		public object GetAvatarHesh () 
		{
			return _avatarHash;
		}
		public object GetAvatar()
		{
				return _avatar;
		}

		public string GetName ()
		{
			return _name;
		}

		public string GetLastName()
		{
			return _lastName;
		}
		/**
		* @brief устанавливает параметры профиля 
		* @param profileParameters параметры 
		* 
		* Доступные параметры:  avatar, first_name, last_name, name
		*/
		public void Set(IDictionary<string, object> profileParameters, ApiClient.HandlerPostReceive OnSet = null ) 
		{
			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();

			// Copying into a SortedDictionary orders the keys alphabetically (avatar, first_name,
			// last_name, name), so anything enumerating them sees a fixed order; the caller's
			// dictionary is left unchanged.
			profileParameters = new SortedDictionary<string, object>(profileParameters);

			string userId = _user.GetId ();
			string token = _user.GetToken ();

			fieldsForm.Add("values", profileParameters);
			
			fieldsForm.Add("token", token);

			string URL = "https://api.cloud.example/user/" + userId + "/profile/";

			App.Api(URL, fieldsForm, OnReceiveSetProfile, OnSet);

		}

		private void OnReceiveSetProfile( Dictionary<string, object> result, ApiClient.HandlerPostReceive OnSet = null ) {

			string error = string.Empty;

			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) {
				Debug.LogException(new Exception(error));
				if (OnSet != null) OnSet(new Exception(error));
				return;
			}

			result = (Dictionary<string, object>)result["profile"];

			// These ToString calls throw if the profile lacks a field or holds null in it, which
			// stops the callback from being called at all.
			_firstName = result["first_name"].ToString();
			_lastName = result["last_name"].ToString();
			_avatar = result["avatar"];
			_avatarHash = result["avatar_hash"];
			_name = result["name"].ToString();

			if (OnSet != null) OnSet(result);
		}
		/**!
		* @brief загружает профиль пользователя асинхронно (по умолчанию текущего пользователя)
		*/
		public void Get(string userId = "", ApiClient.HandlerPostReceive OnGet = null) 
		{
			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();

			string userIdRecieve = _user.GetId ();
			// An empty userId, the default, means the current user; any other value is used in the
			// URL as given, while the token is still the current user's.
			if (userId != string.Empty) 
			{
				userIdRecieve = userId;
			}

			string token = _user.GetToken ();
			
			fieldsForm.Add("token", token);

			string URL = "https://api.cloud.example/user/" + userIdRecieve + "/profile/get/";

			App.Api(URL, fieldsForm , OnReceiveGetProfile, OnGet);
		}

		private void OnReceiveGetProfile ( Dictionary<string, object> result, ApiClient.HandlerPostReceive OnGet = null ) {

			string error = string.Empty;

			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) {
				Debug.LogException(new Exception(error));
				if (OnGet != null) OnGet(new Exception(error));
				return;
			}

			// Fetching another user's profile still overwrites this object's cache with that
			// user's fields.
			result = (Dictionary<string, object>)result["profile"];
			
			_firstName = result["first_name"].ToString();
			_lastName = result["last_name"].ToString();
			_avatar = result["avatar"];
			_avatarHash = result["avatar_hash"];
			_name = result["name"].ToString();

			if (OnGet != null) OnGet(result);
		}

		public string GetFirstName ()
		{
			return _firstName;
		}
		
		public void Sync () 
		{

		}		
	}
}
