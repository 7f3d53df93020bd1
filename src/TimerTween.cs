using UnityEngine;

public class TimerTween : MonoBehaviour {
	
	public Transform openedPositionObject;
	public Transform closedPositionObject;
	
	private float _stabilizationTime = 0.5f;
	
	private iTween.EaseType easeType = iTween.EaseType.spring;
	
	public void Open(){
		Vector3 temp = openedPositionObject.position;
		
		iTween.MoveTo(gameObject, iTween.Hash(	"position", temp,
												"time", _stabilizationTime,
												"easetype", easeType));
	}
	
	public void Close(){
		Vector3 temp = closedPositionObject.position;
		
		iTween.MoveTo(gameObject, iTween.Hash(	"position", temp,
												"time", _stabilizationTime,
												"easetype", easeType));
	}
}
