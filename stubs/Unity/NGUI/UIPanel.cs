// Stand-in of the NGUI UI library: UIPanel, keeping its alpha and clipping rectangle.
using UnityEngine;

/// <summary>
/// A group of widgets drawn together. alpha stays within 0..1; clipRange is (center x, center y,
/// width, height).
/// </summary>
public class UIPanel : MonoBehaviour
{
    [SerializeField] private float _alpha = 1f;
    [SerializeField] private Vector4 _clipRange = Vector4.zero;

    public float alpha
    {
        get { return _alpha; }
        set { _alpha = Mathf.Clamp01(value); }
    }

    public Vector4 clipRange
    {
        get { return _clipRange; }
        set { _clipRange = value; }
    }
}
