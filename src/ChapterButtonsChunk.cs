using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One page of the chapter map: a fixed set of LevelPointButton children, numbered in hierarchy
/// order. Initialize(first, last) gives them the values first..last (both included); children
/// left over are hidden and are not among GetLevelButtons.
/// </summary>
public class ChapterButtonsChunk : MonoBehaviour {

	private List<LevelPointButton> _levelButtons = new List<LevelPointButton>();

	public void Initialize(int firstLevel, int lastLevel) {
		_levelButtons.Clear ();
		LevelPointButton[] buttons = GetComponentsInChildren<LevelPointButton> (true);
		int level = firstLevel;
		foreach (LevelPointButton button in buttons) {
			if (level <= lastLevel) {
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
