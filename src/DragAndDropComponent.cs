/*
 * Lets a UI object be dragged onto board cells. OnPress(true) remembers its local position, OnDrag
 * makes it follow the cursor, and OnPress(false) raycasts from the mouse. A drop on a Cell-tagged
 * object whose cell is not blocked and holds no allied unit dispatches EVENT_ON_DRAG_ON_CELL with
 * that Cell and leaves the object where it was dropped. Every other outcome puts it back at the
 * remembered position.
 */
using UnityEngine;

public class DragAndDropComponent : Norveren.SceneComponent {

    private const float DEFAULT_SCREEN_POINT_Z = 0.3f;
    public const string EVENT_ON_DRAG_ON_CELL = "on_drag_on_cell";

    private Vector3 _startPosition;

    void OnPress (bool state)
    {
        if(state == true)
        {
            _startPosition = transform.localPosition;
            return;
        }
        MakeRaycastFromMouseAndGetCell();
    }

    private void MakeRaycastFromMouseAndGetCell ()
    {
        RaycastHit hit ;
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        // The object is deactivated during the cast so the ray is not stopped by its own collider;
        // each outcome below reactivates it.
        gameObject.SetActive(false);

        if(!Physics.Raycast(mouseRay, out hit)) 
        {
            transform.localPosition = _startPosition;
            gameObject.SetActive(true);
            return;
        }

        GameObject hitObject= hit.collider.gameObject;
        _OnReyCastHitObject(hitObject);

    }

    void _OnReyCastHitObject(GameObject hitObject)
    {
        gameObject.SetActive(true);
        if (!_IsRaycastHitCell(hitObject))
        {
            transform.localPosition = _startPosition;
            return;
        }
        
        Cell targetDragCell = hitObject.gameObject.GetComponent<Cell>();
        _OnRaycastHitCell(targetDragCell);
    }
    
    private void _OnRaycastHitCell(Cell targetDragCell)
    {
        if (targetDragCell.IsBlocked())
        {
            transform.localPosition = _startPosition;
            return;
        }
        
        // An empty cell and a cell holding a non-allied unit both count as valid drop targets.
        if (_IsObjectExist(targetDragCell.GetUnitBase()))
        {
            if (targetDragCell.GetUnitBase().IsAllied())
            {
                transform.localPosition = _startPosition;
                return;
            }else
            {
                Dispatch(EVENT_ON_DRAG_ON_CELL, new Norveren.Event.GameEvent(targetDragCell));
            }
        }else
        {
            Dispatch(EVENT_ON_DRAG_ON_CELL, new Norveren.Event.GameEvent(targetDragCell));
        }
    }

    private bool _IsObjectExist(object obj)
    {
        return (obj != null) ? true : false;
    }

    private bool _IsRaycastHitCell(GameObject hitObject)
    {
        return (hitObject.tag == "Cell") ? true : false;
    }

    private void OnDrag (Vector2 delta)
    {
        _MoveTarget();
    }
    
    private void _MoveTarget(){
        // The z of -0.3 is passed as depth to ScreenToWorldPoint, keeping a fixed depth while x
        // and y follow the cursor.
        Vector3 screenPoint = new Vector3(Input.mousePosition.x,
                                          Input.mousePosition.y,
                                          -DEFAULT_SCREEN_POINT_Z);
        transform.position = Camera.main.ScreenToWorldPoint(screenPoint);
        
    }

}
