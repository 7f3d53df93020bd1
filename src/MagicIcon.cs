/*
 * Shows one spell's icon with an active or an inactive sprite name and shows or hides a separate
 * highlight object.
 */
using UnityEngine;
using Norveren;

public class MagicIcon : MonoBehaviour
{
    [SerializeField]
    private MagicEffect _magicEffect;
    [SerializeField]
    private string _activeName;
    [SerializeField]
    private string _inactiveName;

    [SerializeField]
    private UISprite _iconSprite;
    [SerializeField]
    private UISprite _iconHighlightSprite;

    //---------------------------
    // Public
    //--------------------------- 
    public void DoEnable()
    {
        SetActive(true);
    }

    public void DoDisable()
    {
        SetActive(false);
    }

    /// <summary>
    /// Deactivating also hides the highlight, while activating leaves the highlight as it was.
    /// </summary>
    public void SetActive(bool isActive)
    {
        if (isActive)
        {
            _iconSprite.spriteName = _activeName;
        } else
        {
            _iconSprite.spriteName = _inactiveName;
            IsHighlighted(false);
        }
    }

    /// <summary>
    /// Toggles the highlight object's active state and leaves the icon sprite unchanged.
    /// </summary>
    public void IsHighlighted(bool isHighlighted)
    {
        _iconHighlightSprite.gameObject.SetActive(isHighlighted);
    }

    public MagicEffect GetMagicEffect()
    {
        return _magicEffect;
    }
}
