// Stand-in of the NGUI UI library: UIAnchor, which pins an object to a side of the camera's view (no layout here).
using UnityEngine;

/// <summary>
/// Pins its object to a side of uiCamera's view.
/// </summary>
public class UIAnchor : MonoBehaviour
{
    public Camera uiCamera;
}
