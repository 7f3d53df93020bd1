/*
 * Shows a five-second test toast when the object receives an OnClick message.
 */
using UnityEngine;

public class ToastMessageTest : MonoBehaviour {

	void OnClick(){
		ToastNotification.ShowNotification("Notification Test", 5.0f);
	}
}
