/*
 * Syncs a list of spell icons with a charge count per effect and highlights the icons of one
 * chosen effect.
 */
using UnityEngine;
using System.Collections.Generic;

public class MagicPanel : MonoBehaviour
{
    [SerializeField]
    private List<MagicIcon> _icons;

    //---------------------------
    // Public
    //---------------------------
    public void Refresh(Dictionary<MagicEffect, int> _availableMagic)
    {
        foreach (MagicIcon icon in _icons) {
            // Icons whose effect has no entry keep their current state.
            if (!_availableMagic.ContainsKey(icon.GetMagicEffect())) {
                continue;
            }

            // A count of 1 or more enables the icon; 0 or less disables it and clears its
            // highlight.
            if (_availableMagic[icon.GetMagicEffect()] > 0) {
                icon.DoEnable();
            } else {
                icon.DoDisable();
            }
        }
    }

    public void HighlightSpell(MagicEffect effect)
    {
        // Clearing first leaves only the icons matching effect highlighted, and several icons may
        // match.
        ResetAllHighlight();

        foreach(MagicIcon icon in _icons)
        {
            if (icon.GetMagicEffect() == effect)
            {
                icon.IsHighlighted(true);
            }
        }
    }

    public void ResetAllHighlight()
    {
        foreach (MagicIcon icon in _icons)
        {
            icon.IsHighlighted(false);
        }
    }
}
