/*
 * Fires the Animator's "moved" trigger once each time animated is set to true.
 */
using UnityEngine;

public class ControlAnimation : Norveren.SceneComponent {
	public bool animated;
		
	void Update () {
		if(animated){
			animated = false;
			GetComponent<Animator> ().SetTrigger ("moved");
		}
	}
}
