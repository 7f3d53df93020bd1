/*
 * Searches users by network id, optionally limited to a list of codes, with the criteria nested
 * under "fields". The handler passes an Exception on an error message; otherwise it reduces each
 * user to id (as a string), code and id_network and passes the list of those dictionaries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Norveren.Cloud.User {
	public class Search 
	{
		public Search ()
		{
		}

		public void SearchUser ( int idNetwork, ApiClient.HandlerPostReceive OnSearch, List<string> codes = null)
		{
			Dictionary<string, object> fields = new Dictionary<string, object>();

			fields.Add("id_network", idNetwork);
			if ( codes != null) {
				// The key is written already percent-encoded, as it stands. It is added whenever
				// codes is non-null, so an empty list still sends it.
				fields.Add("code%26IN", codes);
			}

			string URL = "https://api.cloud.example/users/search/";
			
			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();
			fieldsForm.Add("fields", fields);
			
			App.Api(URL, fieldsForm, OnReceiveSearch, OnSearch);
			
		}

		private void OnReceiveSearch ( Dictionary<string, object> result, ApiClient.HandlerPostReceive OnSearch) {

			string error = string.Empty;

			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) {
				Debug.LogException(new Exception(error));
				// OnSearch is called without a null check here and on success, so it must not be
				// null.
				OnSearch(new Exception(error));
				return;
			}

			List<object> users = new List<object>();

			users = (List<object>)result["users"];

			List<Dictionary<string, object>> resultList = new List<Dictionary<string, object>>();

			foreach ( object user in users ) {

				Dictionary<string, object> resultValues = (Dictionary<string, object>)user;
				Dictionary<string, object> responseInfoUser = new Dictionary<string, object>();
				// ToString throws if a user has no id or a null one.
				responseInfoUser.Add("id", resultValues["id"].ToString());
				responseInfoUser.Add("code", resultValues["code"]);
				responseInfoUser.Add("id_network", resultValues["id_network"]);
				resultList.Add(responseInfoUser);
			}

			OnSearch(resultList);
		}
	}
}
