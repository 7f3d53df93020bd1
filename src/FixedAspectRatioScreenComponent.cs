/*
 * Keeps the standalone window at a fixed width-to-height ratio and recentres it on whichever of up
 * to two side-by-side monitors holds it. OnStart records the starting window size and derives the
 * primary, second and combined monitor resolutions, with the primary as current. Each Update
 * compares the screen size with the last size this component set. On a change it picks the monitor
 * under the window centre, recomputes the other dimension from aspectRatio within minimum and
 * border limits, and applies it with Screen.SetResolution. After a short delay it centres the
 * window through PlaceWindowComponent.
 */
using UnityEngine;
using Norveren;
using Norveren.Event;

public class FixedAspectRatioScreenComponent : SceneComponent {
  public const float HALF = 0.5f;
  /// <summary>
  /// Pixels kept free on each monitor dimension; a window wider or taller than the monitor minus
  /// this is clamped.
  /// </summary>
  private const int BORDERS_WINDOW = 50;
  public const float DELAY_RESET_POSITION_WINDOW = 0.05f;
  public const int MINIMUM_HEIGHT_SCREEN = 400;
  public const int MINIMUM_WIDTH_SCREEN = 640;

  /// <summary>
  /// Width divided by height, so 1.75 turns a 1400-pixel width into an 800-pixel height.
  /// </summary>
  public float aspectRatio = 1.75f;

  private int _lastScreenWidth;
  private int _width;
  private int _height;
  private int _lastScreenHeight;
  private bool _isOneMonitor = true;

	private Resolution _resolutionPrimaryMonitor;
	private Resolution _resolutionSecondMonitor;
	private Resolution _resolutionUnionMonitor;
	private Resolution _resolutionCurrentMonitor;

	private Vector2 positionCenterCurrentMonitor;
	private Vector2 _positionCenterWindow;
	

	public override void OnStart () {
		_lastScreenWidth = Screen.width;
		_lastScreenHeight = Screen.height;

		_InitializeResolutionUnionMonitor();
		_InitializeResolutionPrimaryMonitor();
		_InitializeResolutionSecondMonitor();
		_InitResolutionCurrentMonitor();
		_InitPositionCenterCurrentMonitor();
  }

  private void _InitPositionCenterCurrentMonitor() {
		// Y is half the height the monitor would have at aspectRatio, not half its real height;
		// for width 1920, 1920 / 1.75 = 1097.1, so the centre is (960, 548.6).
		positionCenterCurrentMonitor = new Vector2(HALF * _resolutionCurrentMonitor.width, HALF * (_resolutionCurrentMonitor.width / aspectRatio));
  }

  private void _InitResolutionCurrentMonitor() {
		_resolutionCurrentMonitor = _resolutionPrimaryMonitor;
  }

  private void _InitializeResolutionSecondMonitor() {
	  _resolutionSecondMonitor = new Resolution();
	  // The second monitor is whatever width the combined desktop has beyond the primary, and a
	  // difference of zero marks a single monitor.
	  _resolutionSecondMonitor.width = _resolutionUnionMonitor.width - _resolutionPrimaryMonitor.width;
	  _resolutionSecondMonitor.height = _resolutionUnionMonitor.height;
	  _isOneMonitor = _resolutionSecondMonitor.width == 0;
  }

  private void _InitializeResolutionPrimaryMonitor() {
	  _resolutionPrimaryMonitor = Screen.currentResolution;
  }

  private void _InitializeResolutionUnionMonitor() {
	  _resolutionUnionMonitor = new Resolution();
	  Vector2 unionMonitorSize;
	  unionMonitorSize = PlaceWindowComponent.GetUnionMonitorSize();
	  _resolutionUnionMonitor.width = (int) unionMonitorSize.x;
	  _resolutionUnionMonitor.height = (int) unionMonitorSize.y;
  }

	void Update () {
		_FixAspectRatio();
	}

	private void _DetectSwitchMonitor() {
		Vector2 positionWindow = PlaceWindowComponent.GetWindowPositionInUnionMonitor();
		_positionCenterWindow = new Vector2(positionWindow.x + HALF * Screen.width, positionWindow.y + HALF * Screen.height);
		// A window centre at or left of the primary's last pixel column counts as the primary
		// monitor; anything further right counts as the second.
		if (_positionCenterWindow.x <= _resolutionPrimaryMonitor.width - 1) {
			_CheckRepositionWindowOnPrimaryMonitor();

			return;
		}

		_CheckRepositionWindowOnSecondMonitor();
	}

	private void _CheckRepositionWindowOnSecondMonitor() {
		if (_isOneMonitor) {
			return;
		}
		// The current monitor is recognised by width alone, and the centre is recalculated only
		// when that width changes.
		if (_resolutionCurrentMonitor.width != _resolutionSecondMonitor.width) {
			_resolutionCurrentMonitor = _resolutionSecondMonitor;
			_OnSwitchSecondMonitor();
		}
	}

	private void _CheckRepositionWindowOnPrimaryMonitor() {
		if (_resolutionCurrentMonitor.width != _resolutionPrimaryMonitor.width) {
			_resolutionCurrentMonitor = _resolutionPrimaryMonitor;
			_OnSwitchPrimaryMonitor();
		}
	}

	private void _OnSwitchSecondMonitor() {
		_CalculatePositionCenterSecondMonitor();
	}

	private void _CalculatePositionCenterSecondMonitor() {
		// The second monitor's centre is offset by the primary's full width, in combined-desktop
		// coordinates.
		float positionCenterX = _resolutionPrimaryMonitor.width + HALF * _resolutionSecondMonitor.width;
		float positionCenterY = HALF * (_resolutionSecondMonitor.width / aspectRatio);
		positionCenterCurrentMonitor = new Vector2(positionCenterX, positionCenterY);
	}

	private void _OnSwitchPrimaryMonitor() {
		_CalculatePositionCenterPrimaryMonitor();
	}

	private void _CalculatePositionCenterPrimaryMonitor() {
		float positionCenterX = HALF * _resolutionPrimaryMonitor.width;
		float positionCenterY = HALF * (_resolutionPrimaryMonitor.width / aspectRatio);
		positionCenterCurrentMonitor = new Vector2(positionCenterX, positionCenterY);
	}

	private void _FixAspectRatio() {
		// Width changes take precedence: when both dimensions change in one frame, height follows
		// width and the height branch is skipped.
		if (_IsScreenWidthChanged()) {
			_DetectSwitchMonitor();
			_NormalizeWindowSizeByWidth();
			_OnResizeWindow();

			return;
		}

		if (_IsScreenHeightChanged()) {
			_DetectSwitchMonitor();
			_NormalizeWindowSizeByHeight();
			_OnResizeWindow();
		}
	}

	private void _OnResizeWindow() {
		// Invoke finds the method by its name string, so renaming _ResetPositionWindow stops the
		// recentring without any compile error.
		Invoke("_ResetPositionWindow", DELAY_RESET_POSITION_WINDOW);
	}

	private void _ResetPositionWindow() {
		PlaceWindowComponent.SetWindowInCenterScreen(positionCenterCurrentMonitor, _width, _height);
	}

	private void _NormalizeWindowSizeByHeight() {
		_height = Screen.height;
		_NormalizeHeight();

		// Example at 1920x1080: a requested height of 1080 clamps to 1030, giving width (int)(1030
		// * 1.75) = 1802. That is within 1870, so it stays.
		_width = (int)(_height * aspectRatio);
		if(_IsFullScreenWindow()) {
		  _NormalizeWidth();
		  _height = (int)(_width / aspectRatio);

		  _OnFullScreenEnabled();
		}
		// Storing the size this component asked for keeps the next Update from treating its own
		// resize as a new change.
		_lastScreenHeight = _height;
		_lastScreenWidth = _width;
		
		Screen.SetResolution(_width, _height, false);
	}

	private void _OnFullScreenEnabled() {
		// The vertical centre becomes half the window height, while the horizontal centre stays on
		// the current monitor.
		var positionCenterScreenY = (int) (HALF * _height);
		positionCenterCurrentMonitor = new Vector2(positionCenterCurrentMonitor.x, positionCenterScreenY);
	}

	private bool _IsFullScreenWindow() {
		return _width > _resolutionCurrentMonitor.width - BORDERS_WINDOW;
	}

	private void _NormalizeWindowSizeByWidth() {
		_width = Screen.width;
		// Checked before clamping, so a window dragged past monitor width minus border still gets
		// the full-screen centring.
		var isFullScreenWindow = _IsFullScreenWindow();
		_NormalizeWidth();
		// Example: width 1000 gives height (int)(1000 / 1.75) = 571; a width of 500 is first
		// raised to 640, giving 365.
		_height = (int)(_width / aspectRatio);

		if (isFullScreenWindow) {
			_OnFullScreenEnabled();
		}

		_lastScreenWidth = _width;
		_lastScreenHeight = _height;
		Screen.SetResolution(_width, _height, false);
	}

	private bool _IsScreenHeightChanged() {
		return _lastScreenHeight != Screen.height;
	}

	private bool _IsScreenWidthChanged() {
		return _lastScreenWidth != Screen.width;
	}

	private void _NormalizeWidth() {
	  if (_width < MINIMUM_WIDTH_SCREEN) {
	  	_width = MINIMUM_WIDTH_SCREEN;
	  }
		if (_width > _resolutionCurrentMonitor.width - BORDERS_WINDOW) {
	  	_width = _resolutionCurrentMonitor.width - BORDERS_WINDOW;
	  }
	}

	private void _NormalizeHeight() {
	  if (_height < MINIMUM_HEIGHT_SCREEN) {
	  	_height = MINIMUM_HEIGHT_SCREEN;
	  }
		if (_height > _resolutionCurrentMonitor.height - BORDERS_WINDOW) {
	  	_height = _resolutionCurrentMonitor.height - BORDERS_WINDOW;
	  }
	}
  
}
