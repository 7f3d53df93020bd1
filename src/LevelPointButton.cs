/*
 * Level button on the chapter map: ChapterController sets its locked or unlocked art and star
 * count, and when unlocked it forwards clicks to the controller by reflection.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

public class LevelPointButton : Button {
	
	public int buttonValue;
	[SerializeField]
	bool isActive;
	[SerializeField]
	List<UISprite> _stars;
	[SerializeField]
	string _activeStarName;
	[SerializeField]
	string _inactiveStarName;
	[SerializeField]
	GameObject _unlockedLevelButton;
	[SerializeField]
	GameObject _lockedLevelButton;
	[SerializeField]
	GameObject _starsPanel;
	[SerializeField]
	UILabel _label;

	void Start()
	{
		controller = FindObjectOfType(typeof(ChapterController)) as ChapterController;
	}
	
	void OnClick() {
		if (isActive) {			
			System.Type type = controller.GetType ();
			// Looks up the public controller method named "OnClick" plus buttonName and passes
			// buttonValue; if none exists, GetMethod returns null and Invoke throws.
			MethodInfo methodInfo = type.GetMethod ("OnClick" + buttonName);
			methodInfo.Invoke (controller, new object[]{buttonValue});
		}
	}
	
	public void SetActiveStarsAmount(int amount) {
		_starsPanel.SetActive (true);
		// With 3 stars and amount 2, stars 0 and 1 get the active sprite and star 2 the inactive
		// one; an amount of 0 or less leaves every star inactive.
		for (int i = 0; i < _stars.Count; i++) {
			if (i < amount){
				_stars[i].spriteName = _activeStarName;
			}else {
				_stars[i].spriteName = _inactiveStarName;
			}
		}
	}
	
	public void SetPointActive() {
		isActive = true;
		_lockedLevelButton.SetActive (false);
		_unlockedLevelButton.SetActive (true);
		_starsPanel.SetActive (true);
	}
	
	public void SetPointInactive () {
		isActive = false;
		_lockedLevelButton.SetActive (true);
		_unlockedLevelButton.SetActive (false);
		_starsPanel.SetActive (false);
	}

	public void SetButtonValue(int newValue) {
		buttonValue = newValue;
		_label.text = newValue.ToString ();
	}

}
