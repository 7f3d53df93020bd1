using UnityEngine;
using System.Reflection;

/// <summary>
/// A clickable point that reports to a scene controller: a click calls the controller's public
/// method "OnClick" + buttonName with buttonValue, so the handler takes one int.
/// </summary>
public class Button : MonoBehaviour {

	public MonoBehaviour controller;
	public string buttonName;
	public int buttonValue;

	void OnClick() {
		MethodInfo methodInfo = controller.GetType ().GetMethod ("OnClick" + buttonName);
		methodInfo.Invoke (controller, new object[]{buttonValue});
	}
}
