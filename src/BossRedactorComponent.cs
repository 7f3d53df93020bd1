/*
 * Edits a level's boss settings in the editor and keeps them as a flat key–value dictionary that
 * GetData returns under the "boss" key. Initialize resets a BossSetting record to its defaults,
 * overlays any "boss" entry from the level data, copies the record into _data and shows it in the
 * UI widgets. After that, each widget callback updates one BossSetting field and the matching
 * _data key, and some also dispatch events for other listeners. When the grid reports a spawned
 * boss, the component gives it the current settings and makes it draggable, saving the cell it is
 * dropped on.
 */
using System.Collections.Generic;

using Norveren.Event;

using UnityEngine;


public class BossRedactorComponent : BaseRedactorComponent, IRedactorComponent {
    /// <summary>
    /// Inclusive bounds passed to ClampInputValue when a field is submitted: each period uses 1..99
    /// and lives use 1..999.
    /// </summary>
    private const int MIN_VALUE_ITEM_PERIOD = 1;
    private const int MAX_VALUE_ITEM_PERIOD = 99;
    private const int MIN_VALUE_MAGIC_PERIOD = 1;
    private const int MAX_VALUE_MAGIC_PERIOD = 99;
    private const int MIN_VALUE_BARRIER_PERIOD = 1;
    private const int MAX_VALUE_BARRIER_PERIOD = 99;
    private const int MIN_VALUE_LIVES = 1;
    private const int MAX_VALUE_LIVES = 999;
    /// <summary>
    /// Starting values of a fresh BossSetting, kept when the level data has no "boss" entry.
    /// </summary>
    private const int DEFAULT_PERIOD_MAGIC = 3;
    private const int DEFAULT_PERIOD_ITEM = 3;
    private const int DEFAULT_PERIOD_BARRIER = 3;
    private const int DEFAULT_LIVES = 15;
    private const int DEFAULT_TYPE_PREFAB_BOSS = 1;
    /// <summary>
    /// Side of the square collider added to a spawned boss so it can be picked up for dragging; the
    /// box has no depth and is shifted along z by OFFSET_COLIDER_BOSS_FOR_DRAG.
    /// </summary>
    private const int SIZE_COLIDER_BOSS_FOR_DRAG = 100;
    public const float OFFSET_COLIDER_BOSS_FOR_DRAG = -0.5f;
    /// <summary>
    /// Event names dispatched by this component; listeners subscribe to these exact strings.
    /// </summary>
    public const string EVENT_SWITCH_USING_BOSS = "on_using_boss_in_level";
    public const string EVENT_SWITCH_BOSS = "on_switch_boss_in_level";
    public const string EVENT_ON_CHANGE_STATE_ONLY_BOSS_INSTANTIATE = "on_state_only_boss_instantiate_changed";
    public const string EVENT_ON_REPOSITION_BOSS = "on_reposition_boss";
    public UIPopupList popUpListBoss;
    public UIInput inputItemsPeriod;
    public UIInput inputMagicPeriod;
    public UIInput inputBarrierPeriod;
    public UIInput inputLives;

    public UICheckbox checkBoxOnlyBossInstantiate;
    bool _isOnlyBossInstantiate = false;
    /// <summary>
    /// Taken from the same GameObject on the first Initialize; while it is null, no event
    /// subscriptions have been made.
    /// </summary>
    UICheckbox _checkboxIsBossLevel;
    public UICheckbox checkboxDoubleMagic;

    /// <summary>
    /// Flat copy of the settings under the keys the level format uses; GetData wraps this same
    /// dictionary, so later edits show through any reference a caller keeps.
    /// </summary>
    Dictionary<string, object> _data = new Dictionary<string, object>();

    BossSetting _bossSettings;

    UnitFactory _unitFactory;
    BossComponent _bossComponent;



    /// <summary>
    /// Returns null for a non-boss level, so callers must check before indexing the result.
    /// </summary>
    public Dictionary<string, object> GetData() {
        if (IsBossLevel()) {
            return new Dictionary<string, object> { { "boss", _data } };
        }

        return null;
    }

    public bool IsBossLevel() {
        return _checkboxIsBossLevel.isChecked;
    }

    /// <summary>
    /// Settings and _data are rebuilt on every call, but the null guard below lets the grid and
    /// widget subscriptions happen only once.
    /// </summary>
    public void Initialize(Dictionary<string, object> levelData) {
        _unitFactory = new UnitFactory();

        _bossSettings = new BossSetting();
        _WriteAllData();            // устанавливаем начальные значения всем настройкам боссов и записываем их в _data

        // On the first call, registers with the grid singleton for boss spawns and hooks up the UI
        // widgets.
        if (_checkboxIsBossLevel == null) {
            Grid grid = Grid.GetInstance();
            grid.AddListener("on_instantiate_boss", _OnInstantiateBoss);

            _checkboxIsBossLevel = GetComponent<UICheckbox>();
            _InitializeEvents();
        }

        // Parsed settings replace the defaults, then _data is rewritten from them so both match
        // before the UI is redrawn.
        if (_IsLevelDataContainsDataBoss(levelData)) {
            var bossDataFromLevel = (Dictionary<string, object>)levelData["boss"];

            _InitializeBossSettings(bossDataFromLevel);
            _WriteAllData();

            SetBossLevelState(true);

        } else {
            SetBossLevelState(false);
        }

        _InitializePopUpListBoss();

        _RedrawBossSettings();
    }

    bool _IsLevelDataContainsDataBoss(Dictionary<string, object> levelData) {
        return levelData.ContainsKey("boss");
    }

    /// <summary>
    /// Raised by the grid once a boss object exists. GetData returns null when the boss-level
    /// checkbox is off, so this handler expects that checkbox to be on.
    /// </summary>
    void _OnInstantiateBoss(GameEvent evt) {
        _bossComponent = (BossComponent)evt.Target;

        var bossSettings = (Dictionary<string, object>)GetData()["boss"];

        _bossComponent.Initialize(bossSettings);

        // A 100 by 100 box with zero depth, centred half a unit along negative z, gives the drag
        // component a surface to hit.
        var boxSize = new Vector3(SIZE_COLIDER_BOSS_FOR_DRAG, SIZE_COLIDER_BOSS_FOR_DRAG, 0);
        var boxCollider = _bossComponent.gameObject.AddComponent<BoxCollider>();
        boxCollider.size = boxSize;
        boxCollider.center = OFFSET_COLIDER_BOSS_FOR_DRAG * Vector3.forward;

        _bossComponent.gameObject.AddComponent<DragAndDropComponent>().AddListener("on_drag_on_cell", _OnDragBoss);
    }

    /// <summary>
    /// Receives the cell under the dragged boss; a blocked cell leaves the boss where it was and
    /// sends no event.
    /// </summary>
    void _OnDragBoss(GameEvent evt) {
        Cell targetDragCell = (Cell)evt.Target;

        if (targetDragCell.IsBlocked()) {
            return;
        }

        _bossComponent.cell = targetDragCell;                       // новая ячейка 
        targetDragCell.SetBoss(_bossComponent);                     // ссылка на босса из новой ячейки
        _bossComponent.transform.position = targetDragCell.transform.position;

        _SaveNewBossPosition(targetDragCell);                        // записать новые координаты

        Dispatch(EVENT_ON_REPOSITION_BOSS, new GameEvent());
    }

    /// <summary>
    /// Keeps BossSetting.position and the "row" and "column" keys of _data matched to the chosen
    /// cell, so a later GetData reports the new placement.
    /// </summary>
    void _SaveNewBossPosition(Cell targetDragCell) {
        _bossSettings.position = new Vector2(targetDragCell.coordinates.x, targetDragCell.coordinates.y);
        Write(data: _data, key: "row", value: _bossSettings.position.y);
        Write(data: _data, key: "column", value: _bossSettings.position.x);
    }
    #region Поп ап лист

    /// <summary>
    /// Prefab types are numbered from 1, so with three boss prefabs the list gets the names of
    /// types 1, 2 and 3, in that order.
    /// </summary>
    void _InitializePopUpListBoss() {
        var counPrefabs = _unitFactory.GetCounBossPrefabs();
        for (int numberPrefab = 1; numberPrefab <= counPrefabs; numberPrefab++) {
            var name = _unitFactory.GetNamePrefabFromType(numberPrefab);
            popUpListBoss.items.Add(name);
        }
    }
    #endregion

    #region Настройки босса

    /// <summary>
    /// Every key read here must be present, or the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    void _InitializeBossSettings(Dictionary<string, object> bossSettings) {
        _bossSettings.periodItem = System.Convert.ToInt32(value: bossSettings["item"]);
        _bossSettings.periodMagic = System.Convert.ToInt32(value: bossSettings["magic"]);
        _bossSettings.periodBarrier = System.Convert.ToInt32(value: bossSettings["barrier"]);
        _bossSettings.lives = System.Convert.ToInt32(value: bossSettings["lives"]);
        _bossSettings.isOnlyBossInstantiate = System.Convert.ToBoolean(value: bossSettings["onlyBossInstantiate"]);
        _bossSettings.isUseDoubleMagic = System.Convert.ToBoolean(value: bossSettings["isUseDoubleMagic"]);
		_bossSettings.typePrefab = System.Convert.ToInt32(value: bossSettings["typePrefab"]);

        // Row goes into x and column into y, the same order _WriteAllData reads them back in. The
        // display name comes from the prefab type, not from the stored "name".
        int row = System.Convert.ToInt32(bossSettings["row"]);
        int column = System.Convert.ToInt32(bossSettings["column"]);
        var boyPosition = new Vector2(x: (float)row, y: (float)column);
        var nameBossPrefab = _unitFactory.GetNamePrefabFromType(_bossSettings.typePrefab);
        _bossSettings.name = nameBossPrefab;
        _bossSettings.position = boyPosition;
    }

    /// <summary>
    /// The text-change and selection handlers are shared by all four numeric fields; only submit
    /// has a separate handler per field, each with its own key and range.
    /// </summary>
    void _InitializeEvents() {
        checkBoxOnlyBossInstantiate.onStateChange += _OnChangeStateOnlyBossInstantiate;
        checkboxDoubleMagic.onStateChange += _OnStateChangedDoubleMagic;

        popUpListBoss.onSelectionChange += OnSelectionPopUpListBossChange;

        inputItemsPeriod.OnTextChanged += _OnTextChangedHandler;
        inputMagicPeriod.OnTextChanged += _OnTextChangedHandler;
        inputBarrierPeriod.OnTextChanged += _OnTextChangedHandler;
        inputLives.OnTextChanged += _OnTextChangedHandler;

        inputItemsPeriod.OnSelected += _OnSelectedInputField;
        inputMagicPeriod.OnSelected += _OnSelectedInputField;
        inputBarrierPeriod.OnSelected += _OnSelectedInputField;
        inputLives.OnSelected += _OnSelectedInputField;

        inputItemsPeriod.onSubmit += _OnSubmitInputItemsPeriod;
        inputMagicPeriod.onSubmit += _OnSubmitInputMagicPeriod;
        inputBarrierPeriod.onSubmit += _OnSubmitinputBarrierPeriod;
        inputLives.onSubmit += _OnSubmitinputLives;
    }

    void _OnStateChangedDoubleMagic(bool state) {
        _bossSettings.isUseDoubleMagic = state;
        Write(data: _data, key: "isUseDoubleMagic", value: state);
    }

    /// <summary>
    /// Replaces the field's text on every change with only the digits the regex keeps.
    /// </summary>
    void _OnTextChangedHandler(UIInput input, string inputText) {
        input.text = _CorrectValidationOfInputField(inputText);
    }

    /// <summary>
    /// Selecting a field resets it for typing. Leaving it runs that field's own submit handler with
    /// the current text, so losing focus commits the value just as Enter does.
    /// </summary>
    void _OnSelectedInputField(UIInput inputField, bool isSelected) {
        if (isSelected) {
            ResetInputField(inputField: inputField);
            return;
        }

        inputField.onSubmit(inputField.text);
    }

    void _OnChangeStateOnlyBossInstantiate(bool state) {
        _bossSettings.isOnlyBossInstantiate = state;
        Write(data: _data, key: "onlyBossInstantiate", value: state);
        Dispatch(EVENT_ON_CHANGE_STATE_ONLY_BOSS_INSTANTIATE, new GameEvent(state));
    }

    /// <summary>
    /// Sets the checkbox that GetData reads and announces the new state; Initialize calls this so
    /// listeners learn whether each loaded level uses a boss.
    /// </summary>
    public void SetBossLevelState(bool state) {
        _checkboxIsBossLevel.isChecked = state;
        Dispatch(EVENT_SWITCH_USING_BOSS, new GameEvent(state));
    }

    /// <summary>
    /// Numeric values are shown through the input labels rather than the input text.
    /// </summary>
    void _RedrawBossSettings() {
        popUpListBoss.selection = _bossSettings.name;
        inputItemsPeriod.label.text = _bossSettings.periodItem.ToString();
        inputMagicPeriod.label.text = _bossSettings.periodMagic.ToString();
        inputBarrierPeriod.label.text = _bossSettings.periodBarrier.ToString();
        inputLives.label.text = _bossSettings.lives.ToString();
        checkBoxOnlyBossInstantiate.isChecked = _bossSettings.isOnlyBossInstantiate;
        checkboxDoubleMagic.isChecked = _bossSettings.isUseDoubleMagic;
    }
    
    /// <summary>
    /// Clearing first means _data ends up with exactly these ten keys, with nothing left over from
    /// a previous level.
    /// </summary>
    void _WriteAllData() {
        _data.Clear();

        Write(data: _data, key: "name", value: _bossSettings.name);
        Write(data: _data, key: "magic", value: _bossSettings.periodMagic);
        Write(data: _data, key: "item", value: _bossSettings.periodItem);
        Write(data: _data, key: "barrier", value: _bossSettings.periodBarrier);
        Write(data: _data, key: "lives", value: _bossSettings.lives);
		Write(data: _data, key: "typePrefab", value: _bossSettings.typePrefab);
        Write(data: _data, key: "row", value: _bossSettings.position.x);
        Write(data: _data, key: "column", value: _bossSettings.position.y);
        Write(data: _data, key: "onlyBossInstantiate", value: _bossSettings.isOnlyBossInstantiate);
        Write(data: _data, key: "isUseDoubleMagic", value: _bossSettings.isUseDoubleMagic);
    }

    #endregion

    // Колбэки ============================================================================
    public void OnSelectionPopUpListBossChange(string item) {
        // An empty selection leaves the current boss unchanged.
        if (string.IsNullOrEmpty(item)) {
            return;
        }
        _bossSettings.name = item;

        // The factory maps the display name back to its prefab type, so "name" and "typePrefab" in
        // _data stay matched.
        _bossSettings.typePrefab = _unitFactory.GetTypePrefabFromName(item);
        Write(data: _data, key: "name", value: _bossSettings.name);
        Write(data: _data, key: "typePrefab", value: _bossSettings.typePrefab);
        Dispatch(EVENT_SWITCH_BOSS, new GameEvent(item));
    }

    /// <summary>
    /// Only announces the state; unlike SetBossLevelState, it does not change the checkbox.
    /// </summary>
    public void OnSwitchCheckbox(bool state) {
        Dispatch(EVENT_SWITCH_USING_BOSS, new GameEvent(state));
    }
    
    /// <summary>
    /// Empty text, for example after a field is reset on selection and left blank, becomes the
    /// minimum 1 before clamping. The clamped text is parsed back, so the stored number matches
    /// what the field shows.
    /// </summary>
    void _OnSubmitInputItemsPeriod(string inputstring) {
        if (string.IsNullOrEmpty(inputstring)) {
            inputstring = MIN_VALUE_ITEM_PERIOD.ToString();
        }

        inputItemsPeriod.text = ClampInputValue(inputValueStr: inputstring, min: MIN_VALUE_ITEM_PERIOD, max: MAX_VALUE_ITEM_PERIOD);

        _bossSettings.periodItem = System.Convert.ToInt32(value: inputItemsPeriod.text);

        Write(data: _data, key: "item", value: _bossSettings.periodItem);
    }

    void _OnSubmitInputMagicPeriod(string inputstring) {
        if (string.IsNullOrEmpty(inputstring)) {
            inputstring = MIN_VALUE_MAGIC_PERIOD.ToString();
        }

        inputMagicPeriod.text = ClampInputValue(inputValueStr: inputstring, min: MIN_VALUE_MAGIC_PERIOD, max: MAX_VALUE_MAGIC_PERIOD);

        _bossSettings.periodMagic = System.Convert.ToInt32(value: inputMagicPeriod.text);

        Write(data: _data, key: "magic", value: _bossSettings.periodMagic);
    }

    /// <summary>
    /// Unlike the item and magic fields, the text goes to ClampInputValue as it is, even when
    /// empty.
    /// </summary>
    void _OnSubmitinputBarrierPeriod(string inputstring) {
        inputBarrierPeriod.text = ClampInputValue(inputValueStr: inputstring, min: MIN_VALUE_BARRIER_PERIOD, max: MAX_VALUE_BARRIER_PERIOD);

        _bossSettings.periodBarrier = System.Convert.ToInt32(value: inputBarrierPeriod.text);

        Write(data: _data, key: "barrier", value: _bossSettings.periodBarrier);
    }

    /// <summary>
    /// Lives use the wider 1..999 range; the text-change filter has already cut the input to at
    /// most four digits.
    /// </summary>
    void _OnSubmitinputLives(string inputstring) {
        inputLives.text = ClampInputValue(inputstring, MIN_VALUE_LIVES, MAX_VALUE_LIVES);

        _bossSettings.lives = System.Convert.ToInt32(value: inputLives.text);

        Write(data: _data, key: "lives", value: _bossSettings.lives);
    }

    /// <summary>
    /// Keeps the run of one to four digits at the very end of the text, or returns an empty string
    /// when the text does not end in a digit.
    /// </summary>
    string _CorrectValidationOfInputField(string text) {
        // Example: "ab12345" gives "2345", and "12a" gives "".
        var pattern = "(\\d{1,4})$";

        var convertText = System.Text.RegularExpressions.Regex.Match(text, pattern).Value;

        return convertText;
    }

    /// <summary>
    /// Working copy of the settings that the UI edits; its field initialisers are the defaults used
    /// when a level has no boss entry.
    /// </summary>
    class BossSetting {
        public string name;
        public int periodMagic = DEFAULT_PERIOD_MAGIC;
        public int periodItem = DEFAULT_PERIOD_ITEM;
        public int periodBarrier = DEFAULT_PERIOD_BARRIER;
        public bool isOnlyBossInstantiate = false;
        public bool isUseDoubleMagic = false;
        public int typePrefab = DEFAULT_TYPE_PREFAB_BOSS;
        /// <summary>
        /// Stays (1, 1) until a loaded level or a drop sets it.
        /// </summary>
        public Vector2 position = Vector2.one;
        public int lives = DEFAULT_LIVES;
    }
}
