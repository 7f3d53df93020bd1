/*
 * Forwards press events from a child object to the sliding panel found among its parents, so the
 * child can act as the panel's handle.
 */
using Norveren;
using Norveren.Event;
using UnityEngine;

public class ListenerButtonSlider : SceneComponent
{
    private BottomSlidingPanelComponent _bottomSlidingComponent;
   
    private void Start()
    {   
        _bottomSlidingComponent = GetComponentInParent<BottomSlidingPanelComponent>();
    }

    public void OnPress(bool isDown)
    {
		_bottomSlidingComponent.OnPress(isDown);
    }
}
