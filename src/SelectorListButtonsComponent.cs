/*
 * Keeps one highlighted button in a list: Awake subscribes to each button's click event, and any
 * click greys every button's child sprite before colouring the clicked one.
 */
using Norveren;
using System.Collections.Generic;
using Norveren.Event;
using UnityEngine;

public class SelectorListButtonsComponent : SceneComponent {
    public List<OnClickListenerComponent> listOnClickComponents;
    private Color32 colorActiveButton = new Color32(243, 131, 12, 255);
    private Color32 colorNonActiveButton = new Color32(148, 148, 148, 255);

    void Awake() {
        _Initialize();
    }

    void _Initialize() {
        foreach (var buttonComponent in listOnClickComponents) {
            buttonComponent.AddListener(OnClickListenerComponent.EVENT_ON_CLICK, _OnClickAnyButton);
        }
    }

    void _OnClickAnyButton(GameEvent evt) {
        foreach (OnClickListenerComponent buttonComponent in listOnClickComponents) {
            buttonComponent.GetComponentInChildren<UISprite>().color = colorNonActiveButton;
        }

        // The event target is the OnClickListenerComponent that raised it, since that component
        // passes itself when dispatching.
        OnClickListenerComponent onClickListenerComponent = (OnClickListenerComponent)evt.Target;
        onClickListenerComponent.GetComponentInChildren<UISprite>().color = colorActiveButton;
    }
}
