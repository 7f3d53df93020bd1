/*
 * Edits the tower entry of a level's data. Initialize creates the data and sets defaults. It then
 * overrides those from levelData["tower"] when present, fills the popup with factory prefab names,
 * and writes the fields back. Selecting a popup item replaces the dragged tower, placing it on the
 * panel or on its stored grid cell. TowerDragComponent events update the enabled flag, row and
 * column. Every change rewrites _data, which GetData wraps under "tower".
 */
using System.Collections.Generic;
using Game.Gameplay.Towers;
using UnityEngine;
using MiniJSON;

public class TowerRedactorComponent : BaseRedactorComponent {
	public Transform towerPlaceHolder;
	public UIPopupList popUpListTower;

	private TowersFactory _towerFactory;
	private Dictionary<string, object> _data;
	private string _nameTower;
	private bool _isEnabledTower;
	private int _row;
	private int _column;

	private Grid _grid;
	private TowerComponent _dragedTower;

	public void Initialize (Dictionary<string, object> levelData){
		_data = new Dictionary<string, object> ();
		_towerFactory = new TowersFactory ();
		_grid = Grid.GetInstance ();

		_InitializeEvents ();
		_InitializeDefaultParameters ();
		_InitializeFromLevelData (levelData);
		_InitializePopUpListTower ();

		_WriteAllData();
	}
	private void _InitializeFromLevelData(Dictionary<string, object> levelData){
		if (levelData.ContainsKey ("tower")) {
			// _data becomes the very dictionary held in levelData, so later writes land in
			// levelData's tower entry; it must contain name, row, column and isEnabled.
			_data = (Dictionary<string, object>)levelData ["tower"];
			_nameTower = (string)_data ["name"];
			_row = System.Convert.ToInt32 (_data ["row"]);
			_column = System.Convert.ToInt32 (_data ["column"]);
			_isEnabledTower = System.Convert.ToBoolean (_data ["isEnabled"]);
		}
	}

	private void _InitializeEvents(){
		popUpListTower.onSelectionChange += OnSelectionPopUpListTowerChanged;
	}

	private void OnSelectionPopUpListTowerChanged(string item){
		_nameTower = item;
		_DestroyOldDragedTower ();
		_WriteAllData ();

		if (!_isEnabledTower) {
			_InstantiateDragTowerOnPanel (item);
		} else {
			_InstantiateDragTowerOnCell ();
		}
	}

	private void _InstantiateDragTowerOnCell(){
		// The vector is (column, row), matching cell coordinates x = column and y = row as read in
		// _OnSetTowerOnCell.
		Vector2 row = new Vector2 (_column, _row);

		_dragedTower = _grid.InstantiateTower (_towerFactory, row, _nameTower);
		var towerDragComponent = _dragedTower.gameObject.AddComponent<TowerDragComponent> ();
		towerDragComponent.AddListener (TowerDragComponent.EVENT_ON_SET_TOWER_ON_CELL, _OnSetTowerOnCell);
		towerDragComponent.AddListener(TowerDragComponent.EVENT_ON_RESET_TOWER, _OnResetTower);
		towerDragComponent.Initialize (_dragedTower);
	}

	private void _InstantiateDragTowerOnPanel(string item){
		_dragedTower = _towerFactory.CreateTower (item);
		_dragedTower.transform.parent = towerPlaceHolder;
		// The panel tower is parented to the placeholder and pushed 200 units back along z.
		_dragedTower.transform.localPosition = Vector3.back * 200f;
		var towerDragComponent = _dragedTower.gameObject.AddComponent<TowerDragComponent> ();
		towerDragComponent.AddListener (TowerDragComponent.EVENT_ON_SET_TOWER_ON_CELL, _OnSetTowerOnCell);
		towerDragComponent.AddListener(TowerDragComponent.EVENT_ON_RESET_TOWER, _OnResetTower);
		towerDragComponent.Initialize (_dragedTower);
	}

	private void _DestroyOldDragedTower(){
		// Any existing dragged tower is destroyed here, whether on the panel or on a cell.
		if (_grid.IsExistObject (_dragedTower)) {
			var oldTower = _dragedTower;
			// DestroyImmediate removes the old tower before the replacement is created later in
			// the same selection handler.
			DestroyImmediate (oldTower.gameObject);
		}
	}

	/// <summary>
	/// A drop outside any cell moves the tower back onto the panel and marks it disabled.
	/// </summary>
	private void _OnResetTower (Norveren.Event.GameEvent evt){
		_dragedTower.transform.parent = towerPlaceHolder;
		_dragedTower.transform.localPosition = Vector3.back * 200f;
		_isEnabledTower = false;

		_WriteAllData ();
	}

	private void _OnSetTowerOnCell(Norveren.Event.GameEvent evt){
		var cell = (Cell)evt.Target;

		_isEnabledTower = true;
		// Row comes from the cell's y and column from its x, so coordinates (3, 5) store row 5 and
		// column 3.
		_row = (int)cell.coordinates.y;
		_column = (int)cell.coordinates.x;

		_WriteAllData ();
	}

	private void _InitializeDefaultParameters(){
		_nameTower = "FreezeTower";
		_isEnabledTower = false;
		_row = 0;
		_column = 0;
	}

	public Dictionary<string, object> GetData () {
		var tower = new Dictionary<string, object> ();
		tower.Add ("tower", _data);
		Debug.Log ("GET DATA = " + Json.Serialize (tower));
		return tower;
	}

	private void _InitializePopUpListTower(){
		List<string> names = _towerFactory.GetListNamesPrefab ();
		foreach (var name in names) {
			popUpListTower.items.Add (name);
		}
		// The initial selection is either the FreezeTower default or the name taken from level
		// data.
		popUpListTower.selection = _nameTower;
	}

	private void _WriteAllData(){
		// Clearing and then rewriting leaves exactly these four keys in _data.
		_data.Clear();
		Write (_data, "isEnabled", _isEnabledTower);
		Write (_data, "name", _nameTower);
		Write (_data, "row", _row);
		Write (_data, "column", _column);
	}
}
