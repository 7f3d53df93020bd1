/*
 * Lets a tower be dragged with the mouse and dropped on a grid cell. Initialize adds a trigger
 * BoxCollider to the tower. OnDrag makes the object follow the pointer. OnPress records the start
 * position on press and raycasts on release. A drop on a free, unblocked cell snaps the tower
 * there and dispatches EVENT_ON_SET_TOWER_ON_CELL. A hit on a non-cell dispatches
 * EVENT_ON_RESET_TOWER, and any other outcome returns the tower to its start position.
 */
using UnityEngine;
using Game.Gameplay.Towers;

public class TowerDragComponent : Norveren.SceneComponent {
	public const string EVENT_ON_SET_TOWER_ON_CELL = "on_set_tower_on_cell";
	public const string EVENT_ON_RESET_TOWER = "on_reset_tower";

	private Vector3 _startPosition;
	private Vector3 positionCenterColider = new Vector3 (0f, 1.5f, -5f);
	private Vector3 sizeColider = new Vector3 (4f, 6f, 0f);

	public void Initialize (TowerComponent towerComponent) {
		var towerCollider = towerComponent.gameObject.AddComponent<BoxCollider>();
		towerCollider.isTrigger = true;
		towerCollider.center = positionCenterColider;
		towerCollider.size = sizeColider;
	}

	private void OnDrag(Vector2 delta){
		_MoveBlock ();
	}

	private void _MoveBlock() {
		// The z of -0.5 is the depth passed to ScreenToWorldPoint.
		Vector3 position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, -0.5f);
		transform.position = Camera.main.ScreenToWorldPoint(position);
	}

	private void OnPress(bool state){
		if (state == true) {
			_startPosition = transform.localPosition;
		} else {
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit hit;
			// The object is deactivated during the raycast so its own collider cannot take the
			// hit, and it is reactivated on both paths.
			gameObject.SetActive (false);

			if (!Physics.Raycast (ray, out hit)) {
				transform.localPosition = _startPosition;
				gameObject.SetActive (true);
			} else {
				GameObject hitObject = hit.collider.gameObject;

				_TrySetTowerOnCell (hitObject);
				gameObject.SetActive (true);
			}
		}
	}

	public void _TrySetTowerOnCell(GameObject hitObject){
		if (!_IsRaycastHitCell (hitObject)) {
			Dispatch (EVENT_ON_RESET_TOWER, new Norveren.Event.GameEvent (this));	
			return;
		}

		Cell cell = hitObject.GetComponent<Cell>();
		Grid grid = Grid.GetInstance ();
		// A cell that already holds a unit, or one that is blocked, sends the tower back without
		// any event.
		if (grid.IsExistObject (cell.GetUnitBase ())) {
			transform.localPosition = _startPosition;
			return;
		} else if (cell.IsBlocked ()) {
			transform.localPosition = _startPosition;
			return;
		}

		// Если на ячейку не поставлен Occupied | Path, тогда можем спокойно продожить поставку башни
		transform.position = cell.transform.position;
		Dispatch (EVENT_ON_SET_TOWER_ON_CELL, new Norveren.Event.GameEvent (cell));
	}

	private bool _IsRaycastHitCell(GameObject hitObject){
		return hitObject.tag == "Cell";
	}
}
