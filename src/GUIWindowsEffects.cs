/*
 * Plays a three-state notification on a target with iTween: it snaps to the start transform, moves
 * and scales to the show transform over timeToAppear, holds, then moves and scales to the end
 * transform over timeToHide.
 */
using UnityEngine;

public class GUIWindowsEffects {

	public void ShowPlayerDownTopNotification(GameObject target, Transform stateStart, Transform stateShow, Transform stateEnd, float timeToAppear, float timeToShow, float timeToHide,
	                                          iTween.EaseType easeType) {
		target.transform.position = stateStart.position;
		target.transform.localScale = stateStart.localScale;
		
		iTween.MoveTo(target, iTween.Hash(
			"position", stateShow,
			"time", timeToAppear,
			"easetype", easeType
			));
		
		iTween.ScaleTo( target, iTween.Hash("scale", stateShow,
		                                    "time", timeToAppear,
		                                    "easetype", easeType)
		               );
		
		// The hide tweens wait for appear plus hold time: with 0.3, 2 and 0.3 seconds the target
		// reaches show at 0.3, leaves at 2.3 and finishes at 2.6.
		iTween.MoveTo(target, iTween.Hash(
			"position", stateEnd,
			"time", timeToHide,
			"easetype", easeType,
			"delay", (timeToAppear + timeToShow)
			));
		
		
		iTween.ScaleTo( target, iTween.Hash("scale", stateEnd,
		                                    "time", timeToHide,
		                                    "easetype", easeType,
		                                    "delay", (timeToAppear + timeToShow) )
		               );
		
	}
	
}
