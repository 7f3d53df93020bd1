// Stand-in of the NGUI UI library: UISpriteAnimation with the project's SetFrame/Stop, keeping the shown frame.
using UnityEngine;

/// <summary>
/// A sprite flip-book. It keeps which frame is shown and whether it is still animating.
/// </summary>
public class UISpriteAnimation : MonoBehaviour
{
    private int _frame;
    private bool _isPlaying = true;

    public int frame
    {
        get { return _frame; }
    }

    public bool isPlaying
    {
        get { return _isPlaying; }
    }

    public void SetFrame(int index)
    {
        _frame = index;
    }

    public void Stop()
    {
        _isPlaying = false;
    }
}
