/*
 * Plays a clip through the attached AudioSource at the sound manager's volume, then removes its
 * own game object once the clip's length has passed.
 */
using System.Collections;
using Norveren;
using UnityEngine;

public class BossSoundPlayer : SceneComponent {
    private AudioSource _audioSource;
    private SoundManager _soundManager = SoundManager.GetInstanse();
    private void Awake() {
        _audioSource = GetComponent<AudioSource>();
    }
    public void Play(AudioClip clip) {
        _audioSource.volume = _soundManager.GetSoundsVolume();
        _audioSource.clip = clip;
        _audioSource.Play();
        // A 2.5-second clip destroys the object 2.5 seconds after this call.
        StartCoroutine(SelfDestroy(clip.length));
    }
    public IEnumerator SelfDestroy(float clipLength) {
        yield return new WaitForSeconds(clipLength);
        DestroyImmediate(gameObject);
    }
}
