/*
 * Lazily provides one shared settings object holding the app id and secret. The first GetInstance
 * call tries to load the "CloudSettings" asset from Resources; if none is found it creates an
 * empty instance, and either result is cached for every later call.
 */
using UnityEngine;

namespace Norveren.Cloud
{
	public class NorverenCloudSettings: ScriptableObject
	{
		private const string NORVEREN_CLOUD_ASSET_NAME = "CloudSettings";
		private const string NORVEREN_CLOUD_ASSET_EXTENSION = ".asset";
		
		private static NorverenCloudSettings _instance;

		[SerializeField]private string appId = string.Empty;
		[SerializeField]private string appSecret = string.Empty;

		public static NorverenCloudSettings GetInstance() 
		{
			if(_instance != null) {
				return _instance;	
			}
			
			_instance = Resources.Load(NORVEREN_CLOUD_ASSET_NAME) as NorverenCloudSettings;
			
			if(_instance != null) {
				return _instance;
			}
			
			// An instance created here is not saved as an asset, so values set on it live only in
			// memory.
			_instance = ScriptableObject.CreateInstance<NorverenCloudSettings>();
			return _instance;
		}

		public static string GetAppId () {
			return GetInstance().appId;
		}

		public static void SetAppId (string value) {
			GetInstance().appId = value;
			DirtyEditor();
		}

		public static string GetAppSecret () {
			return GetInstance().appSecret;
		}

		public static void SetAppSecret (string value) {
			GetInstance().appSecret = value;
			DirtyEditor();
		}

		private static void DirtyEditor() {
		}
	}
}
