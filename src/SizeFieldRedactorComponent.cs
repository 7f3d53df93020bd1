/*
 * Edits the field size: xFieldSize holds the column count and yFieldSize the row count, both
 * mirrored into _data. Initialize shows the level's values, registers the input handlers and
 * immediately dispatches EVENT_SET_SIZE_FIELD through OnClickButtonAccept. Typing keeps one digit.
 * Submitting or leaving a field clamps columns to 3–7 and rows to 5–7.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using Norveren.Event;

public class SizeFieldRedactorComponent : BaseRedactorComponent, IRedactorComponent {
	public UIInput xFieldSize;
	public UIInput yFieldSize;
	public const int MAX_WIDTH = 7;
	public const int MAX_HEIGHT = 7;
	public const int MIN_WIDTH = 3;
	public const int MIN_HEIGHT = 5;
	public const string EVENT_SET_SIZE_FIELD = "on_size_field_set";

	private Dictionary<string, object> _data = new Dictionary<string, object>();
//-----------------------------------------------------------------------------

	public Dictionary<string, object> GetData() {
		return _data;
	}

	//---------------
	public void Initialize(Dictionary<string, object> levelData) {
		var rows = levelData["rows"].ToString();
		var columns = levelData["columns"].ToString();

	  xFieldSize.label.text = columns;
		yFieldSize.label.text = rows;

		_RegisterListeners();

		Write(_data, "rows", rows);
		Write(_data, "columns", columns);

		OnClickButtonAccept();
	}



	private void _RegisterListeners() {
		xFieldSize.OnTextChanged += _OnTextInputField;
		yFieldSize.OnTextChanged += _OnTextInputField;

		xFieldSize.OnSelected += _OnSelectedInputField;
		yFieldSize.OnSelected += _OnSelectedInputField;

		xFieldSize.onSubmit += _OnSubmitWidthLabel;
		yFieldSize.onSubmit += _OnSubmitHeightLabel;
	}

	//----------
	private void _OnTextInputField(UIInput input, string inputText) {
		input.text = _CorrectValidationOfInputField(inputText);
	}

	private void _OnSelectedInputField(UIInput inputField, bool isSelected) {
		if (isSelected) {
			ResetInputField(inputField);

			return;
		}

		// Leaving a field submits its current text, so the value is clamped and stored.
		inputField.onSubmit(inputField.text);
	}

	private void _OnSubmitWidthLabel(string inputstring) {
		if(string.IsNullOrEmpty(inputstring)) {
			xFieldSize.text = MIN_WIDTH.ToString();
		}
      
		int width = Convert.ToInt32(xFieldSize.text);
		// Example: "9" becomes 7 and "1" becomes 3; an empty field is first set to 3.
		width = Mathf.Clamp(width, MIN_WIDTH, MAX_WIDTH);
		xFieldSize.text = width.ToString();
	  Write(_data, "columns", xFieldSize.label.text);
	}

	private void _OnSubmitHeightLabel(string inputstring) {
    if(string.IsNullOrEmpty(inputstring)) {
      yFieldSize.text = MIN_HEIGHT.ToString();
    }

		int height = Convert.ToInt32(yFieldSize.text);
		// Rows clamp to 5–7, so "2" becomes 5.
		height = Mathf.Clamp(height, MIN_HEIGHT, MAX_HEIGHT);
		yFieldSize.text = height.ToString();
	  Write(_data, "rows", yFieldSize.label.text);
	}

	//----------
	private string _CorrectValidationOfInputField(string input) {
		// Keeps only the last character when it is a digit: "57" becomes "7", and "5a" becomes
		// empty.
		var pattern = @"\d$";
		var result = Regex.Match(input, pattern, RegexOptions.None).Value;
		return result;
	}

	public void OnClickButtonAccept() {
		int height = Convert.ToInt32(yFieldSize.label.text);
		int width = Convert.ToInt32(xFieldSize.label.text);

		// x holds rows and y holds columns, so 6 rows by 4 columns dispatch (6, 4).
		Vector2 fieldDimensions = new Vector2(height, width);
		Dispatch(EVENT_SET_SIZE_FIELD, new GameEvent(fieldDimensions));
	}
}
