/*
 * Wraps a single GoogleAnalyticsV4 tracker behind a lazily created singleton: the first
 * GetInstance call fetches the tracker and starts its session, and each Log method forwards its
 * arguments to the matching tracker call. Most of them then call DispatchHits at once, so each hit
 * is sent as soon as it is logged; LogTransaction and LogTiming leave their hits queued until a
 * later dispatch.
 */
using UnityEngine;

namespace Norveren.Analitic {
	public class Analitic {
		private static Analitic _instance;
		private static GoogleAnalyticsV4 _googleAnalitic;
		
		private Analitic ()
		{
			_googleAnalitic = GoogleAnalyticsV4.getInstance();
			_googleAnalitic.StartSession();
		}
		
		/// <summary>
		/// The session starts on the first call only; later calls return the same object.
		/// </summary>
		public static Analitic GetInstance(){
			if(_instance == null){
				_instance = new Analitic();
				return _instance;	
			}
			
			return _instance;
		}
		
		public void DispatchHits(){
			_googleAnalitic.DispatchHits();
		}	
		
		public void Dispose(){
			_googleAnalitic.Dispose();
		}

		public void LogEvent(string eventCategory, string eventAction,string eventLabel,long value){
			Debug.Log("Analitic::LogEvent  ["+ eventCategory + "]");
			_googleAnalitic.LogEvent(eventCategory, eventAction,eventLabel,value);
			DispatchHits();
		}
		
		public void LogScreen(string title){
			_googleAnalitic.LogScreen(title);
			DispatchHits();
		}
		
		
		/// <summary>
		/// Sends a social hit, the same tracker call that LogSocial makes.
		/// </summary>
		public void LogView(string socialNetwork,string socialAction,string socialTarget){
			_googleAnalitic.LogSocial(socialNetwork, socialAction,socialTarget);
			DispatchHits();
		}
		
		public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode){
			Debug.Log("Analitic::LogTransaction  ["+ affiliation + "]");
			// A transaction with an empty currency code is dropped without a hit, and even a sent
			// one is not dispatched here.
			if(currencyCode!=string.Empty){
				_googleAnalitic.LogTransaction(transID,affiliation,revenue,tax,shipping,currencyCode);
			}
		}
		
		public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode){
			Debug.Log("Analitic::LogItem  ["+ name + "]");
			_googleAnalitic.LogItem(transID, name, sku, category,price,quantity,currencyCode);
			DispatchHits();
		}
		
		public void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel){
			_googleAnalitic.LogTiming(timingCategory, timingInterval, timingName, timingLabel);
		}
		
		public void LogSocial(string socialNetwork, string socialAction, string socialTarget){
			_googleAnalitic.LogSocial(socialNetwork, socialAction,socialTarget);
			DispatchHits();
		}
	}

}
