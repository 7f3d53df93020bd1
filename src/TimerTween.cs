/*
 * Moves its GameObject with iTween over half a second, spring-eased, to the current position of
 * openedPositionObject on Open or of closedPositionObject on Close.
 */
using UnityEngine;

public class TimerTween : MonoBehaviour {
	
	public Transform openedPositionObject;
	public Transform closedPositionObject;
	
	private float _stabilizationTime = 0.5f;
	
	private iTween.EaseType easeType = iTween.EaseType.spring;
	
	public void Open(){
		iTween.MoveTo(gameObject, iTween.Hash(	"position", openedPositionObject.position,
												"time", _stabilizationTime,
												"easetype", easeType));
	}
	
	public void Close(){
		iTween.MoveTo(gameObject, iTween.Hash(	"position", closedPositionObject.position,
												"time", _stabilizationTime,
												"easetype", easeType));
	}
}
