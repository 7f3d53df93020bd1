/*
 * Runs a level editor scene. On start it loads the chapter's level list as JSON, either from a
 * per-race file under the persistent data path or, when that file is absent, from a bundled
 * Resources text asset that is then written out to that file. The chosen level's "level_data"
 * dictionary goes to a set of redactor components, and their events rebuild the grid and re-place
 * player and opponent units as settings change. Saving merges each component's GetData back into
 * that dictionary and rewrites the whole file. PlayerPrefs carries the chosen level, races,
 * background and music state between scenes.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using MiniJSON;
using Norveren.Event;
using Game;
using Game.UI;

public class EditorLevelsController : SceneController
{
	public const string NAME_EGYPTIAN_RACE = "Egiptian";
	public const string NAME_KNIGHT_RACE = "Knight";
	public const int DEFAULT_UNIT_CLASS = 1;
	/// <summary>
	/// Opponent units fill rows 1 to 2 inclusive, and _GetListUnitsData counts both ends, so a
	/// 7-column grid gives 14 opponent positions.
	/// </summary>
	public const int FIRST_OPPONENT_ROW = 1;
	public const int SECOND_OPPONENT_ROW = 2;
		
	public const string NAME_STORAGE_LEVELS = "main.txt";
	public const string NAME_STORAGE_LEVELS_RESOURCES = "main";

	public const string PATH_TO_CHAPTER = "Assets/Static/Resources/Single/Chapters/";
	public const string PATH_TO_CHAPTER_RESOURCES = "Single/Chapters/";
		
	/// <summary>
	/// Depth offset for the trigger colliders on blocked-cell sprites: Vector3.back times this puts
	/// the collider centre at z = -20.
	/// </summary>
	private const float OFFSET_BLOCKED_SPRITE_COLIDER = 20f;

	public const int DEFAULT_GRID_ROWS = 6;
	public const int DEFAULT_GRID_COLS = 7;
	public const int MAXIMAL_GRID_ROWS = 10;
	public const int MAXIMAL_GRID_COLS = 12;
	
	private const int DEFAULT_SCREEN_WIDTH = 680;
	private const int DEFAULT_SCREEN_HEIGHT = 400;
	private const string START_LEVEL = "1";
	
	private Dictionary<string, object> _level = new Dictionary<string, object>();
	private SoundManager _soundManager;
	
	public UISprite spriteMusicButton;

	public SizeFieldRedactorComponent sizeFieldRedactor;
	public TextureRedactorComponent textureRedactorComponent;
	public MusicRedactorComponent musicRedactor; 
	public RaceRedactorComponent playerRaceRedactor;
	public RaceRedactorComponent opponentRaceRedactor;
	public BlockedCellRedactorComponent blockedCellRedactorComponent;
	public MagicRedactorComponent magicRedactorComponent;
	public TowerRedactorComponent towerRedactorComponent;
	public BossRedactorComponent bossRedactorComponent;
	public ExplorerRedactorComponent explorerRedactorComponent;
	
	protected string startPlayerRace;
	private Grid grid;
	private bool _isBossLevel = false;
	public UITexture backgroundImage;

	private bool _isNeedToActivateMagic = false;
	
	private string _bossName;
	private int _lastLevel= 0;
	private Vector2 _sizeField;

	public GameObject panelWithUnits;
	
	/// <summary>
	/// Parsed "levels" object of the storage JSON, keyed by level number as text ("1", "2", ...),
	/// each entry holding a "level_data" dictionary.
	/// </summary>
	private Dictionary<string, object> _levelsInfo;
	/// <summary>
	/// The level being edited. Redactor components read it in Initialize, and _UploadLevelData
	/// merges their output back into it.
	/// </summary>
	private Dictionary<string, object> _currentLevelData;

	/// <summary>
	/// Stays false until every redactor is initialized, so arrange calls fired by events during
	/// start-up do nothing; _OnInitializeAllComponents then arranges once.
	/// </summary>
	private bool _isAllComponentsInitialized = false;
	
	protected override void OnInit() {
		_InitializeMusicState();
		_InitScreenResolution();
		
		grid = Grid.GetInstance();
		grid.SetGameMode(Grid.GameMode.Single);
		
		startPlayerRace = PlayerPrefs.GetString("playerRaceRedactor", "0");

		// Must run before the level lookup below because it fills _levelsInfo.
		ReadDataLevels();

		string currentLevelNumber = PlayerPrefs.GetString("RedactorLevel", START_LEVEL);

		PlayerPrefs.SetString("RedactorLevel", currentLevelNumber);

		// A stored level number missing from the file falls back to "1", so level "1" is expected
		// to exist; otherwise the lookup below throws KeyNotFoundException.
		if (!_IsCurrentLevelExistInLevelsInfo(currentLevelNumber)) {
			currentLevelNumber = START_LEVEL;
			PlayerPrefs.SetString("RedactorLevel", START_LEVEL);
		}

		var dataLevelInfo = (Dictionary<string, object>) _levelsInfo[currentLevelNumber];
		
		_currentLevelData = (Dictionary<string, object>) dataLevelInfo["level_data"];

		PlayerPrefs.SetString("backgroungImageName", _currentLevelData["bg"].ToString());

		PlayerPrefs.Save();

		// Listeners are attached before the components are initialized, so any event a component
		// raises during Initialize already reaches these handlers.
		_InitializeEvents();
		_InitializeComponents();
	}

	/// <summary>
	/// Music starts at full volume and the button sprite is picked from that volume. Playback is
	/// stopped only when the editor's disable key is present in PlayerPrefs.
	/// </summary>
	private void _InitializeMusicState() {
		_soundManager =  SoundManager.GetInstanse();
		_soundManager.musicVolume = 1.0f;
		_soundManager.ProceedMusic();
		
		_InitializeMusicButtons();

		if (!_IsEnabledMusic()) {
			_soundManager.StopMusic();
		}	
	}

	private bool _IsEnabledMusic() {
		return !PlayerPrefs.HasKey("DisableMusicEditorLevel");
	}
	
	/// <summary>
	/// "Application Start" is a per-run marker: it is set on the first load and deleted in
	/// OnApplicationQuit, so the 680x400 windowed resolution is applied once per run, not on every
	/// scene reload.
	/// </summary>
	private void _InitScreenResolution() {
		if (!_IsFirstLoadScene()) {
			return;
		}
		
		PlayerPrefs.SetString("Application Start", string.Empty);
		Screen.SetResolution(DEFAULT_SCREEN_WIDTH, DEFAULT_SCREEN_HEIGHT, false);
	}

	private bool _IsFirstLoadScene() {
		return !PlayerPrefs.HasKey("Application Start");
	}

	private void OnApplicationQuit() {
		PlayerPrefs.DeleteKey("Application Start");
	}
	
	private bool _IsCurrentLevelExistInLevelsInfo(string currentLevelNumber) {
		return _levelsInfo.ContainsKey(currentLevelNumber);
	}
	
	private bool _IsFirstStart() {
		if (!PlayerPrefs.HasKey("firstRedactorStart")) {
			PlayerPrefs.SetString("firstRedactorStart", "0");
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// The explorer component starts without level data; every other redactor receives
	/// _currentLevelData.
	/// </summary>
	private void _InitializeComponents() {
		explorerRedactorComponent.Initialize();
		sizeFieldRedactor.Initialize(_currentLevelData);
		playerRaceRedactor.Initialize(_currentLevelData);
		opponentRaceRedactor.Initialize(_currentLevelData);
		textureRedactorComponent.Initialize(_currentLevelData);
		blockedCellRedactorComponent.Initialize(_currentLevelData);
		magicRedactorComponent.Initialize(_currentLevelData);
		towerRedactorComponent.Initialize(_currentLevelData);
		musicRedactor.Initialize(_currentLevelData);
		bossRedactorComponent.Initialize(_currentLevelData);
		
		_OnInitializeAllComponents();
	}

	private void _OnInitializeAllComponents() {
		_isAllComponentsInitialized = true;
		_ArrangeUnits();
	}
		
	/// <summary>
	/// Both guards make this a no-op before start-up ends or before the grid has cells. Player
	/// units take the race stored in the level data.
	/// </summary>
	private void _ArrangeUnits() {
		if (!_isAllComponentsInitialized) {
			Debug.Log("EditorLevelsController::_ArrangeUnits [not init all component]");
			return;
		}
		
		if (!grid.IsExistAnyCells()) {
			Debug.Log("EditorLevelsController::_ArrangeUnits [Grid not init cells]");
			return;
		}
		
		_ArrangePlayerUnits(_currentLevelData["race"].ToString());
		_ArrangeOpponentUnits();
	}
	
	private void _InitializeEvents() {
		sizeFieldRedactor.AddListener("on_size_field_set", _OnSetSizeField);
		textureRedactorComponent.AddListener("on_selectTexture", _OnSelectBackground);
		musicRedactor.AddListener("on_select_music", _OnSelectMusic);
		playerRaceRedactor.AddListener("on_select_race_redactor", _OnSelectPlayerRace);
		opponentRaceRedactor.AddListener("on_select_race_redactor", _OnSelectOpponentRace);
		blockedCellRedactorComponent.AddListener("on_block_cell", _OnBlockCell);
		magicRedactorComponent.AddListener("on_switch_magic_using", _OnSwitchMagicUsing);
		bossRedactorComponent.AddListener("on_switch_boss_in_level", _OnSwitchBoss);
		bossRedactorComponent.AddListener("on_using_boss_in_level", _OnSwitchUsingBoss);
		
		bossRedactorComponent.AddListener("on_state_only_boss_instantiate_changed", _OnChangeStateOnlyBossInstantiate);
		bossRedactorComponent.AddListener("on_reposition_boss", _OnRepositionBoss);
	}
	
	private void _OnRepositionBoss(GameEvent evt) {
		_ArrangeOpponentUnits();
	}
	
	private void _OnChangeStateOnlyBossInstantiate(GameEvent evt) {
		var isEnabled = (bool) evt.Target;
		
		_ArrangeOpponentUnits();
	}
	
	/// <summary>
	/// When the boss is switched off, its "boss" entry is dropped from the level data before the
	/// opponents are rebuilt.
	/// </summary>
	private void _OnSwitchUsingBoss (GameEvent evt) {
		var hasUse = (bool) evt.Target;
		
		Debug.Log("EditorLevelsController::_OnSwitchUsingBoss" + hasUse);
		
		if (!hasUse) {
			_RemoveData(_currentLevelData, "boss");
		}
		
		_ArrangeOpponentUnits();
	}
	
	/// <summary>
	/// Only enemy units are destroyed and rebuilt. The pool may gain the boss entry or be replaced
	/// by it, as decided in _FormListDataUnitsWithBoss.
	/// </summary>
	private void _ArrangeOpponentUnits() {
		if (!_isAllComponentsInitialized) {
			return;
		}
		
		_DestroyUnits(isAllied: false);

		var pool = _GetListUnitsData(FIRST_OPPONENT_ROW, SECOND_OPPONENT_ROW, grid.GetColumnsAmount(), isOpponenUnitstData: true);
		
		var opponentRace = _currentLevelData["enemy"].ToString();
		
		grid.ArrangeOpponentUnitsForSingle(opponentRace, pool);
	}
	
	private void _RemoveData (Dictionary<string, object> dictionary, string key) {
		if (dictionary.ContainsKey(key)) {
			dictionary.Remove(key);
		}
	}
	
	private void _OnSwitchBoss (GameEvent evt) {
		Debug.Log("EditorLevelsController::_OnSwitchBoss");
		var nameNewBoss = (string) evt.Target;
		
		_ArrangeOpponentUnits();
	}
	
	private void _OnSwitchMagicUsing (GameEvent evt) {
		Debug.Log("EditorLevelsController::_OnSwitchMagicUsing");
		var isNeedToActivate = (bool) evt.Target;
	}

	private void _OnBlockCell (GameEvent evt) {
		Debug.Log("EditorLevelsController::_OnBlockCell");
		var blockedCell = (Cell) evt.Target;		
	}
		
	private void _OnSelectOpponentRace (GameEvent evt) {
		Debug.Log("EditorLevelsController::_OnSelectOpponentRace");
		
		if (grid.GetCells().Count == 0) {
			return;
		}
		
		_ArrangeOpponentUnits();
	}
	
	/// <summary>
	/// The race comes from the event, because the level data's "race" is refreshed only when
	/// _UploadLevelData runs on save or start.
	/// </summary>
	private void _OnSelectPlayerRace (GameEvent evt) {
		Debug.Log("EditorLevelsController::_OnSelectPlayerRace");
		
		if (!grid.IsExistAnyCells()) {
			return;
		}
		
		_ArrangePlayerUnits((string) evt.Target);
	}
	
	/// <summary>
	/// Inserts or overwrites one key of _currentLevelData. When _AddLevelData merges several
	/// components, a later component's value for the same key wins.
	/// </summary>
	private void _WriteData(Dictionary<string, object> dictionary, string key, object value) {
		if (_currentLevelData.ContainsKey(key)) {
			_currentLevelData[key] = value;
		} else {
			_currentLevelData.Add(key, value);
		}
	}

	private void _OnSelectMusic (GameEvent evt) {
		Debug.Log("EditorLevelsController::_OnSelectMusic");
		var selectedMusic = (AudioClip) evt.Target;
		_soundManager.GetComponent<AudioSource>().clip = selectedMusic;
		_soundManager.ProceedMusic();
	}

	private void _OnSelectBackground(GameEvent evt) {
		Debug.Log("EditorLevelsController::_OnSelectBackground");
		var texture = (Texture)evt.Target;
		backgroundImage.mainTexture = texture;
	}
	
	/// <summary>
	/// The event's Vector2 holds rows in x and columns in y. The grid is rebuilt at once, but units
	/// are re-placed only after start-up is done.
	/// </summary>
	private void _OnSetSizeField(GameEvent evt) {
		Debug.Log("EditorLevelsController::_OnSetSizeField");
		_sizeField = (Vector2)evt.Target;
		
		var rows = (int) _sizeField.x;
		var columns = (int) _sizeField.y;

		InitializeGrid(rows, columns);

		if (_isAllComponentsInitialized) {
			_ArrangeUnits();
		}
	}

	/// <summary>
	/// Prefers the external file. When it is absent, the bundled asset is parsed and then written
	/// out by _ReWriteLevels, so later runs and saves use the external copy. The JSON root must
	/// contain a "levels" object.
	/// </summary>
	public Dictionary<string, object> ReadDataLevels() {
		bool isWatchResource = false;
		
		string stringJson;
		string pathExternal = GetPathExternalStorage();
		
		if (File.Exists(pathExternal)) {
			stringJson = _ReadStorage();
		}
		else {
			stringJson = ReadInternalStorage();
			isWatchResource = true;
		}

		Dictionary<string, object> dataLevels = (Dictionary<string, object>) Json.Deserialize(stringJson);
			
		_levelsInfo = (Dictionary<string, object>) dataLevels["levels"];
			
		if (isWatchResource) {
			_ReWriteLevels();
		}
		
		return _levelsInfo;
	}
	
	/// <summary>
	/// Non-positive rows or columns fall back to 6 x 7. Each new cell gets drag colliders on its
	/// blocked sprites.
	/// </summary>
	protected virtual void InitializeGrid(int rows, int columns) {
		if (rows > 0 && columns > 0) {
			grid.CreateNewGrid(rows, columns);
		}
		else {
			grid.CreateNewGrid(DEFAULT_GRID_ROWS, DEFAULT_GRID_COLS);
		}
		
		foreach (var component in grid.GetCells()) {
			var cell = component.Value;
			_AddDragComponentOnCell(cell);
		}
	}
	
	private void _AddDragComponentOnCell(Cell cell) {
		_InitBlockedSpriteAsDragable(cell, "SpriteBlocked1");
		_InitBlockedSpriteAsDragable(cell, "SpriteBlocked2");
		_InitBlockedSpriteAsDragable(cell, "SpriteBlocked3");
		_InitBlockedSpriteAsDragable(cell, "SpriteBlocked4");
	}
	
	/// <summary>
	/// FindChild returns null for a missing child, so every cell needs a child with this name or
	/// the .gameObject access throws.
	/// </summary>
	private void _InitBlockedSpriteAsDragable (Cell cell, string nameBlockedSprite) {
		GameObject blockedSprite1 = cell.transform.FindChild(nameBlockedSprite).gameObject;
		BoxCollider boxCollider1 = blockedSprite1.AddComponent<BoxCollider>();
		boxCollider1.isTrigger = true;
		boxCollider1.center = Vector3.back * OFFSET_BLOCKED_SPRITE_COLIDER;
		blockedSprite1.AddComponent<DragBlockCellComponent>();
	}
	
	/// <summary>
	/// Player units use the last two rows. With 6 rows, startRow is 5 and endRow is 6, which gives
	/// 2 x columns positions.
	/// </summary>
	private void _ArrangePlayerUnits (string playerRace) {
		if (!_isAllComponentsInitialized) {
			return;
		}
		
		_DestroyUnits(true);

		int rowFirstIndex = grid.GetRowsAmount() - 1;
		int rowLastIndex = grid.GetRowsAmount();
		
		var pool = _GetListUnitsData(rowFirstIndex, rowLastIndex, grid.GetColumnsAmount(), isOpponenUnitstData: false);

		grid.ArrangePlayerUnits(playerRace, pool);
	}
	
	/// <summary>
	/// DestroyImmediate removes the units at once, so arranging in the same frame starts from an
	/// empty side. Units of the other side are left in place.
	/// </summary>
	private void _DestroyUnits (bool isAllied) {
		var unitsPlayer = panelWithUnits.GetComponentsInChildren<UnitBase>();
		foreach (var unitPlayer in unitsPlayer) {
			if (unitPlayer.IsAllied() && isAllied) {
				UnityEngine.Object.DestroyImmediate(unitPlayer.gameObject);
				continue;
			}
			
			if (!unitPlayer.IsAllied() && !isAllied) {
				UnityEngine.Object.DestroyImmediate(unitPlayer.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Maps "Iron" to Knight and "Papirus" to Egiptian. Any other value, including null or empty,
	/// logs a warning and returns an empty string.
	/// </summary>
	public string GetRaceNameForMenu(string nameRace) {
		if (string.IsNullOrEmpty(nameRace)) {
			Debug.LogWarning("RaceRedactorComponent:GetRaceNameForMenu [Invalid parameter]");
			return string.Empty;
		}
		
		if (nameRace.Equals("Iron")) {
			return NAME_KNIGHT_RACE;
		}
		
		if (nameRace.Equals("Papirus")) {
			return NAME_EGYPTIAN_RACE;
		}
		
		Debug.LogWarning("RaceRedactorComponent:GetRaceNameForMenu [Invalid parameter]");
		return string.Empty;
	}
	
	/// <summary>
	/// Components are merged in this order, so the later one wins on a shared key. The "boss" entry
	/// stays only on boss levels.
	/// </summary>
	private void _UploadLevelData() {
		_AddLevelData(sizeFieldRedactor.GetData());
		_AddLevelData(musicRedactor.GetData());
		_AddLevelData(playerRaceRedactor.GetData());
		_AddLevelData(opponentRaceRedactor.GetData());
		
		_AddLevelData(textureRedactorComponent.GetData());
		_AddLevelData(magicRedactorComponent.GetData());
		_AddLevelData(towerRedactorComponent.GetData());
		
		_AddLevelData(blockedCellRedactorComponent.GetData());
		
		if (!bossRedactorComponent.IsBossLevel()) {
			_RemoveData(_currentLevelData, "boss");
		}
		else {
			_AddLevelData(bossRedactorComponent.GetData());
		}
	}
	
	/// <summary>
	/// Writes the current level back under the number in "RedactorLevel". Convert.ToInt32 requires
	/// that number to be numeric text.
	/// </summary>
	public void OnClickButtonReSave(){
		_UploadLevelData();

		string currentLevelNumber = PlayerPrefs.GetString("RedactorLevel");

		PlayerPrefs.SetInt("levelNumber", Convert.ToInt32(currentLevelNumber));
		PlayerPrefs.SetString("RedactorLevel", currentLevelNumber);
		PlayerPrefs.SetString("backgroungImageName", _currentLevelData["bg"].ToString());
		PlayerPrefs.Save();
		
		var dataLevelInfo = (Dictionary<string, object>) _levelsInfo[currentLevelNumber];
		// The level is stored as a copy, its tower and boss entries too, so further edits do not
		// change the saved entry until the next save.
		dataLevelInfo["level_data"] = Json.Deserialize(Json.Serialize(_currentLevelData));
		
		_ReWriteLevels();
	}

	/// <summary>
	/// Compares the serialized JSON of the stored entry with the freshly uploaded current data, and
	/// any textual difference counts as a change. It also writes the components' data into
	/// _currentLevelData as a side effect.
	/// </summary>
	private bool _IsChangedDataOfCurrentLevel() {
		_UploadLevelData();
		
		string currentLevelNumber = PlayerPrefs.GetString("RedactorLevel");
		
		var dataLevelInfo = (Dictionary<string, object>) _levelsInfo[currentLevelNumber];
		var levelData = (Dictionary<string, object>) dataLevelInfo["level_data"];

		string hashCodeOld = Json.Serialize(levelData);
		string hashCodeCurrent = Json.Serialize(_currentLevelData);
		
		bool isChangedLevelData = !hashCodeOld.Equals(hashCodeCurrent);
		
		return isChangedLevelData;
	}

	/// <summary>
	/// The new key is Count + 1, so 5 levels give "6", which assumes the keys run 1..Count; an
	/// existing key would make Add throw. After the file is written the scene reloads, and OnInit
	/// opens the new level through "RedactorLevel".
	/// </summary>
	public void OnClickButtonSaveNewLevel(){
		_UploadLevelData();
		
		Dictionary<string, object> newLevel = new Dictionary<string, object>();

		var currentLevelName = (_levelsInfo.Count + 1).ToString();

		PlayerPrefs.SetInt("levelNumber", _levelsInfo.Count + 1);
		PlayerPrefs.SetString("backgroungImageName", _currentLevelData["bg"].ToString());
		
		PlayerPrefs.Save();
		
		newLevel.Add("level_data", _currentLevelData);
		_levelsInfo.Add(currentLevelName, newLevel);
		
		_ReWriteLevels();
		
		PlayerPrefs.SetString("RedactorLevel", currentLevelName);

		PlayerPrefs.Save();

		Application.LoadLevel(Application.loadedLevel);
	}
	
	private void _AddLevelData(Dictionary<string, object> data) {
		foreach (var key in data.Keys) {
			_WriteData(_currentLevelData, key, data[key]);
		}
	}
	
	/// <summary>
	/// Wraps _levelsInfo in a root "levels" object, the shape ReadDataLevels parses, and creates
	/// the race directory first.
	/// </summary>
	private void _ReWriteLevels () {
		Debug.Log("_ReWriteLevels");
		var pathDirestoryExternal = _GetPathDirectoryExternalStorage();
		if(!Directory.Exists(pathDirestoryExternal)) {
			Directory.CreateDirectory(pathDirestoryExternal);
		}
		var levelsInfo = new Dictionary<string, object>();
		levelsInfo.Add("levels", _levelsInfo);
			
		_WriteInExternStorage(levelsInfo);		
	}
	
	/// <summary>
	/// Resolves to persistentDataPath/Levels/&lt;race&gt;/main.txt.
	/// </summary>
	public string GetPathExternalStorage () {
		return string.Format("{0}/{1}", _GetPathDirectoryExternalStorage(), NAME_STORAGE_LEVELS); 
	}
	
	private string _GetPathInternalStorage () {
		string currentPlayerRace = PlayerPrefs.GetString("playerRaceRedactor");
		return string.Format("{0}{1}/{2}", PATH_TO_CHAPTER, currentPlayerRace, NAME_STORAGE_LEVELS); 
	}
	
	/// <summary>
	/// A Resources path has no extension, so "main" finds main.txt under the folder named by
	/// startPlayerRace.
	/// </summary>
	private string _GetPathResourceInternalStorage () {
		return string.Format("{0}{1}/{2}", PATH_TO_CHAPTER_RESOURCES, startPlayerRace, NAME_STORAGE_LEVELS_RESOURCES); 
	}
		
	/// <summary>
	/// Re-reads startPlayerRace from PlayerPrefs on every call, so the path follows the current
	/// "playerRaceRedactor" value. Grid.GetRaceString turns that value into the folder name.
	/// </summary>
	private string _GetPathDirectoryExternalStorage () {
		startPlayerRace = startPlayerRace = PlayerPrefs.GetString("playerRaceRedactor", "0");
		var race = Grid.GetInstance().GetRaceString(startPlayerRace);
		Debug.Log(Application.persistentDataPath + "/Levels/" + race);
		
		return Application.persistentDataPath + "/Levels/" + race;
	}
	
	/// <summary>
	/// The whole JSON goes out through a single WriteLine, which is the form _ReadStorage reads
	/// back.
	/// </summary>
	private void _WriteInExternStorage (Dictionary<string, object> chapterInfo) {
		string pathExternal = GetPathExternalStorage();
		StreamWriter writer = new StreamWriter(pathExternal);
		writer.WriteLine(Json.Serialize(chapterInfo));
		writer.Close();
	}
	
	/// <summary>
	/// Reads only the first line, which holds the whole JSON as _WriteInExternStorage wrote it. A
	/// missing file makes StreamReader throw FileNotFoundException.
	/// </summary>
	private string _ReadStorage () {
		string pathExternal = GetPathExternalStorage();
		StreamReader reader = new StreamReader(pathExternal);
		string stringJson = reader.ReadLine();
		reader.Close();
		
		return stringJson;
	}

	public override string GetChapterInfoString() {
		return _ReadStorage();
	}

	/// <summary>
	/// Resources.Load returns null for a missing asset, so the bundled level file must exist for
	/// the ToString call to succeed.
	/// </summary>
	private string ReadInternalStorage () {
		string pathInternal = _GetPathResourceInternalStorage();
		
		TextAsset textAsset = (TextAsset)Resources.Load(pathInternal, typeof(TextAsset));
		
		string stringJson = textAsset.ToString();

		return stringJson;
	}
	
	private void _WriteInInternalStorage (Dictionary<string, object> chapterInfo) {
		string pathInternal = _GetPathInternalStorage();
		StreamWriter writer = new StreamWriter(pathInternal);
		writer.WriteLine(Json.Serialize(chapterInfo));
		writer.Close();
	}
	
	/// <summary>
	/// Unsaved changes open the "SaveEditorLevel" dialog and defer the start. "Yes" saves and then
	/// starts; "no" starts without saving.
	/// </summary>
	public void OnClickStartButton() {
		if (_IsChangedDataOfCurrentLevel()) {
			var dialog = Dialog.CreateInstance("SaveEditorLevel");
			dialog.AddListener("on_click_yes", _OnClickYesDialogSaveChangesLevel);
			dialog.AddListener("on_click_no", _OnClickNoDialogSaveChangesLevel);
			return;
		}

		_StartEditorLevelPlayer();
	}

	private void _OnClickNoDialogSaveChangesLevel (GameEvent evt) {
		_StartEditorLevelPlayer();
	}
	
	private void _OnClickYesDialogSaveChangesLevel (GameEvent evt) {
		OnClickButtonReSave();
		_StartEditorLevelPlayer();
	}

	/// <summary>
	/// The play scene gets the level number and both races through PlayerPrefs. The races come from
	/// _currentLevelData, which _IsChangedDataOfCurrentLevel has just refreshed.
	/// </summary>
	private void _StartEditorLevelPlayer() {
		string currentLevelNumber = PlayerPrefs.GetString("RedactorLevel", START_LEVEL);
		
		int levelNumber = Convert.ToInt32(currentLevelNumber);
		
		PlayerPrefs.SetInt("levelNumber", levelNumber);
		PlayerPrefs.SetString("playersRace", _currentLevelData["race"].ToString());
		PlayerPrefs.SetString("opponentsRace", _currentLevelData["enemy"].ToString());
		Application.LoadLevel("PlayerRedactorDesktop");
	}
	
	/// <summary>
	/// Builds one entry per position across rows startRow..endRow. With rows 1 to 2 and 7 columns
	/// there are 14 positions and 14 classes. The boss is applied only to the opponent pool, and
	/// only on boss levels.
	/// </summary>
	private List<Vector4> _GetListUnitsData (int startRow, int endRow, int columns, bool isOpponenUnitstData) {
		List<Vector4> tmpListComponents = new List<Vector4>();
		
		var amountPositions = (endRow - startRow + 1) * columns;
		
		var unitClasses = _FormRandomUnitsClass(amountPositions);
		
		tmpListComponents = _FormListDataUnitsWithoutBoss(startRow, endRow, columns, unitClasses);
		
		if (bossRedactorComponent.IsBossLevel() && isOpponenUnitstData) {
		   tmpListComponents = _FormListDataUnitsWithBoss(tmpListComponents);
		}					
		
		return tmpListComponents;
	}
	
	/// <summary>
	/// Boss data becomes (column, row, 0, typePrefab), with the type in w. With onlyBossInstantiate
	/// set, the boss is the only entry. Otherwise a unit already at that cell gets typePrefab added
	/// to its w, which starts at 0, and the unit keeps its class in z; a free cell gets the boss
	/// appended.
	/// </summary>
	private List<Vector4> _FormListDataUnitsWithBoss (List<Vector4> listDataUnits) {
		var bossData = bossRedactorComponent.GetData();
		
		if (!grid.IsExistObject(bossData)) {
			return listDataUnits;
		}
		
		var dataByBossKey = (Dictionary<string, object>) bossData["boss"];
		
		int rowPositionBoss = Convert.ToInt32(dataByBossKey["row"]);
		int columnPositionBoss = Convert.ToInt32(dataByBossKey["column"]);
		int typeUnit = Convert.ToInt32(dataByBossKey["typePrefab"]);
		
		int existUnitPositionIndex = listDataUnits.FindIndex(x => (x.x == columnPositionBoss && x.y == rowPositionBoss));
		
		Vector4 unitBoss = new Vector4((float)columnPositionBoss, (float)rowPositionBoss, 0f, typeUnit);
		
		bool onlyBossInstantiate = Convert.ToBoolean(dataByBossKey["onlyBossInstantiate"]);
		
		if (onlyBossInstantiate) {
			listDataUnits.Clear();
			listDataUnits.Add(unitBoss);
			return listDataUnits;
		}
		
		if (existUnitPositionIndex != -1) {							
			listDataUnits[existUnitPositionIndex] += new Vector4(0f, 0f, 0f, typeUnit);
		}
		else {
			listDataUnits.Add(unitBoss);
		}
		
		return listDataUnits;
	}
	
	/// <summary>
	/// Fills positionsAmount - 2 slots with classes cycling 1, 2, 3, then adds one 4 and one 5 and
	/// shuffles. For 14 positions that gives four each of 1, 2 and 3, plus 4 and 5. The list's
	/// length always equals positionsAmount, which _FormListDataUnitsWithoutBoss depends on.
	/// </summary>
	private List<int> _FormRandomUnitsClass (int positionsAmount) {
		var unitClasses = new List<int>();
		for (var index = 0; index < positionsAmount - 2; index++) {
			unitClasses.Add(index % 3 + 1);
		}
		unitClasses.Add(4);
		unitClasses.Add(5);
		unitClasses.Shuffle();
		
		return unitClasses;
	}
	
	/// <summary>
	/// Each entry is (column, row, class, 0), with columns numbered from 1. Classes are taken in
	/// list order, so unitClasses needs at least (endRow - startRow + 1) x columns items.
	/// </summary>
	private List<Vector4> _FormListDataUnitsWithoutBoss (int startRow, int endRow, int columns, List<int> unitClasses) {
		int adderIndex = 0;
				
		List<Vector4> tmpListComponents = new List<Vector4>();
		for (var row = startRow; row <= endRow; row++) {
			for (var column = 1; column <= columns; column++) {
				var unitClassIndex = unitClasses[adderIndex];
				adderIndex++;
				tmpListComponents.Add(new Vector4(column, row, unitClassIndex));
			}
		}
		
		return tmpListComponents;
	}

	/// <summary>
	/// A volume above 0.3 counts as music on. Pressing the button records the new state in
	/// PlayerPrefs, so the next scene load restores it, and then toggles both playback and the
	/// sprite.
	/// </summary>
	public void OnClickMusicButton () {
		if  (_soundManager.musicVolume > 0.3f){

			Debug.Log("DIASBLE");
			
			PlayerPrefs.SetString("DisableMusicEditorLevel", "true");
		}
		else {

			Debug.Log("ENABLE");	
			
			PlayerPrefs.DeleteKey("DisableMusicEditorLevel");
			
			_soundManager.ProceedMusic();
		}
		
		_soundManager.SwitchMusicPlaying();			
		_SwitchSpriteMusicButton(spriteMusicButton);				
	}
	
	/// <summary>
	/// Flips between the on and off sprites. Any other sprite name is treated as on, so it becomes
	/// off.
	/// </summary>
	private void _SwitchSpriteMusicButton(UISprite spriteMusicButton) {
		if (spriteMusicButton.spriteName == "button_foreground_musicOff") {
			spriteMusicButton.spriteName = "button_foreground_musicOn";
		}
		else {
			spriteMusicButton.spriteName = "button_foreground_musicOff";
		}
	}
	
	/// <summary>
	/// Uses the same 0.3 threshold as OnClickMusicButton, so the sprite matches what that button
	/// will treat as the current state.
	/// </summary>
	private void _InitializeMusicButtons() {
		if (SoundManager.GetInstanse().GetMusicVolume() > 0.3f) {
				spriteMusicButton.spriteName = "button_foreground_musicOn";
		}
		else {
			spriteMusicButton.spriteName = "button_foreground_musicOff";
		}
	}
}
