using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One page of the chapter map: a fixed set of LevelPointButton children, numbered in hierarchy
/// order. Initialize(first, end) gives them the values first..end - 1 (end is the first value past
/// the page, so Initialize(i - 35, i) makes 35 points); children left over are hidden and are not
/// among GetLevelButtons.
/// </summary>
public class ChapterButtonsChunk : MonoBehaviour {

	private List<LevelPointButton> _levelButtons = new List<LevelPointButton>();

	public void Initialize(int firstLevel, int endLevel) {
		_levelButtons.Clear ();
		LevelPointButton[] buttons = GetComponentsInChildren<LevelPointButton> (true);
		int level = firstLevel;
		foreach (LevelPointButton button in buttons) {
			if (level < endLevel) {
				button.SetButtonValue (level);
				_levelButtons.Add (button);
				level++;
			} else {
				button.gameObject.SetActive (false);
			}
		}
	}

	public List<LevelPointButton> GetLevelButtons() {
		return _levelButtons;
	}
}
