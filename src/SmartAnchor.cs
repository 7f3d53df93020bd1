/*
 * Points the sibling UIAnchor at the first Camera under the scene controller.
 */
using UnityEngine;

public class SmartAnchor : MonoBehaviour {

	void Start () {
		gameObject.GetComponent<UIAnchor>().uiCamera = Norveren.SceneController.GetInstance().GetComponentInChildren<Camera>();
	}
}
