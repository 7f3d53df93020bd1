// Stand-in of the NGUI UI library: the widget base and its label, sprite and texture widgets (they keep their state; nothing is drawn).
using UnityEngine;

/// <summary>
/// Base of the drawable NGUI elements.
/// </summary>
public class UIWidget : MonoBehaviour
{
    [SerializeField] private Color _color = new Color(1f, 1f, 1f, 1f);
    [SerializeField] private Texture _mainTexture;

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    public virtual Texture mainTexture
    {
        get { return _mainTexture; }
        set { _mainTexture = value; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    /// <summary>
    /// The widget's size before its transform's scale; one unit in each direction, as nothing is
    /// laid out here.
    /// </summary>
    public virtual Vector2 relativeSize
    {
        get { return Vector2.one; }
    }
}

/// <summary>
/// A text widget.
/// </summary>
public class UILabel : UIWidget
{
    [SerializeField] private string _text = string.Empty;

    public string text
    {
        get { return _text; }
        set { _text = value ?? string.Empty; }
    }
}

/// <summary>
/// A widget showing one sprite of an atlas.
/// </summary>
public class UISprite : UIWidget
{
    [SerializeField] private UIAtlas _atlas;
    [SerializeField] private string _spriteName;

    public UIAtlas atlas
    {
        get { return _atlas; }
        set { _atlas = value; }
    }

    public string spriteName
    {
        get { return _spriteName; }
        set { _spriteName = value; }
    }
}

/// <summary>
/// A sprite drawn as a nine-slice.
/// </summary>
public class UISlicedSprite : UISprite
{
}

/// <summary>
/// A widget showing a whole texture.
/// </summary>
public class UITexture : UIWidget
{
}
