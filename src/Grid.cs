/*
 * Owns the game board. It builds or collects Cell objects into a dictionary keyed by 1-based
 * (column, row) coordinates and places player, opponent, boss and tower objects on those cells. It
 * also turns clicks, releases and swipes into events that a controller listens to. Input arrives
 * through OnCellClick and OnCellRelease, which check the selected cell, the magic-selection
 * counter and the manual-shuffle flag before dispatching a selection, move, shuffle or
 * magic-selection event; the grid only requests moves, while MoveUnit and the attack handlers
 * apply results through TurnAnimation and ChangeUnitTo. Awake stores a static instance for
 * GetInstance, and a larger y coordinate is drawn lower on screen.
 */
using UnityEngine;
using System.Collections.Generic;
using Norveren;
using Norveren.Event;
using System;
using Game.Gameplay.Towers;

/// <summary>
/// The component belong to the grid and incapsulates everything that a grid need
/// </summary>
[ExecuteInEditMode]
public class Grid : SceneComponent
{
	/// <summary>
	/// Stored by SetGameMode and returned by GetGameMode; no other code in this class branches on
	/// it.
	/// </summary>
	public enum GameMode
	{
		Single,
		Pvp			
	}
    /// <summary>
    /// Chooses how _ScaleUnit sizes a newly built unit. scaleUnitTutorial matches neither branch
    /// there, so tutorial units keep the scale the factory gave them.
    /// </summary>
    public enum modeScaleUnit 
    {
        scaleUnitOnlinePlayer,
        scaleUnitSinglePlayer,
        scaleUnitTutorial
    }

    /// <summary>
    /// Event names passed to Dispatch. Payloads: before-start-move carries this grid;
    /// any-cell-click, selection and magic-selection carry the Cell; instantiate-boss and
    /// instantiate-tower carry the new component; move carries a List&lt;Cell&gt; of [from, to];
    /// manual-shuffle carries a List&lt;Vector2&gt; of [selected, clicked] coordinates.
    /// </summary>
    public const string EVENT_ON_BEFORE_START_MOVE = "on_before_start_move";
    public const string EVENT_ON_ANY_CELL_CLICK = "on_any_cell_click";
    public const string EVENT_ON_INSTANTIATE_BOSS = "on_instantiate_boss";
    public const string EVENT_ON_INSTANTIATE_TOWER = "on_instantiate_tower";
    public const string EVENT_ON_MAGIC_SELECTION_REQUEST = "on_magic_selection_request";
    public const string EVENT_ON_SELECTION_REQUEST = "on_selection_request";
    public const string EVENT_ON_MOVE_REQUEST = "on_move_request";
    public const string EVENT_ON_MANUAL_SHUFFLE = "on_manual_shuffle";

    /// <summary>
    /// Keys are 1-based (column, row), because _InstantiateCell stores index plus 1, so the first
    /// built cell is (1,1). AddCell replaces an entry that has the same key.
    /// </summary>
    protected Dictionary<Vector2, Cell> dictionaryCells = new Dictionary<Vector2, Cell>();

    /// <summary>
    /// Divisors used by the two unit-scaling methods: a unit's scale is the fitted object's x scale
    /// divided by one of these.
    /// </summary>
    private const float COEF_SCALE_BOARD_SINGLE_MODE = 25f;
    private const float COEF_SCALE_BOARD_PVP_MODE = 639.3f;
    private const float MIN_TIME_APEAR_UNIT_AFTRER_ARRANGE = 0.2f;
    private const float MAX_TIME_APEAR_UNIT_AFTRER_ARRANGE = 0.7f;
    /// <summary>
    /// Half a cell, added in _GetCellPosition so that cell centres, rather than cell edges, sit
    /// symmetrically about the grid origin.
    /// </summary>
    private const float START_OFFCET_CELL_IN_GRID = 0.5f;
    /// <summary>
    /// Used as the Lerp fraction between the two frozen-fight cells, not as a z coordinate.
    /// </summary>
    private const float DEFAULT_FROZEN_POSITION_Z = 0.35f;
    private const float DEFAULT_DELAY_DESTROY_UNIT = 0.5f;
    private const float DELAY_MOVE_SPRITE_CLOSER = 0.45f;
    public const float DEFAULT_DELAYED_SET_HIGHLIGHT_CELL = 0.4f;
    /// <summary>
    /// InstantiateTower moves a tower this far along Vector3.back in local space and adds the
    /// coefficient to every axis of the parent's scale.
    /// </summary>
    private const float TOWER_BACK_OFFSET = 5f;
    private const float TOWER_SCALE_COEFFICIENT = 0.2f;
    /// <summary>
    /// Seconds used for the opponent-side DelayChangeTurn and for the final weapon reveal in
    /// _WeaponChangeAnimation; the hide call uses this value minus 0.5.
    /// </summary>
    public const float DELAY_CHANGE_UNIT = 2.5f;

    [SerializeField]
    private GameObject _frozenFightPrefab;
    /// <summary>
    /// Instance created by the delayed ShowFrozenFightAnimation and destroyed by
    /// HideFrozenFightAnimation.
    /// </summary>
    private GameObject _frozenFightImage;

    /// <summary>
    /// While above zero, OnCellClick sends every click only to the magic-selection event. This
    /// class never decrements it, so it stays set until ResetMagicSelectionCounter or another
    /// WaitForMagicSelection call.
    /// </summary>
    private int _magicSelectionCounter;
    /// <summary>
    /// The cell currently chosen as the move source. DoUnitSelect sets it and ResetSelection clears
    /// it, and touch and swipe targets are computed one step away from it.
    /// </summary>
    private Cell _selectedCell;
    private Cell _targetCell;
    private int _lastTieWeapon;
    private GameMode _gameMode = GameMode.Single;

    /// <summary>
    /// These hold the two cells between the public ShowFrozenFightAnimation call and its delayed
    /// parameterless overload, which reads them when it fires.
    /// </summary>
    protected Cell frozenFightCell1;
    protected Cell frozenFightCell2;

    [SerializeField]
    private UISprite _backgroundSprite;

    [SerializeField]
    private Vector2 _backgroundMargin;

    public GameObject panelWithUnits;
    /// <summary>
    /// Stay 5 by 5 until CreateNewGrid changes them. The swipe helpers compare the selection's
    /// coordinates against these counts.
    /// </summary>
    private int _columns = 5;
    private int _rows = 5;

    /// <summary>
    /// Multiplies cell spacing and cell size, and sizes the background in _InitializeScaleGrid;
    /// change it before CreateNewGrid for it to take effect.
    /// </summary>
    public float scale = 1.0f;

    public ObjectFitSizeToCamera objectFitSizeToCamera;
    /// <summary>
    /// Of these four fields, only cellToMoveOpponentTo is read in this class, by the delayed
    /// HighlightCell.
    /// </summary>
    public Cell cellToMoveFrom;
    public Cell cellToMoveTo;
    public Cell cellToMoveOpponentFrom;
    public Cell cellToMoveOpponentTo;
	public modeScaleUnit scaleMode = modeScaleUnit.scaleUnitOnlinePlayer;

    /// <summary>
    /// Set in Awake, so the grid that woke last is the one GetInstance returns.
    /// </summary>
    private static Grid _instance;

    private Cell cellToDisable;

    /// <summary>
    /// Size of the opponent formation in ArrangeOpponentUnitsForArena: 2 rows of 7 columns, or 14
    /// units.
    /// </summary>
    private int _unitRowsCount = 2;
    private int _unitColsCount = 7;

    /// <summary>
    /// ClearPlayerCellHighLights and ClearOpponenCellHighLights unhighlight every cell in these
    /// lists and then empty them.
    /// </summary>
    public List<Cell> movedPlayerCells = new List<Cell>();
    public List<Cell> movedOpponentCells = new List<Cell>();

    private bool _isRoundStarted = false;

    /// <summary>
    /// When true, clicks before the round starts go to the shuffle logic, and releases and swipes
    /// are ignored.
    /// </summary>
    private bool _isManualShuffleAllowed;

    public int LastTieWeapon {
        get {
            return _lastTieWeapon;
        }
        set {
            _lastTieWeapon = value;
        }
    }

    public void SetRoundStart(bool state)
    {
        _isRoundStarted = state;
    }

    public bool IsRoundStart()
    {
        return _isRoundStarted;
    }

    public void SetGameMode(GameMode mode)
    {
        _gameMode = mode;
    }

    public GameMode GetGameMode()
    {
        return _gameMode;
    }

    /// <summary>
    /// Order matters: the singleton, the sound manager and the cell dictionary are set up before
    /// the swipe detector, which Update and DoUnitSelect use. Because of ExecuteInEditMode, this
    /// also runs in the editor.
    /// </summary>
    private void Awake()
    {
        _instance = this;
        _soundManager = SoundManager.GetInstanse();
        _InitializeCell();
        _InitializeSwipeDetector();
    }

    /// <summary>
    /// DoUnitSelect calls ProcessTouchBegin and Update calls ProcessTouchEnd on left-button
    /// release. Each reported direction becomes a release on the matching neighbour of the selected
    /// cell.
    /// </summary>
    private void _InitializeSwipeDetector()
    {
        _swipeDetector = new SwipeDetector();
        _swipeDetector.AddListener("swipe_detector_on_swipe_right", _OnSwipeRight);
        _swipeDetector.AddListener("swipe_detector_on_swipe_left", _OnSwipeLeft);
        _swipeDetector.AddListener("swipe_detector_on_swipe_up", _OnSwipeUp);
        _swipeDetector.AddListener("swipe_detector_on_swipe_down", _OnSwipeDown);
    }

    private void _OnSwipeDown(GameEvent evt)
    {
        Cell cell = GetDownCellFromSelectedCell();
        _HandlerSwipeAnySide(cell);
    }

    private void _OnSwipeUp(GameEvent evt)
    {
        Cell cell = GetUpCellFromSelectedCell();
        _HandlerSwipeAnySide(cell);
    }

    private void _OnSwipeLeft(GameEvent evt)
    {
        Cell cell = GetLeftCellFromSelectedCell();
        _HandlerSwipeAnySide(cell);
    }

    private void _OnSwipeRight(GameEvent evt)
    {
        Cell cell = GetRightCellFromSelectedCell();
        _HandlerSwipeAnySide(cell);
    }

    /// <summary>
    /// A missing neighbour is dropped here; otherwise OnCellRelease applies the same move rules as
    /// a drag onto that cell.
    /// </summary>
    private void _HandlerSwipeAnySide(Cell targetCell)
    {
        if (IsExistObject(targetCell))
        {
            OnCellRelease(targetCell);
        }
    }

    private SoundManager _soundManager;
    private SwipeDetector _swipeDetector;

    /// <summary>
    /// Only the release is watched here; the begin of a gesture is tied to unit selection in
    /// DoUnitSelect.
    /// </summary>
    private void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            _swipeDetector.ProcessTouchEnd();
        }
    }

    public static Grid GetInstance()
    {
        return _instance;
    }

    /// <summary>
    /// Clear runs before the new sizes are stored and the new cells are instantiated, so old cells
    /// are removed first. The background is sized last, from the new counts.
    /// </summary>
    public void CreateNewGrid(int rows, int columns)
    {
        Clear();
        _InitializeRowsAndColumns(rows, columns);
        _InstantiateCells();
        _InitializeScaleGrid();
    }
		
    /// <summary>
    /// Example: 5 rows, 5 columns and scale 1 give (5, 5, 1); the margin then adds its x and y, and
    /// z stays 1.
    /// </summary>
    private void _InitializeScaleGrid() 
	{
		float height = _rows * scale;
		float width = _columns * scale;

		Vector3 currentScale = new Vector3(width, height, 1);
		currentScale += (Vector3)_backgroundMargin;

		if (_backgroundSprite)
		{
			_backgroundSprite.transform.localScale = currentScale;
		}
	}

	/// <summary>
	/// Rows form the outer loop, so cells are created row by row. Note that _CreateCell takes the
	/// column argument first.
	/// </summary>
	private void _InstantiateCells()
	{
		for (int row = 0; row < _rows; row++)
		{
			for (int column = 0; column < _columns; column++)
			{
				_CreateCell(column, row, _columns, _rows);
			}
		}
	}

	private void _InitializeRowsAndColumns(int rows, int columns)
	{
        _rows = rows;
        _columns = columns;
	}

	/// <summary>
	/// Unity's Destroy takes effect at the end of the frame, while the dictionary is emptied at
	/// once, so lookups see no cells straight after Clear.
	/// </summary>
	public void Clear()
	{
		foreach (var cell in dictionaryCells.Values)
		{
			Destroy(cell.gameObject);
		}

		dictionaryCells.Clear();
	}

	/// <summary>
	/// Coordinates that are not in the grid, and cells that already hold a unit, are skipped
	/// without error.
	/// </summary>
	public void InitBlockedCells(List<Vector2> blockedCells)
	{
		foreach (var cell in blockedCells)
		{
			_SetBlockOnCellWithCoordinates(cell);
		}
	}

	private void _SetBlockOnCellWithCoordinates(Vector2 coordibatesCell)
	{
		var cell = GetCellByCoordinates(coordibatesCell);

        if (!IsExistObject(cell))
        {
			return;
		}

		if (!cell.HasUnit())
        {
			cell.SetBlocked(true);
		}
	}

	public int GetRowsAmount()
	{
		return _rows;
	}

	public int GetColumnsAmount()
	{
		return _columns;
	}

	/// <summary>
	/// Returns null instead of throwing for unknown coordinates; several other methods here use the
	/// indexer directly instead.
	/// </summary>
	public Cell GetCellByCoordinates(Vector2 coordinates)
	{
		if (dictionaryCells.ContainsKey(coordinates))
		{
			return dictionaryCells[coordinates];
		}

		return null;
	}

	/// <summary>
	/// Collects every empty cell, reorders the list with Shuffle and returns the first one, or null
	/// when no cell qualifies.
	/// </summary>
	public Cell FindRandomEmptyCell()
	{
		var cells = GetCells();
		var emptyCells = new List<Cell>();

        foreach (var cell in cells.Values)
		{
            if (_IsEmptyCell(cell))
			{
				emptyCells.Add(cell);
			}
		}

		emptyCells.Shuffle();

		if (IsListCellsExist(emptyCells))
		{
			return emptyCells[0];
		}

		return null;
	}

    /// <summary>
    /// A cell counts as empty only with no unit base, no block, no item and no star.
    /// </summary>
    private bool _IsEmptyCell(Cell cell)
    {
        var unit = cell.GetUnitBase();
        return !IsExistObject(unit)
            && !cell.IsBlocked() 
            && !cell.HasItem()
            && !cell.IsStarred();
    }

    public bool IsListCellsExist(List<Cell> emptyCells)
    {
        return emptyCells.Count > 0;
    }

    public bool IsExistAnyCells()
    {
        return GetCells().Count != 0;
    }

    /// <summary>
    /// Returns true at the first allied unit that reports it can move to one of its closest cells;
    /// enemy units never count.
    /// </summary>
    public bool HasPlayerWarriorsUnit()
    {
        foreach (var cell in dictionaryCells.Values)
        {
            if (!_IsUnitExistInCell(cell))
            {
                continue;
            }

            if (_IsPlayerUnitAbilityMoveOnOneOfClosestCell(cell.unit))
            {
                return true;
            }
        }

        return false;
    }

    private bool _IsPlayerUnitAbilityMoveOnOneOfClosestCell(Unit unit)
    {
        if (!unit.IsAllied())
        {
            return false;
        }

        return unit.IsAbilityMoveOnOneOfClosestCell();
    }

    private bool _IsUnitExistInCell(Cell cell)
    {
        return cell.unit != null;
    }

    /// <summary>
    /// Each Vector4 holds x and y as cell coordinates, z as the class passed to ChangeUnitTo and w
    /// as the factory unit type. Existing units are respawned and missing ones are built. The
    /// teleport sound plays once after the loop if any unit was respawned.
    /// </summary>
    public void ArrangePlayerUnits(string raceNumber ,List<Vector4> listUnitsData)
    {
		var unitFactory = new UnitFactory();

        bool isNeedToPlayShuffle = false;

        foreach (var unitInfo in listUnitsData)
        {
            UnitBase unitBaseComponent = _GetUnitAboutUnitInfo(unitInfo);
            if (IsExistObject(unitBaseComponent))
            {
                isNeedToPlayShuffle = true;
                _RespawnUnit(unitBaseComponent, unitInfo);
            }
            else
            {
                _BuildUnit(unitFactory, unitInfo, raceNumber);
            }
        }

        _PlaySoundOnShuffleUnits(isNeedToPlayShuffle);
    }

    /// <summary>
    /// Reads x and y as cell coordinates and returns the unit the cell holds. A null result tells
    /// the callers to build a unit instead of respawning one.
    /// </summary>
    private UnitBase _GetUnitAboutUnitInfo(Vector4 unitInfo)
    {
        Vector2 cellCoordinates = new Vector2(unitInfo.x, unitInfo.y);
        Cell cell = GetCellByCoordinates(cellCoordinates);

        return cell.unit;
    }

    /// <summary>
    /// A blocked cell is silently skipped. Otherwise the unit is created, given its cell, side and
    /// race, scaled, and then sent toward the cell's world position.
    /// </summary>
    private void _BuildUnit(UnitFactory unitFactory, Vector4 unitInfo, string raceNumber, bool isOpponent = false)
    {
        Vector2 cellCoordinates = new Vector2(unitInfo.x, unitInfo.y);
        Cell cell = GetCellByCoordinates(cellCoordinates);

        if (cell.IsBlocked())
        {
            return;
        }

        UnitBase unitBaseComponent = _InstantiateUnit(unitFactory, unitInfo);
        _InitializeParametersUnit(unitBaseComponent, unitInfo, raceNumber, isOpponent);
        GameObject unitGameObject = unitBaseComponent.gameObject;
        _ScaleUnit(unitGameObject);

        Vector3 position = cell.transform.position;
        unitBaseComponent.RunToPosition(position);
    }

    /// <summary>
    /// The two tests are independent ifs; with the tutorial mode neither runs.
    /// </summary>
    private void _ScaleUnit(GameObject unitGameObject)
    {
        if (scaleMode == modeScaleUnit.scaleUnitSinglePlayer)
        {
            _ScaleUnitForSinglePlayer(unitGameObject);
        }
        if (scaleMode == modeScaleUnit.scaleUnitOnlinePlayer)
        {
            _ScaleUnitForOnlinePlayer(unitGameObject);
        }
    }

    /// <summary>
    /// Uniform scale. For example, an x scale of 639.3 on the fitted object gives 1 on all three
    /// axes.
    /// </summary>
    private void _ScaleUnitForOnlinePlayer(GameObject unitGameObject)
    {
        float unitLocalScale = objectFitSizeToCamera.transform.localScale.x;
        float newScaleValue = unitLocalScale / COEF_SCALE_BOARD_PVP_MODE;
        unitGameObject.transform.localScale = new Vector3(newScaleValue, newScaleValue, newScaleValue);
    }

    /// <summary>
    /// Only x and y are set, and z keeps the unit's current value. For example, an x scale of 50
    /// gives 2 for x and y.
    /// </summary>
    private void _ScaleUnitForSinglePlayer(GameObject unitGameObject)
    {
        float unitLocalScale = objectFitSizeToCamera.transform.localScale.x;
        float newScaleValue = unitLocalScale / COEF_SCALE_BOARD_SINGLE_MODE;
        unitGameObject.transform.localScale = new Vector3(newScaleValue, newScaleValue, unitGameObject.transform.localScale.z);
    }

    /// <summary>
    /// Race text comes from GetRaceString. A boss goes to the cell through SetBoss and raises the
    /// boss event. Any other unit is cast to Unit: player units face "Back" and get class z, while
    /// opponent units face "Front", get ChangeUnitTo(0, 1, ...) and keep z in unitClass.
    /// </summary>
    private void _InitializeParametersUnit(UnitBase unitBaseComponent, Vector4 unitInfo, string raceNumber, bool isOpponent = false)
    {
        string typeRace = GetRaceString(raceNumber);
        Vector2 cellCoordinates = new Vector2(unitInfo.x, unitInfo.y);
        Cell cell = GetCellByCoordinates(cellCoordinates);
        unitBaseComponent.cell = cell;

        if (!unitBaseComponent.IsBoss())
        {
            Unit newUnit = (Unit)unitBaseComponent;
            newUnit.unitRace = typeRace;

            if (!isOpponent)
            {
                unitBaseComponent.SetAlliance(true);
                newUnit.unitDirection = "Back";
                newUnit.ChangeUnitTo((int)unitInfo.z, 0, true, false, false);
            }
            else
            {
                unitBaseComponent.SetAlliance(false);
                newUnit.unitDirection = "Front";
                newUnit.ChangeUnitTo(0, 1, true, false, false);
                newUnit.unitClass = (int)unitInfo.z;
            }
            cell.unit = newUnit;
        }
        else
        {
            cell.SetBoss((BossComponent)unitBaseComponent);
            Dispatch(EVENT_ON_INSTANTIATE_BOSS, new GameEvent(unitBaseComponent));
        }
    }

    /// <summary>
    /// The root and its first child are both moved to layer 11, so the prefab must have at least
    /// one child. The position is zeroed, the unit is reparented under panelWithUnits, and it is
    /// then placed at the cell's world position before Initialize runs.
    /// </summary>
    private UnitBase _InstantiateUnit(UnitFactory unitFactory, Vector4 unitInfo)
	{
		Vector2 cellCoordinates = new Vector2(unitInfo.x, unitInfo.y);
        Cell cell = GetCellByCoordinates(cellCoordinates);

		int unitType = (int)unitInfo.w;
		UnitBase unitBaseComponent = unitFactory.CreateUnit(unitType);

		GameObject unitGameObject = unitBaseComponent.gameObject;
		unitGameObject.layer = 11;
		unitGameObject.transform.GetChild(0).gameObject.layer = 11;
		unitGameObject.transform.position = Vector3.zero;
		unitGameObject.transform.parent = panelWithUnits.transform;
		unitGameObject.transform.position = cell.transform.position;
        unitBaseComponent.Initialize();

		return unitBaseComponent;
	}
		
	/// <summary>
	/// The unit must be a Unit, because of the cast. It uses the same allied and opponent class
	/// handling as a new unit, runs to the cell and plays the teleport animation there.
	/// </summary>
	private void _RespawnUnit(UnitBase unit, Vector4 unitInfo)
	{
		var unitComponent = (Unit)unit;
		Vector2 cellCoordinates = new Vector2(unitInfo.x, unitInfo.y);
		Cell cell = GetCellByCoordinates(cellCoordinates);

		if (unitComponent.IsAllied())
		{
		    unitComponent.ChangeUnitTo((int)unitInfo.z, 0, true, false, false);
	    }
	    else
        {
			unitComponent.ChangeUnitTo(0, 1, true, false, false);
            unitComponent.unitClass = (int)unitInfo.z;
        }

        unitComponent.RunToPosition(cell.transform.position);

        var magicSupport = new MagicSupport(GetInstance());
        magicSupport.PlayTeleportAnimation(cell, false);
    }

    /// <summary>
    /// Placement matches _InstantiateUnit, plus a local offset of 5 toward the camera side and a
    /// scale of the parent's scale plus 0.2 per axis; a parent scale of (1,1,1) gives
    /// (1.2,1.2,1.2). The event is dispatched after Initialize(cell).
    /// </summary>
    public TowerComponent InstantiateTower(TowersFactory towerFactory, Vector2 towerCoordinates, string towerName)
    {
        Vector2 cellCoordinates = towerCoordinates;
        Cell cell = GetCellByCoordinates(cellCoordinates);

        TowerComponent towerComponent = towerFactory.CreateTower(towerName);

        GameObject unitGameObject = towerComponent.gameObject;
        unitGameObject.layer = 11;
        unitGameObject.transform.GetChild(0).gameObject.layer = 11;
        unitGameObject.transform.position = Vector3.zero;
        unitGameObject.transform.parent = panelWithUnits.transform;
        unitGameObject.transform.position = cell.transform.position;
        unitGameObject.transform.localPosition += Vector3.back * TOWER_BACK_OFFSET;
        unitGameObject.transform.localScale = this.transform.parent.localScale + TOWER_SCALE_COEFFICIENT * Vector3.one;

        towerComponent.Initialize(cell);

        Dispatch(EVENT_ON_INSTANTIATE_TOWER, new GameEvent(towerComponent));
        return towerComponent;
    }

    /// <summary>
    /// The sound manager is fetched again before each play instead of relying on the one cached in
    /// Awake.
    /// </summary>
    private void _PlaySoundOnShuffleUnits(bool isPlay)
    {
        if (isPlay)
        {
            _soundManager = SoundManager.GetInstanse();
            _soundManager.PlayOneShotAudio(_soundManager.teleport, 0f);
        }
    }

    /// <summary>
    /// True at the first occupied cell whose unit is not allied.
    /// </summary>
    private bool _IsOpponentHasUnits()
    {
        foreach (var cell in dictionaryCells.Values)
        {
            if (!_IsUnitExistInCell(cell))
            {
                continue;
            }

            if (!cell.unit.IsAllied())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Does nothing if any opponent unit is already present. Otherwise it builds 14 units at
    /// columns 1 to 7 and rows 1 to 2, each with class 0 and type 0, and skips blocked cells. Those
    /// coordinates must exist in the grid, because _BuildUnit reads the looked-up cell directly.
    /// </summary>
    public void ArrangeOpponentUnitsForArena(string raceNumber)
    {
        var unitFactory = new UnitFactory();

        if (_IsOpponentHasUnits())
        {
            return;
        }

        for (int rowCounter = 1; rowCounter <= _unitRowsCount; rowCounter++)
        {
            for (int colCounter = 1; colCounter <= _unitColsCount; colCounter++)
            {
                var unitInfo = new Vector4(colCounter, rowCounter, 0, 0);
                _BuildUnit(unitFactory, unitInfo, raceNumber, true);
            }
        }
    }

    /// <summary>
    /// Same build-or-respawn loop as ArrangePlayerUnits, with isOpponent set to true and no shuffle
    /// sound.
    /// </summary>
    public void ArrangeOpponentUnitsForSingle(string raceNumber, List<Vector4> listUnitsData)
    {
        var unitFactory = new UnitFactory();

        foreach (var unitInfo in listUnitsData)
        {
            UnitBase unitBaseComponent = _GetUnitAboutUnitInfo(unitInfo);
            if (IsExistObject(unitBaseComponent))
            {
                _RespawnUnit(unitBaseComponent, unitInfo);
            }
            else
            {
                _BuildUnit(unitFactory, unitInfo, raceNumber, isOpponent: true);
            }
        }
    }

    /// <summary>
    /// Every child cell gets this grid as parent, but only active ones enter the dictionary.
    /// GetComponentsInChildren also returns inactive children only when asked to, so this call sees
    /// active ones.
    /// </summary>
    private void _InitializeCell()
    {
        dictionaryCells.Clear();
        var cells = GetComponentsInChildren<Cell>();
        foreach (var cell in cells)
        {
            cell.parentGrid = this;
            if (cell.gameObject.activeSelf)
            {
                AddCell(cell);
            }
        }
    }

    /// <summary>
    /// True means the click was consumed. False lets OnCellClick continue: before the round starts
    /// with shuffle allowed, clicking an allied unit with nothing selected selects it and returns
    /// false, so OnCellClick may then also dispatch a selection request for it.
    /// </summary>
    public bool _CheckStartRoundShuffleAction(Cell clickedCell)
    {
        if (IsRoundStart() || !_isManualShuffleAllowed)
        {
            return false;
        }
        if (!clickedCell.HasUnit())
        {
            return OnClickUnitAndEmptyCellDuringShuffle();
        }
        return _DoShufflePositionsForUnits(clickedCell);
    }

    /// <summary>
    /// An empty cell always ends click handling during shuffle; the before-start-move event fires
    /// only if something was selected.
    /// </summary>
    private bool OnClickUnitAndEmptyCellDuringShuffle()
    {
        if (HasSelectedCell())
        {
            Dispatch(EVENT_ON_BEFORE_START_MOVE, new GameEvent(this));
        }
        return true;
    }

    /// <summary>
    /// Clicking an enemy fires before-start-move. Clicking an allied unit selects it, or swaps it
    /// with the selected unit.
    /// </summary>
    private bool _DoShufflePositionsForUnits(Cell clickedCell)
    {
        if (!clickedCell.unit.IsAllied())
        {
            Dispatch(EVENT_ON_BEFORE_START_MOVE, new GameEvent(this));
            return true;
        }
        if (!HasSelectedCell())
        {
            DoUnitSelect(clickedCell);
            return false;
        }
        return DoShuffleAction(clickedCell);
    }

    /// <summary>
    /// Clicking the selected unit again only clears the selection. Otherwise the two units are
    /// teleported and the event carries the two cell coordinates, which belong to the cells and not
    /// the units.
    /// </summary>
    private bool DoShuffleAction(Cell clickedCell)
    {
        if (_selectedCell != clickedCell)
        {
            var magicSupport = new MagicSupport(this);
            magicSupport.TeleportUnit(_selectedCell, clickedCell);

            List<Vector2> unitCoords = new List<Vector2>();
            unitCoords.Add(_selectedCell.coordinates);
            unitCoords.Add(clickedCell.coordinates);
            Dispatch(EVENT_ON_MANUAL_SHUFFLE, new GameEvent(unitCoords));
        }
        ResetSelection();

        return true;
    }

    /// <summary>
    /// Order of checks: magic selection first, then pre-round shuffle, then a new selection. A move
    /// is requested only toward a cell that is not held by an allied unit. The any-click event
    /// fires before all of them.
    /// </summary>
    public void OnCellClick(Cell clickedCell) 
    {
        Dispatch(EVENT_ON_ANY_CELL_CLICK, new GameEvent(clickedCell));

        if (_magicSelectionCounter > 0)
        {
            NotifyControllerOnMagicSelection(clickedCell);
            return;
        }

        if (_CheckStartRoundShuffleAction(clickedCell))
        {
            return;
        }

        if (IsSelectionAlloved(clickedCell))
        {
            _NotifyControllerOnSelectionRequest(clickedCell);
            return;
        }

        if(!HasSelectedCell())
        {
            return;
        }

		Cell cellToMoveTo = _SearchTargetCellByTouch(clickedCell);

        if(!IsExistObject(cellToMoveTo))
        {
            return;
        }
        if(cellToMoveTo.HasUnit() && cellToMoveTo.unit.IsAllied())
        {
            return;
        }
        _NotifyControllerOnMoveRequest(_selectedCell, cellToMoveTo);
    }

    /// <summary>
    /// A press is handled exactly like a click.
    /// </summary>
    public void OnCellPress(Cell pressedCell)
    {
        OnCellClick(pressedCell);
    }

    /// <summary>
    /// Releasing on the selected cell, with no selection or while shuffle is allowed, does nothing.
    /// Otherwise the target is one step from the selection toward the released cell.
    /// </summary>
    public void OnCellRelease(Cell releasedCell)
    {
        if (_isManualShuffleAllowed)
        {
            return;
        }

        if (releasedCell == _selectedCell)
        {
            return;
        }

        if (!HasSelectedCell())
        {
            return;
        }

        Cell cellToMoveTo = _SearchTargetCellByTouch(releasedCell);

        if (!IsExistObject(cellToMoveTo))
        {
            return;
        }
        if (cellToMoveTo.HasUnit() && cellToMoveTo.unit.IsAllied())
        {
            return;
        }
        _NotifyControllerOnMoveRequest(_selectedCell, cellToMoveTo);
    }

    /// <summary>
    /// Blocked cells, cells with a frozen unit and cells with a boss get no move event. The list is
    /// [from, to] in that order.
    /// </summary>
    private void _NotifyControllerOnMoveRequest(Cell moveFrom, Cell moveTo)
    {
        var cellList = new List<Cell>();
        cellList.Add(moveFrom);
        cellList.Add(moveTo);

        if (moveTo.IsBlocked())
        {
            return;
        }
        if (IsExistObject(moveTo.unit) && moveTo.unit.IsFrozen())
        {
            return;
        }
        if (IsExistObject(moveTo.GetBoss())) {
            return;
        }

        Dispatch(EVENT_ON_MOVE_REQUEST, new GameEvent(cellList));
    }

    private void _NotifyControllerOnSelectionRequest(Cell cell)
    {
        Dispatch(EVENT_ON_SELECTION_REQUEST, new GameEvent(cell));
    }

    /// <summary>
    /// A click anywhere in the same row or column becomes a one-step move. For example, with (2,3)
    /// selected, a click on (5,3) targets (3,3), and a diagonal click returns null. The indexer is
    /// used, so the neighbour's key must be in the dictionary.
    /// </summary>
    private Cell _SearchTargetCellByTouch(Cell cell)
    {
        if (!IsExistObject(_selectedCell))
        {
            return null;
        }

        Vector2 targetCoordinates = Vector2.zero;

        if (_IsRightCellFromTargetCell(cell, _selectedCell))
        {
            targetCoordinates = new Vector2(_selectedCell.coordinates.x + 1, _selectedCell.coordinates.y);
            return dictionaryCells[targetCoordinates];
        }

        if (_IsLeftCellFromTargetCell(cell, _selectedCell))
        {
            targetCoordinates = new Vector2(_selectedCell.coordinates.x - 1, _selectedCell.coordinates.y);
            return dictionaryCells[targetCoordinates];
        }

        if (_IsUpCellFromTargetCell(cell, _selectedCell))
        {
            targetCoordinates = new Vector2(_selectedCell.coordinates.x, _selectedCell.coordinates.y + 1);
            return dictionaryCells[targetCoordinates];
        }

        if (_IsDownCellFromTargetCell(cell, _selectedCell))
        {
            targetCoordinates = new Vector2(_selectedCell.coordinates.x, _selectedCell.coordinates.y - 1);
            return dictionaryCells[targetCoordinates];
        }
        return null;
    }

    /// <summary>
    /// These tests require a shared row or column; a click on the selected cell itself matches none
    /// of them.
    /// </summary>
    private bool _IsRightCellFromTargetCell(Cell cell, Cell targetCell)
    {
        return cell.coordinates.x > targetCell.coordinates.x && cell.coordinates.y == targetCell.coordinates.y;
    }

    private bool _IsLeftCellFromTargetCell(Cell cell, Cell targetCell)
    {
        return cell.coordinates.x < targetCell.coordinates.x && cell.coordinates.y == targetCell.coordinates.y;
    }

    private bool _IsUpCellFromTargetCell(Cell cell, Cell targetCell)
    {
        return cell.coordinates.x == targetCell.coordinates.x && cell.coordinates.y > targetCell.coordinates.y;
    }

    private bool _IsDownCellFromTargetCell(Cell cell, Cell targetCell)
    {
        return cell.coordinates.x == _selectedCell.coordinates.x && cell.coordinates.y < _selectedCell.coordinates.y;
    }

    /// <summary>
    /// Right and left are kept within 1 to _columns before the lookup, which can still return null
    /// for a coordinate not in the dictionary.
    /// </summary>
    private Cell GetRightCellFromSelectedCell()
    {
        if (!HasSelectedCell())
        {
            return null;
        }

        if (_selectedCell.coordinates.x < _columns)
        {
            Vector2 cellCoordinates = new Vector2(_selectedCell.coordinates.x + 1, _selectedCell.coordinates.y);
            return GetCellByCoordinates(cellCoordinates);
        }

        return null;
    }

    private Cell GetLeftCellFromSelectedCell()
    {
        if (!HasSelectedCell())
        {
            return null;
        }

        if (_selectedCell.coordinates.x > 1)
        {
            Vector2 cellCoordinates = new Vector2(_selectedCell.coordinates.x - 1, _selectedCell.coordinates.y);
            return GetCellByCoordinates(cellCoordinates);
        }

        return null;
    }

    /// <summary>
    /// A larger y is drawn lower on screen, so down is y + 1, matching GetDownCell; up is y - 1 and
    /// stops at row 1.
    /// </summary>
    private Cell GetDownCellFromSelectedCell()
    {
        if (!HasSelectedCell())
        {
            return null;
        }

        if (_selectedCell.coordinates.y < _rows)
        {
            Vector2 cellCoordinates = new Vector2(_selectedCell.coordinates.x, _selectedCell.coordinates.y + 1);
            return GetCellByCoordinates(cellCoordinates);
        }

        return null;
    }

    private Cell GetUpCellFromSelectedCell()
    {
        if (!HasSelectedCell())
        {
            return null;
        }

        if (_selectedCell.coordinates.y > 1)
        {
            Vector2 cellCoordinates = new Vector2(_selectedCell.coordinates.x, _selectedCell.coordinates.y - 1);
            return GetCellByCoordinates(cellCoordinates);
        }

        return null;
    }

    /// <summary>
    /// The previous selection is cleared first, so only one cell shows its selection area. The
    /// swipe gesture begins at selection time.
    /// </summary>
    public void DoUnitSelect(Cell cell)
    {
        ResetSelection();
        _selectedCell = cell;
        cell.EnableSelectionArea();
        _swipeDetector.ProcessTouchBegin();
    }

    /// <summary>
    /// The unit is marked as stroked and its cell is set to the destination before the
    /// TurnAnimation is created. The animation object starts its work on construction and is not
    /// kept.
    /// </summary>
    public void MoveUnit(Cell fromCell, Cell toCell, string animation = "", bool playAnimation = true)
    {
        fromCell.unit.isStroked = true;
        fromCell.unit.cell = toCell;
        var anim = new TurnAnimation(this, fromCell, toCell, false);
    }

    public void MoveUnitToDie(Cell fromCell, Cell toCell, string animation = "", bool playAnimation = true)
    {
        fromCell.unit.cell = toCell;
        var anim = new TurnAnimation(this, fromCell, toCell, false);
    }

    /// <summary>
    /// Same as MoveUnit without marking the unit, with the last TurnAnimation argument set to true
    /// for an occupied target.
    /// </summary>
    public void MoveUnitToOccupiedCell(Cell fromCell, Cell toCell, string animation, bool playAnimation)
    {
        print(" 1 MoveUnitToOccupiedCell");
        fromCell.unit.cell = toCell;
        var anim = new TurnAnimation(this, fromCell, toCell, true);
    }

    /// <summary>
    /// Arguments come row first, but dictionary keys are (column, row). The indexer throws if
    /// either coordinate is missing.
    /// </summary>
    public void MoveUnit(int row1, int column1, int row2, int column2, string animation, bool playAnimation)
    {
        Cell fromCell = dictionaryCells[new Vector2(column1, row1)];
        Cell toCell = dictionaryCells[new Vector2(column2, row2)];
        MoveUnit(fromCell, toCell, animation, playAnimation);
    }

	/// <summary>
	/// Clears the selection even when the cell is empty. The indexer requires the coordinates to
	/// exist.
	/// </summary>
	public void RemoveUnitByCoordinates(Vector2 coordinates)
	{
		ResetSelection();

		if(dictionaryCells[coordinates].unit != null)
		{
            dictionaryCells[coordinates].unit.DestroyYourself();
		}
	}

	public void RemoveUnitByCoordinates(Vector2 coordinates, float delay) 
	{
        ResetSelection();

        if (dictionaryCells[coordinates].unit != null)
        {
            dictionaryCells[coordinates].unit.DestroyYourself(delay);
        }
    }

    /// <summary>
    /// Uses Unity's bool conversion, so a destroyed selected cell counts as no selection.
    /// </summary>
    public void ResetSelection()
    {
        if (!_selectedCell)
        {
            return;
        }

        _selectedCell.DisableSelectionArea();
        _selectedCell = null;
    }

    /// <summary>
    /// Implicit conversion of the Cell to bool, true only for a live, non-null object.
    /// </summary>
    protected bool HasSelectedCell()
    {
        return _selectedCell;
    }

    private void _CreateCell(int columnPosition, int rowPosition, int columns, int rows)
    {
        Vector3 position = _GetCellPosition(columnPosition, rowPosition, columns, rows);
        Cell cell = _InstantiateCell(position, columnPosition, rowPosition);
        AddCell(cell);
        _InitializeCellColor(cell, columnPosition, rowPosition);
    }

    /// <summary>
    /// Centres the grid on the parent's origin: with 5 columns, column 0 gives 0 - 2.5 + 0.5 = -2
    /// and column 4 gives 2. Rows are negated, so row 0 of 5 sits at y = 2, at the top.
    /// </summary>
    private Vector3 _GetCellPosition(int columnPosition, int rowPosition, int columns, int rows)
    {
        float passedColumns = columnPosition - columns / 2f + START_OFFCET_CELL_IN_GRID;
        float xPos = passedColumns;
        float passedRows = rowPosition - rows / 2f + START_OFFCET_CELL_IN_GRID;
        float yPos = -passedRows;
        // The offset from the grid centre is multiplied by scale here and is then used as
        // localPosition. _InstantiateCell also scales the cell by scale.
        return new Vector3(xPos * scale, yPos * scale, 0f);
    }

    /// <summary>
    /// The name and the coordinates are both 1-based. The prefab is loaded from Resources on each
    /// call.
    /// </summary>
    private Cell _InstantiateCell(Vector3 position, int columnPosition, int rowPosition)
    {
        GameObject newCellGo = (GameObject)Instantiate(Resources.Load("Prefabs/Cell"));
        newCellGo.transform.parent = transform;
        newCellGo.transform.localPosition = position;
        newCellGo.transform.localScale = Vector3.one * scale;
        newCellGo.name = "Cell(" + (columnPosition + 1) + "." + (rowPosition + 1) + ")";
        newCellGo.layer = LayerMask.NameToLayer("Game");

        Cell cell = newCellGo.GetComponent<Cell>();
        cell.coordinates = new Vector2(columnPosition + 1, rowPosition + 1);
        cell.parentGrid = this;

        return cell;
    }

    /// <summary>
    /// Checkerboard pattern: (0,0) is dark and (1,0) is light, based on 0-based indices.
    /// </summary>
    private void _InitializeCellColor(Cell cell, int columnPosition, int rowPosition)
    {
        if ((columnPosition + rowPosition) % 2 == 0)
        {
            cell.SetDark();
        }
        else
        {
            cell.SetLight();
        }
    }

    /// <summary>
    /// A duplicate key replaces the stored cell; the old cell object is not destroyed here.
    /// </summary>
    public void AddCell(Cell cell)
    {
        if (dictionaryCells.ContainsKey(cell.coordinates))
        {
            dictionaryCells.Remove(cell.coordinates);
        }

        dictionaryCells.Add(cell.coordinates, cell);
    }

    /// <summary>
    /// Only allied units that are not the king, not a hole and not frozen can be selected.
    /// </summary>
    protected bool IsSelectionAlloved(Cell cell)
    {
        if (!cell.HasUnit())
        {
            return false;
        }
        return (cell.unit.IsAllied() && !cell.unit.IsKing() && !cell.unit.IsHole() && !cell.unit.IsFrozen());
    }

    /// <summary>
    /// Stores the cells now and shows the effect after the delay; HideFrozenFightAnimation cancels
    /// a pending call.
    /// </summary>
    public void ShowFrozenFightAnimation(Cell cell1, Cell cell2, float delay)
    {
        frozenFightCell1 = cell1;
        frozenFightCell2 = cell2;
        Invoke("ShowFrozenFightAnimation", delay);
    }

    /// <summary>
    /// Example: cells at x = 0 and x = 2 give x = 0.7, which is 35% of the way from the first cell
    /// toward the second.
    /// </summary>
    protected void ShowFrozenFightAnimation()
    {
        Vector3 middlePosition = Vector3.Lerp(frozenFightCell1.transform.position, frozenFightCell2.transform.position, DEFAULT_FROZEN_POSITION_Z);
        Vector3 instantiatePosition = middlePosition;
        _frozenFightImage = Instantiate(_frozenFightPrefab, instantiatePosition, Quaternion.identity) as GameObject;
    }

    /// <summary>
    /// Cancelling first stops a pending show that would otherwise create the image after the hide.
    /// </summary>
    public void HideFrozenFightAnimation()
	{
        CancelInvoke("ShowFrozenFightAnimation");

        if (_frozenFightImage != null)
        {
            Destroy(_frozenFightImage.transform.gameObject);
        }
    }

    /// <summary>
    /// Maps "0" to Iron and "1" to Papirus; any other string, including null, gives "norace".
    /// </summary>
    public string GetRaceString(string raceInt)
    {
		if (raceInt == "0")
        {
			return "Iron";
		}
        else if(raceInt == "1")
        {
			return "Papirus";
        }
        else
        {
            return "norace";
        }
    }

    /// <summary>
    /// Returns the live dictionary itself, so callers see later changes and can alter it.
    /// </summary>
    public Dictionary<Vector2, Cell> GetCells()
    {
        return dictionaryCells;
    }

    /// <summary>
    /// Requires the scene controller to be an OnlinePlayerController, because of the cast.
    /// areAttacked picks the branch, which fills realWeapon through ref before the turn animation
    /// and the delayed weapon reveal on cellTo.
    /// </summary>
    public void HandleAttakerUnitLose(Cell cellFrom, Cell cellTo, string winType)
    {
        int realWeapon = 0;

        var controller = (OnlinePlayerController)SceneController.GetInstance();

        if (controller.areAttacked)
        {
            _HandleAttackOpponentAndLose(controller, cellFrom, cellTo, ref realWeapon);
        }
        else
        {
            _HandleAttackPlayerAndLose(controller, cellFrom, cellTo, ref realWeapon);
        }

        new TurnAnimation(this, cellFrom, cellTo, false);
        _WeaponChangeAnimation(controller, realWeapon, winType, cellTo);
    }

    /// <summary>
    /// Captures the defender's real class first. The attacker takes the defender's lose weapon for
    /// the tie weapon, the defender shows the tie weapon, and the turn changes after 2.5 s.
    /// </summary>
    private void _HandleAttackOpponentAndLose(OnlinePlayerController controller, Cell cellFrom, Cell cellTo, ref int realWeapon)
    {
        var loseWeapon = 0;

        realWeapon = cellTo.unit.unitClass;
        loseWeapon = cellTo.unit.GetLoseWeapon(controller.currentTieWeapon);

        cellFrom.unit.ChangeUnitTo(loseWeapon, 1, true, true, true);
        cellTo.unit.ChangeUnitTo(controller.currentTieWeapon, 1, true, true, true);
        controller.DelayChangeTurn(DELAY_CHANGE_UNIT);
    }

    /// <summary>
    /// Captures the attacker's class first. The defender takes its win weapon for the tie weapon,
    /// the attacker shows the tie weapon, and the turn changes with no delay.
    /// </summary>
    private void _HandleAttackPlayerAndLose(OnlinePlayerController controller, Cell cellFrom, Cell cellTo, ref int realWeapon)
    {
        var loseWeapon = 0;

        realWeapon = cellFrom.unit.unitClass;
        loseWeapon = cellTo.unit.GetWinWeapon(controller.currentTieWeapon);

        cellTo.unit.ChangeUnitTo(loseWeapon, 1, true, true, true);
        cellFrom.unit.ChangeUnitTo(controller.currentTieWeapon, 1, true, true, true);
        controller.DelayChangeTurn(0f);
    }

    /// <summary>
    /// Mirror of the lose handler, with the same controller cast, branch choice and closing
    /// animation.
    /// </summary>
    public void HandleAttackerUnitWin(Cell cellFrom, Cell cellTo, string winType)
    {
        int realWeapon = 0;

        var controller = (OnlinePlayerController)SceneController.GetInstance();

        if (controller.areAttacked)
        {
            _HandleAttackOpponentAndWin(controller, cellFrom, cellTo, ref realWeapon);
        }
        else
        {
            _HandleAttackPlayerAndWin(controller, cellFrom, cellTo, ref realWeapon);
        }

        new TurnAnimation(this, cellFrom, cellTo, false);
        _WeaponChangeAnimation(controller, realWeapon, winType, cellTo);
    }

    /// <summary>
    /// Captures the defender's class. The attacker shows its own win weapon for the tie weapon, the
    /// defender shows the tie weapon, and the turn changes after 2.5 s.
    /// </summary>
    private void _HandleAttackOpponentAndWin(OnlinePlayerController controller, Cell cellFrom, Cell cellTo, ref int realWeapon)
    {
        var winWeapon = 0;

        realWeapon = cellTo.unit.unitClass;
        winWeapon = cellFrom.unit.GetWinWeapon(controller.currentTieWeapon);

        cellFrom.unit.ChangeUnitTo(winWeapon, 1, true, true, true);
        cellTo.unit.ChangeUnitTo(controller.currentTieWeapon, 1, true, true, true);
        controller.DelayChangeTurn(DELAY_CHANGE_UNIT);
    }

    /// <summary>
    /// Captures the attacker's class. The defender shows its lose weapon for the tie weapon, the
    /// attacker shows the tie weapon, and the turn changes at once.
    /// </summary>
    private void _HandleAttackPlayerAndWin(OnlinePlayerController controller, Cell cellFrom, Cell cellTo, ref int realWeapon)
    {
        var winWeapon = 0;

        realWeapon = cellFrom.unit.unitClass;
        winWeapon = cellTo.unit.GetLoseWeapon(controller.currentTieWeapon);

        cellTo.unit.ChangeUnitTo(winWeapon, 1, true, true, true);
        cellFrom.unit.ChangeUnitTo(controller.currentTieWeapon, 1, true, true, true);
        controller.DelayChangeTurn(0f);
    }

    /// <summary>
    /// A winType that is not a number ("false", "nowintype") hides nothing. When it differs from
    /// the real weapon, the weapon is hidden after 2.0 s, which is 2.5 - 0.5. The target then shows
    /// its real weapon after 2.5 s.
    /// </summary>
    private void _WeaponChangeAnimation(OnlinePlayerController controller, int realWeapon, string winType, Cell cellTo)
    {
        int shownWeapon;
        if (int.TryParse(winType, out shownWeapon) && realWeapon != shownWeapon)
        {
            // The cell is stored on the controller before the delayed hide is scheduled.
            controller.cellHideWeapon = cellTo;
            controller.DelayedHideWeaponCell(DELAY_CHANGE_UNIT - 0.5f);
        }

        cellTo.unit.ChangeUnitTo(realWeapon, 1, true, true, DELAY_CHANGE_UNIT);
    }

    /// <summary>
    /// Any value above zero sends clicks to the magic-selection event until reset.
    /// </summary>
    public void WaitForMagicSelection(int selectionAmount)
    {
        _magicSelectionCounter = selectionAmount;
    }

    private void NotifyControllerOnMagicSelection(Cell cell)
    {
        Dispatch(EVENT_ON_MAGIC_SELECTION_REQUEST, new GameEvent(cell));
    }

    public void ResetMagicSelectionCounter()
    {
        _magicSelectionCounter = 0;
    }

    public Cell GetPlayersKingCell()
    {
        return _GetKingCell(true);
    }

    public Cell GetOpponentsKingCell()
    {
        return _GetKingCell(false);
    }

    /// <summary>
    /// Returns the first king of the requested side in dictionary order, or null when there is
    /// none.
    /// </summary>
    private Cell _GetKingCell(bool isAllied)
    {
        foreach (var cell in dictionaryCells.Values)
        {
            if (!cell.HasUnit())
            {
                continue;
            }

            if (!cell.unit.IsKing())
            {
                continue;
            }

            if (cell.unit.IsAllied().Equals(isAllied))
            {
                return cell;
            }
        }

        return null;
    }

    public void AllowManualShuffle()
    {
        _isManualShuffleAllowed = true;
    }

    public void ForbidManualShuffle()
    {
        _isManualShuffleAllowed = false;
    }

    /// <summary>
    /// Forwards the turn change to every unit on the board; empty cells are skipped.
    /// </summary>
    public void OnChangeTurn()
    {
        UpdateUnitsOnChangeTurn();     
    }

	/// <summary>
	/// Returns the first TowerComponent found on panelWithUnits or its children, or null when there
	/// is none.
	/// </summary>
	public TowerComponent GeTowerComponent()
	{
		return panelWithUnits.GetComponentInChildren<TowerComponent>();
	}

    private void UpdateUnitsOnChangeTurn()
    {
        foreach (var pair in dictionaryCells)
        {
            var cell = pair.Value;
            if (cell.HasUnit())
            {
                cell.unit.OnChangeTurn();
            }
        }
    }

    /// <summary>
    /// Only occupied cells change. True shadows allied cells and unshadows enemy cells, and false
    /// does the reverse; empty cells keep their state.
    /// </summary>
    public void ShadowStrockedUnits(bool isNeedToShadowPlayerUnits)
    {
        ICollection<Cell> cells = GetCells().Values;

        foreach (var cell in cells)
        {
            if (!IsExistObject(cell.GetUnitBase()))
            {
                continue;
            }

            if (isNeedToShadowPlayerUnits)
            {
                _ShadowPlayerСell(cell);
                _DisableShadowOpponentCell(cell);
            }
            else
            {
                _ShadowOpponentCell(cell);
                _DisableShadowPlayerСell(cell);
            }
        }
    }

    private void _ShadowPlayerСell(Cell cell)
    {
        if (cell.GetUnitBase().IsAllied())
        {
            cell.MakeCellShadowed();
        }
    }

    private void _ShadowOpponentCell(Cell cell)
    {
        if (!cell.GetUnitBase().IsAllied())
        {
            cell.MakeCellShadowed();
        }
    }

    private void _DisableShadowPlayerСell(Cell cell)
    {
        if (cell.GetUnitBase().IsAllied())
        {
            cell.DisableCellShadowed();
        }
    }

    private void _DisableShadowOpponentCell(Cell cell)
    {
        if (!cell.GetUnitBase().IsAllied())
        {
            cell.DisableCellShadowed();
        }
    }

    public void DisableShadowCell(Cell cell)
    {
        cell.DisableCellShadowed();
    }

    public void EnableShadowCell(Cell cell)
    {
        cell.MakeCellShadowed();
    }

    public void DisableAllShadowedCells()
    {
        ICollection<Cell> cells = GetCells().Values;

        foreach (var cell in cells)
        {
            cell.DisableCellShadowed();
        }
    }

    /// <summary>
    /// HighlightCell reads cellToMoveOpponentTo when it fires 0.4 s later, not when this is called.
    /// </summary>
    public void DelayedSetHighlightCell()
    {
        Invoke("HighlightCell", Grid.DEFAULT_DELAYED_SET_HIGHLIGHT_CELL);
    }

    private void HighlightCell()
    {
        cellToMoveOpponentTo.SetHighlight(true);
    }

    /// <summary>
    /// A null list is skipped. Otherwise every listed cell is unhighlighted and the list is
    /// emptied.
    /// </summary>
    public void ClearPlayerCellHighLights()
    {
        if (movedPlayerCells == null) {
            return;    
        }

        foreach (var cell in movedPlayerCells)
        {
            cell.SetHighlight(false);
        }

        movedPlayerCells.Clear();
    }

    public void ClearOpponenCellHighLights()
    {
        if (movedOpponentCells == null) {
            return;    
        }

        foreach (var cell in movedOpponentCells)
        {
            cell.SetHighlight(false);
        }

        movedOpponentCells.Clear();
    }

    /// <summary>
    /// Neighbours come in the order down, left, right, up (y+1, x-1, x+1, y-1), and missing ones
    /// are dropped; a corner cell yields 2.
    /// </summary>
    public List<Cell> FindCloseCells(Cell cell)
    {
        var checkingCells = new List<Cell>();
        var resultCells = new List<Cell>();
        checkingCells.Add(GetDownCell(cell));
        checkingCells.Add(GetLeftCell(cell));
        checkingCells.Add(GetRightCell(cell));
        checkingCells.Add(GetUpCell(cell));

        foreach (var checkingCell in checkingCells)
        {
            if (checkingCell != null)
            {
                resultCells.Add(checkingCell);
            }
        }

        return resultCells;
    }

    /// <summary>
    /// Same neighbour order, then keeps only the cells that match the predicate.
    /// </summary>
    public List<Cell> FindCloseCells(Cell cell, Predicate<Cell> predicate)
    {
        var checkingCells = new List<Cell>();
        var resultCells = new List<Cell>();
        checkingCells.Add(GetDownCell(cell));
        checkingCells.Add(GetLeftCell(cell));
        checkingCells.Add(GetRightCell(cell));
        checkingCells.Add(GetUpCell(cell));

        foreach (var checkingCell in checkingCells)
        {
            if (checkingCell != null)
            {
                resultCells.Add(checkingCell);
            }
        }

        return resultCells.FindAll(predicate);
    }

    /// <summary>
    /// Returns the first neighbour in down, left, right, up order that matches the predicate, or
    /// null.
    /// </summary>
    public Cell FindCloseCell(Cell cell, Predicate<Cell> predicate)
    {
        var checkingCells = new List<Cell>();
        var resultCells = new List<Cell>();
        checkingCells.Add(GetDownCell(cell));
        checkingCells.Add(GetLeftCell(cell));
        checkingCells.Add(GetRightCell(cell));
        checkingCells.Add(GetUpCell(cell));

        foreach (var checkingCell in checkingCells)
        {
            if (checkingCell != null)
            {
                resultCells.Add(checkingCell);
            }
        }

        return resultCells.Find(predicate);
    }

    /// <summary>
    /// Up is y - 1 because rows are laid out downward in _GetCellPosition; it returns null past the
    /// edge.
    /// </summary>
    public Cell GetUpCell(Cell cell)
    {
        return GetCellByCoordinates(new Vector2 (cell.coordinates.x, cell.coordinates.y - 1));
    }

    public Cell GetDownCell(Cell cell)
    {
        return GetCellByCoordinates(new Vector2(cell.coordinates.x, cell.coordinates.y + 1));
    }

    public Cell GetLeftCell(Cell cell)
    {
        return GetCellByCoordinates(new Vector2(cell.coordinates.x - 1, cell.coordinates.y));
    }

    public Cell GetRightCell(Cell cell)
    {
        return GetCellByCoordinates(new Vector2(cell.coordinates.x + 1, cell.coordinates.y));
    }

    public void DisableAllItemOnCells()
    {
        ICollection<Cell> cells = GetCells().Values;

        foreach (var cell in cells)
        {
            cell.DisableItem();
        }
    }

    /// <summary>
    /// Plain reference comparison for values whose static type is not a Unity object.
    /// </summary>
    public bool IsExistObject(object obj)
    {
        return !(obj == null);
    }

    /// <summary>
    /// Unity's overloaded == also treats destroyed objects as null, so a destroyed unit or cell
    /// counts as missing.
    /// </summary>
    public bool IsExistObject(UnityEngine.Object obj)
    {
        return !(obj == null);
    }
}
