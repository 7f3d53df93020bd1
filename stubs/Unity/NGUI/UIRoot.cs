// Stand-in of the NGUI UI library: UIRoot, the top of a UI hierarchy.
using UnityEngine;

/// <summary>
/// The root of the UI. Its height in UI units follows the screen's height in pixels.
/// </summary>
public class UIRoot : MonoBehaviour
{
    public int activeHeight
    {
        get { return Screen.height; }
    }
}
