/*
 * Scales a board object to the camera view in one of two ways. For online and tutorial modes,
 * Initialize sets the local scale once from the orthographic camera size and the screen aspect,
 * keeps the object's own height-to-width ratio and multiplies by _multiplier. For single-player
 * mode, Resize sets a flag and Update then steps the scale by STEP_SCALING_IN_RESIZE each frame
 * until two marker points line up in screen space, first in x and then in y. When both line up,
 * EVENT_RESIZE is dispatched through the scene controller. ExecuteInEditMode makes Update run in
 * the editor as well.
 */
using UnityEngine;

using Norveren;
using Norveren.Event;

[ExecuteInEditMode]
public class ObjectFitSizeToCamera:SceneComponent
{
	private const int TRESHHOLD_RESIZE_CHESSBOARD = 10;
	private const float STEP_SCALING_IN_RESIZE = 0.05f;
    public const float MAX_SCALE_CHASSBOARD = 1.675f;
    public const float FIRST_COEF_SCALE_CHESSBOARD = 0.175f;
    public const float SECOND_COEF_SCALE_CHESSBOARD = 0.125f;
    public const float COEF_SCALE_CHASSBOARD_Z = 0.01f;
    public const string EVENT_RESIZE = "on_resize_chessboard";

    [SerializeField]
	private Camera _camera;

    [SerializeField]
    private float _multiplier;

    [SerializeField]
	private bool _landscapeOrientation;
    public GameObject upRightLocalPoint;
    public GameObject upRightGlobalPoint;
    private float _realImageRatio;
    private Vector2 _realSize;
    public enum ScaleMode {modeSinglePlayer, modeOnlinePlayer,modeTutorial} ;
    public ScaleMode scaleMode;
    private bool _isYscaled;
    private bool _isXscaled;
    private bool _isNeedResize;

    /// <summary>
    /// Example: orthographic size 5 on a 1920x1080 screen gives height 10 and width 17.78, a ratio
    /// of 0.5625. For an object with ratio 0.5, the landscape branch takes width 10/0.5 = 20 so the
    /// object covers the view, while the other branch takes height 17.78*0.5 = 8.89 so the object
    /// fits inside it.
    /// </summary>
    public void Initialize ()
    {
		if (scaleMode == ScaleMode.modeSinglePlayer)
         return;
		_realSize = transform.localScale;
		_realImageRatio = _realSize.y / _realSize.x;
		float height, width;
		float cameraImageRatio = (float)Screen.height/ (float)Screen.width;
		height = _camera.orthographicSize * 2;
		width = height / cameraImageRatio;
		// Equals cameraImageRatio up to rounding, since width was derived from height by that
		// ratio.
		float tempRatio = height / width;
		if (_landscapeOrientation) {
			if (tempRatio > _realImageRatio) {
				width = height / _realImageRatio;
			} else {
				height = width * _realImageRatio;
			}
		} else {
			if (tempRatio > _realImageRatio) {
				height = width * _realImageRatio;
			} else {
				width = height / _realImageRatio;
			} 
		}
		if (scaleMode == ScaleMode.modeOnlinePlayer || scaleMode == ScaleMode.modeTutorial) {
			transform.localScale = new Vector3 (width * _multiplier, height * _multiplier, transform.localScale.z);
		}
	}


    /// <summary>
    /// X phase: while the markers' horizontal gap is over TRESHHOLD_RESIZE_CHESSBOARD pixels, the
    /// scale grows when the local marker is left of the global one and shrinks otherwise. Once the
    /// gap is within range, the same frame moves to the y phase, which only shrinks until the local
    /// marker is at most 10 pixels above; after that, _isYscaled ends the pass on the next call.
    /// </summary>
    private void _Resize()
    {
        Vector3 localPoint = Camera.main.WorldToScreenPoint(upRightLocalPoint.transform.position);
        Vector3 globalPoint = Camera.main.WorldToScreenPoint(upRightGlobalPoint.transform.position);

        if (_isYscaled)
        {
            _isNeedResize = false;
            return;
        }
        if (_IsNeedResizedAboutX(localPoint, globalPoint))
        {
            if (_IsSmallXScale(localPoint, globalPoint))
            {
                transform.localScale += new Vector3(STEP_SCALING_IN_RESIZE, STEP_SCALING_IN_RESIZE, 0.0f);
            }
            else
            {
                transform.localScale -= new Vector3(STEP_SCALING_IN_RESIZE, STEP_SCALING_IN_RESIZE, 0.0f);
            }
        }
        else
        {
            _isXscaled = true;
        }
        if (_isXscaled)
        {
            localPoint = Camera.main.WorldToScreenPoint(upRightLocalPoint.transform.position);
            globalPoint = Camera.main.WorldToScreenPoint(upRightGlobalPoint.transform.position);
            if (_IsNeedResizedAboutY(localPoint, globalPoint))
            {
                transform.localScale -= new Vector3(STEP_SCALING_IN_RESIZE, STEP_SCALING_IN_RESIZE, 0.0f);
            }
            else
            {
                _isYscaled = true;
                SceneController.GetInstance().Dispatch(ObjectFitSizeToCamera.EVENT_RESIZE, new GameEvent());
            }
        }

    }
    private static bool _IsSmallXScale(Vector3 localPoint, Vector3 globalPoint)
    {
        return (localPoint.x < globalPoint.x);
    }
    private bool _IsNeedResizedAboutY(Vector3 localPoint, Vector3 globalPoint)
    {
        return (localPoint.y - globalPoint.y > TRESHHOLD_RESIZE_CHESSBOARD) && (!_isYscaled);
    }
    private bool _IsNeedResizedAboutX(Vector3 localPoint, Vector3 globalPoint)
    {
        return (Mathf.Abs((localPoint.x - globalPoint.x)) > TRESHHOLD_RESIZE_CHESSBOARD) && (!_isXscaled);
    }

    /// <summary>
    /// Only takes effect in single-player mode; the flags from a finished pass are not reset here,
    /// so a later call ends at the _isYscaled check.
    /// </summary>
    public void Resize()
    {
        _isNeedResize = true;
    }
	private void Update ()
    {
        if ((scaleMode == ScaleMode.modeSinglePlayer)&&_isNeedResize)
        {
            _Resize();
        }
	}
    private bool _IsLevelChosen()
    {
        return PlayerPrefs.HasKey("levelNumber");
    }
}
