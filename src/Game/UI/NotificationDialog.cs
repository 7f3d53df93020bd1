/*
 * Loads a notification panel from Resources, slides it down to an open height after an optional
 * delay, then slides it back up on a timer. Show schedules the move-in by method name, and the
 * move-in schedules Hide, so one Show call produces the whole in-and-out cycle.
 */
using UnityEngine;

namespace Game.UI {
	using Norveren;

	public class NotificationDialog : SceneComponent 
	{
		public const float SHOW_NOTIFICATION_DELAY = 2.5f;

		float openedPositionY = 1.6f;
		float closedPositionY = 2.0f;
		float  _stabilizationTime = 0.5f;
		const float TIME_TO_CLOSE = 2.0f;
		iTween.EaseType easeType = iTween.EaseType.spring;

		public static NotificationDialog CreateInstance() {
			Debug.Log ("NotificationDialog::CreateInstance");
			string prefabPath = "Prefabs/NotificationDialog";

			NotificationDialog instance = (NotificationDialog) Instantiate(Resources.Load(prefabPath, typeof(NotificationDialog)));
			return instance;
		}

		public void Show(float delay = 0){
			Invoke ("_ShowNotificationDialog", delay);
		}

		private void _ShowNotificationDialog() {
			Vector3 state = new Vector3 (0, openedPositionY, transform.position.z);
			
			iTween.MoveTo(gameObject, iTween.Hash("position", state,
			                                      "time", _stabilizationTime,
			                                      "easetype", easeType));
			// The close timer counts from the start of the 0.5-second slide-in, so the panel rests
			// open for about 1.5 seconds.
			Invoke ("Hide", TIME_TO_CLOSE);
		}

		public void Hide(){
			Vector3 state = new Vector3(0, closedPositionY, transform.position.z);
			
			iTween.MoveTo(gameObject, iTween.Hash("position", state,
			                                      "time", _stabilizationTime,
			                                      "easetype", easeType));
		}
	}
}
