/*
 * Settles the pause panel each frame while it is not being dragged. CheckWrapperPosition snaps the
 * panel to the top or bottom when it lies within one step of either, and otherwise moves it one
 * step towards the end opposite the one it last rested at; CorrectWrapperPosition then clamps
 * anything past the ends. Reaching the bottom pauses music and marks the panel open; reaching the
 * top calls back into DraggeblePauseController to end the pause.
 */
using UnityEngine;
using Norveren;

public class MovingPanelController : MonoBehaviour {

	[SerializeField]
	private DraggeblePauseController _draggeblePauseController;

	private Transform _myTransform;
	private bool _isOpened = false;
	/// <summary>
	/// True when the panel last rested at the top; it sets the direction of each automatic step.
	/// </summary>
	private  bool _isSpriteAtUp = true;

	public DraggeblePauseController GetDraggeblePauseController() {
		return _draggeblePauseController;
	}

	public bool IsSpriteAtUp {
		get {
			return _isSpriteAtUp;
		}
	}

	private void Start() {
		_myTransform = gameObject.transform;
	}

	private void Update() {
		CheckWrapperPosition();
		// Runs after the step so a step that overshoots an end is pulled back within the same
		// frame.
		CorrectWrapperPosition();
	}

	private void CorrectWrapperPosition() {
		if (_draggeblePauseController.IsSelected)
			return;

		if (_IsNeedOpenDraggeblePanel()) {
			_myTransform.position = new Vector3(_myTransform.position.x, _draggeblePauseController.StartY, _myTransform.position.z);
		} else if (_IsNeedCloseDraggeblePanel()) {
			_myTransform.position = new Vector3(_myTransform.position.x, (_draggeblePauseController.StartY - _draggeblePauseController.Depth), _myTransform.position.z);
		}
	}

	private bool _IsNeedCloseDraggeblePanel() {
		return _myTransform.position.y < (_draggeblePauseController.StartY - _draggeblePauseController.Depth);
	}

	private bool _IsNeedOpenDraggeblePanel() {
		return _myTransform.position.y > _draggeblePauseController.StartY;
	}

	private void CheckWrapperPosition() {
		if (_draggeblePauseController.IsSelected)
			return;

		if (IsSpriteInTopPosition()) {
			_OnSpriteInTopPosition();
			return;
		}

		if (IsSpriteInDownPosition()) {
			_OnSpriteInDownPosition();
			return;
		}

		_MoveSpriteToFinishPosition();
	}

	private void _MoveSpriteToFinishPosition() {
		// Moving down from the top keeps _isSpriteAtUp true until the bottom band is reached; with
		// step 0.001 and depth 0.65 that takes about 650 updates.
		if (_isSpriteAtUp)
			_myTransform.position = new Vector3(_myTransform.position.x, (_myTransform.position.y - _draggeblePauseController.SpeedMoving), _myTransform.position.z);
		else 
			_myTransform.position = new Vector3(_myTransform.position.x, (_myTransform.position.y + _draggeblePauseController.SpeedMoving), _myTransform.position.z);
	}

	private void _OnSpriteInDownPosition() {
		_myTransform.position = new Vector3(_myTransform.position.x, (_draggeblePauseController.StartY - _draggeblePauseController.Depth), _myTransform.position.z);
		_isSpriteAtUp = false;
		SoundManager.GetInstanse().PauseMusic();

		if(!_isOpened)
			_isOpened = true;
	}

	private void _OnSpriteInTopPosition() {
		if(_isOpened) {
			SoundManager.GetInstanse().ProceedMusic();
			_isOpened = false;
		}

		// Restores time and hides the background, then clears the pause flag so a later
		// OffPauseMenu with time stopping on does nothing.
		_draggeblePauseController.OffPauseMenu();
		_draggeblePauseController.isPauseSelected = false;
		_myTransform.position = new Vector3(_myTransform.position.x, _draggeblePauseController.StartY, _myTransform.position.z);
		_isSpriteAtUp = true;
	}

	public void MoveSpriteUp() {
		SoundManager.GetInstanse().ProceedMusic();
		_isOpened = false;
		// Moves two steps so the panel leaves the bottom band and the automatic steps carry it the
		// rest of the way up.
		_myTransform.position = new Vector3(_myTransform.position.x, (_myTransform.position.y + _draggeblePauseController.SpeedMoving * 2), _myTransform.position.z);
	}

	public void MoveSpriteDown() {
		SoundManager.GetInstanse().PauseMusic();
		_isOpened = true;
		_myTransform.position = new Vector3(_myTransform.position.x, (_myTransform.position.y - _draggeblePauseController.SpeedMoving * 2), _myTransform.position.z);
	}

	public bool IsOpened () {
		return _isOpened;
	}

	private bool IsSpriteInDownPosition() {
		// The band excludes its edges: start Y 1.0, depth 0.65 and step 0.001 give Y strictly
		// between 0.349 and 0.351.
		var start = _draggeblePauseController.StartY - _draggeblePauseController.Depth - _draggeblePauseController.SpeedMoving;
		var end = _draggeblePauseController.StartY - _draggeblePauseController.Depth + _draggeblePauseController.SpeedMoving;

		return (_myTransform.position.y > start && _myTransform.position.y < end);
	}

	private bool IsSpriteInTopPosition() {
		var start = _draggeblePauseController.StartY - _draggeblePauseController.SpeedMoving;
		var end = _draggeblePauseController.StartY + _draggeblePauseController.SpeedMoving;

		return 	(_myTransform.position.y > start && _myTransform.position.y < end);
	}

}
