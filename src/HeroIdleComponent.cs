/*
 * Fires one of several idle animation triggers at random every 4–6 seconds.
 */
using UnityEngine;
using Norveren;

public class HeroIdleComponent : SceneComponent {

	public int animationsCount = 2;

	private Animator _animator;

	void Start () {
		_animator = GetComponent<Animator>();
		_PlayRandomIdle();
	}

	private void _PlayRandomIdle() {
		// The int overload of Random.Range excludes its max, so the delay is 4, 5 or 6 seconds.
		Invoke("_PlayIdleAnimation", Random.Range(4, 7));
	}
	
	private void _PlayIdleAnimation() {
		// With a count of zero or less the loop stops, because nothing reschedules it.
		if (animationsCount > 0) {
			int _randomAnimationIndex = Random.Range(0, animationsCount);
			_animator.SetTrigger("PlayAnimationIndex" + _randomAnimationIndex);
			_PlayRandomIdle();
		}
	}
}
