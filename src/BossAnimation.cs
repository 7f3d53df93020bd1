using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GAF.Core;
using Norveren.Event;

/// <summary>
/// Plays the boss's clips on its GAF movie clip, by the names its SettingsBossAnimationClipsComponent
/// holds. An attack clip dispatches EVENT_ON_ATTACK when it reaches the frame set for that clip;
/// until then the boss counts as busy in the UnitStateComponent, so the turn does not change
/// before the boss has struck.
/// </summary>
public class BossAnimation : EventDispatcher {

	public const string EVENT_ON_ATTACK = "boss_animation_on_attack";
	private const int COUNT_DAMAGE_BLINKS = 3;
	private const float DAMAGE_BLINK_TIME = 0.1f;

	private BossComponent _boss;
	private UnitStateComponent _unitStateComponent;
	private GAFBakedMovieClip _gafMovieClip;
	private SettingsBossAnimationClipsComponent _clipsSettings;

	public BossAnimation (BossComponent boss, UnitStateComponent unitStateComponent) {
		_boss = boss;
		_unitStateComponent = unitStateComponent;
		_gafMovieClip = boss.GetGafMovieClip ();
		_clipsSettings = boss.GetSettingsAnimationClipsComponent ();
	}

	public void PlayApearAnimation () {
		_PlayClip (_clipsSettings.appearAnimationClipName, GAFWrapMode.Once);
	}

	public void PlayDisapearAnimation () {
		_PlayClip (_clipsSettings.disappearAnimationClipName, GAFWrapMode.Once);
	}

	/// <summary>
	/// The idle clip loops until the next clip replaces it.
	/// </summary>
	public void PlayRandomIdleAnimation () {
		List<string> idleClips = _clipsSettings.idleAnimationClipsName;
		string clip = idleClips [Random.Range (0, idleClips.Count)];
		_PlayClip (clip, GAFWrapMode.Loop);
	}

	public void PlayAttackAnimation () {
		KeyValuePair<string, uint> attackClip = _clipsSettings.GetAttackAnimationsClip ();
		_unitStateComponent.SetActiveState (true, _boss);
		_PlayClip (attackClip.Key, GAFWrapMode.Once);
		_boss.StartCoroutine (_DispatchAttackOnFrame (attackClip.Value));
	}

	/// <summary>
	/// There is no damage clip: the boss blinks a few times over the clip it is playing.
	/// </summary>
	public void PlayDamageAnimation () {
		_boss.StartCoroutine (_BlinkClip ());
	}

	private void _PlayClip (string clip, GAFWrapMode mode) {
		_gafMovieClip.setAnimationWrapMode (mode);
		_gafMovieClip.setSequence (clip, true);
	}

	private IEnumerator _DispatchAttackOnFrame (uint frameNumber) {
		// Frame 1 shows at once and every further frame after 1/targetFPS of game time.
		float delay = Mathf.Max (0f, frameNumber - 1f) / _gafMovieClip.settings.targetFPS;
		yield return new WaitForSeconds (delay);
		_unitStateComponent.SetActiveState (false, _boss);
		Dispatch (EVENT_ON_ATTACK, new GameEvent (_boss));
	}

	private IEnumerator _BlinkClip () {
		GameObject clipObject = _gafMovieClip.gameObject;
		for (int i = 0; i < COUNT_DAMAGE_BLINKS; i++) {
			clipObject.SetActive (false);
			yield return new WaitForSeconds (DAMAGE_BLINK_TIME);
			clipObject.SetActive (true);
			yield return new WaitForSeconds (DAMAGE_BLINK_TIME);
		}
	}
}
