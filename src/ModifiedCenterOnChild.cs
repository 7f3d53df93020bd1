using UnityEngine;

/// <summary>
/// Centres a child of its object (a page of a scrolling grid) in the draggable panel that holds
/// it. FocusOn moves the panel so the child sits at the middle of the panel's clip area and makes
/// it the centred object.
/// </summary>
public class ModifiedCenterOnChild : MonoBehaviour {

	/// <summary>
	/// The child centred last; null until something is centred.
	/// </summary>
	public GameObject centeredObject { get; private set; }

	public void FocusOn(Transform child) {
		UIDraggablePanel draggablePanel = GetComponentInParent<UIDraggablePanel> ();
		UIPanel panel = draggablePanel.GetComponent<UIPanel> ();
		Transform panelTransform = panel.transform;
		Vector4 clipRange = panel.clipRange;

		// The child's offset from the clip centre, in the panel's own space.
		Vector3 childPosition = panelTransform.InverseTransformPoint (child.position);
		Vector3 offset = new Vector3 (childPosition.x - clipRange.x, childPosition.y - clipRange.y, 0f);

		// The content moves back by the offset while the clip window moves forward by it, so the
		// window stays in place on screen and the child comes to its centre.
		panelTransform.localPosition -= Vector3.Scale (offset, panelTransform.localScale);
		clipRange.x += offset.x;
		clipRange.y += offset.y;
		panel.clipRange = clipRange;

		centeredObject = child.gameObject;
	}
}
