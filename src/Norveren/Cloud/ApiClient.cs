/*
 * Builds signed GET requests for the cloud API and hands them to a
 * CloudBuilderComponent.AsynkRequest, which runs them and calls back with the parsed reply. Get
 * copies the parameters into a key-sorted dictionary, signs them with GetSig, appends sig and sid
 * once SetSid has set a session id, and turns the result into a query string. The helper methods
 * read error packets shaped as {error:{code,message}} and compute hex MD5 digests.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace Norveren.Cloud {
	
	public class ApiClient {
		public const string SERVER_URL = "https://api.service.example";
		public const string SANDBOX_SERVER_URL = "http://api.sandbox.service.example";
		
		private readonly string _appId;
		private readonly string _appSecret;
		
		/// <summary>
		/// Stays empty until SetSid is called; while it is empty, requests go out without sig and
		/// sid.
		/// </summary>
		private string _sid = string.Empty;
		private string _dataResponse;
		
		public delegate void HandlerPostReceive(System.Object obj = null);
		public delegate void HandlerReceive(Dictionary<string, object> result, HandlerPostReceive OnPostReceive = null);

		public ApiClient(string appId, string appSecret)
		{
			_appId = appId;
			_appSecret = appSecret;
		}
		
		/// <summary>
		/// AsynkRequest reads this to decide whether request URLs and raw responses are logged.
		/// </summary>
		public static bool isDebugMode = true;
		
		public void SetSid(string sid){
			_sid = sid;
		}
		
		public void Get(string url, IDictionary<string,object> parameters, HandlerReceive OnReceive = null, HandlerPostReceive OnPostReceive = null){
			// Copying into a SortedDictionary fixes the key order that GetSig walks, and it leaves
			// the caller's dictionary unchanged when sig and sid are added.
			parameters = new SortedDictionary<string, object>(parameters);
			
			// The signature is taken before sig and sid are added, so it covers only the caller's
			// parameters.
			string sig = GetSig(parameters);
			_AddSigAndSidToQueryParameters(parameters, sig);

			string httpQueryParameters = GetHttpQueryString(parameters);

			CloudBuilderComponent
				.AddComponent<CloudBuilderComponent.AsynkRequest>()
				.SetUrl(url+"?"+httpQueryParameters)
				.SetHandlerOnPostReceive(OnPostReceive)
				.SetHandlerOnReceive(OnReceive)
			;
		}
		
		private void _AddSigAndSidToQueryParameters(IDictionary<string, object> parameters, string sig){
			if (_IsSidExist()) {
				parameters.Add("sig", sig);
				parameters.Add("sid", _sid);
			}
		}
		
		/// <summary>
		/// Concatenates appId, then each key=value pair in dictionary order with no separator, then
		/// appSecret, and returns the MD5 hex of that string. Example: appId "a", parameters {x:1,
		/// y:2} and secret "s" give "ax=1y=2s". List values are formatted by HttpBuildQueryHelper
		/// with their encoded brackets (%5B, %5D) removed; dictionary values are formatted as a
		/// nested query.
		/// </summary>
		private string GetSig(IDictionary<string, object> queryParameters){
			
			string queryParametrList = _appId;
			
			foreach (KeyValuePair<string, object> themeRule in queryParameters) {
				string data = string.Empty;
				
				if(themeRule.Value is System.Collections.IList){
					data = HttpBuildQueryHelper.FormatList((System.Collections.IList)themeRule.Value, string.Empty);
					data = data.Replace("%5B", string.Empty);
					data = data.Replace("%5D", string.Empty);
				}
				else if(themeRule.Value is System.Collections.IDictionary){
					data = HttpBuildQueryHelper.FormatDictionary((IDictionary<string, object>)themeRule.Value, string.Empty);
				}else{
					data = themeRule.Value.ToString();
				}
				queryParametrList += string.Format("{0}={1}", themeRule.Key, data); 
			}
			
			queryParametrList += _appSecret;
			
			string sig = GetMd5Hash(queryParametrList);
			
			Debug.Log("NEW SIG = "+sig);
			
			return sig;
		}
		
		private string GetHttpQueryString(IDictionary<string, object> queryParameters){
			string result = HttpBuildQueryHelper.FormatDictionary(queryParameters, string.Empty);
			return result;
		}
		
		public string GetErrorMessageFromResponce(Dictionary<string, object> result){
			return _HasPacketError(result);
		}
		
		private bool _IsSidExist(){
			return !_sid.Equals(string.Empty);
		}
		
		/// <summary>
		/// Returns "code :message" built from the error object, or an empty string when the packet
		/// has no error key.
		/// </summary>
		public string _HasPacketError(Dictionary<string, object> packet){
			string messageError = string.Empty;
			if(!packet.ContainsKey("error")){
				return string.Empty;
			}
			
			Dictionary<string, object> error = (Dictionary<string, object>)packet["error"];
			
			string message = (string)error["message"];
			messageError = error["code"].ToString();
			messageError = messageError +" :"+message;
			
			return messageError;
		}
		
		public bool HasPackettError(Dictionary<string, object> packet){
			if(!packet.ContainsKey("error")){
				return false;
				}
			
			return true;
		}
		
		public string GetMd5Hash(string input) {
	        // Create a new instance of the MD5CryptoServiceProvider object.
	        MD5 md5Hasher = MD5.Create();
	
	        // Convert the input string to a byte array and compute the hash.
	        byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
	
	        // Create a new Stringbuilder to collect the bytes
	        // and create a string.
	        System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();
	
	        // Loop through each byte of the hashed data 
	        // and format each one as a hexadecimal string.
	        for (int i = 0; i < data.Length; i++) {
	            // x2 gives two lowercase hex digits per byte, so the 16-byte digest becomes a
	            // 32-character string.
	            sBuilder.Append(data[i].ToString("x2"));
	        }
	
	        // Return the hexadecimal string.
	        return sBuilder.ToString();
	    }
	
	    // Verify a hash against a string.
	    public bool VerifyMd5Hash(MD5 md5Hash, string input, string hash)
		{
	        // Hash the input.
	        string hashOfInput = GetMd5Hash(input);
	
	        // Create a StringComparer an compare the hashes.
	        StringComparer comparer = StringComparer.OrdinalIgnoreCase;
	
	        // The comparison ignores case, so an uppercase hex hash still matches the lowercase
	        // output of GetMd5Hash.
	        return comparer.Compare(hashOfInput, hash) == 0;
	    }
	}
}
