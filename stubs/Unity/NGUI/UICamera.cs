// Stand-in of the NGUI UI library: UICamera, the camera component that NGUI's input goes through.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks the camera the UI is seen through. Input is delivered by the host, so this only answers
/// which camera that is and which touch is current.
/// </summary>
public class UICamera : MonoBehaviour
{
    private static readonly List<UICamera> _cameras = new List<UICamera>();

    /// <summary>
    /// The touch being handled; -1 when none (or the mouse).
    /// </summary>
    public static int currentTouchID = -1;

    /// <summary>
    /// The Camera on the first UICamera's object, or Camera.main when there is none.
    /// </summary>
    public static Camera mainCamera
    {
        get
        {
            _cameras.RemoveAll(uiCamera => uiCamera == null);
            foreach (UICamera uiCamera in _cameras)
            {
                Camera camera = uiCamera.GetComponent<Camera>();
                if (camera != null)
                {
                    return camera;
                }
            }
            return Camera.main;
        }
    }

    private void Awake()
    {
        _cameras.Add(this);
    }

    private void OnDestroy()
    {
        _cameras.Remove(this);
    }
}
