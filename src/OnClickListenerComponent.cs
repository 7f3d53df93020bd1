/*
 * Re-dispatches NGUI's OnClick as EVENT_ON_CLICK with this component as the event target.
 */
using Norveren;
using Norveren.Event;

public class OnClickListenerComponent : SceneComponent {
	public const string EVENT_ON_CLICK = "on_click_by_colider"; 

	void OnClick() {
		Dispatch(EVENT_ON_CLICK, new GameEvent(this));
	}
}
