/*
 * Shows a ring of hero items, one of them at the center point. A swipe tweens the centered item
 * out to one side and the neighbor on the other side into the center. The centered index wraps at
 * both ends of the list.
 */
using UnityEngine;
using System.Collections.Generic;
using Norveren;
using World = Game.World;

public class HeroesSwipePanelComponent : SceneComponent {

	public Transform leftPosition;
	public Transform centerPosition;
	public Transform rightPosition;

	public List <GameObject> items;

	public iTween.EaseType easeType;

	private int _centeredItem;

	public override void OnStart () {
		// The player's race enum value is used directly as the item index, so the item order must
		// match the race values.
		_centeredItem = (int)World.GetPlayerRace();
	}

	public void SwipeItemsToLeft (float swipeTime) {
		// Every swipe tween shares this name, so stopping it halts any swipe still running before
		// the new one starts.
		iTween.StopByName ("heroSwiping");
		iTween.MoveTo(items[_centeredItem], iTween.Hash("name", "heroSwiping", "position", leftPosition, "time", swipeTime, "easetype", easeType));
		int _rightItem = GetRightItem();
		// The incoming item is first placed instantly at the right point so it slides in from that
		// side.
		items[_rightItem].transform.localPosition = rightPosition.localPosition;
		iTween.MoveTo(items[_rightItem], iTween.Hash("name", "heroSwiping", "position", centerPosition, "time", swipeTime, "easetype", easeType));
		_centeredItem = _rightItem;
	}

	public void SwipeItemsToRight (float swipeTime) {
		iTween.StopByName ("heroSwiping");
		iTween.MoveTo(items[_centeredItem], iTween.Hash("name", "heroSwiping", "position", rightPosition, "time", swipeTime, "easetype", easeType));
		int _leftItem = GetLeftItem();
		items[_leftItem].transform.localPosition = leftPosition.localPosition;
		iTween.MoveTo(items[_leftItem], iTween.Hash("name", "heroSwiping", "position", centerPosition, "time", swipeTime, "easetype", easeType));
		_centeredItem = _leftItem;
	}
	
	private int GetRightItem () {
		// With 3 items, index 2 wraps to 0; GetLeftItem wraps 0 to 2 in the same way.
		if (_centeredItem == items.Count - 1) {
			return 0;
		} else {
			return _centeredItem + 1;
		}
	}
	
	private int GetLeftItem () {
		if (_centeredItem == 0) {
			return items.Count - 1;
		} else {
			return _centeredItem - 1;
		}
	}
	
	public int GetCurrentHeroNumber() {
		Debug.Log("GetCurrentHeroNumber = " + _centeredItem);
		return _centeredItem;
	}

	/// <summary>
	/// When no name matches, nothing changes. When several items share the name, each match rehides
	/// all items, so the last match stays centered.
	/// </summary>
	public void CenterOnItemByName (string targetName) {
		for (int i = 0; i < items.Count; i++) {
			if (items[i].name == targetName) {
				HideAllItems ();
				_centeredItem = i;
				items[_centeredItem].transform.localPosition = centerPosition.localPosition;
			}
		}
	}

	public	void HideAllItems() {
		foreach (GameObject item in items) {
			item.transform.localPosition = rightPosition.localPosition;
		}
	}
}
