/*
 * Keeps this object's AudioSource volume in step with SoundManager. Awake copies the manager's
 * current soundsVolume, Start subscribes to "on_change_sound", and OnDestroy removes that
 * listener. Each path first checks that an AudioSource is attached, so objects without one are
 * left alone.
 */
using UnityEngine;
using Norveren;
using Norveren.Event;

public class SoundVolumeControlComponent : SceneComponent
{
	public SoundVolumeControlComponent () {}

	private void Awake () {
		if (_IsAudioSourceComponentExist ()) {
			_SetVolume ();
		}
	}

	private void Start () {
		SoundManager.GetInstanse ().AddListener ("on_change_sound", _OnChangeSound);
	}

	private void OnDestroy () {
		SoundManager.GetInstanse ().RemoveListener ("on_change_sound", _OnChangeSound);
	}

	private void _OnChangeSound(GameEvent evt) {
		// The cast unboxes an int, so the event's Target must carry a boxed int and the volume is
		// always a whole number.
		float volume = (int)evt.Target;
		if (_IsAudioSourceComponentExist ()) {
			GetComponent<AudioSource> ().volume = volume;
		}
	}

	private void _SetVolume () {
		if (_IsAudioSourceComponentExist ()) {
			GetComponent<AudioSource> ().volume = SoundManager.GetInstanse().soundsVolume;
		}
	}

	private bool _IsAudioSourceComponentExist () {
		// Any exception from the lookup counts as no AudioSource.
		try {
			return GetComponent<AudioSource> () != null;
		} catch {
			return false;
		}
	}
}
