/*
 * A ThreadJob whose ThreadFunction stores the result of Network.IsInternetConnection() in
 * isInternetEnabled, which stays true until a check reports otherwise.
 */
using UnityEngine;
using System.Net.NetworkInformation;

public class ThreadCheckInternet : ThreadJob { 
	public bool isInternetEnabled = true;
	
	protected override void ThreadFunction() {
		
		if(!Network.IsInternetConnection()){
			Debug.Log("ThreadCheckInternet::ThreadFunction [FALSE]");
			isInternetEnabled = false;
			return;
		}
		
		Debug.Log("ThreadCheckInternet::ThreadFunction [TRUE]");
		isInternetEnabled = true;
		
	}
	
	protected override void OnFinished() {
	}
}
