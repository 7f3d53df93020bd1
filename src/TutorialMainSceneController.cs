/*
 * FlashingUIObject pulses a UIPanel's alpha by sampling a curve with a parameter that advances in
 * real time and wraps back to 0. Because it uses real time, the pulse keeps running while
 * timeScale is 0. TutorialMainSceneController hides the preloader on init. On tap it shows the
 * preloader, hides the flashing label and loads the "TutorialSingle" scene.
 */
using Game;
using Norveren;
using UnityEngine;

public class FlashingUIObject : MonoBehaviour
{
	[SerializeField]
	private bool _isActive = true;

	[SerializeField]
	private UIPanel _uiPanel;

	[SerializeField]
	private float _changeSpeed;

	[SerializeField]
	private AnimationCurve _curve;

	private float _lastTime;
	private float deltaTime;

	private float parameterT = 0.5f;

	void Start()
	{
		if (_uiPanel == null)
			_uiPanel = GetComponentInChildren<UIPanel>();
	}

	void Update()
	{
		if (_isActive == false)
			return;

		// A zero _lastTime marks the first update, so that frame's delta is 0.
		if (_lastTime == 0)
			_lastTime = Time.realtimeSinceStartup;

		deltaTime = Time.realtimeSinceStartup - _lastTime;
		_lastTime = Time.realtimeSinceStartup;

		// With _changeSpeed 0.5 a full cycle takes 2 s, and the first wrap comes after 1 s because
		// the parameter starts at 0.5.
		parameterT += _changeSpeed * deltaTime;

		// Resetting to 0 instead of subtracting 1 drops any overshoot past 1.
		if (parameterT >= 1)
			parameterT = 0;

		_uiPanel.alpha = _curve.Evaluate(parameterT);
	}
}

public class TutorialMainSceneController : Game.SceneController
{
	[SerializeField]
	private GameObject _flashingLabel;

	protected override void OnInit()
	{
		HidePreloader();
	}

	private void OnClickTapButton()
	{
		ShowPreloader();
		_flashingLabel.SetActive(false);
		LoadScene("TutorialSingle");
	}
}
