// Stand-in of the NGUI UI library: the NGUITools helpers and the RealTime clock.
using UnityEngine;

public static class NGUITools
{
    /// <summary>
    /// Instantiates prefab under parent. The copy keeps the prefab's local position, rotation and
    /// scale, and takes the parent's layer.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject child = Object.Instantiate(prefab) as GameObject;
        if (child != null && parent != null)
        {
            Transform t = child.transform;
            t.parent = parent.transform;
            t.localPosition = prefab.transform.localPosition;
            t.localRotation = prefab.transform.localRotation;
            t.localScale = prefab.transform.localScale;
            child.layer = parent.layer;
        }
        return child;
    }
}

/// <summary>
/// Time that runs on while the game is paused (Time.timeScale 0).
/// </summary>
public static class RealTime
{
    public static float time
    {
        get { return Time.realtimeSinceStartup; }
    }
}
