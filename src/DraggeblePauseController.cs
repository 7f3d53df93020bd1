/*
 * Drives a pause panel that can be dragged down from its resting height or nudged open and shut,
 * while MovingPanelController finishes each motion and snaps it to the top or bottom. Start caches
 * the panel's resting Y. While a press is active, Update moves the panel after the pointer,
 * keeping the grab offset, and on every such frame also stops time and shows the background.
 * Releasing clears the drag flag so MovingPanelController takes over again.
 */
using UnityEngine;
using Norveren;

public class DraggeblePauseController : MonoBehaviour {
	[SerializeField]
	private GameObject _backGround;

	[SerializeField]
	private GameObject _movingPanel;

	[SerializeField]
	private float _depth = 0.65f;

	[SerializeField]
	private float _speedMoving = 0.001f;

	[SerializeField]
	protected UISlicedSprite
		panelSprite;

	[SerializeField]
	protected string
		panelSpriteName = string.Empty;

	/// <summary>
	/// When true, opening the panel sets Time.timeScale to 0 and marks the pause as selected.
	/// </summary>
	public bool _isTimeStoped = true;

	private bool _isSelected = false;
	private float _startY = 0.0f;
	private MovingPanelController _movingPanelController = null;
	private Transform _myTransform;
	private float _offSetY = 0.0f;
	private bool _isPauseSelected = false;

	public float SpeedMoving {
		get {
			return _speedMoving;
		}
	}

	public float StartY {
		get {
			return _startY;
		}
	}

	public float Depth {
		get {
			return _depth;
		}
	}

	public bool IsSelected {
		get {
			return _isSelected;
		}
	}

	public bool isPauseSelected
	{
		get {
			return _isPauseSelected;
		}

		set {
			_isPauseSelected = value;
		}
	}
	private void Start() {
		_myTransform = _movingPanel.transform;
		_startY = _myTransform.position.y;
		_movingPanelController = _movingPanel.GetComponent<MovingPanelController>();
		_backGround.SetActive(false);
		ChangePanelSprite();
	}

	private void Update() {
		_OnSelected(_isSelected);
	}

	private void _OnSelected(bool isSelected) {
		if (!isSelected)
			return;

		_ActivatePauseOption();

		{
			var mousePoint = Input.mousePosition;
			var mouseWorldPoint = UICamera.mainCamera.ScreenToWorldPoint(mousePoint);
			var mouseY = mouseWorldPoint.y + _offSetY;

			// Positions outside the open band are ignored, not clamped: with start Y 1.0 and depth
			// 0.65 only Y strictly between 0.35 and 1.0 moves the panel.
			if (!_IsMousePositionInRange(mouseY))
				return;

			_myTransform.position = new Vector3(_myTransform.position.x, mouseY, _myTransform.position.z);
		}
	}

	private void _ActivatePauseOption() {
		if(_isTimeStoped) {
			Time.timeScale = 0.0f;
			_isPauseSelected = true;
		}

		_backGround.SetActive(true);
	}

	private void _CheckKey() {
		if (_isSelected)
			return;

		if (!Input.GetKeyDown(KeyCode.Escape))
			return;

		_ActivatePauseOption();

		if(_movingPanelController.IsSpriteAtUp)
			_movingPanelController.MoveSpriteDown();
		else
			_movingPanelController.MoveSpriteUp();
	}

	public void Toggle() {
		_ActivatePauseOption();

		// A nudge of twice the step takes the panel out of its end band, so MovingPanelController
		// then moves it step by step to the other end.
		if (_movingPanelController.IsSpriteAtUp)
			_movingPanelController.MoveSpriteDown();
		else
			_movingPanelController.MoveSpriteUp();
	}

	private bool _IsMousePositionInRange(float _mouseY) {
		var endY = _startY - _depth;
		var startY = _startY;

		return (_mouseY > endY && _mouseY < startY);
	}

	public void OffPauseMenu() {
		// Skips only when time stopping is on and no pause was selected; otherwise time resumes at
		// 1 and the background is hidden.
		if(!_isPauseSelected && _isTimeStoped)
			return;

		Time.timeScale = 1.0f;
		_backGround.SetActive(false);
	}

	protected void ChangePanelSprite() {
		string playersRace = PlayerPrefs.GetString("playersRace");
		panelSprite.spriteName = panelSpriteName + playersRace;
	}

	public void OnClickContinueButton() {
		_movingPanel.GetComponent<MovingPanelController>().MoveSpriteUp();
	}

	public void OffPauseMenuSprite() {
		_isSelected = false;
	}

	public void OnPauseMenuSprite() {
		Toggle();
		_isSelected = true;
		
		{
			var mousePoint = Input.mousePosition;
			var mouseWorldPoint = UICamera.mainCamera.ScreenToWorldPoint(mousePoint);
			// Stores the gap between panel and pointer so dragging does not jump: panel at 1.0 and
			// pointer at 0.9 give 0.1, so a later pointer at 0.7 puts the panel at 0.8.
			_offSetY = _myTransform.position.y - mouseWorldPoint.y;
		}
	}

}
