/*
 * Wraps one user's data dictionary and sends avatar loading to the social component that was
 * current when the user was created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Norveren.Event;

namespace Norveren.Social
{
	public class SocialUser
	{
		private SocialComponent _api;
		private string _id;
		private bool _isGameFriend;
		private Dictionary<string, object> _data;

		/// <summary>
		/// The "id" entry must exist and hold a string; otherwise the constructor throws.
		/// </summary>
		public SocialUser (Dictionary<string, object> data)
		{
			this._api = Game.World.GetSocialComponentInstance();
			this._data = data;
			this._id = (string)data["id"];
		}

		public bool IsGameFriend
		{
			get
			{
				return this._isGameFriend;
			}
			set
			{
				this._isGameFriend = value;
			}
		}

		public void LoadAvatar(SocialComponent.CallbackDelegate callback, int? width = null, int? height = null)
		{
			this._api.LoadAvatar(this, callback, width, height);
		}

		public string GetID()
		{
			return this._id;
		}

		/// <summary>
		/// Casts to string, so a key missing from the data or a non-string value throws; use
		/// GetObject for other types.
		/// </summary>
		public string Get(string key)
		{
			return (string)this._data[key];
		}

		public System.Object GetObject(string key)
		{
			return this._data[key];
		}
	}
}
