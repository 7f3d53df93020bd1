using Norveren.Event;
using UnityEngine;

/// <summary>
/// Класс, имитирующий природу свайпов мыши для браузера
/// </summary>
public class SwipeDetector : EventDispatcher {

	private const float SWIPE_TRESHOLD = 40f;
	/// <summary>
	/// Event name on swipe right.
	/// </summary>
	public const string EVENT_ON_SWIPE_RIGHT = "swipe_detector_on_swipe_right";
	/// <summary>
	/// Event name on swipe left.
	/// </summary>
	public const string EVENT_ON_SWIPE_LEFT = "swipe_detector_on_swipe_left";
	/// <summary>
	/// Event name on swipe up.
	/// </summary>
	public const string EVENT_ON_SWIPE_UP = "swipe_detector_on_swipe_up";
	/// <summary>
	/// Event name on swipe down.
	/// </summary>
	public const string EVENT_ON_SWIPE_DOWN = "swipe_detector_on_swipe_down";
	/// <summary>
	/// Начальная позиция тача
	/// </summary>
	private Vector2 _touchBeginPosition;
	/// <summary>
	/// Ендовая позиция тача.
	/// </summary>
	private Vector2 _touchEndPosition;
	/// <summary>
	/// Активен ли тач.
	/// </summary>
	private bool _isTouchActive;

	/// <summary>
	/// Помечает момент начала свайпа
	/// </summary>
	public void ProcessTouchBegin () {
		// The mouse position is read even for touch input; Unity maps a single touch onto the
		// mouse position.
		_touchBeginPosition.x = Input.mousePosition.x;
		_touchBeginPosition.y = Input.mousePosition.y;
		_isTouchActive = true;
	}

	/// <summary>
	/// Помечает момент конца свайпа.
	/// </summary>
	public void ProcessTouchEnd () {
		// An end without a matching begin is ignored, so a release that started outside the
		// detector causes no swipe.
		if (!_isTouchActive) {
			return;
		}
		_isTouchActive = false;
		_touchEndPosition.x = Input.mousePosition.x;
		_touchEndPosition.y = Input.mousePosition.y;
		_CheckSwiped();
	}

	/// <summary>
	/// Проверка свайпа.
	/// </summary>
	private void _CheckSwiped () {
		// The offset is in screen pixels, so the 40-pixel limit gives different physical distances
		// on different screens.
		Vector2 swipeVector = _touchEndPosition - _touchBeginPosition;
		// Horizontal is checked first: a move of (50, 60) counts as a right swipe even though it
		// is mostly vertical.
		if (_IsSwipeAboutX(swipeVector)) {
			if (_IsSwipeXPositive(swipeVector)) {
				_OnSwipeRight();
			}
			else {
				_OnSwipeLeft();
			}
		}
		else if (_IsSwipeAboutY(swipeVector)) {
			if (_IsSwipeYPositive(swipeVector)) {
				_OnSwipeUp();
			}
			else {
				_OnSwipeDown();
			}
		}
	}

	/// <summary>
	/// Вызов события свайпа вниз.
	/// </summary>
	private void _OnSwipeDown () {
		Dispatch(EVENT_ON_SWIPE_DOWN, new GameEvent());
	}

	/// <summary>
	/// Вызов события свайпа вверх.
	/// </summary>
	private void _OnSwipeUp () {
		Dispatch(EVENT_ON_SWIPE_UP, new GameEvent());
	}

	/// <summary>
	/// Вызов события свайпа влево.
	/// </summary>
	private void _OnSwipeLeft () {
		Dispatch(EVENT_ON_SWIPE_LEFT, new GameEvent());
	}

	/// <summary>
	/// Вызов события свайпа вправо.
	/// </summary>
	private void _OnSwipeRight () {
		Dispatch(EVENT_ON_SWIPE_RIGHT, new GameEvent());
	}

	/// <summary>
	/// Определить, положителен ли свайп по X.
	/// </summary>
	/// <param name="swipeVector">Свайпвектор.</param>
	private static bool _IsSwipeXPositive (Vector2 swipeVector) {
		return swipeVector.x > 0;
	}

	/// <summary>
	/// Определить, положителен ли свайп по Y.
	/// </summary>
	/// <param name="swipeVector">Свайпвектор.</param>
	private static bool _IsSwipeYPositive (Vector2 swipeVector) {
		return swipeVector.y > 0;
	}

	/// <summary>
	/// Отвечает, есть ли свайп по оси Y.
	/// </summary>
	/// <returns><c>true</c>, если смещение по Y, <c>false</c> otherwise.</returns>
	private static bool _IsSwipeAboutY (Vector2 swipeVector) {
		return Mathf.Abs(swipeVector.y) > SWIPE_TRESHOLD;
	}

	/// <summary>
	/// Отвечает, есть ли свайп по оси X.
	/// </summary>
	/// <returns><c>true</c>, если смещение по Х, <c>false</c> otherwise.</returns>
	private static bool _IsSwipeAboutX (Vector2 swipeVector) {
		return Mathf.Abs(swipeVector.x) > SWIPE_TRESHOLD;
	}

}
