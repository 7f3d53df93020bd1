/*
 * Fades a tip panel in or out over _time seconds. ShowAlpha and HideAlpha set a direction flag and
 * record the start time, then Update samples the matching curve each frame. Once the time has
 * passed, Update snaps alpha to exactly 1 or 0 and clears the flag. Showing wins if both flags are
 * set.
 */
using UnityEngine;

public class TutorialTip : MonoBehaviour
{
	[SerializeField]
	private UIPanel _tipPanel;
	
	[SerializeField]
	private AnimationCurve _showCurve;
	
	[SerializeField]
	private AnimationCurve _hideCurve;
	
	[SerializeField]
	private bool _hasToShow;
	[SerializeField]
	private bool _hasToHide;
	
	private float _startTime;
	
	[SerializeField]
	private float _time = 1;
	
	private void Update()
	{
		if (_hasToShow)
		{
			// Time.time is scaled time, so the fade stalls while timeScale is 0.
			float deltaTime = Time.time-_startTime;

			if (deltaTime <= _time)
			{
				// With _time 1, a frame 0.25 s after ShowAlpha samples the curve at 0.25.
				float parameterT = deltaTime / _time;
				float currentValue = _showCurve.Evaluate(parameterT);
				_tipPanel.alpha = currentValue;
			}
			else
			{
				_tipPanel.alpha = 1;
				_hasToShow = false;
			}
		}
		else if (_hasToHide)
		{
			float deltaTime = Time.time-_startTime;
			
			if (deltaTime <= _time)
			{
				float parameterT = deltaTime / _time;
				float currentValue = _hideCurve.Evaluate(parameterT);
				_tipPanel.alpha = currentValue;
			}
			else
			{
				_hasToHide = false;
				_tipPanel.alpha = 0;
			}
		}
	}
	
	public void ShowAlpha()
	{
		_hasToShow = true;
		_hasToHide = false;
		_startTime = Time.time;
	}
	
	public void HideAlpha()
	{
		_hasToHide = true;
		_hasToShow = false;
		_startTime = Time.time;
	}
	
	public void OnClick()
	{
		// Touch ID -1 shows the tip, and any other ID hides it.
		if (UICamera.currentTouchID == -1)
			ShowAlpha();
		else
			HideAlpha();
	}
}
