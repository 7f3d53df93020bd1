/*
 * Fetches the stock list for a named kind of item and submits purchases through App.Api, each with
 * a private handler that runs before the caller's callback. The list handler turns each entry of
 * "items" into a Product and passes a List<Product>, or null after logging when the API client
 * reports an error. Purchase sends the user's id and token in the form. Its handler logs the
 * status and forwards the raw response without an error check.
 */
using UnityEngine;
using Norveren.Cloud.User;
using MiniJSON;
using System.Collections.Generic;
using System;
using Norveren.Cloud;

namespace Norveren.Cloud
{
	public class Shop
	{
		private Norveren.Cloud.User.User _user;
		private const string ADRESS_SHOP = "/stock/";

		public Shop (Norveren.Cloud.User.User user)
		{
			_user = user;
		}

		/// <summary>
		/// The form is empty, so the list request carries no user id or token.
		/// </summary>
		public void GetMerchandize (string thing, ApiClient.HandlerPostReceive OnGetThing) {
			
			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();
			string URL = "https://api.cloud.example/stock/" + thing + "/list/";
			
			App.Api(URL, fieldsForm, _OnReceiveThing, OnGetThing);
		}

		private void _OnReceiveThing ( Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPostReceive ) 
		{
			string error = string.Empty;

			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);
			
			if (error != string.Empty) {
				Debug.LogException(new Exception(error));
				OnPostReceive(null);
				return;
			}

			List<Product> products = new List<Product>();

				List<object> items = (List<object>)result["items"];

				foreach ( object item in items ) {

					Dictionary<string, object> p = (Dictionary<string, object>)item;

					Product product = new Product();

					// Each direct cast throws if its key is missing or holds another type; for
					// example a numeric "group" fails at the string cast even though Product.group
					// is declared as object.
					product.id = (string)p["id"];
					product.obj = (string)p["object"];
					product.title = (string)p["title"];
					product.group = (string)p["group"];
					product.category = (string)p["category"];
					product.description = (string)p["description"];
					product.reward = (Dictionary<string, object>)p["reward"];
					// The response key "withdraw" is stored in the field withdrow.
					product.withdrow = (Dictionary<string, object>)p["withdraw"];
					product.need = (Dictionary<string, object>)p["need"];

					products.Add ( product );
				}

			OnPostReceive(products);
		}

		public void Purchase(string productId, ApiClient.HandlerPostReceive OnPurchaseThing) 
		{
			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();
			string URL = "https://api.cloud.example/stock/" + productId + "/purchase/";
			fieldsForm.Add("id_user", _user.GetId());
			fieldsForm.Add("token", _user.GetToken());

			App.Api(URL, fieldsForm, _OnReceivePurchase, OnPurchaseThing);
		}

		private void _OnReceivePurchase ( Dictionary<string, object> result, ApiClient.HandlerPostReceive onpostreceive ) 
		{
			// result["status"] is read directly, so a response without that key throws before the
			// callback runs.
			Debug.Log("STATUS BUY :" + result["status"].ToString());
			
			onpostreceive(result);
		}

		/// <summary>
		/// Only id, obj, title, group, category, description, reward, withdrow and need are filled
		/// by _OnReceiveThing; the other fields keep their defaults.
		/// </summary>
		public class Product 
		{
			public string id = string.Empty;
			public string idUser = string.Empty;
			public string obj = string.Empty;
			public string title = string.Empty;
			public object group = string.Empty;
			public string category = string.Empty;
			public string description = string.Empty;
			public object updateLast;
			public object updateInterval;
			public object updateStep;
			public object updateMax;
			public Dictionary<string, object> reward   = new Dictionary<string, object>();
			public Dictionary<string, object> withdrow = new Dictionary<string, object>();
			public Dictionary<string, object> need     = new Dictionary<string, object>();
			public int count;
			public List<object> options;
		}
	}
}
