using System;
using System.Collections.Generic;

using Norveren.Cloud;
using Norveren.Cloud.User;
using UnityEngine;

/**!
* @class Dictionary
* @brief Класс необходим для отработки словарей на стороне клиента
* @note класс ленивой загружается, то есть список словарей загрузится только тогда, когда вы обратитесь к методу LoadListDictionaries
*/

namespace Norveren.Cloud{
	
	/// <summary>
	/// Holds one named list of value entries. Each entry is a map that must have an "id" key.
	/// Entries are filled by a server load or passed in directly.
	/// </summary>
	public class Dictionary 
	{
		private List<Dictionary<string,object>> _listDictionaries = new List<Dictionary<string,object>> ();
		
		/**
		 * @brief класс может быть инициализирован при создании или же мы можем сами загрузить словарь если обратимся к конструктору без параметров
		 * @param nameDictionaryForLoad имя словаря, массив значений которго будет загружен
		 * @param OnLoadListDictionaries метод вызывающийся после загрузки
		 */
		public Dictionary (string nameDictionaryForLoad, ApiClient.HandlerPostReceive OnLoadListDictionaries = null ) 
		{
			// The load is asynchronous, so the list is still empty when the constructor returns.
			LoadListDictionaries(nameDictionaryForLoad, OnLoadListDictionaries);
		}

		/**
		 * @brief Конструктор для инициализации. Можно иницировать скаченным словарем.
		 * @param listDictionaries список словарей
		 */

		public Dictionary (List<Dictionary<string,object>> listDictionaries) 
		{
			// The given list is stored as is, with no copy, so later changes to it by the caller
			// show up here.
			_listDictionaries = listDictionaries;
		}

		/**
		 * @brief Метод для загрузки списка словарей
		 * @param nameDictionary имя словаря
		 * @param OnLoadListDictionaries метод вызывающийся после загрузки
		 * @return void
		 */
		public void LoadListDictionaries ( string nameDictionary, ApiClient.HandlerPostReceive OnLoadListDictionaries ) 
		{
			Dictionary<string, object> fieldsForm = new Dictionary<string, object>();
			string URL = "https://api.cloud.example/dictionary/" + nameDictionary + "/values/";

			// The empty form still goes through the API client, and OnReceiveListDictionaries
			// finishes the load.
			App.Api(URL, fieldsForm, OnReceiveListDictionaries, OnLoadListDictionaries);
		}
		
		/// <summary>
		/// On error the callback receives an Exception object, not null, so callers must check the
		/// type of what they get.
		/// </summary>
		private void OnReceiveListDictionaries ( Dictionary<string, object> result, ApiClient.HandlerPostReceive OnLoadListDictionaries ) {

			string error = string.Empty;
			
			error = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

			if (error != string.Empty) {
				Debug.LogException(new Exception(error));
				if (OnLoadListDictionaries != null) OnLoadListDictionaries(new Exception(error));
				return;
			}

			// The old entries are dropped before the new list is built. From here on, a cast
			// failure leaves the list empty.
			_listDictionaries.Clear();
			
			List<Dictionary<string, object>>  listDictionaries = new List<Dictionary<string, object>> ();
			// Each element of "values" must be a JSON object; any other element type makes the
			// cast throw.
			List<object> values = (List<object>)result["values"];
			foreach ( object value in values ) {
				Dictionary<string, object> v = (Dictionary<string, object>)value;
				listDictionaries.Add( v );
			}

			_listDictionaries = listDictionaries;

			// The callback receives the same list instance that is now stored in
			// _listDictionaries.
			if (OnLoadListDictionaries != null) OnLoadListDictionaries(listDictionaries);
		}

		/**
		 * @brief получить словарь по его ID, если ID нет null
		 * @param idDictionary  id контейнера для поиска
		 *
		 */
		public Dictionary<string,object> GetDictionaryById (string idDictionary) 
		{
			// This throws when nothing is loaded. An id that is not found in a loaded list returns
			// null instead.
			if (_IsEmptyLoadedDictionary ()) 
				throw new Exception ("Try Load Dictionary");

			return _FindDictionaryById (_listDictionaries, idDictionary);
		}



		/**
		 * @brief поиск в полученноый сипсок значения
		 * @param dictionaryList список для поиска
		 * @param idDictionary id для поиска
		 */
		private Dictionary<string,object> _FindDictionaryById (List<Dictionary<string,object>> dictionaryList, string idDictionary) 
		{
			foreach (Dictionary<string, object> dict in dictionaryList ) {
				// Every entry must contain "id", or the indexer throws. Equals compares the boxed
				// value, so a numeric id never matches a string argument.
				if ( dict["id"].Equals (idDictionary) ) { 
					return dict;
				}
			}
			return null;
		}

		/**
		 * @brief проверяет не пустой ли загруженные значения
		 */
		private bool _IsEmptyLoadedDictionary () 
		{
			// A null list or a loaded empty list are both treated as not loaded.
			return _listDictionaries == null || _listDictionaries.Count == 0;
		}

		/// <summary>
		/// The load is only started here. The search runs on whatever list is held at call time,
		/// not on the result of this load.
		/// </summary>
		public Dictionary<string, object> LoadDictionaryById(string nameDictionary, string idDictionary, ApiClient.HandlerPostReceive OnLoadListDictionaries)
		{
			LoadListDictionaries (nameDictionary, OnLoadListDictionaries);
			return _FindDictionaryById (_listDictionaries, idDictionary);
		}

	}
}
