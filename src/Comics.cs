/*
 * Plays a comics panel for a fixed time: StartComics sets a countdown that Update lowers each
 * frame, and when it drops below zero the object deactivates itself.
 */
using UnityEngine;

public class Comics : MonoBehaviour {
	
	private float _currentLifetime;
	[SerializeField]
	private float _animationLifetime;
	[SerializeField]
	private Animator _animator;
	
	public void StartComics() {
		_currentLifetime = _animationLifetime;
	}

	void Update () {
		_currentLifetime -= Time.deltaTime;
		if(_currentLifetime < 0) {
			_currentLifetime = _animationLifetime;
			OnAnimationEnds ();
		}
	}

	void OnAnimationEnds() {
		gameObject.SetActive (false);
	}

}
