// Stand-in of the NGUI UI library: UIDraggablePanel and UIDragPanelContents, the scroll view and its draggable items (no dragging here).
using UnityEngine;

/// <summary>
/// A panel whose contents are scrolled by dragging.
/// </summary>
public class UIDraggablePanel : MonoBehaviour
{
    /// <summary>
    /// How much a drag moves the contents along each axis; 0 on an axis the panel does not scroll.
    /// </summary>
    public Vector3 scale = Vector3.one;
}

/// <summary>
/// Marks an item whose drags scroll its draggable panel.
/// </summary>
public class UIDragPanelContents : MonoBehaviour
{
}
