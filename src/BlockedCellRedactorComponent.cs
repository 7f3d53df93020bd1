/*
 * Lets the level editor mark grid cells as blocked by dragging this object onto them, and converts
 * blocked cells to and from level data. Initialize reads a "blocked_cells" list of entries with
 * "r" and "c", keeps only coordinates that lie on the grid and hold no unit, and hands them to the
 * grid. GetData scans the grid's cells and writes the same shape back. While dragged, the object
 * follows the pointer; on release it raycasts under the pointer, blocks an empty cell it hits,
 * dispatches EVENT_ON_BLOCK_CELL, and then returns to where the press began.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Norveren.Event;

public class BlockedCellRedactorComponent : BaseRedactorComponent, IRedactorComponent
{	
	public const string EVENT_ON_BLOCK_CELL = "on_block_cell";
	
    private Vector3 _startPosition;
    /// <summary>
    /// Rebuilt on each GetData call; each entry holds the column in x and the row in y.
    /// </summary>
    private List<Vector2> _listCoordinatesOfBlockedCells = new List<Vector2>();
    
    private Grid _grid;

    public Dictionary<string, object> GetData()
    {
        _RefreshListCoordinatesOfBlockedCells();
        return _GetBlockedCellData();
    }

    private Dictionary<string, object> _GetBlockedCellData()
    {
        var listBlockedCells = new List<Dictionary<string, object>>();
        
        foreach(Vector2 coord in _listCoordinatesOfBlockedCells)
        {
            var data = new Dictionary<string, object>();
            // The row comes from y and the column from x, so the coordinate (5, 2) is written as r
            // 2, c 5.
            data.Add("r", coord.y);
            data.Add("c", coord.x);
            listBlockedCells.Add(data);
        }
        
        return new Dictionary<string, object> { {"blocked_cells", listBlockedCells} };
    }

    private void _RefreshListCoordinatesOfBlockedCells()
    {
        _listCoordinatesOfBlockedCells.Clear();
        
        var allCells = Grid.GetInstance().GetCells();
        
        foreach (Cell cell in allCells.Values)
        {
			if (cell.IsBlocked() == false)
			{
				continue;
			}

            var coordinate = new Vector2(cell.coordinates.x, cell.coordinates.y);
            _listCoordinatesOfBlockedCells.Add(coordinate);
        }
    }
    
    public void Initialize(Dictionary <string, object> levelData)
    {
	    _grid = Grid.GetInstance();
		
        // A level without this key leaves the grid's blocked cells untouched.
        if (levelData.ContainsKey("blocked_cells") == false)
        {
            return;
        }

        // Entries must be a List<object> of string-keyed dictionaries; any other shape throws
        // InvalidCastException.
        var blockedCellsData = (List<object>) levelData["blocked_cells"];
        var blockedCells = _GetListBlockedCells(blockedCellsData);
        _grid.InitBlockedCells(blockedCells);
    }

    private List<Vector2> _GetListBlockedCells(List<object> blockedCellsData)
    {
        var blockedCells = new List<Vector2>();
        
        foreach (object blockedCellData in blockedCellsData)
        {
            var blockedCell = (Dictionary<string, object>)blockedCellData; 
            _FormListBlockedCell(blockedCell, blockedCells);
        }
        
        return blockedCells;
    }

    private void _FormListBlockedCell(Dictionary<string, object> blockedCellData, List<Vector2> blockedCellsList)
    {
        var coordinate = _ParceCoordinatsBlockedCell(blockedCellData);
        var cell = _grid.GetCellByCoordinates(coordinate);

        // Coordinates that fall off the grid are dropped here, before HasUnit is called on the
        // cell.
        if (_grid.IsExistObject(cell) == false)
        {
            return;
        }

        bool hasntUnitInCell = _grid.GetCellByCoordinates(coordinate).HasUnit() == false;
        
        if (hasntUnitInCell)
        {
            blockedCellsList.Add(coordinate);    
        }
    }

    /// <summary>
    /// Reads c into x and r into y, so {"r": 2, "c": 5} becomes (5, 2). Values may be of any type
    /// Convert.ToInt32 accepts, including the floats GetData writes.
    /// </summary>
    private Vector2 _ParceCoordinatsBlockedCell(Dictionary<string, object> blockedCellData)
    {
        int cellCol = Convert.ToInt32(blockedCellData["c"]);
        int cellRow = Convert.ToInt32(blockedCellData["r"]);
        
        return new Vector2(cellCol, cellRow);
    }
    
    private void OnPress (bool state)
    {
        if (state)
        {
            _startPosition = transform.localPosition;
			return;
        }
        
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		// The object is hidden before the raycast so that its own collider cannot be what the ray
		// hits.
		gameObject.SetActive(false);
		
		if (Physics.Raycast(ray, out hit) == false)
		{
			transform.localPosition = _startPosition;
			gameObject.SetActive(true);
			return;
		}
		
		GameObject hitObject = hit.collider.gameObject;
		_TryBlockCell(hitObject);
		
		transform.localPosition = _startPosition;
		gameObject.SetActive(true);
    }
    
	public void _TryBlockCell(GameObject hitObject)
	{
		if (_IsRaycastHitCell(hitObject) == true)
		{
            var cell = hitObject.GetComponent<Cell>();
            
			// A cell holding a unit is left unblocked, which is the same rule Initialize applies
			// to loaded data.
			if (_IsObjectExist(cell.GetUnitBase()) == false)
			{
				cell.SetBlocked(true);
				Dispatch(EVENT_ON_BLOCK_CELL, new GameEvent(cell));
			}
		}
	}

	private bool _IsObjectExist(object obj)
	{
		return obj != null;
	}
	
	private bool _IsRaycastHitCell(GameObject hitObject)
	{
		return hitObject.tag == "Cell";
	}
	
	 private void OnDrag (Vector2 delta)
    {
		_MoveBlock();
    }
    
    private void _MoveBlock()
    {
        // Runs on every drag event, so the object tracks the pointer; the fixed z is passed to
        // ScreenToWorldPoint together with the screen position.
        var position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, -0.5f);
        transform.position = Camera.main.ScreenToWorldPoint(position);
    }
	
	
    
}
