/*
 * Runs the client side of an online two-player match. It shows a loading panel, checks the
 * internet, sets up the grid, sound, toasts and shop, and connects through ServerInteraction. It
 * then tracks whose seat (1 or 2) holds the turn and attaches grid input only during the player's
 * turn. Moves, shuffles, tie choices and surrender go to the server. Server callbacks and timer
 * events drive turn changes and the end of the match. Once _OnGameFinished sets isRoundEnded, turn
 * changes and turn toasts stop, and win or lose dialogs appear. Many delayed steps are scheduled
 * with Invoke and cancelled with CancelInvoke by method-name string, so renaming those methods
 * silently breaks them; PlayerPrefs keys carry one-shot flags between scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Norveren.Cloud;
using Norveren.Cloud.User;
using Norveren.Event;
using Norveren.Social;
using Game;
using Game.UI;
using SceneController = Norveren.SceneController;
using UnityEngine;


/// <summary>
/// Unity adds a ServerInteraction alongside this component; _Initialize reads it into
/// serverInteractor, so no server call works before _Initialize has run.
/// </summary>
[RequireComponent(typeof(ServerInteraction))]


public class OnlinePlayerController : Game.SceneController
{
	[SerializeField]
	private ObjectFitSizeToCamera _scaler;

	[SerializeField]
	private ChatPvP _chat;

	[SerializeField]
	private GameObject _beforeStartButtonPanel;

	private ThreadCheckInternet _chekerInternet;
	private ThreadCheckInternet _chekerInternetShare;
	private int _countFullPeriodTimer;

	[SerializeField]
	private AudioClip _egyptMusic;

	[SerializeField]
	private Grid _grid;

	[SerializeField]
	private AudioClip _ironMusic;
	private bool _isBlockStroke;
	private bool _isNonInternetLastTime;
	/// <summary>
	/// Turn value waiting for _SetCurrentTurn; DelaySetCurrentTurn overwrites it, so if two delayed
	/// sets are pending, both apply the later value.
	/// </summary>
	private int _newturn;

	[SerializeField]
	private NotifyWindow _pressReadyNotify;

	/// <summary>
	/// Starts at 200, which is neither seat, so IsPlayersTurn is false until the first set;
	/// ChangeTurn from 200 goes to playerIndex.
	/// </summary>
	[SerializeField]
	private int _turn = 200;
	public bool areAttacked;

	[SerializeField]
	protected UITexture backgroundImage;
	public Cell cellHideWeapon;
	public int currentTieWeapon;
	public DialogWindow errorDialog;

	[SerializeField]
	protected string hostURL = "game.server.example";
	/// <summary>
	/// True while HandleMoveRequest and HandleSelectionRequest are subscribed to the grid; keeps
	/// _AddHandlerMove from subscribing twice.
	/// </summary>
	private bool isHandlerMoveEnabled;
	public bool isInFight;
	public bool isRoundEnded;
	public bool isRoundStarted;
	public GameObject loadingPanel;

	[SerializeField]
	protected UILabel loadingPanelLabel;

	private ToastNotification locateYourUnitsNotification;
	private ToastNotification opponentThinksNotification;

	public string opponentsRace;

	/// <summary>
	/// Seat of this client, 1 or 2; GetOpponentIndex and ChangeTurn treat the other of the two as
	/// the opponent.
	/// </summary>
	public int playerIndex = 2;

	[SerializeField]
	protected MovingPanelController pauseMovingPanel;

	[SerializeField]
	protected int port = 2010;

	[SerializeField]
	public Vector2 relativeOffsetNotifyPanel;
	public string roomSatus = "false";
	public ServerInteraction serverInteractor;
	public string sid = string.Empty;
	public DialogWindow tiePanel;
	/// <summary>
	/// Coins won in this match, 100 per destroyed opponent unit; passed to every result dialog and
	/// to sharing.
	/// </summary>
	private int _earndMoney;

	[SerializeField]
	private UITexture _playerAvatar;

	[SerializeField]
	private UITexture _opponentAvatar;

	[SerializeField]
	private UILabel _playerName;

	[SerializeField]
	private UILabel _opponentName;

	[SerializeField]
	private StarGrid _starGrid;
	private ToastNotification waitForOpponentNotification;
	/// <summary>
	/// Set by _SendMoveRequest; while true, IsMovingAllowed rejects further moves.
	/// </summary>
	public bool isWaitingForMoveConfirm;
	private ToastNotification _turnNotification;
	private ToastNotification _opponentTurnNotification;
	/// <summary>
	/// Set by OnJoinRoom; once true, StartSinglePlayer does nothing.
	/// </summary>
	private bool _isJoinToRoom;
	private string _pluginName = "Game";
	/// <summary>
	/// Lets the press-ready reminder sound be scheduled only on the first timer start.
	/// </summary>
	private bool _isNeedToPlayKxeKxeSound = true;
	/// <summary>
	/// False for DELAY_PASS_BUTTON_CLICK seconds after _UpdateClickEventForPassButton;
	/// OnClickPassButton ignores clicks meanwhile.
	/// </summary>
	private bool _isPassButtonClickable = true;
	private Game.UI.Dialog _dialogExit;
	public GameObject passButton;
	private UserStorageComponent _userStorage;
	private ToastNotification.ScreenPosition _toastPosition;

	private Game.UI.Dialog _notInternetDialog;

	private string _lastIdHistory = string.Empty;
	public const float MAX_TIME_RECONNECT = 2000;
	public bool isReconnectMode;
	public const int DEFAULT_UNIT_COST = 100;
	public UISprite spriteMusicButton;
	public UISprite spriteSoundButton;
	public const float DELAY_SHOW_COINS_AFTER_UNIT_DEATH = 2f;
	public const float Y_COINS_OFFSET_AFTER_UNIT_DEATH = 0.11f;
	public const float Z_COINS_OFFSET_AFTER_UNIT_DEATH = 0.07f;
	public const float SCORE_ANIMATION_DURATION = 3f;
	private DialogResultMatch winDialog;
	private DialogResultMatch loseDialog;
	public const float MULTY_DELAY_HIDE_WEAPON = 2f;
	public const float MULTY_DELAY_CHANGE_TURN_GO_EMPTY_CELL = 0.3f;
	public const float MULTY_DELAY_CHANGE_TURN_GO_HOLE_CELL = 0f;
	public const float MULTY_DELAY_CHANGE_TURN_AFTER_ATTACK_PLAYER = 0f;
	public const float MULTY_DELAY_CHANGE_TURN_AFTER_ATTACK_OPPONENT = 2f;
	public const float MULTY_DELAY_CHANGE_TURN_AFTER_TIME_OVER = 0f;
	public const float MULTY_DELAY_CHANGE_TURN_AFTER_ATTACK_OPPONENT_AND_HIDE_WEAPON = 2.5f;
	public const float MULTY_BLOCK_STROKE_AFTER_MAGIC_FIREBALL = 1.5f;
	public const float MULTY_BLOCK_STROKE_AFTER_MAGIC_TELEPORT = 0.5f;
	public const float MULTY_BLOCK_STROKE_AFTER_MAGIC_FREEZE = 0f;
	public const float DELAY_SHOW_DIALOD_AFTER_GAME_FINISH = 10;
	public const float DELAY_PASS_BUTTON_CLICK = 2;
	/// <summary>
	/// Tie choice flags for each side; seat 2 sends its tie request only when both are set, then
	/// clears both.
	/// </summary>
	private bool _isPlayerTieDone;
	public bool isOpponentTieDone;
	/// <summary>
	/// Chat closes this many seconds after the last turn change unless another change reschedules
	/// it.
	/// </summary>
	private const float DELAY_DISABLE_CHAT_BEFORE_CHANGE_TURN = 28f;
	private int _lastTurn;
	private bool _isPlayerWin;
	private SoundManager _soundManager;
	private ShopModule _shopModule;
	private InternetServiceComponent _internetService;
	private OnlineHandlerMagic _onlineHandlerMagicPvP;
	public GameObject magicPanel;
	public UISpriteAnimation timerSprite;
	private OnlineGameTimer _onlineGameTimer;
	private OnlineFactoryUI _onlineFactoryUi;
	/// <summary>
	/// While true, DelayChangeTurn schedules nothing; UnBlockTurn does not replay a change dropped
	/// meanwhile.
	/// </summary>
	private bool _isBlockTurn;
	private Game.UI.Dialog _reconnectDialog;
	private bool _isReconnectedPlayer;
	/// <summary>
	/// PlayerPrefs key whose presence marks reconnect mode; IsReconnectMode checks only whether it
	/// exists.
	/// </summary>
	public const string RECONNECT = "Reconnect";
	public const string EVENT_ON_APPLY_OPPONENT_STROKE_AFTER_RECONNECT = "on_apply_opponent_stroke_after_reconnect";
	private const float RECONNECT_INTERVAL = 5;
	private const float HIDE_RECONNECT_DIALOG = 3;
	private const int DURATION_TO_FINISH_GAME = 60;
	private const float DELAY_SHADOW_NOT_STROKED_UNIT = 0.5f;
	private const float DELAY_SOUND_NOTIFY_PRESS_START = 7f;
	private const float PRELOADER_LABEL_Y_OFFSET_FOR_ARENA = 154.2f;
	private const float PRELOADER_ANIMATION_Y_OFFSET_FOR_ARENA = -11.7f;

	public const string EVENT_ON_FINISHED_TIE = "on_finished_tie";
	private ReconnectorComponent _reconnectorComponent;
	private HandlerPvpDailyTaskComponent _handlerPvpDailyTaskComponent;

	/// <summary>
	/// Compares seats, e.g. playerIndex 2 with CurrentTurn 2 gives true, with the starting 200
	/// gives false.
	/// </summary>
	public bool IsPlayersTurn()
	{
		return playerIndex == CurrentTurn;
	}

	public int CurrentTurn {
		get { return _turn; }
		set {
			// Once the round has ended every set is ignored, so late server messages or pending
			// Invokes cannot reopen input.
			if (isRoundEnded) {
				return;
			}
			// Restarts the chat countdown: the pending close is cancelled, a new one set for 28
			// seconds, and chat opens now.
			CancelInvoke("_DisableChat");
			_DoDelayForDisableChat(DELAY_DISABLE_CHAT_BEFORE_CHANGE_TURN);
			_chat.IsAvaliable = true;
			var isTurnChanged = _turn != value;
			_turn = value;
			// Runs on every set that lands on the player's seat, even an unchanged one;
			// _AddHandlerMove's flag keeps repeats from subscribing twice.
			if (IsPlayersTurn() && !isRoundEnded) {
				EnableOrDisablePassButton(true);
				_AddHandlerMove();
			}
			if (isTurnChanged) {
				_grid.OnChangeTurn();
			}
			// Only a real switch to the player resets the timer and starts the no-warrior check;
			// re-setting the same seat does neither.
			if (IsPlayersTurn() && isTurnChanged) {
				_grid.ShadowStrockedUnits(true);
				_FastChangeTurnIfNoStroke();
				_onlineGameTimer.ResetTimer();
			} else if (!IsPlayersTurn()) {
				Invoke("_ShadowNotStrokedUnits", DELAY_SHADOW_NOT_STROKED_UNIT);
				EnableOrDisablePassButton(false);
				_onlineGameTimer.Stop();
			}
			ShowWhosTurnNotification();
		}
	}

	public StarGrid GetStarGrid()
	{
		return _starGrid;
	}

	private void _ShadowNotStrokedUnits()
	{
		_grid.ShadowStrockedUnits(false);
	}

	/// <summary>
	/// If the player has no warrior units, hands the turn over by itself after 7 seconds via
	/// _ServerChangeTurn.
	/// </summary>
	private void _FastChangeTurnIfNoStroke()
	{
		if (!_grid.HasPlayerWarriorsUnit()) {
			Invoke("_ServerChangeTurn", DELAY_SOUND_NOTIFY_PRESS_START);
		}
	}

	/// <summary>
	/// Tells the server first, then flips the local turn with zero delay; DelayChangeTurn still
	/// drops the flip while turns are blocked.
	/// </summary>
	private void _ServerChangeTurn()
	{
		serverInteractor.SendChangeTurn();
		DelayChangeTurn(MULTY_DELAY_CHANGE_TURN_GO_HOLE_CELL);
	}

	/// <summary>
	/// Input handlers come off at once, so the player cannot act during the delay; the setter
	/// reattaches them if the value is the player's seat.
	/// </summary>
	public void DelaySetCurrentTurn(int currentTurn, float delay)
	{
		_RemoveHandlerMove();
		_newturn = currentTurn;
		Invoke("_SetCurrentTurn", delay);
	}

	private void _SetCurrentTurn()
	{
		CurrentTurn = _newturn;
	}

	/// <summary>
	/// When blocked, nothing happens, not even hiding the button. Otherwise pass and input go away
	/// now and ChangeTurn runs after delay seconds.
	/// </summary>
	public void DelayChangeTurn(float delay)
	{
		if (_isBlockTurn) {
			return;
		}
		EnableOrDisablePassButton(false);
		_RemoveHandlerMove();
		Invoke("ChangeTurn", delay);
	}

	public void BlockTurn()
	{
		_isBlockTurn = true;
	}

	public void UnBlockTurn()
	{
		_isBlockTurn = false;
	}

	/// <summary>
	/// Flips between seats 1 and 2; from any other value it goes to the player's own seat. Example:
	/// playerIndex 1, CurrentTurn 1 gives 2, CurrentTurn 2 gives 1, CurrentTurn 200 gives 1.
	/// </summary>
	public void ChangeTurn()
	{
		if (CurrentTurn == playerIndex) {
			if (playerIndex == 2) {
				CurrentTurn = 1;
			} else {
				CurrentTurn = 2;
			}
		} else {
			CurrentTurn = playerIndex;
		}
	}

	/// <summary>
	/// Marks reconnect mode before connecting, whereas _ConnectToServer clears the mark.
	/// </summary>
	public void ReconnectRequest()
	{
		_EnableReconnectMode();
		serverInteractor.ConnectToServer(hostURL, port);
	}

	private void _EnableReconnectMode()
	{
		PlayerPrefs.SetString(RECONNECT, string.Empty);
	}

	public bool IsReconnectMode()
	{
		return PlayerPrefs.HasKey(RECONNECT);
	}

	/// <summary>
	/// Reads a one-shot flag under the separate key ReconnectedMode and deletes it, so it affects
	/// only this scene load.
	/// </summary>
	private void CheckReconnectMode()
	{
		if (PlayerPrefs.HasKey("ReconnectedMode")) {
			isReconnectMode = true;
		}
		PlayerPrefs.DeleteKey("ReconnectedMode");
	}

	/// <summary>
	/// The result arrives as an on_internet_state_completed event handled by _OnCheckInternet.
	/// </summary>
	private void _CheckInternet()
	{
		_internetService = InternetServiceComponent.GetInstance();
		_internetService.AddListener("on_internet_state_completed", _OnCheckInternet);
		_internetService.CheckInternet();
	}

	public override void OnChangeInternetState(GameEvent evt)
	{
	}

	/// <summary>
	/// evt.Target is a bool: true means this player surrendered and lost, false means the opponent
	/// left and the player won. Both paths first reset time, close the connection and drop any
	/// reconnect dialog.
	/// </summary>
	private void _OnSurrended(GameEvent evt)
	{
		var isSurrended = (bool)evt.Target;
		World.ResetTime();
		_CloseConnectionToServer();
		HideReconnectDialog();
		Debug.Log("OnlinePlayerController::_OnSurrended");
		if (isSurrended) {
			Debug.Log("OnlinePlayerController::_OnSurrended [ is Surrended]");
			_dialogExit.HideDialogWindow();
			_OnGameFinished(false);
			loseDialog = _onlineFactoryUi.CreateLoseDialog(_earndMoney, OnClickShareButton, OnClickExitToMainMenu, OnClickReplay);
		} else {
			winDialog = _onlineFactoryUi.CreateDialogOpponentLeaved(_earndMoney, OnClickShareButton, OnClickExitToMainMenu, OnClickReplay);
			_OnGameFinished(true);
		}
	}

	private void _CloseConnectionToServer()
	{
		serverInteractor.CloseConnectionToServer();
	}

	/// <summary>
	/// The listener removes itself so a later check does not rerun setup. _Initialize must precede
	/// _ConnectToServer because it fetches serverInteractor.
	/// </summary>
	private void _OnCheckInternet(GameEvent evt)
	{
		var isInternetAvalaible = (bool)evt.Target;
		Debug.Log("OnlinePlayerController::_OnCheckInternet [" + isInternetAvalaible + "]");
		_internetService.RemoveListener("on_internet_state_completed", _OnCheckInternet);
		if (!isInternetAvalaible) {
			_HandlerNoInternet();
		} else {
			_Initialize();
			_ConnectToServer();
		}
	}

	/// <summary>
	/// Clears the reconnect mark so a fresh connection is not treated as a reconnect.
	/// </summary>
	private void _ConnectToServer()
	{
		PlayerPrefs.DeleteKey(RECONNECT);
		serverInteractor.ConnectToServer(hostURL, port);
	}

	public void HandlerError(string errorId, string errorDescriptionText)
	{
		Dispatch(EVENT_ON_SERVER_ERROR, new GameEvent(errorId));
	}

	public void SetLastIdHistoty(string lastIdHistry)
	{
		_lastIdHistory = lastIdHistry;
	}

	public string _GetLastIdHistory()
	{
		return _lastIdHistory;
	}

	private void _DoDelayForDisableChat(float delay)
	{
		Invoke("_DisableChat", delay);
	}

	public void OnReceiveChatMessage(string message)
	{
		_chat.OnReceiveChatMessage(message);
	}

	private void _DisableChat()
	{
		_chat.IsAvaliable = false;
	}

	public void OnClickMusicButton(int buttonValue)
	{
		_soundManager.SwitchMusicPlaying();
		SwitchSpriteMusicButton(spriteMusicButton);
	}

	/// <summary>
	/// Each call replaces _reconnectDialog with a new dialog; HideReconnectDialog destroys only the
	/// one stored last.
	/// </summary>
	public void ShowReconnectPlayerDialog()
	{
		_reconnectDialog = _onlineFactoryUi.CreateReconnectPlayerDialog();
		_reconnectDialog.ShowDialogWithScaling();
	}

	public void ShowReconnectOpponentDialog()
	{
		_reconnectDialog = _onlineFactoryUi.CreateReconnectOpponentDialog();
		_reconnectDialog.ShowDialogWithScaling();
	}

	public void HideReconnectDialog()
	{
		if (_IsReconnectedDialogAvailable()) {
			Destroy(_reconnectDialog.gameObject);
		}
	}

	/// <summary>
	/// Opponent lost connection: ends the round as a win and sets up the win dialog with the
	/// opponent-problem parameters. The isRoundEnded guard skips this once the match is over.
	/// </summary>
	public void HandleOpponentInternetProblem()
	{
		HideReconnectDialog();
		if (isRoundEnded) {
			return;
		}
		Debug.Log("OnlinePlayerController::HandleOpponentInternetProblem");
		_OnGameFinished(true);
		ShowWinPanel();
		_onlineFactoryUi.SetParametersDialogOpponentInternetProblem(winDialog, _earndMoney, OnClickShareButton, OnClickExitToMainMenu, OnClickReplay);
	}

	/// <summary>
	/// Ends the round as a loss, then opens the result dialog through ShowWinPanel and sets it up
	/// with the player-problem parameters.
	/// </summary>
	public void HandlePlayerInternetProblem()
	{
		Debug.Log("OnlinePlayerController::HandlePlayerInternetProblem");
		HideReconnectDialog();
		if (isRoundEnded) {
			return;
		}
		_OnGameFinished(false);
		ShowWinPanel();
		_onlineFactoryUi.SetParametersDialogPlayerInternetProblem(winDialog, _earndMoney, OnClickShareButton, OnClickExitToMainMenu, OnClickReplay);
	}

	/// <summary>
	/// Returns while a win dialog is already active, so overlapping end paths show it once.
	/// Otherwise pauses music, closes the connection, syncs storage, stops the timer, creates the
	/// dialog and dispatches the fight-complete event for the mode.
	/// </summary>
	protected void ShowWinPanel()
	{
		if (winDialog != null && winDialog.gameObject.activeSelf) {
			return;
		}
		_soundManager.PauseMusic();
		_CloseConnectionToServer();
		UserStorageComponent.GetInstance().UpdateItems(null);
		_onlineGameTimer.Stop();
		winDialog = _onlineFactoryUi.CreateWinDialog(_earndMoney, OnClickShareButton, OnClickExitToMainMenu, OnClickReplay);
		_DispatchOnCompleteFight();
	}

	/// <summary>
	/// Schedules ShowWinPanel by name; GameOverEventHandler passes 10 seconds.
	/// </summary>
	protected void ShowWinPanel(float delay)
	{
		Invoke("ShowWinPanel", delay);
	}

	/// <summary>
	/// Loss counterpart of ShowWinPanel, guarded the same way by an active lose dialog.
	/// </summary>
	protected void ShowLosePanel()
	{
		if (loseDialog != null && loseDialog.gameObject.activeSelf) {
			return;
		}
		_soundManager.PauseMusic();
		_CloseConnectionToServer();
		UserStorageComponent.GetInstance().UpdateItems(null);
		_onlineGameTimer.Stop();
		loseDialog = _onlineFactoryUi.CreateLoseDialog(_earndMoney, OnClickShareButton, OnClickExitToMainMenu, OnClickReplay);
		_DispatchOnCompleteFight();
	}

	protected void ShowLosePanel(float delay)
	{
		Invoke("ShowLosePanel", delay);
	}

	public void OnClickQuitYesButton(int buttonValue)
	{
		OnClickExitToMainMenu(new GameEvent());
	}

	/// <summary>
	/// Social matches return to the Friends scene; others go to the main menu.
	/// </summary>
	public void OnClickCancelButton(int buttonValue)
	{
		if (World.IsSocialMode()) {
			_OnExitScene();
			LoadScene("Friends");
		} else {
			OnClickExitToMainMenu(new GameEvent());
		}
	}

	private void _OnCloseErrorDialog(GameEvent evt)
	{
		OnClickCancelButton(0);
	}

	public void OnClickContinueButton(int buttonValue)
	{
		pauseMovingPanel.MoveSpriteUp();
	}

	public void OnClickSoundButton(int buttonValue)
	{
		_soundManager.SwitchSoundsPlaying();
		SwitchSpriteSoundButton(spriteSoundButton);
	}

	/// <summary>
	/// Time reset, disconnect and dialog cleanup happen before the guard, so they run even after
	/// the round ended; the opponent-left dialog and the finish follow only otherwise.
	/// </summary>
	public void HandlerOpponentCloseGameForce()
	{
		World.ResetTime();
		_CloseConnectionToServer();
		HideReconnectDialog();
		if (isRoundEnded) {
			return;
		}

		_onlineFactoryUi.CreateDialogOpponentLeaved(_earndMoney, OnClickShareButton, OnClickExitToMainMenu, OnClickReplay);
		_OnGameFinished(true);
	}

	/// <summary>
	/// Records the player's tie choice. Seat 1 sends it at once; seat 2 sends only when the
	/// opponent's choice has already arrived, clearing both flags, and otherwise OnOpponentTie
	/// sends it later.
	/// </summary>
	public void OnClickTieButton(int tieValue)
	{
		currentTieWeapon = tieValue;
		_grid.LastTieWeapon = tieValue;
		_isPlayerTieDone = true;
		if (playerIndex == 1) {
			serverInteractor.SendPlayTieRequest(currentTieWeapon);
		} else if (isOpponentTieDone) {
			isOpponentTieDone = false;
			_isPlayerTieDone = false;
			serverInteractor.SendPlayTieRequest(currentTieWeapon);
		}
		HideTiePanel();
	}

	public int GetOpponentIndex()
	{
		if (playerIndex == 1) {
			return 2;
		}
		return 1;
	}

	/// <summary>
	/// Stops the timer while the opponent's tie choice is awaited.
	/// </summary>
	public void HideTiePanel()
	{
		_onlineGameTimer.Stop();
		opponentThinksNotification.Open(_toastPosition);
		tiePanel.HideDialogWithScaling();
	}

	/// <summary>
	/// Resets the timer so the tie choice gets a full period; if it runs out,
	/// _OnPeriodFinishedGameTimer picks tie value 1.
	/// </summary>
	public void ShowTiePanel()
	{
		var turnAnimation = new TurnAnimation();
		var soundFight = new SoundFight(turnAnimation, _grid);
		soundFight.PlaySoundDoubleTie();
		_onlineGameTimer.ResetTimer();
		_turnNotification.Hide();
		_opponentTurnNotification.Hide();
		tiePanel.ShowDialogWithScaling();
	}

	/// <summary>
	/// Ends arrangement: stops the reminder and manual shuffling, swaps the arrange toast for the
	/// wait toast, asks the server to start, and dispatches the start event plus PvP or arena
	/// start. The timer's first period also calls this with 0.
	/// </summary>
	public void OnClickReadyButton(int buttonValue)
	{
		CancelInvoke("_PlayKxeKxeSound");
		_grid.ForbidManualShuffle();
		_onlineGameTimer.Stop();
		locateYourUnitsNotification.Hide();
		waitForOpponentNotification.Open(_toastPosition);
		serverInteractor.RequestToStartRound();
		_beforeStartButtonPanel.SetActive(false);
		Dispatch(EVENT_ON_START_GAME, new GameEvent());
		if (World.IsSocialMode()) {
			Dispatch(EVENT_ON_START_PVP, new GameEvent());
		} else {
			Dispatch(EVENT_ON_START_ARENA, new GameEvent());
		}
	}

	/// <summary>
	/// Selection is cleared even when the click is ignored; time over is requested only on the
	/// player's turn outside a fight.
	/// </summary>
	public void OnClickPassButton(int buttonValue)
	{
		_grid.ResetSelection();
		if (!_isPassButtonClickable) {
			return;
		}
		if (IsPlayersTurn() && !isInFight) {
			serverInteractor.RequesTimeOver();
		}
	}

	private void EnableOrDisablePassButton(bool value)
	{
		passButton.SetActive(value);
	}

	public void OnClickSettingsButton(int o)
	{
		Settings();
	}

	/// <summary>
	/// Asks the server for a new unit arrangement and stops the press-ready reminder.
	/// </summary>
	public void OnClickShuffleButton(int buttonValue)
	{
		CancelInvoke("_PlayKxeKxeSound");
		serverInteractor.RequestForUnitDisposition();
	}

	/// <summary>
	/// First click builds the exit dialog through the factory and stores it; later clicks reshow
	/// the stored one. Its yes button sends the surrender request.
	/// </summary>
	public void OnClickSurrenderButton(int buttonValue)
	{
		if (_dialogExit != null) {
			_dialogExit.ShowDialogWithScaling();
		} else {
			_dialogExit = _onlineFactoryUi.CreateDialogExit(_OnClickButtonYesDialogExit);
		}
	}

	private void _OnClickButtonYesDialogExit(GameEvent evt)
	{
		serverInteractor.SendSurrenderRequest();
	}

	public void OnClickExitToMainMenu(GameEvent evt)
	{
		_OnExitScene();
		LoadScene("Main");
	}

	/// <summary>
	/// Closing the connection and syncing storage happen only when the internet service reports a
	/// connection.
	/// </summary>
	private void _OnExitScene()
	{
		World.ResetTime();
		if (InternetServiceComponent.GetInstance().IsInternetEnabled()) {
			_CloseConnectionToServer();
			_userStorage.UpdateItems(null);
		}
		World.SetDisabledSocialMode();
		ShowPreloader();
	}

	public void OnClickShareButton(GameEvent evt)
	{
		new SharePost(OnClickShareButton, _earndMoney, winDialog, loseDialog, false);
	}

	/// <summary>
	/// Locks the pass button for 2 seconds; a repeat call cancels the pending unlock and restarts
	/// the wait, e.g. calls at 0 s and 1.5 s unlock at 3.5 s.
	/// </summary>
	public void _UpdateClickEventForPassButton()
	{
		CancelInvoke("_SetClickablePassButton");
		_isPassButtonClickable = false;
		Invoke("_SetClickablePassButton", DELAY_PASS_BUTTON_CLICK);
	}

	private void _SetClickablePassButton()
	{
		_isPassButtonClickable = true;
	}

	public void ShowConnectionError(string errorMessage)
	{
		_onlineGameTimer.Stop();
		errorDialog.ShowDialogWithScaling();
		errorDialog.SetText(errorMessage);
		print(errorMessage);
	}

	public void HideLoadingPanel()
	{
		loadingPanel.SetActive(false);
		locateYourUnitsNotification.Open(_toastPosition);
	}

	/// <summary>
	/// Ends the round as a loss, shows a localized error whose close goes through
	/// OnClickCancelButton, and cancels the single-player fallback and social timeout so neither
	/// fires over the error.
	/// </summary>
	public void OnServerError()
	{
		Dispatch(EVENT_ON_SERVER_ERROR, new GameEvent());
		_onlineGameTimer.Stop();
		_OnGameFinished(false);
		var message = World.GetLang("Sorry, server is down. Please try again later");
		var dialog = ShowError(message);
		dialog.AddListener("on_click_close_dialog", _OnCloseErrorDialog);
		CancelInvoke("StartSinglePlayer");
		CancelInvoke("OnWaitSocialGameTimeout");
	}

	/// <summary>
	/// Closes the connection and reloads the online board scene for a new match.
	/// </summary>
	public void OnClickReplay(GameEvent evt)
	{
		_CloseConnectionToServer();
		LoadScene("OnlinePlayboard");
	}

	/// <summary>
	/// winnerIndex is compared as text with the player's seat, e.g. seat 2 wins on "2". The result
	/// dialog follows after 10 seconds while the victory or defeat sound plays.
	/// </summary>
	public void GameOverEventHandler(string winnerIndex)
	{
		isRoundStarted = false;
		isRoundEnded = true;

		_grid.DisableAllShadowedCells();
		if (playerIndex.ToString().Equals(winnerIndex)) {
			_OnGameFinished(true);
			_isPlayerWin = true;
			_soundManager.PlayOneShotAudio(_soundManager._kingVictoryHurey);
			ShowWinPanel(DELAY_SHOW_DIALOD_AFTER_GAME_FINISH);
		} else {
			_OnGameFinished(false);
			_isPlayerWin = false;
			_soundManager.PlayOneShotAudio(_soundManager._kingLoseOuu);
			ShowLosePanel(DELAY_SHOW_DIALOD_AFTER_GAME_FINISH);
		}
	}

	private bool _IsReconnectedDialogAvailable()
	{
		return _reconnectDialog != null;
	}

	public void HandleErrorNotificationMessageEvent(string errorId, string errorDescriptionText)
	{
		_onlineGameTimer.Stop();
		_OnGameFinished(false);
		errorDialog.ShowDialogWithScaling();
		errorDialog.SetText(errorDescriptionText);
	}

	/// <summary>
	/// Does nothing after the round ends. Otherwise hides all five toasts, then, outside a fight,
	/// opens the one for whose turn it is.
	/// </summary>
	public void ShowWhosTurnNotification()
	{
		if (IsRoundEnded()) {
			return;
		}
		locateYourUnitsNotification.Hide();
		waitForOpponentNotification.Hide();
		opponentThinksNotification.Hide();
		_opponentTurnNotification.Hide();
		_turnNotification.Hide();
		if (_turn == playerIndex) {
			if (!isInFight) {
				_turnNotification.Open(_toastPosition);
			}
		} else {
			if (!isInFight) {
				_opponentTurnNotification.Open(_toastPosition);
			}
		}
	}

	/// <summary>
	/// Social mode shows the waiting text with the friend's name; arena mode moves the label and
	/// the LoadingAnimation child to fixed Y offsets.
	/// </summary>
	public void ShowLoadingPanel()
	{
		if (World.IsSocialMode()) {
			var message =
				World.GetLang("Waiting for \n{0}...\n\n\n\n\nPlay a tic-tac-toe game while waiting",
					World.SocialFriendName);
			loadingPanelLabel.text = message;
			loadingPanel.SetActive(true);
		} else {
			loadingPanelLabel.transform.localPosition = new Vector3(loadingPanelLabel.transform.localPosition.x,
				PRELOADER_LABEL_Y_OFFSET_FOR_ARENA,
				loadingPanelLabel.transform.localPosition.z);
			var loadingAnimation = loadingPanel.transform.FindChild("LoadingAnimation");
			loadingAnimation.localPosition = new Vector3(loadingAnimation.transform.localPosition.x,
				PRELOADER_ANIMATION_Y_OFFSET_FOR_ARENA,
				loadingAnimation.transform.localPosition.z);
			loadingPanel.SetActive(true);
		}
	}

	private void _OnClickExitButtonDialogNoInternet(GameEvent evt)
	{
		OnClickExitToMainMenu(new GameEvent());
	}

	private void _HideTurnNotification()
	{
		_turnNotification.Hide();
		_opponentTurnNotification.Hide();
	}

	public void OnClickExit(int input)
	{
		OnClickExitToMainMenu(new GameEvent());
	}

	public void OnCloseDialog(GameEvent evt)
	{
		ShowPreloader();
		World.SetDisabledSocialMode();
		LoadScene("Friends");
	}

	/// <summary>
	/// Creates the no-internet dialog once and reuses it; its exit button leaves to the main menu
	/// and the other opens settings.
	/// </summary>
	private void _HandlerNoInternet()
	{
		_onlineGameTimer.Stop();
		if (_notInternetDialog != null) {
			_notInternetDialog.ShowDialogWithScaling();
		} else {
			_notInternetDialog = _onlineFactoryUi.CreateDialogNoInternet(_OnClickExitButtonDialogNoInternet,
				OnClickSettingsButton);
		}
	}

	/// <summary>
	/// Game setup itself waits for the internet result; only storage, scaler, loading panel, timer
	/// and UI factory are prepared here.
	/// </summary>
	protected override void OnInit()
	{
		base.OnInit();
		_userStorage = UserStorageComponent.GetInstance();
		_scaler.Initialize();
		ShowLoadingPanel();
		_CheckInternet();
		_AddGameTimer();
		_AddUIFactoryPvp();
	}

	/// <summary>
	/// Fetches the ReconnectorComponent that InitializeReconnecorComponent needs.
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart();
		InitializeMoneyIndicator(scoresIndicator);
		_reconnectorComponent = GetComponent<ReconnectorComponent>();
		_handlerPvpDailyTaskComponent =  new HandlerPvpDailyTaskComponent(this);
	}

	/// <summary>
	/// Each frame the timer learns whether it is counting the player's turn.
	/// </summary>
	private void Update()
	{
		_onlineGameTimer.UpdateTimer(IsPlayersTurn());
	}

	/// <summary>
	/// Cancels pending purchase-timeout and single-player Invokes and unsubscribes from storage and
	/// internet services so they do not call into a destroyed controller.
	/// </summary>
	private void OnDestroy()
	{
		base.OnDestroy();

		CancelInvoke("_HandlerTimeOutForSuccessBuy");
		CancelInvoke("StartSinglePlayer");
		_userStorage.RemoveListener("on_synchronize_storage", _OnSynkhronizeStorage);
		_internetService.RemoveListener("on_internet_state_completed", _OnCheckInternet);
	}

	/// <summary>
	/// Wires the four timer phases: first start, pre-exit, first period finished, and each later
	/// period finished.
	/// </summary>
	private void _AddGameTimer()
	{
		_onlineGameTimer = new OnlineGameTimer(timerSprite);
		_onlineGameTimer.AddListener("on_first_start_timer", _OnFirstStartGameTimer);
		_onlineGameTimer.AddListener("on_pre_exit_time_timer", _OnPreExitTimeGameTimer);
		_onlineGameTimer.AddListener("on_first_period_finished_timer", _OnFirstPeriodFinishedGameTimer);
		_onlineGameTimer.AddListener("on__period_finished_timer", _OnPeriodFinishedGameTimer);
	}

	public OnlineGameTimer GetGameTimer()
	{
		return _onlineGameTimer;
	}

	/// <summary>
	/// On timeout: an open tie panel picks tie value 1 for the player; otherwise, on the player's
	/// turn outside a fight, time over is requested.
	/// </summary>
	private void _OnPeriodFinishedGameTimer(GameEvent evt)
	{
		if (tiePanel.IsOpened()) {
			OnClickTieButton(1);
		} else if (IsPlayersTurn() && !isInFight) {
			serverInteractor.RequesTimeOver();
		}
	}

	/// <summary>
	/// When arrangement time runs out the player is marked ready automatically.
	/// </summary>
	private void _OnFirstPeriodFinishedGameTimer(GameEvent evt)
	{
		OnClickReadyButton(0);
	}

	private void _OnPreExitTimeGameTimer(GameEvent evt)
	{
		_chat.IsAvaliable = false;
	}

	/// <summary>
	/// Schedules the press-ready reminder 7 seconds after the first timer start, once per scene.
	/// </summary>
	private void _OnFirstStartGameTimer(GameEvent evt)
	{
		if (_isNeedToPlayKxeKxeSound) {
			Invoke("_PlayKxeKxeSound", DELAY_SOUND_NOTIFY_PRESS_START);
			_isNeedToPlayKxeKxeSound = false;
		}
	}

	/// <summary>
	/// Coroutine loading the player's then the opponent's avatar one after another, skipping a link
	/// equal to string.Empty; each texture applies when its request finishes.
	/// </summary>
	private IEnumerator _LoadPlayersAvatars()
	{
		var socialComponent = World.GetSocialComponentInstance();
		var urlPlayerAvatar = socialComponent.UserAvatarLink;
		if (urlPlayerAvatar != string.Empty)
		{
			var wwwPlayer = new WWW(urlPlayerAvatar);
			yield return wwwPlayer;
			_playerAvatar.mainTexture = wwwPlayer.texture;
		}
		if (World.SocialFriendAvatarLink != string.Empty) {
			var wwwOpponent = new WWW(World.SocialFriendAvatarLink);
			yield return wwwOpponent;
			_opponentAvatar.mainTexture = wwwOpponent.texture;
		}
	}

	public void StopOnlineGameTimer()
	{
		_onlineGameTimer.Stop();
	}

	public void ResetOnlineGameTimer()
	{
		_onlineGameTimer.ResetTimer();
	}

	/// <summary>
	/// Shows only the first space-separated word of each name, e.g. "First Last" becomes "First".
	/// </summary>
	private void _InitializePlayersNames()
	{
		_playerName.text = PlayerPrefs.GetString("UserName").Split(' ')[0];
		_opponentName.text = World.SocialFriendName.Split(' ')[0];
		Debug.Log("_opponentName.text " + _opponentName.text);
	}

	/// <summary>
	/// Arena avatars and names come from race: KOHR_AH uses Iron, any other race Papirus.
	/// </summary>
	private void _InitializeAvatarsForArena()
	{
		var pathToIronAvatar = "Social Avatars/IronAvatar";
		var pathToPapirusAvatar = "Social Avatars/PapirusAvatar";
		var ironAvatar = (Texture2D)Resources.Load(pathToIronAvatar, typeof(Texture2D));
		var papirusAvatar = (Texture2D)Resources.Load(pathToPapirusAvatar, typeof(Texture2D));

		var playerRace = World.GetPlayerRace();
		var opponentRace = World.GetOpponentRace();

		if (playerRace == World.Race.KOHR_AH) {
			_playerAvatar.mainTexture = ironAvatar;
			_playerName.text = "Iron";
		} else {
			_playerAvatar.mainTexture = papirusAvatar;
			_playerName.text = "Papirus";
		}

		if (opponentRace == World.Race.KOHR_AH) {
			_opponentAvatar.mainTexture = ironAvatar;
			_opponentName.text = "Iron";
		} else {
			_opponentAvatar.mainTexture = papirusAvatar;
			_opponentName.text = "Papirus";
		}
	}

	/// <summary>
	/// Without a user, waits for storage sync, which calls back here. With one, requests the
	/// friend's profile and then clears World.FriendCloudId.
	/// </summary>
	private void _StartGetingLinkAvatarFriend()
	{
		var user = UserStorageComponent.GetInstance().GetUser();
		if (user != null) {
			var profile = new Profile(user);
			profile.Get(World.FriendCloudId, _OnGetFriendProfile);
			World.FriendCloudId = string.Empty;
		} else {
			UserStorageComponent.GetInstance().AddListener("on_synchronize_storage", _OnSynkhronizeStorage);
		}
	}

	private void _OnSynkhronizeStorage(GameEvent evt)
	{
		UserStorageComponent.GetInstance().RemoveListener("on_synchronize_storage", _OnSynkhronizeStorage);
		_StartGetingLinkAvatarFriend();
	}

	/// <summary>
	/// GameCenter data gives only the name; other platforms also give an avatar link, which starts
	/// the avatar coroutine.
	/// </summary>
	private void _OnGetFriendProfile(object obj)
	{
		Debug.Log("OnlinePlayerController::_OnGetFriendProfile ");
		var data = (Dictionary<string, object>)obj;
		if (World.GetSocialPlatform() == "GameCenter") {
			World.SocialFriendName = data["first_name"] + " " + data["last_name"];
			_InitializePlayersNames();
		} else {
			var urlAvatarResource = data["avatar"].ToString();
			World.SocialFriendAvatarLink = urlAvatarResource;
			World.SocialFriendName = data["first_name"] + " " + data["last_name"];
			_InitializePlayersNames();
			StartCoroutine(_LoadPlayersAvatars());
		}
	}

	/// <summary>
	/// Magic is allowed only while the timer allows network requests.
	/// </summary>
	public bool IsAllowMagicByTimer()
	{
		return _onlineGameTimer.IsAllowNetRequests();
	}

	public string GetPackageSeparator()
	{
		return "^";
	}

	private void _AddUIFactoryPvp()
	{
		_onlineFactoryUi = new OnlineFactoryUI();
	}

	/// <summary>
	/// isAnyHappen true removes both listeners regardless of the flag, as _OnGameFinished does; the
	/// flagged branch then removes them again and clears the flag if they were recorded as added.
	/// </summary>
	private void _RemoveHandlerMove(bool isAnyHappen = false)
	{
		if (isAnyHappen) {
			_grid.RemoveListener("on_move_request", HandleMoveRequest);
			_grid.RemoveListener("on_selection_request", HandleSelectionRequest);
		}
		if (isHandlerMoveEnabled) {
			_grid.RemoveListener("on_move_request", HandleMoveRequest);
			_grid.RemoveListener("on_selection_request", HandleSelectionRequest);
			isHandlerMoveEnabled = false;
		}
	}

	public string GetPluginName()
	{
		return _pluginName;
	}

	private void _AddHandlerMove()
	{
		if (!isHandlerMoveEnabled) {
			_grid.AddListener("on_move_request", HandleMoveRequest);
			_grid.AddListener("on_selection_request", HandleSelectionRequest);
			isHandlerMoveEnabled = true;
		}
	}

	/// <summary>
	/// Picks the server plugin by platform: GooglePlus gives GoogleGame, GameCenter gives
	/// GameCenterGame, others SocialGame. The 60-second wait ends in OnWaitSocialGameTimeout unless
	/// OnJoinRoom or OnServerError cancels it.
	/// </summary>
	private void _OnStartSocialGame()
	{
		_pluginName = "SocialGame";
		if (World.GetSocialPlatform() == "GooglePlus") {
			_pluginName = "GoogleGame";
		}

		if (World.GetSocialPlatform() == "GameCenter") {
			Debug.Log("OnlinePlayerController::_OnStartSocialGame[GameCenter]");
			_pluginName = "GameCenterGame";
		}
		Invoke("OnWaitSocialGameTimeout", DURATION_TO_FINISH_GAME);
	}

	/// <summary>
	/// Friend never joined: stops the timer, closes the connection, leaves social mode and shows a
	/// localized error whose close leads to the Friends scene.
	/// </summary>
	public void OnWaitSocialGameTimeout()
	{
		Debug.Log("OnlinePlayerController::OnWaitSocialGameTimeout");
		_onlineGameTimer.Stop();
		_CloseConnectionToServer();
		World.SetDisabledSocialMode();
		var message = "Sorry, your friend is probably asleep. Try again later";
		message = World.GetLang(message);
		var dialog = ShowError(message);
		dialog.AddListener("on_click_close_dialog", OnCloseDialog);
	}

	private void _DisableStopTimeAfterPause()
	{
		pauseMovingPanel.GetDraggeblePauseController()._isTimeStoped = false;
	}

	/// <summary>
	/// Runs only after the internet check succeeds. Social mode sets the plugin, mini-game and
	/// avatars; arena mode schedules the single-player fallback. The shop waits for storage sync if
	/// no user exists yet.
	/// </summary>
	private void _Initialize()
	{
		Grid.GetInstance().SetGameMode(Grid.GameMode.Pvp);
		_soundManager = SoundManager.GetInstanse();
		_grid.AllowManualShuffle();
		_DisableStopTimeAfterPause();
		CheckReconnectMode();
		if (World.IsSocialMode()) {
			_OnStartSocialGame();
			_StartTicTacToeMiniGame();
			if (World.FriendCloudId != string.Empty) {
				_StartGetingLinkAvatarFriend();
			} else {
				StartCoroutine(_LoadPlayersAvatars());
				_InitializePlayersNames();
			}
		} else {
			_toastPosition = ToastNotification.ScreenPosition.TOP;
			_StartEmulatorDelay();
		}
		var user = _userStorage.GetUser();
		if (!_IsUserExist(user)) {
			UserStorageComponent.GetInstance()
				.AddListener("on_synchronize_storage", _OnSynchronizeStorageForInitShop);
		} else {
			_InitializeShop();
		}
		AddListener("on_destroy_unit", _OnDestroyOpponentUnit);
		HidePreloader();
		AddListener("OnJoinRoom", OnJoinRoom);
		_onlineHandlerMagicPvP = new OnlineHandlerMagic(magicPanel);
		_onlineHandlerMagicPvP.AddListener("on_request_buy_magic", _OnRequestBuyMagic);
		// Unity keeps the player running when the app loses focus, so updates and Invokes continue
		// in the background.
		Application.runInBackground = true;
		// Must come before InitializeEvents, which subscribes to serverInteractor.
		serverInteractor = GetComponent<ServerInteraction>();
		InitializeEvents();
		InitializeBackgroundMusic();
		tiePanel.HideDialogWindow();
		_opponentTurnNotification = ToastNotification.Create(World.GetLang("Enemy's Turn"), relativeOffsetNotifyPanel,
			GetComponent<Camera>());
		_turnNotification = ToastNotification.Create(World.GetLang("Your Turn"), relativeOffsetNotifyPanel,
			GetComponent<Camera>());
		waitForOpponentNotification = ToastNotification.Create(World.GetLang("Wait for opponent..."),
			relativeOffsetNotifyPanel, GetComponent<Camera>());
		opponentThinksNotification = ToastNotification.Create(World.GetLang("Opponent thinks..."),
			relativeOffsetNotifyPanel, GetComponent<Camera>());
		locateYourUnitsNotification = ToastNotification.Create(World.GetLang("Arrange your units"),
			relativeOffsetNotifyPanel, GetComponent<Camera>());
		_toastPosition = ToastNotification.ScreenPosition.TOP1;
	}

	/// <summary>
	/// Parented under the loading panel, so the board is hidden together with it.
	/// </summary>
	private void _StartTicTacToeMiniGame()
	{
		var ticTacToeGameObj = (GameObject)Instantiate(Resources.Load("TicTacToeBoard"));
		ticTacToeGameObj.transform.parent = loadingPanel.transform;
	}

	private bool _IsUserExist(User user)
	{
		return !(user == null);
	}

	private void _OnSynchronizeStorageForInitShop(GameEvent evnt)
	{
		UserStorageComponent.GetInstance()
			.RemoveListener("on_synchronize_storage", _OnSynchronizeStorageForInitShop);
		_InitializeShop();
	}

	private void _InitializeShop()
	{
		var user = _userStorage.GetUser();
		var shopMagic = new ShopMagic(user);
		_shopModule = new ShopModule(_userStorage, shopMagic);
		_shopModule.AddListener("shop_module_on_real_buy_completed", _OnRealBuyCompleted);
		_shopModule.AddListener("shop_module_on_buy", _OnBuyProductCompleted);
		_shopModule.AddListener("shop_module_on_unaccept_buy", _HandlerUnAvaliableForBuy);
		_shopModule.AddListener("shop_module_on_accept_buy", _OnAcceptBuyProduct);
	}

	public bool IsRaundStarted()
	{
		return isRoundStarted;
	}

	private void InitializeEvents()
	{
		AddListener("on_surrended", _OnSurrended);
		_grid.AddListener("on_manual_shuffle", OnManualShuffle);
		_grid.AddListener("on_before_start_move", HandleBeforeStartMoveAttempt);
		serverInteractor.OnErrorNotificationMessage += HandleErrorNotificationMessageEvent;
		AddListener("on_teleport_unit_to_empty_cell", _OnTeleportUnit);
	}

	/// <summary>
	/// Target holds [from, to]; the cell shadow moves from the source to the destination.
	/// </summary>
	private void _OnTeleportUnit(GameEvent evnt)
	{
		var cells = (List<Cell>)evnt.Target;
		var fromCell = cells[0];
		var toCell = cells[1];
		_grid.DisableShadowCell(fromCell);
		_grid.EnableShadowCell(toCell);
	}

	/// <summary>
	/// Handles the grid's on_before_start_move: stops the reminder sound and plays the press-ready
	/// notice.
	/// </summary>
	private void HandleBeforeStartMoveAttempt(GameEvent evt)
	{
		CancelInvoke("_PlayKxeKxeSound");
		_pressReadyNotify.DoNotify();
	}

	/// <summary>
	/// Target holds [from, to] grid positions; the request sends y before x for each.
	/// </summary>
	public void OnManualShuffle(GameEvent evt)
	{
		CancelInvoke("_PlayKxeKxeSound");
		var fromTo = (List<Vector2>)evt.Target;
		var from = fromTo[0];
		var to = fromTo[1];
		serverInteractor.RequestToSwitchUnits(from.y, from.x, to.y, to.x);
	}

	/// <summary>
	/// Common end of every finish path: hides toasts and reconnect dialog, marks the round ended so
	/// CurrentTurn stops changing, force-removes input handlers, reports the result as
	/// OnPvpGamerFinished and stops the timer.
	/// </summary>
	private void _OnGameFinished(bool isWin)
	{
		HideReconnectDialog();
		_HideTurnNotification();
		isRoundEnded = true;
		_RemoveHandlerMove(true);
		World.GetInstance().Dispatch("OnPvpGamerFinished", new GameEvent(isWin));
		_onlineGameTimer.Stop();
	}

	/// <summary>
	/// Target holds [from, to] cells; only moves IsMovingAllowed accepts go to the server.
	/// </summary>
	public void HandleMoveRequest(GameEvent evt)
	{
		var fromTo = (List<Cell>)evt.Target;
		var from = fromTo[0];
		var to = fromTo[1];
		if (IsMovingAllowed(from, to)) {
			_SendMoveRequest(from, to);
		}
	}

	/// <summary>
	/// Stores both cells on the grid and blocks further moves via isWaitingForMoveConfirm;
	/// coordinates go y first.
	/// </summary>
	private void _SendMoveRequest(Cell moveFrom, Cell moveTo)
	{
		isWaitingForMoveConfirm = true;
		_grid.cellToMoveFrom = moveFrom;
		_grid.cellToMoveTo = moveTo;
		serverInteractor.SendMoveUnitRequest(moveFrom.coordinates.y, moveFrom.coordinates.x, moveTo.coordinates.y,
			moveTo.coordinates.x);
	}

	public void HandleSelectionRequest(GameEvent evt)
	{
		var unitsCell = (Cell)evt.Target;
		if (IsPlayersTurn()) {
			_grid.DoUnitSelect(unitsCell);
		}
	}

	/// <summary>
	/// Allowed only on the player's turn, with no move pending, outside a fight, from a unit that
	/// is neither hole nor king, and not onto a frozen unit. moveFrom must hold a unit, since its
	/// unit is read unchecked.
	/// </summary>
	protected bool IsMovingAllowed(Cell moveFrom, Cell moveTo)
	{
		var result = IsPlayersTurn() && !isWaitingForMoveConfirm && !moveFrom.unit.IsHole() && !moveFrom.unit.IsKing() &&
		             !isInFight;
		if (moveTo.HasUnit()) {
			result = result && !moveTo.unit.IsFrozen();
		}
		return result;
	}

	public void DelayedHideWeaponCell(float delay)
	{
		Invoke("_PlayAnimationHideWeaponCell", delay);
	}

	/// <summary>
	/// Plays the teleport animation on cellHideWeapon, which must be set by the time the delay
	/// ends.
	/// </summary>
	private void _PlayAnimationHideWeaponCell()
	{
		var magicSupport = new MagicSupport(Grid.GetInstance());
		magicSupport.PlayTeleportAnimation(cellHideWeapon, true);
	}

	/// <summary>
	/// The delay works out to 60 / 60 = 1 second.
	/// </summary>
	private void _DelayTrySendPost()
	{
		Invoke("_Share", DURATION_TO_FINISH_GAME / DURATION_TO_FINISH_GAME);
	}

	private void _DispatchOnCompleteFight()
	{
		if (World.IsSocialMode()) {
			Dispatch(EVENT_ON_COMPLETE_PVP_FIGHT, new GameEvent());
		} else {
			Dispatch(EVENT_ON_COMPLETE_ARENA_FIGHT, new GameEvent());
		}
	}

	/// <summary>
	/// Arena fallback 15 seconds after setup: sets the emulator prefs and loads the
	/// MultiplayerEmulator scene, unless a room was joined.
	/// </summary>
	public void StartSinglePlayer()
	{
		if (!_isJoinToRoom) {
			PlayerPrefs.SetInt("EMULATOR", 5);
			// The single-player controller plays the level of that number, against the other race.
			PlayerPrefs.SetInt("levelNumber", PlayerPrefs.GetInt("EMULATOR"));
			PlayerPrefs.SetString("opponentsRace", World.GetPlayerRace() == World.Race.PAPIRUS ? "0" : "1");
			_CloseConnectionToServer();
			LoadScene("MultiplayerEmulator");
		}
	}

	/// <summary>
	/// Records the opponent's tie choice; if the player already chose, both flags clear and the
	/// player's choice is sent.
	/// </summary>
	public void OnOpponentTie()
	{
		isOpponentTieDone = true;
		if (_isPlayerTieDone) {
			_isPlayerTieDone = false;
			isOpponentTieDone = false;
			serverInteractor.SendPlayTieRequest(currentTieWeapon);
		}
	}

	/// <summary>
	/// Each destroyed unit pays 100. Example: 500 coins before gives 600 stored, and the indicator
	/// animates from 600 - 100 = 500 to 600 over 3 seconds; coins appear 2 seconds later.
	/// </summary>
	private void _OnDestroyOpponentUnit(GameEvent evt)
	{
		_userStorage.AddMoney(DEFAULT_UNIT_COST);
		_earndMoney += DEFAULT_UNIT_COST;
		var lastCoinsCount = _userStorage.GetMoneyCount() - DEFAULT_UNIT_COST;
		scoresIndicator.ShowScoresAnimated(lastCoinsCount, _userStorage.GetMoneyCount(), SCORE_ANIMATION_DURATION);

		var unit = (Unit)evt.Target;
		var unitPosition = unit.cell.gameObject.transform.position;
		StartCoroutine(_InstantiateCoins(unitPosition));
	}

	/// <summary>
	/// Places the coin prefab 0.11 above the unit, at this controller's z minus 0.07, under the
	/// score indicator's parent.
	/// </summary>
	private IEnumerator _InstantiateCoins(Vector3 _unitPosition)
	{
		yield return new WaitForSeconds(DELAY_SHOW_COINS_AFTER_UNIT_DEATH);
		var prefab = Resources.Load("Prefabs/CoinsPrefab");
		var _coinsPrefab = Instantiate(prefab) as GameObject;
		_coinsPrefab.transform.parent = scoresIndicator.gameObject.transform.parent;
		_coinsPrefab.transform.position = new Vector3(_unitPosition.x,
			_unitPosition.y + Y_COINS_OFFSET_AFTER_UNIT_DEATH,
			transform.position.z - Z_COINS_OFFSET_AFTER_UNIT_DEATH);
	}

	/// <summary>
	/// DISABLE_EMULATOR is a one-shot flag: its presence skips the fallback for this load and is
	/// then deleted.
	/// </summary>
	private void _StartEmulatorDelay()
	{
		if (PlayerPrefs.HasKey("DISABLE_EMULATOR")) {
			PlayerPrefs.DeleteKey("DISABLE_EMULATOR");
		} else {
			Invoke("StartSinglePlayer", 15f);
		}
	}

	/// <summary>
	/// Cancels both fallback Invokes; the join flag also makes StartSinglePlayer do nothing if it
	/// still fires.
	/// </summary>
	private void OnJoinRoom(GameEvent evt)
	{
		if (!World.IsSocialMode()) {
			_InitializeAvatarsForArena();
		}
		CancelInvoke("OnWaitSocialGameTimeout");
		CancelInvoke("StartSinglePlayer");
		_isJoinToRoom = true;
	}

	public bool IsRoundEnded()
	{
		return isRoundEnded;
	}

	/// <summary>
	/// KOHR_AH plays the iron track, PAPIRUS the egypt track, other races keep the current clip.
	/// Button sprites compare volume with 0.3: 0.5 shows On, 0.3 or below Off.
	/// </summary>
	private void InitializeBackgroundMusic()
	{
		var race = World.GetPlayerRace();
		if (race == World.Race.KOHR_AH) {
			_soundManager.SetAudioClip(_ironMusic);
		} else if (race == World.Race.PAPIRUS) {
			_soundManager.SetAudioClip(_egyptMusic);
		}

		_soundManager.StopMusic();
		_soundManager.ProceedMusic();
		if (_soundManager.GetSoundsVolume() > MULTY_DELAY_CHANGE_TURN_GO_EMPTY_CELL) {
			spriteSoundButton.spriteName = "button_foreground_soundOn";
		} else {
			spriteSoundButton.spriteName = "button_foreground_soundOff";
		}

		if (_soundManager.GetMusicVolume() > MULTY_DELAY_CHANGE_TURN_GO_EMPTY_CELL) {
			spriteMusicButton.spriteName = "button_foreground_musicOn";
		} else {
			spriteMusicButton.spriteName = "button_foreground_musicOff";
		}
	}

	/// <summary>
	/// Keeps the turn with the player but detaches input for delay seconds through
	/// DelaySetCurrentTurn.
	/// </summary>
	public void BlockStrokeOnSeconds(float delay)
	{
		DelaySetCurrentTurn(playerIndex, delay);
	}

	/// <summary>
	/// True only for a positive count; zero or less gives false.
	/// </summary>
	private bool _HasObjectInStorage(string thing)
	{
		var objCount = _userStorage.GetProductCount(thing);
		return objCount > 0;
	}

	private void _BuyProduct(string productName)
	{
		var product = _userStorage.GetProduct(productName);
		_shopModule.BuyThing(product);
	}

	private void _OnRequestBuyMagic(GameEvent evt)
	{
		var productName = (string)evt.Target;
		_BuyProduct(productName);
	}

	/// <summary>
	/// Real-money purchase done: cancels the purchase timeout, refreshes the money display and
	/// re-dispatches the event.
	/// </summary>
	private void _OnRealBuyCompleted(GameEvent evt)
	{
		CancelInvoke("_HandlerTimeOutForSuccessBuy");
		var scoreEvent = new GameEvent(_userStorage.GetMoneyCount());
		scoresIndicator.OnUpdateMoney(scoreEvent);
		Dispatch(EVENT_ON_REAL_PURCHASE_SUCCESS, evt);
	}

	/// <summary>
	/// Hides the purchase preloader and allows buying again; used for refused purchases and the
	/// timeout.
	/// </summary>
	private void _HandlerUnAvaliableForBuy(GameEvent evnt)
	{
		_onlineHandlerMagicPvP.ToogleMagicBuyPreloader(false);
		_onlineHandlerMagicPvP.SetAllowMagicBuy(true);
	}

	/// <summary>
	/// Cancels the timeout, refreshes money through the scene controller instance, re-enables magic
	/// buying and rebuilds the magic panels.
	/// </summary>
	private void _OnBuyProductCompleted(GameEvent evt)
	{
		Debug.Log("OnlinePlayerController::_OnBuyProductCompleted");
		CancelInvoke("_HandlerTimeOutForSuccessBuy");
		var scoreEvent = new GameEvent(_userStorage.GetMoneyCount());
		var onlinePlayerController = (OnlinePlayerController)SceneController.GetInstance();
		onlinePlayerController.scoresIndicator.OnUpdateMoney(scoreEvent);
		_onlineHandlerMagicPvP.ToogleMagicBuyPreloader(false);
		_onlineHandlerMagicPvP.SetAllowMagicBuy(true);
		_onlineHandlerMagicPvP.InitializeMagicPanels();
		onlinePlayerController.Dispatch(EVENT_ON_PURCHASE_SUCCESS, evt);
	}

	/// <summary>
	/// Blocks further buys and shows the preloader; if no completion arrives within 10 seconds,
	/// _HandlerTimeOutForSuccessBuy re-enables buying.
	/// </summary>
	private void _OnAcceptBuyProduct(GameEvent evnt)
	{
		_onlineHandlerMagicPvP.SetAllowMagicBuy(false);
		_onlineHandlerMagicPvP.ToogleMagicBuyPreloader(true);
		Invoke("_HandlerTimeOutForSuccessBuy", DELAY_SHOW_DIALOD_AFTER_GAME_FINISH);
	}

	private void _HandlerTimeOutForSuccessBuy()
	{
		_HandlerUnAvaliableForBuy(new GameEvent());
	}

	public OnlineHandlerMagic GetHandlerMagic()
	{
		return _onlineHandlerMagicPvP;
	}

	public void OnClickFireballButton()
	{
		_onlineHandlerMagicPvP.OnClickFireballButton();
	}

	public void OnClickLightningButton()
	{
		_onlineHandlerMagicPvP.OnClickLightningButton();
	}

	public void OnClickTeleportAllyUnitButton()
	{
		_onlineHandlerMagicPvP.OnClickTeleportAllyUnitButton();
	}

	public void OnClickFreezeButton()
	{
		_onlineHandlerMagicPvP.OnClickFreezeButton();
	}

	private void _PlayKxeKxeSound()
	{
		_soundManager.PlayOneShotAudio(_soundManager._kxeKxe);
	}

	/// <summary>
	/// Toggles by sprite name: Off becomes On, any other name becomes Off.
	/// </summary>
	public void SwitchSpriteSoundButton(UISprite spriteSoundButton)
	{
		if (spriteSoundButton.spriteName == "button_foreground_soundOff") {
			spriteSoundButton.spriteName = "button_foreground_soundOn";
		} else {
			spriteSoundButton.spriteName = "button_foreground_soundOff";
		}
	}

	public void SwitchSpriteMusicButton(UISprite spriteMusicButton)
	{
		if (spriteMusicButton.spriteName == "button_foreground_musicOff") {
			spriteMusicButton.spriteName = "button_foreground_musicOn";
		} else {
			spriteMusicButton.spriteName = "button_foreground_musicOff";
		}
	}

	public bool IsReconnectedPlayer()
	{
		return _isReconnectedPlayer;
	}

	public void SetReconnectedPlayer(bool isReconnectedPlayer)
	{
		_isReconnectedPlayer = isReconnectedPlayer;
	}

	/// <summary>
	/// Needs OnStart to have fetched _reconnectorComponent first.
	/// </summary>
	public void InitializeReconnecorComponent()
	{
		_reconnectorComponent.InitializeReconnectorComponent();
	}
}
