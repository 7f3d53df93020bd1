/*
 * Spins the object about its forward axis, each fixed step turning one degree more than the last.
 */
using UnityEngine;

public class Rotator : MonoBehaviour {

	float angle;

	void Start () {
	
	}
	
	void FixedUpdate () {
		angle++;
		DontDestroyOnLoad(this.gameObject);
		this.gameObject.transform.Rotate(Vector3.forward , angle);
	}
}
