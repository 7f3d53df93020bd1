/*
 * Edits a level's magic settings: an on/off checkbox that shows or hides the magic panel, and
 * three count fields for kill, freeze and teleport magic. Initialize copies the level's values
 * into the fields and into _data, which GetData hands out. Text is filtered as it is typed.
 * Submitting or leaving a field clamps the value to 0–99 and stores it. Toggling the checkbox also
 * dispatches EVENT_SWITCH_MAGIC_USING.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Norveren.Event;

public class MagicRedactorComponent : BaseRedactorComponent, IRedactorComponent {
	public UIInput killMagicInput;
	public UIInput freezeMagicInput;
	public UIInput teleportMagicInput;
	public GameObject magicPanel;

	private const int MIN_VALUE_MAGIC_COUNT = 0;
	private const int MAX_VALUE_MAGIC_COUNT = 99;
	public const string EVENT_SWITCH_MAGIC_USING = "on_switch_magic_using";

	private UICheckbox 		_checkboxMagicUsing;

	/// <summary>
	/// Holds the three counts as strings and "magic" as "true" or "false".
	/// </summary>
	private Dictionary<string, object> _data = new Dictionary<string, object>();

//-----------------------------------------------------------------------------

	public Dictionary<string, object> GetData() {
		return _data;
	}

	public void Initialize(Dictionary<string, object> levelData) {
		if (_checkboxMagicUsing == null) {
			_checkboxMagicUsing = GetComponent<UICheckbox>();
		}
		// The "magic" key must be present, because the dictionary indexer throws when it is
		// missing.
		var isMagic = Convert.ToBoolean(levelData["magic"]);
		_InitializeMagicCountFields(levelData);

		SetMagicUsingState(isMagic);
		_InitializeEvents();
	}

	private void _InitializeMagicCountFields(Dictionary<string, object> levelData) {
		// Each count defaults to 1 when the level data lacks the matching key.
		var killMagicCount = 1;
		var freezeMagicCount = 1;
		var teleportMagicCount = 1;

		if (levelData.ContainsKey("killMagic")) {
			killMagicCount = int.Parse(levelData["killMagic"].ToString());
		}
		if (levelData.ContainsKey("freezeMagic")) {
			freezeMagicCount = int.Parse(levelData["freezeMagic"].ToString());
		}
		if (levelData.ContainsKey("teleportMagic")) {
			teleportMagicCount = int.Parse(levelData["teleportMagic"].ToString());
		}

		killMagicInput.text = killMagicCount.ToString();
		freezeMagicInput.text = freezeMagicCount.ToString();
		teleportMagicInput.text = teleportMagicCount.ToString();

		Write(_data, "killMagic", killMagicInput.text);
		Write(_data, "freezeMagic", freezeMagicInput.text);
		Write(_data, "teleportMagic", teleportMagicInput.text);
	}

	private void _InitializeEvents() {
		killMagicInput.OnTextChanged += _OnTextChangedHandler;
		freezeMagicInput.OnTextChanged += _OnTextChangedHandler;
		teleportMagicInput.OnTextChanged += _OnTextChangedHandler;

		killMagicInput.OnSelected += _OnSelectedInputField;
		freezeMagicInput.OnSelected += _OnSelectedInputField;
		teleportMagicInput.OnSelected += _OnSelectedInputField;

		killMagicInput.onSubmit += _OnSubmitInputKillMagic;
		freezeMagicInput.onSubmit += _OnSubmitInputFreezeMagic;
		teleportMagicInput.onSubmit += _OnSubmitInputTeleportMagic;
	}

	private void _OnSubmitInputTeleportMagic(string inputstring) {
		_OnSubmitInputAnyMagic(teleportMagicInput, inputstring);
		Write(_data, "teleportMagic", teleportMagicInput.text);
	}

	private void _OnSubmitInputFreezeMagic(string inputstring) {
		_OnSubmitInputAnyMagic(freezeMagicInput, inputstring);
		Write(_data, "freezeMagic", freezeMagicInput.text);
	}

	private void _OnSubmitInputKillMagic(string inputstring) {
		_OnSubmitInputAnyMagic(killMagicInput, inputstring);
		Write(_data, "killMagic", killMagicInput.text);
	}

//-----------------------------------------------------------------------------

	private void _OnTextChangedHandler(UIInput input, string inputText) {
		input.text = _CorrectValidationOfInputField(inputText);
	}

	private void _OnSelectedInputField(UIInput inputField, bool isSelected) {
		if (isSelected) {
			ResetInputField(inputField);

			return;
		}

		// Losing focus runs the field's submit handler with its current text, so leaving a field
		// commits it just like submitting.
		inputField.onSubmit(inputField.text);
	}

	private void _OnSubmitInputAnyMagic(UIInput inputField, string inputstring) {
		if(string.IsNullOrEmpty(inputstring)) {
			// An empty field becomes 0 before clamping.
			inputstring = MIN_VALUE_MAGIC_COUNT.ToString();
		}
			
		inputField.text = ClampInputValue(inputstring, MIN_VALUE_MAGIC_COUNT, MAX_VALUE_MAGIC_COUNT);
	}

	private string _CorrectValidationOfInputField(string text) {
		var pattern = @"(\d{1,4})$";
		// Keeps at most four digits at the end of the text: "ab123" becomes "123", "12345" becomes
		// "2345", and text ending in a non-digit becomes empty.
		var result = Regex.Match(text, pattern, RegexOptions.None).Value;

		return result;

	}
//-----------------------------------------------------------------------------

	public void SetMagicUsingState(bool state) {
		// Unlike OnSwitchCheckbox, this also sets the checkbox itself and dispatches no event.
		_checkboxMagicUsing.isChecked = state;
		magicPanel.gameObject.SetActive(state);
		// bool.ToString gives "True" or "False", so lowering stores "true" or "false".
		Write(_data, "magic", state.ToString().ToLower());
	}

	public void OnSwitchCheckbox (bool state) {
		magicPanel.gameObject.SetActive(state);
		Write(_data, "magic", state.ToString().ToLower());
		Dispatch(EVENT_SWITCH_MAGIC_USING, new GameEvent(state));
	}
}
