// Stand-in of the NGUI UI library: UIAtlas, the sprite sheet, reduced to the names of its sprites.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sprite sheet. Only the sprite names are kept; whoever builds the atlas fills spriteNames.
/// </summary>
public class UIAtlas : MonoBehaviour
{
    public List<string> spriteNames = new List<string>();

    /// <summary>
    /// A new list of the sprite names.
    /// </summary>
    public List<string> GetListOfSprites()
    {
        return new List<string>(spriteNames);
    }
}
