/*
 * A level-list item that shows the given name and, when clicked, sends a GameEvent whose target is
 * that label text to the callback passed to Initialize.
 */
using UnityEngine;
using System;

using Norveren;
using Norveren.Event;

public class ItemLevelComponent : SceneComponent {
	private UILabel		_label;
	private EventCallback _OnClick;

	//--------------------------------------------------------------------------
	public void Initialize(string name, EventCallback OnClick) {
		_label = GetComponentInChildren<UILabel>();
		if (!_IsExist(_label)) {
			Debug.LogError("ItemLevelComponent::Initialize [Label no exist]");
			return;
		}

		_label.text = name;
		// Uses +=, so each Initialize call adds another callback.
		_OnClick += OnClick;
	}

	//--------------------------------------------------------------------------
	public void OnClickItem() {
		GameEvent evt = new GameEvent(_label.text);
		_OnClick(evt);
	}

	//--------------------------------------------------------------------------
	private bool _IsExist(UnityEngine.Object obj) {
		return obj != null;
	}
}
