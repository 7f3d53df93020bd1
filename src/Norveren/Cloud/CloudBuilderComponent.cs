/*
 * Runs cloud requests as Unity components on one shared GameObject named CloudObject, which is
 * created on first use and kept across scene loads. ApiClient adds a new AsynkRequest for each
 * call and configures it through chained setters; Unity calls Start after those setters and before
 * the component's first update, so the URL and handlers are in place when the coroutine starts.
 * Each request reports either the parsed JSON reply or a synthetic error packet, then removes its
 * own component.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using MiniJSON;


namespace Norveren.Cloud {
	class CloudBuilderComponent  {
		
		public const string CLOUD_OBJECT_NAME = "CloudObject";
	    private static GameObject _cloudObject;
	    
	    public static T AddComponent <T>() where T : MonoBehaviour {

        	return _GetCloudObject().AddComponent <T>();
		}
		
	    /// <summary>
	    /// Returns the component already on the shared object and adds one only if none exists,
	    /// whereas AddComponent always adds a new one.
	    /// </summary>
	    public static T GetComponent <T>() where T : MonoBehaviour {
			GameObject CloudObject = _GetCloudObject();
			
			T instance = CloudObject.GetComponent<T>();
	        if(instance == null){
				instance = CloudObject.AddComponent <T>();
			}

        	return instance;
		}
		
	    private static GameObject _GetCloudObject()
	    {
	        if(_cloudObject == null){
	           _cloudObject = new GameObject(CLOUD_OBJECT_NAME);
	           GameObject.DontDestroyOnLoad(_cloudObject);
	        }
	        
	        return _cloudObject;
	    }
		
		internal class AsynkRequest : MonoBehaviour
		{
			private string _url;
			public event ApiClient.HandlerReceive OnReceive;
			public ApiClient.HandlerPostReceive OnPostReceive;
			
			public AsynkRequest SetHandlerOnReceive(ApiClient.HandlerReceive callBackOnReceive){
				OnReceive += callBackOnReceive;
				return this;
			}
			
			public AsynkRequest SetHandlerOnPostReceive(ApiClient.HandlerPostReceive callBackOnPostReceive){
				OnPostReceive = callBackOnPostReceive;			
				return this;
			}

			public AsynkRequest SetUrl(string url){
				_url = url;
				return this;
			}
			
			void Start()
			{
				StartCoroutine(Request(_url));
			}
			
			/// <summary>
			/// Either path calls OnReceive at most once and then destroys this component; if no
			/// handler is set, the reply is discarded.
			/// </summary>
			private IEnumerator Request (string url){
				WWW www = new WWW(url);
			
				if (ApiClient.isDebugMode)
					Debug.Log("Cloud API: "+url);
				
				yield return www;
				
				if(_HasResponseError(www)){
					Debug.Log("Cloud API Response [No Internet]"+www.text);
					if(OnReceive!=null){
						OnReceive(_ErrorResponse(www.error),OnPostReceive);
					}
					Destroy(this);
					yield break;
				}
				
				if (ApiClient.isDebugMode)
					Debug.Log("Cloud API Response: "+www.text);
			
				Dictionary<string, object> result = new Dictionary<string, object>();
			
				result = _DeserializeMessage(www.text);
			
				if(OnReceive!=null){
					OnReceive(result,OnPostReceive);
				}
				
				Destroy(this);
			}
			
			/// <summary>
			/// Builds {error:{code:"500", message}} so that transport failures reach App and
			/// ApiClient's error readers in the same form as server errors.
			/// </summary>
			private Dictionary<string, object> _ErrorResponse(string message){
				Dictionary<string, object> error = new Dictionary<string, object>();
				error.Add("code", App.STATUS_ERROR_SYSTEM_EXCEPTION);
				error.Add("message", message);
				Dictionary<string, object> result = new Dictionary<string, object>();
				result.Add("error", error);
				return result;
			}
			
			private bool _HasResponseError(WWW www){
				return !(www.error == null);
			}
			
			private Dictionary<string, object> _DeserializeMessage(string message){
				return (Dictionary<string, object>)Json.Deserialize (message);
			}
		}
	}
}
