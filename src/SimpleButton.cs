using UnityEngine;

/// <summary>
/// A button that forwards its click to a controller: the click calls the controller's method
/// "OnClick" + _name, e.g. "OnClickFacebook" for a button named "Facebook".
/// </summary>
public class SimpleButton : MonoBehaviour
{
	public string _name;
	public MonoBehaviour _controller;

	void OnClick()
	{
		_controller.SendMessage("OnClick" + _name);
	}
}
