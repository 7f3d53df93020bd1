/*
 * Shows and hides a dialog either at once or with an iTween scale animation, and can start a
 * delayed score count on an attached indicator. Awake records the prefab's scale, and every show
 * path returns to that scale, because the scaling hide leaves the object active but shrunk to
 * 0.001. Only the scaling methods update _isVisible, so IsOpened and ToogleWithScaling follow
 * those calls and not ShowDialogWindow or HideDialogWindow. The optional fullscreen background is
 * switched together with the dialog.
 */
using UnityEngine;
using Norveren;

public class DialogWindow : SceneComponent, IDialog {
	[SerializeField]
	private UILabel
		dialogText;

	[SerializeField]
	protected UISprite
		_fullscreenBackground;

	[SerializeField]
	protected float
		_scalingDuration = 2.0f;

	[SerializeField]
	protected ScoresIndicator
		scoresIndicator;

	private Vector3
		_dialogNormalSize;
	private int
		_scoresFrom;
	private int
		_scoresTo;
	private float
		_scoresAnimationDuration;

	bool _isVisible = false;

	private void Awake() {
		_dialogNormalSize = transform.localScale;
	}

	public virtual void ShowDialogWindow () {
		this.gameObject.SetActive (true);
		this.transform.localScale = _dialogNormalSize;
		if (_fullscreenBackground) {
			_fullscreenBackground.gameObject.SetActive (true);
		}
	}
		
	public void HideDialogWindow () {
		this.gameObject.SetActive (false);
		if (_fullscreenBackground) {
			_fullscreenBackground.gameObject.SetActive (false);
		}
	}

	public void SetText(string text) {
		dialogText.text = text;
	}

	public virtual void ShowDialogWithScaling () {
		if (_fullscreenBackground) {
			_fullscreenBackground.gameObject.SetActive (true);
		}
			
		this.gameObject.SetActive (true);
		// Starts from a tiny rather than zero scale and grows with a spring ease; ignoretimescale
		// keeps it animating while Time.timeScale is 0.
		this.transform.localScale = (Vector3.one * 0.001f);

		iTween.ScaleTo (this.gameObject,
			iTween.Hash ("scale", _dialogNormalSize,
			"time", _scalingDuration,
			"easetype", iTween.EaseType.spring,
			"ignoretimescale", true)
		);

		_isVisible = true;

	}

	public void HideDialogWithScaling () {

		SoundManager.GetInstanse().ProceedMusic();

		if(_fullscreenBackground) {
			_fullscreenBackground.gameObject.SetActive (false);
		}

		iTween.ScaleTo (this.gameObject,
			iTween.Hash ("scale", Vector3.one * 0.001f,
			"time", _scalingDuration,
			"easetype", iTween.EaseType.easeOutExpo,
			"ignoretimescale", true)
		);

		_isVisible = false;
	}

	/// <summary>
	/// Same as the overload above except the shrink waits delay seconds; the background is hidden
	/// at once, before the delay.
	/// </summary>
	public void HideDialogWithScaling ( float delay ) {

		SoundManager.GetInstanse().ProceedMusic();

		if(_fullscreenBackground) {
			_fullscreenBackground.gameObject.SetActive (false);
		}

		iTween.ScaleTo (this.gameObject,
			iTween.Hash ("scale", Vector3.one * 0.001f,
			"time", _scalingDuration,
			"easetype", iTween.EaseType.easeOutExpo,
			"ignoretimescale", true,
			"delay", delay)
		);

		_isVisible = false;
	}

	public void ToogleWithScaling () {
		if (_isVisible) {
			HideDialogWithScaling ();
		} else {
			ShowDialogWithScaling ();
		}
	}

	/// <summary>
	/// Invoke cannot pass arguments, so the values go into fields first; a second call before the
	/// delay ends overwrites them for both pending runs.
	/// </summary>
	public void ShowAnimatedScores(int scoresFrom, int scoresTo, float delay, float animationDuration) {
		_scoresFrom = scoresFrom;
		_scoresTo = scoresTo;
		_scoresAnimationDuration = animationDuration;

		// The method name string must match StartScoresAnimation exactly, or the call silently
		// never happens.
		Invoke ("StartScoresAnimation", delay);
	}

	private void StartScoresAnimation() {
		if (scoresIndicator == null )
			return;

		scoresIndicator.ShowScoresAnimated (_scoresFrom, _scoresTo, _scoresAnimationDuration);
	}

	public bool IsOpened () {
		return _isVisible;
	}
}
