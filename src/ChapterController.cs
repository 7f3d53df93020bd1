/*
 * Builds the chapter's level map scene. On start it picks the race's background and button prefab
 * and reads the chapter name and the race's chapter JSON. It plays the intro comics on a first
 * visit, then builds button chunks under the grid and unlocks level buttons from saved progress.
 * Most state lives in PlayerPrefs keys built from the chapter name. Clicking an unlocked level
 * writes that level's settings into PlayerPrefs and loads the playboard scene after a short delay,
 * and the return button loads the main scene the same way.
 */
using System;
using System.Collections.Generic;
using Norveren.Event;
using MiniJSON;
using UnityEngine;

public class ChapterController : Game.SceneController 
{

	/// <summary>
	/// Seconds passed to Invoke before LoadLevel runs, for both level and return requests.
	/// </summary>
	const float DELAY_LOAD_LEVEL = 0.1f;
	const int LEVELS_TO_CREATE_NEW_CHUNK = 40;
	/// <summary>
	/// Progress that marks the chapter as finished in CheckIfPlayerFinishedChapterJustNow, and also
	/// the span subtracted when a chunk is built at every LEVELS_TO_CREATE_NEW_CHUNK-th index.
	/// </summary>
	const int AMOUNT_OF_LEVELS = 35;
	/// <summary>
	/// Clamp bounds for saved progress when scrolling; after clamping, only values 5 to 32 move the
	/// panel (see _IsOffsetChunkDragPanel).
	/// </summary>
	const int MIN_LEVEL_NUMBER_WITHOUT_OFFSET_DRAG_PANEL = 4;
	const int MAX_LEVEL_NUMBER_WITHOUT_OFFSET_DRAG_PANEL = 32;

	[SerializeField]
	private List<GameObject> _comicsWrappers;

	protected Comics comics;
	[SerializeField]
	protected FadingPanel fadingPanel;
	[SerializeField]
	private GameObject _buttonChunkPrefab;
	[SerializeField]
	private GameObject _papirusButtonChunkPrefab;
	[SerializeField]
	private GameObject _ironLevelMapBackground;
	[SerializeField]
	private GameObject _papirusLevelMapBackground;
	[SerializeField]
	private GameObject _comingSoonLogoPrefab;
	[SerializeField]
	private GameObject _chunksGrid;
	[SerializeField]
	private UIDraggablePanel _chunksDragPanel;
	[SerializeField]
	private GameObject _movieButton;

	string _chapterName;

	public UIGrid gridFullFriendsInfo;

	public List<LevelPointButton> levelPoints = new List<LevelPointButton>();

	protected string levelToLoadName;

	/// <summary>
	/// Set when a scene load is scheduled and never cleared in this class, so after the first
	/// request every later level or return click stops at the guard.
	/// </summary>
	bool _isLoadingLevel;
	int _curProgress;

	/// <summary>
	/// Order matters: _InitializeLevelMap swaps the chunk prefab before chunks are built,
	/// RetreiveChapterInfo sets _chapterName for every PlayerPrefs key below, the first-play check
	/// resets progress before the points read it, and the scroll offset needs levelPoints filled.
	/// </summary>
	protected override void OnStart(){
		base.OnStart();
		_InitializeLevelMap();
		InitializeMoneyIndicator (moneyIndicator);
		HidePreloader ();
		RetreiveChapterInfo();
		CheckIfPlayedForFirstTime ();
		InitializeLevelPoins ();
		CheckIfPlayerFinishedChapterJustNow ();
		fadingPanel.UnfadeScreen ();
		Application.backgroundLoadingPriority = ThreadPriority.High;
		
		_OffsetChunkDragPanelOnLastOpenedLevel();
	}
	
	
	//Scroll to the last opened level so user could see where he left off in the last time.
	void _OffsetChunkDragPanelOnLastOpenedLevel() {
		// Progress 1 is clamped to 4 and gives no offset; progress 40 is clamped to 32 and scrolls
		// to levelPoints[32], the 33rd button, since the list is zero-based.
		var currentProgress = PlayerPrefs.GetInt("currentProgressIn" + _chapterName, 1);
		currentProgress = Mathf.Clamp(currentProgress, MIN_LEVEL_NUMBER_WITHOUT_OFFSET_DRAG_PANEL, MAX_LEVEL_NUMBER_WITHOUT_OFFSET_DRAG_PANEL);
		if (!_IsOffsetChunkDragPanel(currentProgress)) return;

		var parentScale = levelPoints[0].transform.parent.localScale.y;
		var panelTopBound = _chunksDragPanel.transform.localPosition.y;
		var localPos = _chunksDragPanel.transform.localPosition;
		// Moves the panel so the chosen button's scaled y lines up with the panel's starting top
		// position; clipRange.y then follows so the clipped window stays over the same content.
		localPos.y = -(levelPoints[currentProgress].transform.localPosition.y * parentScale - panelTopBound);
		_chunksDragPanel.transform.localPosition = localPos;
		var panel = _chunksDragPanel.GetComponent<UIPanel>();
		var clipRange = panel.clipRange;
		clipRange.y = - localPos.y;
		panel.clipRange = clipRange;
	}
	
	
	bool _IsOffsetChunkDragPanel(int currentProgress) {
		return currentProgress > MIN_LEVEL_NUMBER_WITHOUT_OFFSET_DRAG_PANEL && ! (currentProgress > MAX_LEVEL_NUMBER_WITHOUT_OFFSET_DRAG_PANEL);
	}

	public void SetUpMovieButton(Transform parent, Vector3 position) {
	}

	void _InitializeLevelMap() {
		if (_IsCurrentRaceIron()) {
			_ironLevelMapBackground.SetActive(true);
			string eventName = "OpenIronCampaign";
			Dispatch(EVENT_ON_OPEN_CAMPAIGN, new GameEvent(eventName));
		} else {
			string eventName = "OpenPapirusCampaign";
			Dispatch(EVENT_ON_OPEN_CAMPAIGN, new GameEvent(eventName));
			// Replacing the prefab here makes InitializeLevelPoins instantiate papirus chunks, so
			// this must run before it.
			_buttonChunkPrefab = _papirusButtonChunkPrefab;
			_papirusLevelMapBackground.SetActive(true);

		}
	}
	
	bool _IsCurrentRaceIron() {
		// Convert.ToInt32 throws FormatException if the stored race is not numeric.
		var playerRace = Convert.ToInt32(PlayerPrefs.GetString("playersRace"));
		return playerRace == (int)Game.World.PlayerRace.Iron;
	}

	protected string RetreiveChapterInfo() {
		_chapterName = PlayerPrefs.GetString ("chapterName");

		string retreivedJson;

		string playerRace = PlayerPrefs.GetString("playersRace");
		// Also sets _chapterName as a side effect; Resources.Load returns null when the asset is
		// missing, and ToString then throws.
		TextAsset levelsList = (TextAsset)Resources.Load("Single/Chapters/" + playerRace + "/main", typeof(TextAsset));
		retreivedJson = levelsList.ToString ();

		return retreivedJson;
	}

	protected void CheckIfPlayedForFirstTime() {
		string isPlayed = PlayerPrefs.GetString ("chapterPlayed_" + _chapterName);

		// Any stored value other than "true", including none, counts as a first visit; progress is
		// reset to 0, so only level 1 unlocks below.
		if (isPlayed != "true") {
			Debug.Log ("Is played for first time");
			PlayerPrefs.SetString("chapterPlayed_" + _chapterName, "true");
			PlayerPrefs.SetInt("currentProgressIn" + _chapterName, 0);
			PlayMovie();
		}
	}

	protected void PlayMovie() {
		foreach (GameObject wrapper in _comicsWrappers) {
			// Only the first wrapper named ComicsWrapper plus the chapter name is started; with no
			// match nothing plays.
			if(wrapper.name == ("ComicsWrapper" + _chapterName)) {
				wrapper.SetActive(true);
				comics = wrapper.GetComponent<Comics>();
				comics.StartComics();
				fadingPanel.Flash();
				MarkSceneAsPlayed();
				break;
			}
		}
	}

	public void OnClickComics() {
		foreach (GameObject wrapper in _comicsWrappers) {
			wrapper.SetActive(false);
		}
	}

	protected void MarkSceneAsPlayed() {
		PlayerPrefs.SetString ("chapterPlayed_" + _chapterName, "true");
	}
	
	protected int GetChapterTotalStarsAmount() {
		int currentProgress = PlayerPrefs.GetInt ("currentProgressIn" + _chapterName, 1);
		
		int starsAmount = 0;
		// Sums stars for levels 1 to progress-1: progress 3 adds levels 1 and 2, and the default
		// of 1 gives 0.
		for (int i = 1; i < currentProgress; i++) {
			starsAmount += PlayerPrefs.GetInt("starsOfChapter_" + _chapterName + "level_" + i.ToString());
		}
		
		return starsAmount;
	}
	
	protected void InitializeLevelPoins() {
		int currentProgress = PlayerPrefs.GetInt ("currentProgressIn" + _chapterName, 1);
		
		Debug.Log ("Current progress in chapter " + _chapterName + "  is " + currentProgress);
		
		int levelsAmount  = 1;
		
		string retreivedJson = RetreiveChapterInfo ();
		
		var dict = Json.Deserialize (retreivedJson) as Dictionary<string, object>;
		var levelsList = dict ["levels"] as Dictionary<string, object>;
		// levelsAmount is one more than the number of entries under levels; maxProgressIn stores
		// the entry count itself.
		levelsAmount = levelsList.Count + 1;
		int playerRace;
		int.TryParse(PlayerPrefs.GetString("playersRace"), out playerRace);

		PlayerPrefs.SetInt("maxProgressIn" + _chapterName, levelsAmount - 1); 
		List<ChapterButtonsChunk> chunks = new List<ChapterButtonsChunk>();
		for (int i = 1; i <= levelsAmount; i++) {
						
			// Every 40th index builds a chunk covering i-35 to i, and the last index builds a
			// final chunk for the rest. With 35 levels, levelsAmount is 36, no index reaches 40,
			// and one chunk is initialized with 1 to 36.
			if (i % LEVELS_TO_CREATE_NEW_CHUNK == 0) {
				var buttonsChunkContainer = Instantiate(_buttonChunkPrefab) as GameObject;
				var newChunk =  buttonsChunkContainer.GetComponent<ChapterButtonsChunk>();
				newChunk.transform.parent = _chunksGrid.transform;
				
				chunks.Add( newChunk );
				if(chunks.Count > 0) {
					chunks[chunks.Count - 1].Initialize(i - AMOUNT_OF_LEVELS, i);
				}
				
				
			}
			
			if (i == levelsAmount) {
				int currentChunkLevelsCount = levelsAmount - 15 * chunks.Count;
				if(currentChunkLevelsCount > 0) {
					var buttonsChunkContainer = Instantiate(_buttonChunkPrefab) as GameObject;
					var newChunk = buttonsChunkContainer.GetComponent<ChapterButtonsChunk>();
					newChunk.transform.parent = _chunksGrid.transform;
					
					chunks.Add (newChunk);
					
					chunks[chunks.Count - 1].Initialize(levelsAmount - (currentChunkLevelsCount - 1), levelsAmount);
				}
			}
		}

		foreach(ChapterButtonsChunk chunk in chunks) {
			levelPoints.AddRange(chunk.GetLevelButtons());
		}

		foreach (LevelPointButton levelPoint in levelPoints) {
			// A button unlocks up to one past saved progress: progress 2 unlocks buttons 1 to 3,
			// each showing its stored stars (default 0).
			if (levelPoint.buttonValue <= currentProgress + 1) {
				levelPoint.SetPointActive ();
				int starsAmount = PlayerPrefs.GetInt("starsOf" + _chapterName + "level_" + Convert.ToString(levelPoint.buttonValue), 0);
				levelPoint.SetActiveStarsAmount(starsAmount);
			} else {
				levelPoint.SetPointInactive();
			}
		}
		
		// Friends statistics are attached only when internet is available and the social platform
		// is not "Native".
		if(_IsStatisticAvaliable()) {
			_chunksGrid.AddComponent<ChapterStatisticComponent>().Initialize(chunks, gridFullFriendsInfo);
		}	
	}

	bool _IsStatisticAvaliable() {
		var internetService = InternetServiceComponent.GetInstance();
		return internetService.IsInternetEnabled() && !Game.World.GetSocialPlatform().Equals("Native");
	}

	protected void CheckIfPlayerFinishedChapterJustNow() {
		// Runs the finish handler once: when progress equals AMOUNT_OF_LEVELS and the
		// finishedChapter flag is not "true", it then sets the flag so later visits skip it.
		if(PlayerPrefs.GetInt("currentProgressIn" + _chapterName) == AMOUNT_OF_LEVELS 
		   && PlayerPrefs.GetString("finishedChapter_" + _chapterName) != "true") {

			HandlePlayerChapterFinished();
			PlayerPrefs.SetString ("finishedChapter_" + _chapterName, "true");
		}

	}

	void HandlePlayerChapterFinished () {
		Debug.Log ("Player finished chapter just now");
	}

	//OnClick
	public void OnClickLevelPointButton(int buttonValue) {
		// The preloader is shown even when a load is already pending; the guard only stops a
		// second load.
		ShowPreloader ();
		if(_isLoadingLevel) {
			return;
		}
		_ProcessPlayLevelRequest (buttonValue);
	}

	public void OnClickCloseFriendsPanelButton() {
		gridFullFriendsInfo.transform.parent.parent.gameObject.SetActive(false);
	}

	void _ProcessPlayLevelRequest(int levelNumber) {
		string retreivedJson = RetreiveChapterInfo ();
		var dict = Json.Deserialize (retreivedJson) as Dictionary<string, object>;
		var levelsList = dict ["levels"] as Dictionary<string, object>;
		// Level keys are the level number as a string; a missing key throws KeyNotFoundException.
		var requestedLevel = levelsList[levelNumber.ToString()] as Dictionary<string, object>;
		PlayerPrefs.SetInt("levelNumber", levelNumber);
		var levelData = requestedLevel["level_data"] as Dictionary<string, object>;
		// These PlayerPrefs values hand the level setup to the next scene; playersRace is
		// overwritten with the level's race.
		PlayerPrefs.SetString("playersRace", levelData["race"].ToString());
		PlayerPrefs.SetString("opponentsRace", levelData["enemy"].ToString());
		PlayerPrefs.SetString("backgroungImageName", levelData["bg"].ToString());
		PlayerPrefs.SetInt("AIdifficulty", Convert.ToInt32(levelData["rate"].ToString()));
		
		levelToLoadName = "SinglePlayboard";
		// Dragging is disabled and the flag set before the delayed load, so the map cannot scroll
		// and no other request starts in the meantime.
		_chunksDragPanel.enabled = false;
		_isLoadingLevel = true;
		
		Invoke ("LoadLevel", DELAY_LOAD_LEVEL);
	}
	
	void CheckServerReachability() {
	}

	public void OnClickReturnButton() {
		ShowPreloader ();
		if (_isLoadingLevel) {
			return;
		} 
		_isLoadingLevel = true;
		levelToLoadName = "Main";
		// iTween.Stop with no arguments stops all running tweens before leaving.
		iTween.Stop();
		_chunksDragPanel.enabled = false;
		Invoke ("LoadLevel", DELAY_LOAD_LEVEL);
	}

	void LoadLevel() {
		// Skips the call if Unity is already loading a level.
		if (!Application.isLoadingLevel) {
			LoadScene(levelToLoadName);
		}
	}

	public void OnClickPlayMovieButton() {
		PlayMovie ();
	}

}
