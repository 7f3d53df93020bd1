using UnityEngine;
using Norveren;

/// <summary>
/// Lets the editor drag a blocked marker from its parent cell onto another cell.
/// </summary>
public class DragBlockCellComponent : SceneComponent {
	Vector3 _startPosition;	
	public const float DEPTH_BLOCKED_CELL = -0.5f;

	Cell _cell;

	void OnPress (bool isPressed) {
		// The cell is looked up lazily from the parent on the first press.
		if (! _cell) {
			_cell = transform.parent.GetComponent<Cell>();
		}

		if (isPressed) {
			_HandlePressDown();
		} else {
			_HandlePressUp();
		}
	}

	void _HandlePressUp() {
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		// The source cell is unblocked before any check, so a drop off the board takes the block
		// off; a drop on a cell with a unit or a block puts it back.
		_cell.SetBlocked(state: false);

		if (! Physics.Raycast(ray, out hit)) {
			transform.localPosition = _startPosition;
			_cell.SetBlocked(state: false);
			return;
		}

		var hitObject = hit.collider.gameObject;

		if (hitObject.tag == "Cell") {
			Cell cell = hitObject.GetComponent<Cell>();
			_ReplaceBlockCellToHitCell(hitedCell: cell);
		}
		else {
			transform.localPosition = _startPosition;
			_cell.SetBlocked(state: false);
		}
	}
	
	void _HandlePressDown() {
		_startPosition = transform.localPosition;
	}

	void _ReplaceBlockCellToHitCell(Cell hitedCell) {
		// The block moves only onto an empty, unblocked cell. The marker snaps back to its start
		// position and the target cell becomes blocked.
		if (! hitedCell.HasUnit() && ! hitedCell.IsBlocked()) {
			transform.localPosition = _startPosition;
			_cell.SetBlocked(state: false);
			hitedCell.SetBlocked(state: true);
		} else {
			transform.localPosition = _startPosition;
			_cell.SetBlocked(state: true);
		}
	}

	void OnDrag (Vector2 delta) {
		_Move();
	}

	void _Move() {
		// Depth -0.5 keeps the dragged marker in front of the grid plane.
		var mousePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, DEPTH_BLOCKED_CELL);
		transform.position = Camera.main.ScreenToWorldPoint(mousePosition);
	}

}
