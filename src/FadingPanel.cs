using UnityEngine;

/// <summary>
/// A full-screen overlay on its own panel. Both calls make it fully opaque and fade it out:
/// UnfadeScreen slowly, to reveal the scene, Flash quickly. A new call restarts the fade.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class FadingPanel : MonoBehaviour {

	private const float UNFADE_DURATION = 1f;
	private const float FLASH_DURATION = 0.3f;

	private UIPanel _panel;
	private float _fadeDuration;
	private float _fadeTime;
	private bool _isFading;

	void Awake() {
		_panel = GetComponent<UIPanel> ();
	}

	public void UnfadeScreen() {
		_StartFade (UNFADE_DURATION);
	}

	public void Flash() {
		_StartFade (FLASH_DURATION);
	}

	void _StartFade(float duration) {
		_fadeDuration = duration;
		_fadeTime = 0f;
		_isFading = true;
		_panel.alpha = 1f;
	}

	void Update() {
		if (!_isFading) {
			return;
		}
		_fadeTime += Time.deltaTime;
		_panel.alpha = 1f - Mathf.Clamp01 (_fadeTime / _fadeDuration);
		if (_fadeTime >= _fadeDuration) {
			_isFading = false;
		}
	}
}
