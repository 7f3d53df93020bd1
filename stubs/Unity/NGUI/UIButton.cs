// Stand-in of the NGUI UI library: the button effect components (UIButton, UIButtonOffset, UIButtonScale, UIButtonSound); nothing is drawn or played.
using UnityEngine;

/// <summary>
/// Tints a button's widget on hover and press.
/// </summary>
public class UIButton : MonoBehaviour
{
}

/// <summary>
/// Shifts a button while it is pressed.
/// </summary>
public class UIButtonOffset : MonoBehaviour
{
}

/// <summary>
/// Scales a button while it is pressed.
/// </summary>
public class UIButtonScale : MonoBehaviour
{
}

/// <summary>
/// Plays a button's click sound; there is no sound here.
/// </summary>
public class UIButtonSound : MonoBehaviour
{
    public void OnClick()
    {
    }
}
