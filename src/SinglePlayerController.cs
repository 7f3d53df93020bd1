/*
 * Runs a single-player match against an AI opponent. It reads the current level's JSON, builds the
 * grid and places both armies, then drives turns, fights, ties, magic, the spell shop and the
 * result dialogs. Setup has two stages: OnInit finds components, reads preferences and builds the
 * grid, and _PostInitialize waits for the "on_resize_chessboard" event before it parses level
 * data, creates the AI and arranges units. Player moves arrive as grid events and AI moves as
 * coordinates from AiMove, but both pass through HandleMoveRequest, which resolves the move by
 * what the target cell holds; ChangeTurnDelayed then flips _isPlayersTurn. Update ticks a
 * one-second turn timer and schedules AI turns, and most timed steps are string-named Invoke
 * calls, so renaming those methods silently breaks them.
 */
using System.Collections;
using MiniJSON;
using System.Collections.Generic;
using System.Text;
using Norveren.Social;
using UnityEngine;
using Game.Gameplay.Towers;
using Game.UI;

public class SinglePlayerController : Game.SceneController
{

    /// <summary>
    /// Ticks in one turn. StartTimer loads this value and _UpdateTimer removes one per second, so a
    /// turn lasts about 29 seconds and the warning tween opens when 5 ticks remain.
    /// </summary>
    public const int MAX_TIMER_TICK = 29;
    public const float DELAY_EXIT_FROM_SCENE = 0.1f;

    /// <summary>
    /// MOVE_COST_STEP_THREE also serves as the 10-second wait for a purchase to be confirmed, armed
    /// in _OnAcceptBuyProduct.
    /// </summary>
    public const float MOVE_COST_STEP_ONE = 3f;
    public const float MOVE_COST_STEP_TWO = 5f;
    public const float MOVE_COST_STEP_THREE = 10f;
    public const float MOVE_COST_STEP_FOUR = 15f;
    public const float MOVE_COST_STEP_FIVE = 25f;
    public const float MOVE_COST_STEP_SIX = 50f;
    public const float MOVE_COST_STEP_SEVEN = 100f;

    /// <summary>
    /// Multiplied by four, this gives the 2-second stroke block that HandleMagicSelectionRequest
    /// sets after a magic cell is picked.
    /// </summary>
    public const float DELAY_REPEAT_MAKE_PLAYER_MOVE = 0.5f;
    public const float COEF_RELATIVE_WIN_LOSE = 100f;
    public const int UP_CLAMP_VALUE_FOR_STAR_COUNT = 2;
    public const string MESSAGE_ENEMY_TURN = "Enemy's Turn";
    public const string MESSAGE_YOUR_TURN = "Your Turn";
    public const string MESSAGE_ARRANGE_YOUR_UNIT = "Arrange your units";
    public const string MESSAGE_TIME_OVER = "Your time is over";
    /// <summary>
    /// The opponent army fills rows 1 to 2 inclusive. Rows are 1-based, and the player's army takes
    /// the last two rows of the grid.
    /// </summary>
    public const int START_ROW_OPPONENT = 1;
    public const int END_ROW_OPPONENT = 2;
    public const float OFFSET_WIN_LOSE_DIALOG_ABOUT_Z = -3f;
    public const int COUNT_NON_WARRIOR_UNIT = 2;
    public const string EVENT_ON_CHANGE_TURN = "on_change_turn";
    public const string EVENT_ON_MOVE_FINISHED = "on_move_finished";
    public const string EVENT_ON_PICKUP_ITEM_BY_MOVE = "on_pickup_item";
    public const string EVENT_ON_PICKUP_ITEM_BY_TELEPORT = "on_pickup_item_by_teleport";
    public const string EVENT_ON_ATTACK_BOSS_BY_MAGIC = "on_attack_boss_by_magic";
    public const int DELAY_ANIMATION_PLAY_ZERO = 0;
    public const int DEFAULT_UNIT_COST = 100;
    public const int DEFAULT_BOSS_COST = 1000;
    public const int START_COINS_COUNT_FOR_ANIMATION = 0;
    /// <summary>
    /// Fallback board size that InitializeGrid uses when the level data gives a non-positive row or
    /// column count.
    /// </summary>
    public const int DEFAULT_GRID_ROWS = 6;
    public const int DEFAULT_GRID_COLS = 7;

    private float START_MOVE_COAST = -100f;

    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check.
    /// InitializeEvents attaches the grid, player-magic and AI-magic handlers to OnChangeTurn.
    /// </summary>
    public event SimpleEventHandler OnPlayersTurn = (() => { });
    public event SimpleEventHandler OnAITurn = (() => { });
    public event SimpleEventHandler OnPlayersMove = (() => { });
    public event SimpleEventHandler OnAIMove = (() => { });
    public event SimpleEventHandler OnChangeTurn = (() => { });
    public delegate void SimpleEventHandler();
    protected delegate float MoveCostFunction(Cell currentCell, Cell targetCell);

    /// <summary>
    /// Seconds before the win or lose dialog appears, and before the time-over toast hides.
    /// </summary>
    private const float DIALOG_DELAY = 4f;

    public const float TIME_TO_SHOW_SCORE_ANIMATION = 3f;
    public const float SCORE_ANIMATION_DURATION = 4f;

    public const float DELAY_CHANGE_UNIT_WEAPON_AFTER_TIE_FIGHT = 2f;
    public const float DELAY_HIDE_WEAPON = 1.8f;

    /// <summary>
    /// Polling interval ChangeTurnDelayed uses while a unit animation or a spell animation is still
    /// running.
    /// </summary>
    public const float DELAY_CHANGE_TURN_FOR_OPPONENT = 0.3f;
    public const float DELAY_CHANGE_TURN_GO_EMPTY_CELL = 0.3f;
    public const float DELAY_CHANGE_TURN_GO_HOLE_CELL = 0f;
    /// <summary>
    /// The DELAY_CHANGE_TURN_* values are chosen case by case in the move handlers and passed to
    /// DelayChangeTurn.
    /// </summary>
    public const float DELAY_CHANGE_TURN_AFTER_ATTACK_PLAYER = 0f;
    public const float DELAY_CHANGE_TURN_AFTER_ATTACK_AI = 2f;
    public const float DELAY_CHANGE_TURN_AFTER_TIME_OVER = 0f;
    public const float DELAY_CHANGE_TURN_AFTER_ATTACK_AI_AND_HIDE_WEAPON = 5f;
    /// <summary>
    /// Seconds before the press-start reminder sound plays. Shuffling, the first move attempt and
    /// pressing Ready each cancel it.
    /// </summary>
    private const float DELAY_SOUND_NOTIFY_PRESS_START = 7f;
    private const float AI_THINKING_TIME_MAX = 3f;
    private const float AI_THINKING_TIME_MIN = 2.5f;
    private const float AI_THINKING_TIME_IF_NO_STROKE = 1f;
    private const float AI_THINK_TIME_MAGIC = 2.5f;
    /// <summary>
    /// Scales the stored AI rate in InitializePreferences. For example, the default 200 becomes
    /// 180.
    /// </summary>
    protected const float DIFFICULTY_MULTIPLAYER = 0.9f;
    protected const float TIE_DIFFICULTY_MULTIPLAYER = 0.7f;

    protected DialogResultMatch winDialog;

    /// <summary>
    /// Cells of the latest move, from either side. Tie handling, HighlightCell, GetLastStroke and
    /// the move-finished event read them after the move has begun, so they must be set before the
    /// move is resolved.
    /// </summary>
    private Cell _cellToMoveFrom;
    private Cell _cellToMoveTo;

    protected MagicPanel currentMagicPanel;
    protected DraggeblePauseController draggablePauseController;

    [SerializeField]
    protected MagicPanel ironMagicPanel;

    [SerializeField]
    protected MagicPanel papirusMagicPanel;
    [SerializeField]
    private ObjectFitSizeToCamera _scaler;

    private bool _isFireBallallowed;

    protected MagicSupport playerMagic;

    [SerializeField]
    private UISprite _musicButtonForeground;

    [SerializeField]
    private UILabel _musicLabel;

    [SerializeField]
    private NotifyWindow _pressReadyNotify;

    [SerializeField]
    private UISprite _soundButtonForeground;

    [SerializeField]
    private UILabel _soundLabel;

    [SerializeField]
    protected UITexture backgroundImage;

    [SerializeField]
    protected GameObject beforePlayButtonPanel;

    [SerializeField]
    protected float difficulty;

    private ToastNotification _opponentTurnNotification;

    [SerializeField]
    protected Grid grid;

    [SerializeField]
    protected bool hasToShowTiePanel;

    [SerializeField]
    protected bool isGameFinished;

    /// <summary>
    /// Cleared when a move starts and set again when the turn changes. The AI is scheduled, and
    /// spell buttons respond, only while this is true.
    /// </summary>
    [SerializeField]
    protected bool isMoveFinished = true;

    [SerializeField]
    protected bool isPlayersAttack;

    /// <summary>
    /// Set by StartRound. Until then, selections, magic and magic panels are refused, and a timer
    /// end presses Ready automatically.
    /// </summary>
    protected bool isRoundStarted;

    protected bool isTiePanelActive;

    protected bool isTimerWorking;
    /// <summary>
    /// Raised when the turn passes from the player, during a tie, and for 2 seconds after a magic
    /// cell is picked. Lowered when the turn passes from the AI and when a tie weapon is chosen.
    /// </summary>
    protected bool isBlockStroke;

    private ToastNotification locateYourUnitsNotification;

    /// <summary>
    /// The Time.time at which the timer next ticks. Each tick advances it by exactly one second
    /// rather than resetting it from the clock.
    /// </summary>
    protected float nextFlagTime;
    protected string opponentsRace;
    protected string playerRace;

    [SerializeField]
    protected StarGrid starGrid;

    [SerializeField]
    protected GameObject surrenderConfimPanel;

    [SerializeField]
    protected DialogWindow tieDialog;

    [SerializeField]
    protected UIPanel tiePanel;

    [SerializeField]
    protected float tiePanelAlphaChangeSpeed = 1f;

    private ToastNotification timeIsOverNotification;

    /// <summary>
    /// Ticks remaining in the current turn, counting from MAX_TIMER_TICK down to 0.
    /// </summary>
    protected int timerCount;

    [SerializeField]
    protected UISpriteAnimation timerSprite;

    public TimerTween timerTween;

    private ToastNotification _turnNotification;

    /// <summary>
    /// The level data key "magic" can turn this off. The magic panel then stays closed, the
    /// no-internet message is skipped and the AI skips its spell step.
    /// </summary>
    private bool _isNeedToActivateMagic = true;
    protected bool isShowNotifyYourTimeIsOver = true;
    private Vector2 relativeOffsetNotifyPanel = new Vector2();
    /// <summary>
    /// Whose turn it is. It is flipped only in ChangeTurnDelayed, and most handlers branch on it to
    /// tell a player action from an AI action.
    /// </summary>
    private bool _isPlayersTurn = true;

    /// <summary>
    /// Each Vector4 holds column, row, unit class and boss level for one starting slot, as built by
    /// GetListUnitsData.
    /// </summary>
    private List<Vector4> _opponentUnitsPositions = new List<Vector4>();
    private List<Vector4> _playerUnitsPositions = new List<Vector4>();
    protected Norveren.Social.SocialComponent _socialComponent;
    /// <summary>
    /// Set while a delayed weapon-hide animation is pending, so the attack handlers pick the longer
    /// AI delay constant. DelayChangeTurn clears it.
    /// </summary>
    private bool isHidedWeapon;
    private AiMagic _aiMagic;
    private Cell _lastTargetCell;
    /// <summary>
    /// Read only when a move reaches an opponent king. _InitializeStateMoving clears it at the
    /// start of every move.
    /// </summary>
    protected bool hasToSaveKing = true;
    protected Game.UI.Dialog dialogExit;
    protected UserStorageComponent userStorage;
    /// <summary>
    /// False while a purchase awaits confirmation, so further buy clicks on empty spell buttons are
    /// ignored.
    /// </summary>
    private bool _isMagicForBuyClickable = true;
    /// <summary>
    /// HandleGameOver sets this flag or _isPlayerLose, depending on whose king was reached.
    /// </summary>
    private bool _isPlayerWin = false;
    private bool _isPlayerLose = false;
    protected DialogResultMatch loseDialog;
    private SoundManager _soundManeger;

    [SerializeField]
    private GameObject _passButton;
    protected ToastNotification.ScreenPosition toastPosition;
    /// <summary>
    /// Coins won in this match. Kills add DEFAULT_UNIT_COST and _RewardFromChapterData may add
    /// more. The result dialogs animate from 0 to this value and offer the bonus button only when
    /// it is positive.
    /// </summary>
    protected int earnedMoney;
    protected ShopModule shopModule;
    private UILabel killMagicCount;
    private UILabel freezeCount;
    private UILabel teleportCount;
    /// <summary>
    /// The spell button whose child "LoadingAnimation" is shown while a purchase for that spell is
    /// pending.
    /// </summary>
    private GameObject _magicBuyPreloader;
    private MovingPanelController _pauseMovingPanel;
    private BossComponent _bossComponent;
    private MagicSupport _magicAi;
    private InternetServiceComponent _internetService;
    private DetectorGameFinishedComponent _detectGameFinishedComponent;
    private Dictionary<string, object> _bossData;
    private UnitStateComponent _unitStateComponent;
    /// <summary>
    /// Read from the boss data key "onlyBossInstantiate". When true, the boss alone replaces the
    /// opponent army.
    /// </summary>
    private bool _isOnlyBossInstantiate = false;
    private BossTutorialComponent _bossTutorialComponent;
    private AiMove _aiMove;
    private Dictionary<string, object> _leveldata;
    private TowerTutorialComponent _towerTutorialComponent;

    protected override void OnInit()
    {
        base.OnInit();
        // The preloader stays up until _PostInitialize hides it.
        ShowPreloader();
        _PreInitialize();
        // The listener is added before Resize is called, so an event raised during the resize
        // still reaches _OnResize and starts the second setup stage.
        AddListener("on_resize_chessboard", _OnResize);
        _scaler.Resize();
    }

    private void _PreInitialize()
    {
        // Components come first because the timer tween is taken from timerSprite. Preferences
        // then set races and difficulty before the grid is created from level data.
        _InitializeComponents();
        InitializePreferences();
        InitializeGrid();
    }

    private void _OnResize(Norveren.Event.GameEvent someevent)
    {
        _PostInitialize();
    }

    private void _PostInitialize()
    {
        HidePreloader();
        toastPosition = ToastNotification.ScreenPosition.TOP;
        _soundManeger = SoundManager.GetInstanse();
        // Level data is parsed first for three reasons: AI magic needs it, boss data must be known
        // before ArrangeUnits builds the opponent list, and stars need the arranged warriors.
        _ParseDataFromLevels();
        _InitializeMagicAndAI(_leveldata);
        // Each tutorial component is added only on the first run of a boss or tower level on this
        // device. The check itself records that run in PlayerPrefs.
        if (_IsFirstStartBossLevel())
        {
            _InitializeBossTutorialComponent();
        }
        if (_IsFirstStartTutorialLevel())
        {
            _InitializeTowerTutorialComponent();
        }
        InitializeMusicButtons();
        InitializeEvents();
        _InitializeInternetServise();
        ArrangeUnits();
        DistributeStars();
        // Starts the arrangement countdown. If it runs out before Ready, HandleTimerEnd starts the
        // round itself.
        StartTimer();
        Invoke("_SoundNotifyPressStart", DELAY_SOUND_NOTIFY_PRESS_START);
        // Re-reads the grid singleton and puts it in single-player mode after the units are
        // placed.
        _InitializeGrid();
        OnPostInitialize();
    }

    public virtual void OnPostInitialize()
    {
        
    }

    /// <summary>
    /// Returns true once per device. The first call on a level with "tower" data writes the flag,
    /// so later calls return false, and calling it is not free of side effects.
    /// </summary>
    private bool _IsFirstStartTutorialLevel()
    {
        bool val = _IsTowerDataExist() && !PlayerPrefs.HasKey("archieve_tower_levels");
        if (val)
        {
            PlayerPrefs.SetInt("archieve_tower_levels", 1);
            PlayerPrefs.Save();
        }
        return val;
    }

    private bool _IsTowerDataExist()
    {
        return _leveldata.ContainsKey("tower");
    }

    private void _InitializeBossTutorialComponent()
    {
        _bossTutorialComponent = gameObject.AddComponent<BossTutorialComponent>();
    }

    private void _InitializeTowerTutorialComponent()
    {
        _towerTutorialComponent = gameObject.AddComponent<TowerTutorialComponent>();
    }

    /// <summary>
    /// Follows the same once-per-device rule as the tower check, keyed on boss data and a separate
    /// PlayerPrefs flag.
    /// </summary>
    private bool _IsFirstStartBossLevel()
    {
        bool val = _IsBossDataExist() && !PlayerPrefs.HasKey("archieve_boss_levels");
        if(val)
        {
            PlayerPrefs.SetInt("archieve_boss_levels", 1);
            PlayerPrefs.Save();
        }
        return val;
    }

    /// <summary>
    /// The internet check answers through an event. _OnCheckInternetCompleted then decides whether
    /// the shop and magic panels come up.
    /// </summary>
    private void _InitializeInternetServise()
    {
        _internetService = InternetServiceComponent.GetInstance();
        _internetService.AddListener("on_internet_state_completed", _OnCheckInternetCompleted);
        _internetService.CheckInternet();
    }

    private void _InitializeMagicAndAI(Dictionary<string, object> leveldata)
    {
        playerMagic = new MagicSupport(grid)
            {
                isOnline = false,
                isEmulator = true
            };
        // Only on level 5 can player spells destroy a cell's block.
        if (GetLevelNumber() == 5)
        {
            playerMagic.SetStateAllowDestroyBlockOnCell(true);
        }
        playerMagic.OnSpellUse += HandleSpellUse;
        userStorage = UserStorageComponent.GetInstance();
        // The AI gets its own MagicSupport on the same grid. _magicAi is read back from AiMagic so
        // _IsPlayingAnyMagicAnimation can check both sides' animations.
        MagicSupport aiMagicSupport = new MagicSupport(grid);
        _aiMagic = new AiMagic(aiMagicSupport, leveldata);
        _aiMove = new AiMove(_aiMagic);
        // AiMove reports through events: a retry event schedules _ProcessAITurn again, and a
        // no-stroke event ends the AI's turn.
        _aiMove.AddListener("on_delay_repeat_call_event", _OnDelayRepeatCallAIMove);
        _aiMove.AddListener("on_ai_has_no_stroke", _HandlerAiNoHasStroke);
        _magicAi = _aiMagic.GetAiMagicSupport();
    }

    private void _HandlerAiNoHasStroke(Norveren.Event.GameEvent evt)
    {
        _HandlerOpponentHasNotStroke();
    }

    private void _OnDelayRepeatCallAIMove(Norveren.Event.GameEvent evt)
    {
        Invoke("_ProcessAITurn", _GetTimeThinkingAiTurn());
    }

    public MagicSupport GetAiMagicSupport()
    {
        return _magicAi;
    }

    private void _InitializeGrid()
    {
        // Replaces the serialized grid reference with the singleton instance.
        grid = Grid.GetInstance();
        grid.SetGameMode(Grid.GameMode.Single);
        grid.AddListener("on_manual_shuffle", OnManualShuffle);
    }

    private void _InitializeDetectorGameFinishComponent()
    {
        // Created only in StartRound, so no win or loss is detected during arrangement. Each
        // outcome event maps to one win or defeat handler.
        _detectGameFinishedComponent = new DetectorGameFinishedComponent(this);
        _detectGameFinishedComponent.AddListener("on_player_lost_with_death_king", _OnPlayerLostWithDeathKing);
        _detectGameFinishedComponent.AddListener("on_player_lost_with_death_all_units", _OnPlayerDontApplyAnyStroke);
        _detectGameFinishedComponent.AddListener("on_opponent_lost_with_boss", _OnOpponentLostWithDeathAllWarriorUnits);
        _detectGameFinishedComponent.AddListener("on_opponent_king_death", _OnOpponentLostWithDeathKing);
        _detectGameFinishedComponent.AddListener("on_opponent_lost_with_boss_dead", _OnOpponentLostWithBossDead);
    }

    private void _OnCheckInternetCompleted(Norveren.Event.GameEvent evt)
    {
        // One-shot: the listener removes itself first, and nothing else happens when there is no
        // cloud user.
        _internetService.RemoveListener("on_internet_state_completed", _OnCheckInternetCompleted);
        if (userStorage.IsCloudUserExist() == false)
        {
            return;
        }
        // evt.Target carries the online flag as a boxed bool.
        bool isOnline = (bool)evt.Target;
        if (isOnline)
        {
            InitializeShopModule();
            InitializeMagicPanels();
        }
        else
        {
            _ShowMessageNoAvaliableMagic();
        }
    }

    protected virtual void InitializeMusic()
    {
        // The clip named by the level data key "music" is loaded from the Music resources folder
        // and handed to the sound manager.
        Dictionary<string, object> leveldata = _GetLevelData();
        string musicName = leveldata["music"].ToString();
        string path = "Music/" + musicName;
        AudioClip musicFile = (AudioClip)Resources.Load(path);

        _soundManeger = SoundManager.GetInstanse();
        _soundManeger.SetAudioClip(musicFile);
        _soundManeger.StopMusic();
        _soundManeger.ProceedMusic();
    }

    public void OnClickExitToRedactor()
    {
        LoadScene("Redactor");
    }

    private void _InitializeComponents()
    {
        // The scaler must be initialized before OnInit calls Resize on it.
        _scaler.Initialize();
        _pauseMovingPanel = GetComponentInChildren<MovingPanelController>();
        draggablePauseController = GetComponentInChildren<DraggeblePauseController>();
        timerTween = timerSprite.GetComponent<TimerTween>();
        _unitStateComponent = GetComponentInChildren<UnitStateComponent>();
    }

    protected void InitializeShopModule()
    {
        // A new ShopModule with fresh listeners is created on every call. This happens after a
        // successful internet check and again on each storage synchronization.
        var user = userStorage.GetUser();
        ShopMagic shopMagic = new ShopMagic(user);
        shopModule = new ShopModule(userStorage, shopMagic);
        shopModule.AddListener("shop_module_on_real_buy_completed", _OnRealBuyCompleted);
        shopModule.AddListener("shop_module_on_buy", _OnBuyProductCompleted);
        shopModule.AddListener("shop_module_on_unaccept_buy", _HandlerUnAvaliableForBuy);
        shopModule.AddListener("shop_module_on_accept_buy", _OnAcceptBuyProduct);
    }

    protected override void OnStart()
    {
        base.OnStart();
        InitializeMusic();
        _DispatchAnaliticCurrentProgress();
        InitializeMoneyIndicator(scoresIndicator);
        _InitializeToastNotifications();
        // A completed daily task shows a notification for 2.5 seconds. OnDestroy removes this
        // listener.
        Game.World.GetInstance().AddListener("on_daily_task_completed", _OnDailyTaskCompleted);
    }

    private void _OnDailyTaskCompleted(Norveren.Event.GameEvent evnt)
    {
        NotificationDialog.CreateInstance().Show(2.5f);
    }

    private void _InitializeToastNotifications()
    {
        // All four toasts are built once, with localized text and the same offset. Only the
        // arrange-units toast opens now, and StartRound hides it.
        string opponentTurn = Game.World.GetLang(MESSAGE_ENEMY_TURN);
        _opponentTurnNotification = ToastNotification.Create(opponentTurn, relativeOffsetNotifyPanel);
        string playerTurn = Game.World.GetLang(MESSAGE_YOUR_TURN);
        _turnNotification = ToastNotification.Create(playerTurn, relativeOffsetNotifyPanel);
        string locate = Game.World.GetLang(MESSAGE_ARRANGE_YOUR_UNIT);
        locateYourUnitsNotification = ToastNotification.Create(locate, relativeOffsetNotifyPanel);
        string timeOver = Game.World.GetLang(MESSAGE_TIME_OVER);
        timeIsOverNotification = ToastNotification.Create(timeOver, relativeOffsetNotifyPanel);
        locateYourUnitsNotification.Open(toastPosition);
    }

    private void _OnRealBuyCompleted(Norveren.Event.GameEvent evt)
    {
        // Real-money purchases refresh the coin indicator from storage before the event is
        // forwarded.
        Norveren.Event.GameEvent newEvent = new Norveren.Event.GameEvent(userStorage.GetMoneyCount());
        scoresIndicator.OnUpdateMoney(newEvent);
        Dispatch(EVENT_ON_REAL_PURCHASE_SUCCESS, evt);
    }

    private bool _IsDestroy()
    {
        // Unity's overloaded equality makes this true once the component is destroyed, so late
        // shop callbacks can return early.
        return this == null;
    }

    private void _OnBuyProductCompleted(Norveren.Event.GameEvent evt)
    {
        if(_IsDestroy())
        {
            Debug.LogWarning("SinglePlayerController::_OnBuyProductCompleted[object destroyed but you are try to access it");
            return;
        }
        // Cancels the 10-second purchase timeout, re-enables buying and rebuilds the spell panels,
        // so counts replace the "+" labels.
        CancelInvoke("_HandlerTimeOutForSuccessBuy");
        Norveren.Event.GameEvent newEvent = new Norveren.Event.GameEvent(userStorage.GetMoneyCount());
        scoresIndicator.OnUpdateMoney(newEvent);
        _ToogleMagicBuyPreloader(false);
        _isMagicForBuyClickable = true;
        InitializeMagicPanels();
        Dispatch(EVENT_ON_PURCHASE_SUCCESS, evt);
    }

    private void _ToogleMagicBuyPreloader(bool state)
    {
        Transform preloader = _FindMagicLoadingAnimation();
        if (!_IsMagicBuyPreloaderExist(preloader))
        {
            return;
        }
        preloader.gameObject.SetActive(state);
    }

    private Transform _FindMagicLoadingAnimation()
    {
        return _magicBuyPreloader.transform.Find("LoadingAnimation");
    }

    private bool _IsMagicBuyPreloaderExist(Transform preloader)
    {
        return preloader.gameObject != null;
    }

    private void _HandlerUnAvaliableForBuy(Norveren.Event.GameEvent evnt)
    {
        _ToogleMagicBuyPreloader(false);
        _isMagicForBuyClickable = true;
        CancelInvoke("_HandlerTimeOutForSuccessBuy");
    }

    private void _OnAcceptBuyProduct(Norveren.Event.GameEvent evnt)
    {
        // The purchase was accepted: more buy clicks are blocked and a timeout is armed.
        // Completion or refusal cancels the timeout; if the timeout fires first, it resets the
        // buttons.
        _isMagicForBuyClickable = false;
        _ToogleMagicBuyPreloader(true);
        Invoke("_HandlerTimeOutForSuccessBuy", MOVE_COST_STEP_THREE);
    }

    private void _HandlerTimeOutForSuccessBuy()
    {
        // Reached only if no completion or refusal arrives within 10 seconds. It resets the same
        // state a refusal does.
        ShowError("Sorry, you can't buy magic without internet");
        _HandlerUnAvaliableForBuy(new Norveren.Event.GameEvent());
    }

    private void _DispatchAnaliticCurrentProgress()
    {
        // Builds the analytics name from race and level, with the race lowercased and its first
        // letter capitalised. For level 3 and race name "ABC", the name is "PlayLevelAbc3".
        string number = PlayerPrefs.GetInt("levelNumber").ToString();
        string stringRace = System.Convert.ToString(Game.World.GetPlayerRace()).ToLower();
        string race = char.ToUpper(stringRace[0]) + stringRace.Substring(1);
        string name = "PlayLevel" + race + number;
        Dispatch(EVENT_ON_PLAY_CAMPAIGN_LEVEL, new Norveren.Event.GameEvent(name));
    }

    private void OnManualShuffle(Norveren.Event.GameEvent evt)
    {
        // A manual shuffle counts as player activity, so the press-start reminder sound is
        // dropped.
        CancelInvoke("_SoundNotifyPressStart");
    }

    void Update()
    {
        // Pressing the 3 key writes level 3 into the iron-chapter maximum-level statistic.
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            userStorage.UpdateMaximumLevelStatistic(true, 3);
        }
        // Once the game is finished, the timer stops and the component disables itself. That ends
        // further Update calls, and with them any AI scheduling.
        if (isGameFinished)
        {
            StopTimer();
            enabled = false;
            return;
        }
        // Each frame, AI scheduling runs before the timer tick.
        ProcessAI();
        _UpdateTimer();
    }

    protected void HideTurnNotification()
    {
        _turnNotification.Hide();
        _opponentTurnNotification.Hide();
    }

    protected virtual void InitializeGrid()
    {
        Dictionary<string, object> leveldata = _GetLevelData();

        // Level data must supply "rows" and "columns". A zero or negative value in either falls
        // back to a 6 by 7 board.
        int rows = System.Convert.ToInt32(leveldata["rows"]);
        int columns = System.Convert.ToInt32(leveldata["columns"]);

        if (rows > 0 && columns > 0)
        {
            grid.CreateNewGrid(rows, columns);
        }
        else
        {
            grid.CreateNewGrid(DEFAULT_GRID_ROWS, DEFAULT_GRID_COLS);
        }
    }

    private Dictionary<string, object> _GetLevelData()
    {
        // Level JSON has the shape levels, then level number string, then level_data. This returns
        // the innermost object.
        Dictionary<string, object> info = _GetLevelInfo();
        return (Dictionary<string, object>)info["level_data"];
    }

    private Dictionary<string, object> _GetLevelInfo()
    {
        // The whole chapter file is loaded and parsed again on every call.
        string data = GetChapterInfoString();
        string levelNumber = GetLevelNumber().ToString();
        var dataDeserialized = (Dictionary<string, object>)Json.Deserialize(data);
        Dictionary<string, object> dataLevelsInfo = (Dictionary<string, object>)dataDeserialized["levels"];
        return (Dictionary<string, object>)dataLevelsInfo[levelNumber];
    }
    public virtual int GetLevelNumber()
    {
        return PlayerPrefs.GetInt("levelNumber");
    }

    protected virtual void _ParseDataFromLevels()
    {
        // Magic, boss and blocked-cell data are read now. The tower is placed later through a
        // string-named Invoke.
        string data = GetChapterInfoString();
        int levelNumber = GetLevelNumber();
        _leveldata = _GetLevelData(data, levelNumber);
        _ParseMagicDataFromLevel(_leveldata);
        _ParseBossDataFromLevel(_leveldata);
        _ParseBlockedCellDataFromLevel(_leveldata);
        // Runs one second later, after the rest of _PostInitialize has finished, including unit
        // arrangement.
        Invoke("_ParseTowerDataFromLevel", 1f);
    }

    private void _ParseBlockedCellDataFromLevel(Dictionary<string, object> leveldata)
    {
        if (leveldata.ContainsKey("blocked_cells") == false)
        {
            return;
        }
        // Each entry has "c" and "r" keys. _ParseBlockedCellData drops entries whose cell is
        // missing or occupied.
        var blockedCells = (List<object>)leveldata["blocked_cells"];
        var validBlockedCells = _FormListBlockedCellData(blockedCells);
        grid.InitBlockedCells(validBlockedCells);
    }

    private void _ParseBossDataFromLevel(Dictionary<string, object> leveldata)
    {
        if (leveldata.ContainsKey("boss"))
        {
            // A non-null _bossData is what marks the level as a boss level for every later check.
            _bossData = (Dictionary<string, object>)leveldata["boss"];
        }
    }

    private void _ParseMagicDataFromLevel(Dictionary<string, object> leveldata)
    {
        if (leveldata.ContainsKey("magic"))
        {
            // When the key is absent, magic stays enabled.
            _isNeedToActivateMagic = System.Convert.ToBoolean(leveldata["magic"]);
        }
    }

    private void _ParseTowerDataFromLevel()
    {
        // Needs "tower" present with "isEnabled" true. "name", "row" and "column" then choose the
        // prefab and the cell, with the column used as x.
        if (_leveldata.ContainsKey("tower") == false)
        {
            return;
        }
        var towerData = (Dictionary<string, object>)_leveldata["tower"];
        bool isTowerAllowed = System.Convert.ToBoolean(towerData["isEnabled"]);
        if(isTowerAllowed == false)
        {
            return;
        }
        string towerPrefabName = (string)towerData["name"];
        int row = System.Convert.ToInt32(towerData["row"]);
        int column = System.Convert.ToInt32(towerData["column"]);
        Vector2 towerCord = new Vector2(column, row);
        TowersFactory fabric = new TowersFactory();
        // A throwaway MagicSupport plays the teleport animation on the tower cell before the tower
        // is instantiated.
        new MagicSupport(grid).PlayTeleportAnimation(grid.GetCellByCoordinates(towerCord), true);
        Game.Gameplay.Towers.TowerComponent tower = grid.InstantiateTower(fabric, towerCord, towerPrefabName);
        
    }

    /// <summary>
    /// The same lookup as the parameterless _GetLevelData, but from an already-loaded chapter
    /// string and an explicit level number.
    /// </summary>
    private Dictionary<string, object> _GetLevelData(string chapterInfoString, int levelNumber)
    {
        var dataDeserialized = (Dictionary<string, object>)Json.Deserialize(chapterInfoString);
        Dictionary<string, object> dataLevelsInfo = (Dictionary<string, object>)dataDeserialized["levels"];
        Dictionary<string, object> levelInfo = (Dictionary<string, object>)dataLevelsInfo[levelNumber.ToString()];
        var level_data = (Dictionary<string, object>)levelInfo["level_data"];
        return level_data;
    }

    private List<Vector2> _FormListBlockedCellData(List<object> listBlockedCells)
    {
        List<Vector2> result = new List<Vector2>();
        foreach (var item in listBlockedCells)
        {
            _ParseBlockedCellData(item, ref result);
        }
        return result;
    }

    /// <summary>
    /// Null entries are skipped. A coordinate is kept only if the grid has that cell and no unit
    /// stands on it; for example, {c:3, r:2} becomes (3, 2) when cell (3, 2) is empty.
    /// </summary>
    private void _ParseBlockedCellData(object blockedCell,ref List<Vector2> blockedCellsList)
    {
        if (blockedCell == null)
        {
            return;
        }
        var parsedBlockedCell = (Dictionary<string, object>)blockedCell;
        Vector2 cord;
        cord.x = System.Convert.ToInt32(parsedBlockedCell["c"]);
        cord.y = System.Convert.ToInt32(parsedBlockedCell["r"]);
        bool isValidToBlocked = grid.GetCellByCoordinates(cord) != null &&
            grid.GetCellByCoordinates(cord).HasUnit() == false;
        if (isValidToBlocked)
        {
            blockedCellsList.Add(cord);
        }
    }

    private bool _IsShopModuleInstance()
    {
        // Uses the grid's existence check on shopModule. It stays false until the internet check
        // or a storage sync creates the module.
        return grid.IsExistObject(shopModule);
    }

    private void _ShowMessageNoAvaliableMagic()
    {
        // No message is shown on levels where magic is turned off.
        if(_isNeedToActivateMagic == false)
        {
            return;
        }
        string textMessage = Game.World.GetLang("Sorry, magic works only with internet");
        ShowError(textMessage);
    }

    private void _AttackBoss(bool isNeedToEnableDamageAnimationEffect = false)
    {
        if(isGameFinished)
        {
            return;
        }
        Debug.Log("SinglePlayerController::_AttackBoss");
        // Each hit deals a fixed 5 damage, and no damage is dealt once the game has finished.
        _bossComponent.SetDamage(isNeedToEnableDamageAnimationEffect, 5);
    }

    private void _AddHealthBoss(bool isNeedToEnableDamageAnimationEffect = false)
    {
        if(isGameFinished)
        {
            return;
        }
        Debug.Log("SinglePlayerController::_AddHealthBoss");
        _bossComponent.AddHealth();
    }

    private void _PickUpItem(Cell cell)
    {
        Debug.Log("SinglePlayerController::_PickUpItem");
        cell.DisableItem();
    }

    private void _OnAttackBossByMagic(Norveren.Event.GameEvent evnt)
    {
        Debug.Log("SinglePlayerController::_OnAttackBossByMagic");
        _AttackBoss();
    }

    private void _OnPickUpItem(Norveren.Event.GameEvent evnt)
    {
        // The event data packs the move as (fromX, fromY, toX, toY). The item is removed from the
        // target cell, and the mover's side then decides its effect.
        Vector4 data = (Vector4)evnt.Target;
        Vector2 actionFromCord = new Vector2(data.x, data.y);
        Vector2 actionToCord = new Vector2(data.z, data.w);
        Cell actionFromCell = grid.GetCellByCoordinates(actionFromCord);
        Cell actionToCell = grid.GetCellByCoordinates(actionToCord);
        _PickUpItem(actionToCell);
        _HandlerPickUpItem(actionFromCell);
    }

    private void _HandlerPickUpItem(Cell actionFromCell)
    {
        // An allied mover damages the boss, with its animation. An opponent mover heals the boss
        // instead.
        if (actionFromCell.unit.IsAllied())
        {
            _AttackBoss(true);
            return;
        }
        _AddHealthBoss();
    }

    protected virtual void InitializeMagicPanels()
    {
        // Does nothing until the shop module exists, the round has started and magic is enabled.
        // StartRound, storage sync and purchases all call it again.
        if(_IsAllowInitializeMagicPanels() == false)
        {
            return;
        }
        string race = _GetPlayerRaceFromPrefs();
        // Race "0" gets the fireball panel and "1" the lightning panel. Any other value leaves
        // currentMagicPanel as it was.
        if (race == "0")
        {
            _InitializeMagicPanelForIron();
        }
        if (race == "1")
        {
            _InitializeMagicPanelForPapirus();
        }
        // Stock counts are loaded into playerMagic before the panel refresh reads the available
        // magic.
        _UpdateMagicAmount();
        MagicResetHandler();
    }

    private string _GetPlayerRaceFromPrefs()
    {
        // Defaults to "0" when no race is saved.
        string race = PlayerPrefs.GetString("playersRace", "0");
        return race;
    }

    private void _InitializeMagicPanelForPapirus()
    {
        ironMagicPanel.gameObject.SetActive(false);
        papirusMagicPanel.gameObject.SetActive(true);
        _InitialMagicCountsLabels(papirusMagicPanel.gameObject, "TestButton_Lightning", "LightningCount", "magic_flash");
        currentMagicPanel = papirusMagicPanel;
    }

    private void _InitializeMagicPanelForIron()
    {
        ironMagicPanel.gameObject.SetActive(true);
        papirusMagicPanel.gameObject.SetActive(false);
        _InitialMagicCountsLabels(ironMagicPanel.gameObject, "TestButton_Fireball", "FireBallCount", "magic_fireball");
        currentMagicPanel = ironMagicPanel;
    }

    private bool _IsAllowInitializeMagicPanels()
    {
        if(_IsShopModuleInstance() == false)
        {
            return false;
        }
        if (isRoundStarted == false)
        {
            return false;
        }
        if (_isNeedToActivateMagic == false)
        {
            return false;
        }
        return true;
    }

    private void _InitialMagicCountsLabels(GameObject magicPanel, string raceKillMagic, string raceKillMagicChild, string getKillMagic)
    {
        // Button and label child names are fixed. Only the kill-spell button differs by race.
        killMagicCount = magicPanel.transform.FindChild(raceKillMagic).FindChild(raceKillMagicChild).GetComponent<UILabel>();
        freezeCount = magicPanel.transform.FindChild("TestButton_Freeze").FindChild("FreezeCount").GetComponent<UILabel>();
        teleportCount = magicPanel.transform.FindChild("TestButton_Teleport").FindChild("TeleportCount").GetComponent<UILabel>();
        int killMagic = userStorage.GetProductCount(getKillMagic);
        killMagicCount.text = System.Convert.ToString(killMagic);
        // An empty stock shows "+", and the OnClick spell handlers then treat that button as a buy
        // action.
        if (_HasObjectInStorage(getKillMagic) == false)
        {
            killMagicCount.text = "+";
        }
        int frozeMagic = userStorage.GetProductCount("magic_freeze");
        freezeCount.text = System.Convert.ToString(frozeMagic);
        if (_HasObjectInStorage("magic_freeze") == false)
        {
            freezeCount.text = "+";
        }
        int magicTeleport = userStorage.GetProductCount("magic_teleport");
        teleportCount.text = System.Convert.ToString(magicTeleport);
        if (_HasObjectInStorage("magic_teleport") == false)
        {
            teleportCount.text = "+";
        }
    }

    private void _UpdateMagicAmount()
    {
        // All four spells are loaded whatever the race, even though each panel exposes only one
        // kill spell.
        playerMagic.SetMagic(MagicEffect.Fireball, userStorage.GetProductCount("magic_fireball"));
        playerMagic.SetMagic(MagicEffect.Lightning, userStorage.GetProductCount("magic_flash"));
        playerMagic.SetMagic(MagicEffect.Freeze, userStorage.GetProductCount("magic_freeze"));
        playerMagic.SetMagic(MagicEffect.Teleport, userStorage.GetProductCount("magic_teleport"));
        
    }

    /// <summary>
    /// An opponent unit killed by a player spell pays the kill reward, while allied losses pay
    /// nothing. Highlights of the last move are cleared when a target cell is recorded.
    /// </summary>
    public void HandleMagicKillesUnit(Unit unit)
    {
        Debug.Log("HandleMagicKillesUnit");
        if (unit.IsAllied())
        {
            return;
        }
        OnPlayerKilledUnit(unit);
        if (!grid.IsExistObject(_cellToMoveTo))
        {
            return;
        }
        _cellToMoveFrom.SetHighlight(false);
        _cellToMoveTo.SetHighlight(false);
    }

    private void ProcessAI()
    {
        // isMoveFinished is cleared at once, so later frames do not schedule the AI again while
        // this Invoke is pending.
        if (IsTimeForAIMove())
        {
            Invoke("_ProcessAIMagic", _GetTimeThinkingAiMagic());
            isMoveFinished = false;
        }
    }

    private float _GetTimeThinkingAiTurn()
    {
        // Fixed one-second gap between the AI's spell step and its move.
        return 1f;
    }

    private bool _IsPlayingAnyMagicAnimation()
    {
        return playerMagic.IsPalyingAnimation() || _magicAi.IsPalyingAnimation();
    }

    private float _GetTimeThinkingAiMagic()
    {
        // Returns a short 0.5-second wait when no spell animation plays and either no unit state
        // is active or the AI has no warriors. Otherwise it returns 2.5 seconds.
        if(_unitStateComponent.IsActiveState() == false && _IsPlayingAnyMagicAnimation() == false)
        {
            return 0.5f;
        }
        if(_IsMovableOpponentUnitExist() == false && _IsPlayingAnyMagicAnimation() == false)
        {
            return 0.5f;
        }
        return AI_THINK_TIME_MAGIC;
    }

    private void ProcessTiePanelActivity()
    {
        // Fades the tie panel in at tiePanelAlphaChangeSpeed per second, clamps alpha to 1 and
        // then stops.
        if (hasToShowTiePanel)
        {
            if (tiePanel.alpha < 1)
            {
                tiePanel.alpha += tiePanelAlphaChangeSpeed * Time.deltaTime;
            }
            if (tiePanel.alpha > 1)
            {
                tiePanel.alpha = 1;
                hasToShowTiePanel = false;
            }
        }
    }

    private void ShowTiePanel()
    {
        SoundFight soundFight = new SoundFight(new TurnAnimation(), grid);
        soundFight.PlaySoundDoubleTie();
        // While isTiePanelActive is set, a timer end answers the tie and the pass button is
        // refused.
        isTiePanelActive = true;
        tieDialog.ShowDialogWithScaling();
        _turnNotification.Hide();
        _opponentTurnNotification.Hide();
        SoundManager.GetInstanse().ProceedMusic();
    }

    private void HideTiePanel()
    {
        isTiePanelActive = false;
        grid.HideFrozenFightAnimation();
        tieDialog.HideDialogWithScaling();
    }

    private void ArrangeUnits()
    {
        // Opponent slots use rows 1 to 2 and player slots the last two rows. With 6 rows the
        // player gets rows 5 and 6, 14 slots each on a 7-column board.
        int rows = grid.GetRowsAmount();
        _opponentUnitsPositions = GetListUnitsData(START_ROW_OPPONENT, END_ROW_OPPONENT, grid.GetColumnsAmount(), true);
        _playerUnitsPositions = GetListUnitsData(rows - 1, rows, grid.GetColumnsAmount(), false);
        grid.ArrangePlayerUnits(playerRace, _playerUnitsPositions);
        grid.ArrangeOpponentUnitsForSingle(opponentsRace, _opponentUnitsPositions);
    }

    public virtual void DistributeStars()
    {
        // Stars go to a shuffled pick of AI warrior cells, and the stored count of stars collected
        // is reset to 0.
        List<Cell> opponentWarriors = _aiMagic.GetAiWarriorsCells();
        ExtentionMethods.Shuffle(opponentWarriors);
        int countStarredUnits = _GetCountStarredUnits(opponentWarriors);
        _MakeUnitsStarred(countStarredUnits, opponentWarriors);
        PlayerPrefs.SetInt("currentStarsAmount", 0);
    }

    private void _MakeUnitsStarred(int countStarredUnits,List<Cell> opponentWarriors)
    {
        if(_IsListEmpty(opponentWarriors))
        {
            return;
        }
        // A cell without a unit is skipped but still uses up one of the picks.
        for (int i = 0; i <= countStarredUnits && i < opponentWarriors.Count; i++)
        {
            if(opponentWarriors[i].HasUnit() == false)
            {
                continue;
            }
            opponentWarriors[i].unit.MakeUnitStarred(starGrid);
        }
    }

    private void _MakeUnitsUnStarred()
    {
        // Removes the stars from every AI warrior cell before the opponents are rearranged.
        List<Cell> starredUnits = _aiMagic.GetAiWarriorsCells();
        if(_IsListEmpty(starredUnits))
        {
            return;
        }
        foreach (var cell in starredUnits)
        {
            cell.unit.MakeUnitUnStarred();
        }
    }

    /// <summary>
    /// The clamp is 2, but _MakeUnitsStarred loops to it inclusive, so up to 3 units get stars,
    /// one for each of StarGrid's MAX_STARS_COUNT slots.
    /// </summary>
    private static int _GetCountStarredUnits(List<Cell> opponentWarriors)
    {
        int countStarredUnits = opponentWarriors.Count;
        countStarredUnits = Mathf.Clamp(countStarredUnits, 0, UP_CLAMP_VALUE_FOR_STAR_COUNT);
        return countStarredUnits;
    }

    private void _UpdateTimer()
    {
        // Ticks at most once per frame, when Time.time reaches nextFlagTime.
        if (!isTimerWorking)
        {
            return;
        }
        if (!IsOneTimerCyclePassed())
        {
            return;
        }
        timerCount--;
        nextFlagTime++;
        // Ticks count down from 29. At 5 the countdown tween opens; at 0 it closes and
        // HandleTimerEnd runs; on other ticks the sprite frame shows the remaining count.
        if (IsTimeToShow())
        {
            timerTween.Open();
        }
        if (IsFinishTime() )
        {
            timerTween.Close();
            HandleTimerEnd();
        }
        else
        {
            HandleTimerPeriodEnd();
        }
    }

    protected bool IsFinishTime()
    {
        return timerCount == 0;
    }

    protected bool IsTimeToShow()
    {
        return timerCount == 5;
    }

    protected bool IsOneTimerCyclePassed()
    {
        return Time.time >= nextFlagTime;
    }

    protected virtual void InitializePreferences()

    {
        // Manual shuffle is allowed only until StartRound forbids it.
        grid.AllowManualShuffle();
        playerRace = PlayerPrefs.GetString("playersRace");
        opponentsRace = PlayerPrefs.GetString("opponentsRace");
        // The opponent race string must parse as an integer that matches a Game.World.Race value.
        int race = System.Convert.ToInt32(opponentsRace);
        Game.World.SetOpponentRace((Game.World.Race)race);
        // A missing AIdifficulty defaults to 200 and is then scaled by 0.9.
        difficulty = (PlayerPrefs.GetInt("AIdifficulty", 200) * DIFFICULTY_MULTIPLAYER);
        SetBackground();
    }

    public virtual void SetBackground()
    {
        // The saved background name picks a texture from the BackGroundTextures resources folder.
        string backgroundImageName = PlayerPrefs.GetString("backgroungImageName");
        string resolution = PlayerPrefs.GetString("screenResolution");
        string path = string.Empty;
        path = "BackGroundTextures/" + backgroundImageName;
        backgroundImage.mainTexture = (Texture)Resources.Load(path);
    }

    private void InitializeEvents()
    {
        // Most listeners here last for the scene's lifetime. Only the move and selection requests
        // are removed and re-added on each player turn.
        userStorage.AddListener("on_synchronize_storage", _OnSynchronizeStorage);
        AddListener(EVENT_ON_PICKUP_ITEM_BY_MOVE, _OnPickUpItem);
        grid.AddListener("on_move_request", HandleMoveRequest);
        grid.AddListener("on_selection_request", HandleSelectionRequest);
        grid.AddListener("on_magic_selection_request", HandleMagicSelectionRequest);
        grid.AddListener("on_instantiate_boss", _OnInstantiateBoss);
        if (_isNeedToActivateMagic)
        {
            // The reset handler is attached only when the level allows magic.
            playerMagic.OnMagicReset += MagicResetHandler;

        }
        // The order of these lines is the order in which OnChangeTurn handlers run: grid, player
        // magic, then AI magic.
        OnChangeTurn += grid.OnChangeTurn;
        OnChangeTurn += playerMagic.OnChangeTurn;
        OnChangeTurn += _magicAi.OnChangeTurn;
        grid.AddListener("on_before_start_move", HandleBeforeStartMoveAttempt);
        playerMagic.MagicKillsUnitEvent += HandleMagicKillesUnit;
        // A teleport that lands on an item goes through the same pickup handler as an ordinary
        // move.
        playerMagic.AddListener(EVENT_ON_PICKUP_ITEM_BY_TELEPORT, _OnPickUpItem);
        playerMagic.AddListener(EVENT_ON_ATTACK_BOSS_BY_MAGIC, _OnAttackBossByMagic);
        // The event name contains a space and must match the dispatcher's name exactly.
        starGrid.AddListener("on_add_star_to star_grid", _OnCollectStar);
        AddListener("on_destroy_unit", _OnDestroyOpponentUnit);
        AddListener("on_teleport_unit_to_empty_cell", _OnTeleportUnit);
    }

    private void _OnTeleportUnit(Norveren.Event.GameEvent evnt)
    {
        // Target is [from, to]. The shadow marking follows the teleported unit.
        List<Cell> moveCells = (List<Cell>)evnt.Target;
        Cell moveFrom = moveCells[0];
        Cell moveTo = moveCells[1];
        grid.DisableShadowCell(moveFrom);
        grid.EnableShadowCell(moveTo);
    }

    private void _OnCollectStar(Norveren.Event.GameEvent evt)
    {
        Debug.Log("ON COLLECT STAR");
        // Each collected star counts as 1 toward daily progress.
        Game.World.GetInstance().Dispatch("on_update_daily_progress", new Norveren.Event.GameEvent(1));
    }

    private void _OnInstantiateBoss(Norveren.Event.GameEvent evt)
    {
        _bossComponent = (BossComponent)evt.Target;
        // _bossData must be parsed before the boss is created, because Initialize receives it.
        _bossComponent.Initialize(_bossData);
    }

    private void _OnSynchronizeStorage(Norveren.Event.GameEvent evt)
    {
        InitializeShopModule();
        InitializeMagicPanels();
    }

    private void _OnDestroyOpponentUnit(Norveren.Event.GameEvent evt)
    {
        Unit destroyAttackUnit = (Unit)evt.Target;
        Vector3 unitPosition = destroyAttackUnit.cell.gameObject.transform.position;
        // Coins appear above the destroyed unit's cell 2 seconds later, via the coroutine below.
        StartCoroutine(_InstantiateCoins(unitPosition));
    }

    private IEnumerator _InstantiateCoins(Vector3 _unitPosition)
    {
        yield return new WaitForSeconds(2f);
        var resourceCoins = (GameObject)Resources.Load("Prefabs/CoinsPrefab");
        var _coinsPrefab = (GameObject)GameObject.Instantiate(resourceCoins);
        _coinsPrefab.transform.parent = grid.gameObject.transform.parent;
        // The offset places the coins 0.11 higher on y and 0.14 lower on z than the unit's cell.
        _coinsPrefab.transform.position = new Vector3(_unitPosition.x, _unitPosition.y + COINS_ANIMATION_OFFSET_Y, _unitPosition.z - COINS_ANIMATION_OFFSET_Z);
    }

    float COINS_ANIMATION_OFFSET_Y = 0.11f;
    float COINS_ANIMATION_OFFSET_Z = 0.14f;

    private void HandleBeforeStartMoveAttempt(Norveren.Event.GameEvent evt)
    {
        // The first move attempt dismisses the press-start reminder and runs the ready
        // notification.
        CancelInvoke("_SoundNotifyPressStart");
        _pressReadyNotify.DoNotify();
    }

    public void InitializeMusicButtons()
    {
        // Labels follow the volumes: a value above 0.3 counts as on.
        if (SoundManager.GetInstanse().GetSoundsVolume() > 0.3f)
        {
            _soundLabel.text = "Sound on";
            _soundButtonForeground.spriteName = "button_foreground_soundOn";
        }
        else
        {
            _soundLabel.text = "Sound off";
            _soundButtonForeground.spriteName = "button_foreground_soundOff";
        }

        if (SoundManager.GetInstanse().GetMusicVolume() > 0.3f)
        {
            _musicLabel.text = "Music on";
            _musicButtonForeground.spriteName = "button_foreground_musicOn";
        }
        else
        {
            _musicLabel.text = "Music off";
            _musicButtonForeground.spriteName = "button_foreground_musicOff";
        }
    }

    protected void DelayChangeTurn(float delay)
    {
        // Either way, the timer stops and ChangeTurnDelayed hands the turn over. Handing over from
        // the player blocks strokes; handing over from the AI unblocks them.
        isHidedWeapon = false;
        StopTimer();
        if (_isPlayersTurn)
        {
            isBlockStroke = true;
            ChangeTurnDelayed();
        }
        else
        {
            _DelayChangeOpponentTurn();
        }
    }

    private void _DelayChangeOpponentTurn()
    {
        isBlockStroke = false;
        isHidedWeapon = false;
        StopTimer();
        ChangeTurnDelayed();
    }

    protected void ChangeTurnDelayed()
    {
        if (isGameFinished)
        {
            return;
        }

        // Waits in 0.3-second steps until unit animations and both sides' spell animations end, so
        // the turn never flips mid-animation.
        if (_unitStateComponent.IsActiveState()|| _IsPlayingAnyMagicAnimation())
        {
            Invoke("ChangeTurnDelayed", DELAY_CHANGE_TURN_FOR_OPPONENT);
            return;
        }
        List<Cell> _cellsList = new List<Cell>();
        _cellsList.Add(_cellToMoveFrom);
        _cellsList.Add(_cellToMoveTo);
        // Listeners receive the cells of the move that just finished before the turn flips.
        Dispatch(EVENT_ON_MOVE_FINISHED, new Norveren.Event.GameEvent(_cellsList));
        OnChangeTurn();
        ResetTimer();
        StartTimer();
        // isMoveFinished true together with _isPlayersTurn false is what lets Update schedule the
        // next AI turn.
        isMoveFinished = true;
        _isPlayersTurn = !_isPlayersTurn;
        if (_isPlayersTurn)
        {
            _OnPlayerTurn();
            grid.ShadowStrockedUnits(true);
        }
        else
        {
            _OnOpponentTurn();
            grid.ShadowStrockedUnits(false);
        }
    }

    public bool IsPlayerTurn()
    {
	    return _isPlayersTurn;
    }

    public List<Cell> GetLastStroke()
    {
        // Either cell may be null before the first move.
        return new List<Cell> { _cellToMoveFrom, _cellToMoveTo };
    }

    private void _OnPlayerTurn()
    {
        // Re-adds the listeners that HandleMoveRequest removed when the player moved, allowing one
        // move per turn.
        grid.AddListener("on_move_request", HandleMoveRequest);
        grid.AddListener("on_selection_request", HandleSelectionRequest);
        OnPlayersTurn();
        _EnableOrDisablePassButton(true);
        // The opponent's last destination is highlighted after 0.4 seconds.
        Invoke("HighlightCell", 0.4f);
        _turnNotification.Open(toastPosition);
        _opponentTurnNotification.Hide();
    }

    private void _OnOpponentTurn()
    {
        _EnableOrDisablePassButton(false);
        _turnNotification.Hide();
        _opponentTurnNotification.Open(toastPosition);
        Dispatch(EVENT_ON_CHANGE_TURN, new Norveren.Event.GameEvent());
        OnAITurn();
    }

    void HighlightCell() {
        // Highlights only when the last move ended on a non-allied unit, which is the AI's piece
        // after its move.
        if (!_IsExistObject(_cellToMoveTo))
        {
            return;
        }
        if (!_cellToMoveTo.HasUnit()) {
            return;
        }
        if (_cellToMoveTo.unit.IsAllied()) {
            return;
        }
        _cellToMoveTo.SetHighlight(true);
	}

    private void _OnOpponentLostWithDeathKing(Norveren.Event.GameEvent evt)
    {
        // The player's king plays its attack animation. The opponent-king loss also pays 100 coins
        // without animation and ends the game before the win flow runs.
        grid.GetPlayersKingCell().unit.PlayKingAttackAnimation();
        _HandleOpponentKingLose();
        HandlePlayersWin();
    }

    private void _OnOpponentLostWithBossDead(Norveren.Event.GameEvent evt)
    {
        grid.GetPlayersKingCell().unit.PlayKingAttackAnimation();
        HandlePlayersWin();
    }

    private void _OnPlayerLostWithDeathKing(Norveren.Event.GameEvent evt)
    {
        Cell opponentKing = grid.GetOpponentsKingCell();
        // The opponent king may be missing, for example on a boss-only level, where the boss
        // replaces the whole army.
        if(grid.IsExistObject(opponentKing))
        {
            opponentKing.unit.PlayKingAttackAnimation();
        }
        HandlePlayersDefeat();
        _SetGameFinishedAndBlockStroke(true);
    }

    private void _OnPlayerDontApplyAnyStroke(Norveren.Event.GameEvent evt)
    {
        // Losing every unit is handled like a king loss. The game is marked finished before the
        // defeat flow runs.
        _SetGameFinishedAndBlockStroke(true);
        HandlePlayersDefeat();
        Cell opponentKing = grid.GetOpponentsKingCell();
        if (!grid.IsExistObject(opponentKing))
        {
            return;
        }
        opponentKing.unit.PlayKingAttackAnimation();
    }

    private void _OnOpponentLostWithDeathAllWarriorUnits(Norveren.Event.GameEvent evt)
    {
        grid.GetPlayersKingCell().unit.PlayKingAttackAnimation();
        _HandleOpponentKingLose();
        HandlePlayersWin();
    }

    private void _HandleOpponentKingLose()
    {
        _AddMoneyForKilledUnit(false);
        _EnableOrDisablePassButton(false);
        _SetGameFinishedAndBlockStroke(true);
    }

    private void _AddMoneyForKilledUnit(bool isShowAnimation = false)
    {
        // Called with the default false from _HandleOpponentKingLose, so the king kill pays
        // DEFAULT_UNIT_COST without the score animation.
        earnedMoney += DEFAULT_UNIT_COST;
        userStorage.AddMoney(DEFAULT_UNIT_COST);
        if (isShowAnimation)
        {
            scoresIndicator.ShowScoresAnimated(
            userStorage.GetMoneyCount() - DEFAULT_UNIT_COST,
            userStorage.GetMoneyCount(),
            TIME_TO_SHOW_SCORE_ANIMATION);

        }
    }

    private void _SetGameFinishedAndBlockStroke(bool state)
    {
        // Both flags always change together when a game ends.
        isGameFinished = state;
        isBlockStroke = state;
    }

    protected void StartRound()
    {
        // Order matters: detection starts, shuffling is forbidden, the timer restarts for the
        // first turn, and the magic panels can now pass the round-started check.
        _InitializeDetectorGameFinishComponent();
        _EnableOrDisablePassButton(true);
        grid.SetRoundStart(true);
        grid.ForbidManualShuffle();
        grid.ShadowStrockedUnits(true);
        isRoundStarted = true;
        beforePlayButtonPanel.SetActive(false);
        ResetTimer();
        InitializeMagicPanels();
        // Any spell chosen during arrangement is cancelled.
        playerMagic.CancelMagic();
        locateYourUnitsNotification.Hide();
        _turnNotification.Open(toastPosition);
    }

    protected bool IsTimeForAIMove()
    {
        // True only on the AI's turn, when no move is in progress and the game is still running.
        return !_isPlayersTurn && isMoveFinished && !isGameFinished;
    }

    private void _DelayedHideWeaponCellTo(float delay)
    {
        // Marks the pending hide so the attack handlers use the longer AI delay constant.
        isHidedWeapon = true;
        Invoke("_PlayAnimationHideWeaponCellTo", delay);
    }

    private void _PlayAnimationHideWeaponCellTo()
    {
        // The weapon hide is shown as a teleport animation on the target cell.
        playerMagic.PlayTeleportAnimation(_cellToMoveTo, true);
    }

    public void OnClickTieButton(int tieValue)
    {
        // tieValue is the weapon the player chose, or 2 when the timer ends during a tie.
        // isPlayersAttack, set in HandleUnitTie, picks the attacker side, and AiMove decides
        // whether the player loses.
        grid.LastTieWeapon = tieValue;
        isBlockStroke = false;
        grid.HideFrozenFightAnimation();
        HideTiePanel();
        if (!isPlayersAttack)
        {
            _HandlerTieByAttackAI(tieValue);
            return;
        }
        _HandlerTieByAttackPlayer(tieValue);
    }

    private void _HandlerTieByAttackPlayer(int tieValue)
    {
        if (_aiMove.IsPlayersTieLose(tieValue))
        {
            _HandlerPlayerTieLoseByAttackPlayer(tieValue);
        }
        else
        {
            _HandlerPlayerTieWinByAttackPlayer(tieValue);
        }
    }

    private void _HandlerTieByAttackAI(int tieValue)
    {
        if (_aiMove.IsPlayersTieLose(tieValue))
        {
            _HandlerPlayerTieLoseByAttackAI(tieValue);
        }
        else
        {
            _HandlerPlayerTieWinByAttackAI(tieValue);
        }
    }

    private void _HandlerPlayerTieWinByAttackPlayer(int tieValue)
    {
        // Player attacked and wins the tie. The attacker takes the chosen weapon and the defender
        // the weapon that loses to it, and the same move runs again so the normal win path
        // resolves it. The unit on the target cell then returns to the attacker's old class after
        // the tie delay.
        int prevCellToMoveFromUnitClass = _cellToMoveFrom.unit.unitClass;
        // (int)Vector2.one.x is 1, the highlight key passed to every ChangeUnitTo call in these
        // tie handlers.
        int setHighlightKey = (int)Vector2.one.x;
        _cellToMoveFrom.unit.ChangeUnitTo(tieValue, setHighlightKey, true, true, true);
        int attackUnitWeapon = _cellToMoveTo.unit.GetLoseWeapon(tieValue);
        _cellToMoveTo.unit.ChangeUnitTo(attackUnitWeapon, setHighlightKey, true, true, true);
        List<Cell> moveCells = new List<Cell>();
        moveCells.Add(_cellToMoveFrom);
        moveCells.Add(_cellToMoveTo);
        HandleMoveRequest(new Norveren.Event.GameEvent(moveCells));
        // The hide animation is scheduled only when the class shown during the tie differs from
        // the class that will be restored.
        if (prevCellToMoveFromUnitClass != tieValue)
        {
            _DelayedHideWeaponCellTo(DELAY_HIDE_WEAPON);
        }
        _cellToMoveTo.unit.ChangeUnitTo(prevCellToMoveFromUnitClass, setHighlightKey, true, true, DELAY_CHANGE_UNIT_WEAPON_AFTER_TIE_FIGHT);
        
    }

    private void _HandlerPlayerTieLoseByAttackPlayer(int tieValue)
    {
        // Player attacked and loses the tie. The defender takes the weapon that beats the chosen
        // one, the rerun move sends the attacker to die, and the defender's old class returns
        // after the delay.
        int prevCellToMoveToUnitClass = _cellToMoveTo.unit.unitClass;
        int setHighlightKey = (int)Vector2.one.x;
        _cellToMoveFrom.unit.ChangeUnitTo(tieValue, setHighlightKey, true, true, true);
        int attackUnitWeapon = _cellToMoveFrom.unit.GetWinWeapon(tieValue);
        _cellToMoveTo.unit.ChangeUnitTo(attackUnitWeapon, setHighlightKey, true, true, true);
        List<Cell> moveCells = new List<Cell>();
        moveCells.Add(_cellToMoveFrom);
        moveCells.Add(_cellToMoveTo);
        HandleMoveRequest(new Norveren.Event.GameEvent(moveCells));
        if (prevCellToMoveToUnitClass != attackUnitWeapon)
        {
            _DelayedHideWeaponCellTo(DELAY_HIDE_WEAPON);
        }
        _cellToMoveTo.unit.ChangeUnitTo(prevCellToMoveToUnitClass, setHighlightKey, true, true, DELAY_CHANGE_UNIT_WEAPON_AFTER_TIE_FIGHT);
    }

    private void _HandlerPlayerTieWinByAttackAI(int tieValue)
    {
        // AI attacked and the player wins the tie. The player's defender takes the chosen weapon
        // and the AI attacker the weapon that loses to it; after the rerun the defender's old
        // class returns.
        int prevCellToMoveToUnitClass = _cellToMoveTo.unit.unitClass;
        int setHighlightKey = (int)Vector2.one.x;
        int attackUnitWeapon = _cellToMoveTo.unit.GetLoseWeapon(tieValue);
        _cellToMoveFrom.unit.ChangeUnitTo(attackUnitWeapon, setHighlightKey, true, true, true);
        _cellToMoveTo.unit.ChangeUnitTo(tieValue, setHighlightKey, true, true, true);
        List<Cell> moveCells = new List<Cell>();
        moveCells.Add(_cellToMoveFrom);
        moveCells.Add(_cellToMoveTo);
        HandleMoveRequest(new Norveren.Event.GameEvent(moveCells));
        if (prevCellToMoveToUnitClass != tieValue)
        {
            _DelayedHideWeaponCellTo(DELAY_HIDE_WEAPON);
        }
        _cellToMoveTo.unit.ChangeUnitTo(prevCellToMoveToUnitClass, setHighlightKey, true, true, DELAY_CHANGE_UNIT_WEAPON_AFTER_TIE_FIGHT);
    }

    private void _HandlerPlayerTieLoseByAttackAI(int tieValue)
    {
        // AI attacked and the player loses the tie. The AI attacker takes the weapon that beats
        // the player's choice, wins on the rerun, and then shows its original class again.
        int prevCellToMoveFromUnitClass = _cellToMoveFrom.unit.unitClass;
        int setHighlightKey = (int)Vector2.one.x;
        int attackUnitWeapon = _cellToMoveFrom.unit.GetWinWeapon(tieValue);
        _cellToMoveFrom.unit.ChangeUnitTo(attackUnitWeapon, setHighlightKey, true, true, true);
        _cellToMoveTo.unit.ChangeUnitTo(tieValue, setHighlightKey, true, true, true);
        List<Cell> moveCells = new List<Cell>();
        moveCells.Add(_cellToMoveFrom);
        moveCells.Add(_cellToMoveTo);
        HandleMoveRequest(new Norveren.Event.GameEvent(moveCells));
        if (attackUnitWeapon != prevCellToMoveFromUnitClass)
        {
            _DelayedHideWeaponCellTo(DELAY_HIDE_WEAPON);
        }
        _cellToMoveTo.unit.ChangeUnitTo(prevCellToMoveFromUnitClass, setHighlightKey, true, true, DELAY_CHANGE_UNIT_WEAPON_AFTER_TIE_FIGHT);
    }

    public void HandleMoveRequest(Norveren.Event.GameEvent evt)
    {
        // On the player's turn, the move and selection listeners are removed first, so further
        // taps are ignored until _OnPlayerTurn re-adds them.
        _ControlListenersMoveRequest();
        List<Cell> moveCells = _ParceEventMoveRequest(evt);
        Cell moveFrom = moveCells[0];
        Cell moveTo = moveCells[1];
        // An invalid request ends the current turn rather than being ignored.
        if (_IsValidMoveRequestParameters(moveFrom, moveTo) == false)
        {
            _HandlerOpponentHasNotStroke();
            return;
        }
        // Order matters: the move state and side callbacks run, the cells are recorded, a pickup
        // is dispatched while the target still holds its item, and only then is the move resolved.
        _InitializeStateMoving();
        _CallbackAboutMoving();
        _SetMoveCells(moveFrom, moveTo);
        _CheckPickUpItem(moveTo);
        _MakeMove();
    }

    private void _AcceptUnitMove()
    {
        // The target decides the outcome, checked in order: empty cell, hole, king, and otherwise
        // a warrior fight.
        if (!_cellToMoveTo.HasUnit())
        {
            _HandleMoveOnEmptyCell(_cellToMoveFrom, _cellToMoveTo);
        }
        else if (_cellToMoveTo.unit.IsHole())
        {
            _HandleMoveOnHoleUnit(_cellToMoveFrom, _cellToMoveTo);
        }
        else if (_cellToMoveTo.unit.IsKing())
        {
            _HandleMoveOnKingUnit(_cellToMoveTo,_cellToMoveFrom);
        }
        else
        {
            _HandleMoveOnWarriorUnit(_cellToMoveFrom, _cellToMoveTo);
        }
    }

    private void _MakeMove()
    {
        // Resolution waits in 0.5-second steps while any spell animation plays. The cells are read
        // from the fields when it finally runs.
        if (_IsPlayingAnyMagicAnimation())
        {
            const float TIME_REPEAT = 0.5f;
            Invoke("_MakeMove", TIME_REPEAT);
            return;
        }
        _AcceptUnitMove();
    }

    private List<Cell> _ParceEventMoveRequest(Norveren.Event.GameEvent evt)
    {
        List<Cell> moveCells = (List<Cell>)evt.Target;
        return moveCells;
    }

    private void _HandleMoveOnWarriorUnit(Cell moveFrom, Cell moveTo)
    {
        // Equal classes tie. Otherwise IsMighterThan decides, and every case that is not a win
        // counts as a loss for the mover.
        if (moveFrom.unit.unitClass == moveTo.unit.unitClass)
        {
            HandleUnitTie(moveFrom, moveTo);
        }
        else if (moveFrom.unit.IsMighterThan(moveTo.unit))
        {
            HandleUnitAttackWin(moveFrom, moveTo);
        }
        else
        {
            HandleUnitAttackLose(moveFrom, moveTo);
        }
    }

    private void _HandleMoveOnKingUnit(Cell moveTo, Cell moveFrom)
    {
        // Note the parameter order: target first, then source. An opponent king is defended only
        // when hasToSaveKing is set, and reaching an allied king ends the game.
        if (!moveTo.unit.IsAllied())
        {
            if (hasToSaveKing)
            {
                HandleAttackOnTheKing(moveFrom, moveTo);
            }
            else
            {
                HandleGameOver(moveFrom, moveTo);
            }
        }
        else
        {
            HandleGameOver(moveFrom, moveTo);
        }
    }

    /// <summary>
    /// The mover dies in the hole. The hole cell then shows its hole, and the kill is paid only for
    /// a non-allied mover.
    /// </summary>
    private void _HandleMoveOnHoleUnit(Cell moveFrom, Cell moveTo)
    {
        if (!moveFrom.unit.IsAllied())
        {
            OnPlayerKilledUnit(moveFrom.unit);
        }
        grid.MoveUnitToDie(moveFrom, moveTo);
        grid.ResetSelection();
        int setHighLight = (int)Vector2.one.x;
        moveTo.unit.ChangeUnitTo((int)Unit.UnitColor.BASIC_KING, setHighLight, true, true, true);
        moveTo.unit.isVisible = true;
        DelayChangeTurn(DELAY_CHANGE_TURN_GO_HOLE_CELL);
    }

    private void _HandleMoveOnEmptyCell(Cell moveFrom, Cell moveTo)
    {
        grid.MoveUnit(moveFrom, moveTo);
        DelayChangeTurn(DELAY_CHANGE_TURN_GO_EMPTY_CELL);
    }

    private void _SetMoveCells(Cell moveFrom, Cell moveTo)
    {
        _cellToMoveFrom = moveFrom;
        _cellToMoveTo = moveTo;
    }

    private void _CallbackAboutMoving()
    {
        if (_isPlayersTurn)
        {
            OnPlayersMove();
            _DisableHighlights();
        }
        else
        {
            OnAIMove();
        }
    }

    private void _InitializeStateMoving()
    {
        // hasToSaveKing is cleared at the start of every move.
        isMoveFinished = false;
        hasToSaveKing = false;
    }

    private void _DisableHighlights()
    {
        if (_cellToMoveFrom != null)
        {
            _cellToMoveFrom.SetHighlight(false);
        }
        if (_cellToMoveTo != null)
        {
            _cellToMoveTo.SetHighlight(false);
        }
    }

    private void _CheckPickUpItem(Cell moveTo)
    {
        if (_IsPickUpItem(moveTo))
        {
            // Packs the from and to coordinates as (x, y, x, y) for _OnPickUpItem.
            Vector4 data = new Vector4(_cellToMoveFrom.coordinates.x, _cellToMoveFrom.coordinates.y, _cellToMoveTo.coordinates.x, _cellToMoveTo.coordinates.y);
            Dispatch(EVENT_ON_PICKUP_ITEM_BY_MOVE, new Norveren.Event.GameEvent(data));
        }
    }

    private bool _IsPickUpItem(Cell moveTo)
    {
        return moveTo.HasItem();
    }

    private bool _IsValidMoveRequestParameters(Cell moveFrom, Cell moveTo)
    {
        // A request fails if either cell is missing, the mover is absent or frozen, the target is
        // blocked, or the target holds a frozen unit. An empty, unblocked target is valid.
        bool isInvalidMoveRequest = !grid.IsExistObject(moveFrom) || !grid.IsExistObject(moveTo);
        if (isInvalidMoveRequest)
        {
            return false;
        }
        if (!moveFrom.HasUnit())
        {
            return false;
        }
        if (moveFrom.unit.IsFrozen())
        {
            return false;
        }
        if (moveTo.IsBlocked())
        {
            return false;
        }
        if (moveTo.HasUnit())
        {
            return !moveTo.unit.IsFrozen();
        }
        return true;
    }

    private void _ControlListenersMoveRequest()
    {
        if (_isPlayersTurn)
        {
            grid.RemoveListener("on_move_request", HandleMoveRequest);
            grid.RemoveListener("on_selection_request", HandleSelectionRequest);
        }
        
    }

    protected void HandleAttackOnTheKing(Cell moveFrom, Cell moveTo)
    {
        if (!moveTo.unit.IsAllied())
        {
            // Looks for the first AI warrior that has not moved and has no star. It swaps classes
            // with the king cell and reruns the move, so the attack meets that class; with no such
            // warrior, the game ends.
            List<Cell> opponentWarriors = _aiMagic.GetAiWarriorsCells();
            foreach (Cell cell in opponentWarriors)
            {
                if (!cell.unit.HasMoved() && !cell.unit.isStarUnit)
                {
                    SwapUnits(cell, moveTo);
                    List<Cell> cellList = new List<Cell>();
                    cellList.Add(moveFrom);
                    cellList.Add(moveTo);
                    HandleMoveRequest(new Norveren.Event.GameEvent(cellList));
                    return;
                }
            }
            HandleGameOver(moveFrom, moveTo);
            return;
        }
        HandleGameOver(moveFrom, moveTo);
    }

    public bool IsPossibleTeleportUnit(List<Cell> listPlayerWarriors)
    {
        // Requires a started round and a created shop module. With magic off, the level needs only
        // one warrior; otherwise the teleport stock must also be available.
        if (!isRoundStarted)
        {
            return false;
        }
        if (_IsShopModuleInstance() == false)
        {
            return false;
        }
        if (_isNeedToActivateMagic == false)
        {
            return listPlayerWarriors.Count >= 1;
        }
        return playerMagic.IsMagicAvailable(MagicEffect.Teleport) &&
               listPlayerWarriors.Count >= 1;
    }

    protected void SwapUnits(Cell cell1, Cell cell2)
    {
        // Only unitClass is exchanged; the unit objects stay on their cells.
        if (cell1.unit != null && cell2.unit != null)
        {
            int prevCellUnitClass = cell1.unit.unitClass;
            cell1.unit.unitClass = cell2.unit.unitClass;
            cell2.unit.unitClass = prevCellUnitClass;
        }
    }

    private void _ProcessAIMagic()
    {
        if(isGameFinished)
        {
            return;
        }
        // With magic off, the spell step is skipped, but the move still follows after the same
        // delay.
        if (_isNeedToActivateMagic == false)
        {
            Invoke("_ProcessAITurn", _GetTimeThinkingAiTurn());
            return;
        }
        // The AI's spell step runs first and its move 1 second later, each guarded by the
        // game-finished check.
        _aiMagic.AiTurnMagic();
        Invoke("_ProcessAITurn", _GetTimeThinkingAiTurn());
    }

    private void _ProcessAITurn()
    {
        if(isGameFinished)
        {
            return;
        }
        MakeAIMove();
    }

    private bool _IsListEmpty(IList list)
    {
        return System.Convert.ToInt32(list.Count) == 0;
    }

    protected void MakeAIMove()
    {
        Debug.Log("SinglePlayerController::MakeAiMove");
        _DisableHighlights();
        Vector4 defaultMoments = _aiMove.MakeAIMove();
        // A zero vector means AiMove gave no move, and nothing further happens here.
        if(defaultMoments == Vector4.zero)
        {
            return;
        }
        _cellToMoveFrom = grid.GetCellByCoordinates(new Vector2(defaultMoments.x, defaultMoments.y));
        _cellToMoveTo = grid.GetCellByCoordinates(new Vector2(defaultMoments.z, defaultMoments.w));
        // The grid is given the same move cells the controller holds.
        grid.cellToMoveFrom = _cellToMoveFrom;
        grid.cellToMoveTo = _cellToMoveTo;
        // A hole targeted by the AI is made visible before the move resolves.
        if (_cellToMoveTo != null && _cellToMoveTo.unit != null && _cellToMoveTo.unit.IsHole())
        {
            _cellToMoveTo.unit.isVisible = true;
        }
        _SendRequestMoveAi();
    }

    private void _SendRequestMoveAi()
    {
        _cellToMoveFrom.SetHighlight(true);
        // The AI's source cell stays highlighted during its move.
        _lastTargetCell = _cellToMoveFrom;
        List<Cell> moveCells = new List<Cell>();
        moveCells.Add(_cellToMoveFrom);
        moveCells.Add(_cellToMoveTo);
        HandleMoveRequest(new Norveren.Event.GameEvent(moveCells));
    }

    private void _HandlerOpponentHasNotStroke()
    {
        // Ends the turn using the zero hole-cell delay constant.
        DelayChangeTurn(DELAY_CHANGE_TURN_GO_HOLE_CELL);
    }

    private bool _IsMovableOpponentUnitExist()
    {
        List<Cell> opponentWarriors = _aiMagic.GetAiWarriorsCells();
        return _IsListEmpty(opponentWarriors) == false;
    }

    protected void HandleGameOver(Cell cellMoveFrom, Cell cellWithAttackedKing)
    {
        // The attacker moves onto the king's cell, the king's side decides whether the player won
        // or lost, and the timer stops.
        grid.DisableAllShadowedCells();
        HideTurnNotification();
        grid.MoveUnit(cellMoveFrom, cellWithAttackedKing);
        if (!cellWithAttackedKing.unit.IsAllied())
        {
            _isPlayerWin = true;

        }
        else
        {
            _isPlayerLose = true;
        }
        StopTimer();
    }

    protected virtual void HandlePlayersDefeat()
    {
        _OnGameFinished(false);
        grid.DisableAllShadowedCells();
        // The boss plays its win animation if one exists.
        if (grid.IsExistObject(GetBoss()))
        {
            _bossComponent.PlayWinAnimation();
        }
        SoundManager.GetInstanse().PlayOneShotAudio(SoundManager.GetInstanse()._kingLoseOuu);
        ShowLosePanel(DIALOG_DELAY);
        StopTimer();
    }

    protected virtual void HandlePlayersWin()
    {
        // Order matters: progress is saved before rewards, and _ShowWinPanel compares the level
        // number with the chapter maximum.
        _OnGameFinished(true);
        _soundManeger = SoundManager.GetInstanse();
        _soundManeger.PlayOneShotAudio(_soundManeger._kingVictoryHurey);
        PlayerPrefs.SetString("PLAYER_WIN", "1");
        string chapterName = PlayerPrefs.GetString("chapterName");
        _SaveChapterProgress(chapterName);       
        _RewardFromChapterData();
        _ShowWinPanel(chapterName);
        StopTimer();
    }

    private void _OnGameFinished(bool isWin)
    {
        Game.World.GetInstance().Dispatch("OnSingleGameFinished", new Norveren.Event.GameEvent(isWin));
    }

    private void _RewardFromChapterData()
    {
        var rewardsSingleMode = new RewardsSingleMode(_GetLevelInfo());
        // RewardsSingleMode reads the full level info and adds to earnedMoney through ref.
        rewardsSingleMode.Reward(ref earnedMoney);
    }

    private void _ShowWinPanel(string chapterName)
    {
        int maxProgressChapter = PlayerPrefs.GetInt("maxProgressIn" + chapterName);
        int levelNumber = PlayerPrefs.GetInt("levelNumber");
        // At or past the chapter's last level, the win dialog offers Replay instead of Next.
        if (levelNumber >= maxProgressChapter)
        {
            ShowWinLastLevelPanel(DIALOG_DELAY);
        }
        else
        {
            ShowWinPanel(DIALOG_DELAY);
        }
    }

    private void _SaveChapterProgress(string chapterName)
    {
        const int UP_LEVEL = 1;
        const string displayLevelNumber = "starsOf";
        // Progress advances only when this is the next unplayed level. With progress 3 and level
        // 4, progress becomes 4 and the statistic records 5; replaying level 2 changes nothing.
        int currentChapterProgress = PlayerPrefs.GetInt("currentProgressIn" + chapterName);
        int levelNumber = PlayerPrefs.GetInt("levelNumber");
        if (currentChapterProgress + UP_LEVEL == levelNumber)
        {
            currentChapterProgress = currentChapterProgress + UP_LEVEL;
            int levelKeyNumber = currentChapterProgress + UP_LEVEL;
            // Chapter_0 is the iron chapter; any other name counts as the other chapter.
            if (_IsIronChapter(chapterName))
            {
                userStorage.UpdateMaximumLevelStatistic(isIronChapter: true, maxLevel: levelKeyNumber);
            }
            else
            {
                userStorage.UpdateMaximumLevelStatistic(isIronChapter: false, maxLevel: levelKeyNumber);
            }
            PlayerPrefs.SetInt("currentProgressIn" + chapterName, currentChapterProgress);
        }
        // Stars are kept as a best score under "starsOf" + chapter + "level_" + number, and
        // written only when this match got more.
        int countStars = PlayerPrefs.GetInt(displayLevelNumber + chapterName + "level_" + System.Convert.ToString(levelNumber), 0);
        if (countStars < starGrid.GetStarsCount())
        {
            PlayerPrefs.SetInt(displayLevelNumber + chapterName + "level_" + System.Convert.ToString(levelNumber), starGrid.GetStarsCount());
            PlayerPrefs.Save();
        }
    }

    private bool _IsIronChapter(string chapterName)
    {
        return chapterName == "Chapter_0";
    }

    public StarGrid GetStarGrid()
    {
        return starGrid;
    }

    private bool _IsOnlyBossInLevel()
    {
        return _isOnlyBossInstantiate;
    }

    public void OnClickNextLevelButton(Norveren.Event.GameEvent evt)
    {
        // Next level updates PlayerPrefs first, then reloads this same scene, which reads them.
        winDialog.gameObject.transform.gameObject.SetActive(false);
        _InitializeParametersNextLevel();
        if (Application.isLoadingLevel == false)
        {
            ShowPreloader();
            LoadScene("SinglePlayboard");
        }
        
    }

    static void _InitializeParametersNextLevel()
    {
        const int DEFAULT_UP_LEVEL = 1;
        string playersRace = PlayerPrefs.GetString("playersRace");
        string chapterName = PlayerPrefs.GetString("chapterName");
        int maxLevelInChapter = PlayerPrefs.GetInt("maxProgressIn" + chapterName);
        TextAsset mainFile;
        string path = "Single/Chapters/" + playersRace + "/main";
        mainFile = (TextAsset)Resources.Load(path);
        string data = mainFile.ToString();
        var mainFields = (IDictionary)Json.Deserialize(data);
        int levelNumber = PlayerPrefs.GetInt("levelNumber");
        // For example, level 10 in a chapter whose maximum is 10 stays at 10, so Next replays the
        // last level.
        levelNumber += DEFAULT_UP_LEVEL;
        if (levelNumber > maxLevelInChapter)
        {
            levelNumber = maxLevelInChapter;
        }
        var levelsInfo = (IDictionary)mainFields["levels"];
        var levelInfo = (IDictionary)levelsInfo[System.Convert.ToString(levelNumber)];
        var showNumber = (IDictionary)levelInfo["level_data"];
        PlayerPrefs.SetInt("levelNumber", levelNumber);
        // Race, enemy, background and rate for the new level are copied into the prefs that
        // InitializePreferences and SetBackground read.
        PlayerPrefs.SetString("playersRace", System.Convert.ToString(showNumber["race"]));
        PlayerPrefs.SetString("opponentsRace", System.Convert.ToString(showNumber["enemy"]));
        PlayerPrefs.SetString("backgroungImageName", System.Convert.ToString(showNumber["bg"]));
        PlayerPrefs.SetInt("AIdifficulty", System.Convert.ToInt32(showNumber["rate"]));
    }

    protected void HandleUnitAttackWin(Cell moveFrom, Cell moveTo)
    {
        // Only opponent losses pay; an AI win over a player unit pays nothing.
        if (!moveTo.unit.IsAllied())
        {
            OnPlayerKilledUnit(moveTo.unit);
        }
        // The winning unit is revealed before it moves.
        moveFrom.unit.isVisible = true;
        grid.MoveUnit(moveFrom, moveTo);
        // The delay constant depends on the side: 0 for the player, 2 for the AI, and 5 for the AI
        // while a weapon hide is pending.
        if (_isPlayersTurn)
        {
            DelayChangeTurn(DELAY_CHANGE_TURN_AFTER_ATTACK_PLAYER);
        }
        else if (isHidedWeapon)
        {
            DelayChangeTurn(DELAY_CHANGE_TURN_AFTER_ATTACK_AI_AND_HIDE_WEAPON);
            
        }
        else
        {
            DelayChangeTurn(DELAY_CHANGE_TURN_AFTER_ATTACK_AI);        
        }
    }

    protected void HandleUnitAttackLose(Cell moveFrom, Cell moveTo)
    {
        // Only opponent attackers dying pay a reward. The defender is revealed, and the same
        // side-based delay constants apply.
        if (!moveFrom.unit.IsAllied())
        {
            OnPlayerKilledUnit(moveFrom.unit);
        }
        grid.MoveUnitToDie(moveFrom, moveTo);
        moveTo.unit.isVisible = true;
        if (!_isPlayersTurn && isHidedWeapon)
        {
            DelayChangeTurn(DELAY_CHANGE_TURN_AFTER_ATTACK_AI_AND_HIDE_WEAPON);
            
        }
        else if (!_isPlayersTurn)
        {
            DelayChangeTurn(DELAY_CHANGE_TURN_AFTER_ATTACK_AI);
            
        }
        else
        {
            DelayChangeTurn(DELAY_CHANGE_TURN_AFTER_ATTACK_PLAYER);            
        }
    }

    protected virtual void OnPlayerKilledUnit(Unit unit)
    {
        // Adds 100 coins to the match total and to storage, then animates the indicator from the
        // old balance to the new one over 3 seconds.
        earnedMoney += DEFAULT_UNIT_COST;
        UserStorageComponent.GetInstance().AddMoney(DEFAULT_UNIT_COST);
        scoresIndicator.ShowScoresAnimated(
            userStorage.GetMoneyCount() - DEFAULT_UNIT_COST,
            userStorage.GetMoneyCount(),
            TIME_TO_SHOW_SCORE_ANIMATION);
    }

    protected void HandleUnitTie(Cell moveFrom, Cell moveTo)
    {
        isBlockStroke = true;
        // Both units become DOUBLE_TIE, the cells are stored for the tie handlers, and the tie
        // panel waits for the player's weapon choice or the timer.
        int tieClass = (int)Unit.UnitColor.DOUBLE_TIE;
        int setHighLight = (int)Vector2.one.x;
        moveFrom.unit.ChangeUnitTo(tieClass, setHighLight, true, true, true);
        moveTo.unit.ChangeUnitTo(tieClass, setHighLight, true, true, true);
        if (moveFrom.unit.IsAllied())
        {
            isPlayersAttack = true;
        }
        else
        {
            isPlayersAttack = false;
        }
        _cellToMoveFrom = moveFrom;
        _cellToMoveTo = moveTo;
        // LastTieWeapon first holds the tie class; OnClickTieButton replaces it with the chosen
        // weapon.
        grid.LastTieWeapon = _cellToMoveFrom.unit.unitClass;
        ShowTiePanel();
    }

    public void HandleSelectionRequest(Norveren.Event.GameEvent evt)
    {
        Cell selectedCell = (Cell)evt.Target;
        if (IsSelectionAllowed(selectedCell))
        {
            grid.DoUnitSelect(selectedCell);
        }
    }

    protected bool IsSelectionAllowed(Cell cell)
    {
        // Only classes up to 3 can be selected, which covers the warrior classes 1 to 3 produced
        // by _FormListUnitClassesOfCommonType.
        return _isPlayersTurn && cell.unit.unitClass <= 3 && isRoundStarted;
    }

    protected List<Vector4> GetListUnitsData(int startRow, int endRow, int columns,bool isOpponenUnitstData)
    {
        List<Vector4> listDataUnits = new List<Vector4>();
        // Builds one class per slot, adjusts the list for boss levels, fills the slots row by row,
        // and on opponent boss levels adds or merges the boss entry.
        List<int> unitClasses = _FormListUnitClassesOfCommonType(startRow, endRow, columns);
        _CorrectListUnitClassesForBossLevel(isOpponenUnitstData, ref unitClasses);
        int unitClassesCounter = 0;
        _FormListDataUnitsByUnitsOfCommonType(startRow, endRow, columns, unitClasses, unitClassesCounter, ref listDataUnits);
        if (_IsBossDataExist() && isOpponenUnitstData)
        {
            _FormListDataUnitsByUnitsOfBossType(ref listDataUnits);
        }
        return listDataUnits;
    }

    /// <summary>
    /// On boss levels the opponent's king is swapped for a random warrior class. The list length
    /// stays equal to the slot count.
    /// </summary>
    private void _CorrectListUnitClassesForBossLevel(bool isOpponenUnitstData, ref List<int> unitClasses)
    {
        if (_IsBossDataExist() && isOpponenUnitstData)
        {
            unitClasses.Remove((int)Unit.UnitColor.GHOST);
            unitClasses.Add(_aiMagic.GetRandomWarriorUnitClass());
        }
    }

    public BossComponent GetBoss()
    {
        return _bossComponent;
    }

    private List<int> _FormListUnitClassesOfCommonType(int startRow, int endRow, int columns)
    {
        const int DEFAULT_INDEX = 2;
        List<int> unitClasses = new List<int>();
        // For example, rows 1 to 2 on 7 columns give 14 slots. Twelve get classes cycling 1, 2, 3
        // (four of each), plus one GHOST and one BASIC_KING, and the list is shuffled.
        int countOfCommonUnit = (endRow - startRow + 1) * columns;
        for (int count = 0; count < countOfCommonUnit - DEFAULT_INDEX; count++)
        {
            unitClasses.Add((count % 3) + DEFAULT_INDEX - 1);
        }
        unitClasses.Add((int)Unit.UnitColor.GHOST);
        unitClasses.Add((int)Unit.UnitColor.BASIC_KING);
        ExtentionMethods.Shuffle(unitClasses);
        return unitClasses;
    }

    private void _FormListDataUnitsByUnitsOfBossType(ref List<Vector4> listDataUnits)
    {
        // Boss data supplies the keys "row", "column", "typePrefab" and "onlyBossInstantiate".
        int rowBoss = System.Convert.ToInt32(_bossData["row"]);
        int columnBoss = System.Convert.ToInt32(_bossData["column"]);
        int levelState = System.Convert.ToInt32(_bossData["typePrefab"]);
        // The index is -1 when no common slot sits at the boss position.
        int indexIntoList = listDataUnits.FindIndex(x => x.x == columnBoss && x.y == rowBoss);
        Vector4 vector = new Vector4(columnBoss, rowBoss, 0, levelState);
        _isOnlyBossInstantiate = System.Convert.ToBoolean(_bossData["onlyBossInstantiate"]);
        if (_isOnlyBossInstantiate)
        {
            listDataUnits.Clear();
            listDataUnits.Add(vector);
            return;
        }       
        if (indexIntoList != -1)
        {
            // An existing slot keeps its class, and typePrefab is added to its boss level.
            listDataUnits[indexIntoList] += new Vector4(0, 0, 0, levelState);
        }
        else
        {
            // A boss outside the army's slots is appended with class 0.
            listDataUnits.Add(vector);
        }
    }

    private void _FormListDataUnitsByUnitsOfCommonType(int startRow,int endRow,int columns, List<int> unitClasses, int unitClassesCounter, ref List<Vector4> listDataUnits)
    {
        // Slots are filled row by row, columns 1 to columns. unitClasses must hold at least one
        // entry per slot, and the counter is a copy, so callers never see it advance.
        for (int row = startRow; row <= endRow; row++)
        {
            for (int column = 1; column <= columns; column++)
            {
                int unitClass = unitClasses[unitClassesCounter];
                unitClassesCounter = unitClassesCounter + 1;
                // VOID marks a slot as a non-boss slot.
                int unitBossLevel = System.Convert.ToInt32((int)Unit.UnitColor.VOID);
                Vector4 vector = new Vector4(column, row, unitClass, unitBossLevel);
                listDataUnits.Add(vector);
            }
        }
    }

    private bool _IsBossDataExist()
    {
        return !ReferenceEquals(_bossData, null);
    }

    protected void ShowWinLastLevelPanel(float delay)
    {
        userStorage.UpdateMoney();
        Invoke("ShowWinLastLevelPanel", delay);
    }

    protected void ShowWinLastLevelPanel()
    {
        ShowWinPanel();
        // Reuses the standard win dialog: Replay takes the Next button's place, and two elements
        // are shifted by 20 units along x in opposite directions.
        winDialog.SetButtonReplay(false, string.Empty);
        winDialog.SetButtonNext(true, Game.World.GetLang("Replay"), OnClickReplay);
        winDialog.ControlElement(1, true, 20f * Vector3.right);
        winDialog.ControlElement(8, true, -20f * Vector3.right);
    }

    protected void ShowWinPanel(float delay)
    {
        userStorage.UpdateMoney();
        Invoke("ShowWinPanel", delay);
    }

    /// <summary>
    /// Builds the lose dialog from a prefab at z = -3, pauses music, sets its buttons and titles,
    /// and animates scores from 0 to earnedMoney.
    /// </summary>
    protected virtual void ShowLosePanel()
    {
        const string loadPanelPath = "Prefabs/DialogResultMatch";
        const int forwardPanelRelativeCamera =  -3;
        _soundManeger.PauseMusic();
        Object prefab = Resources.Load(loadPanelPath);
        Vector3 position = Vector3.forward * forwardPanelRelativeCamera;
        Quaternion rotation = Quaternion.identity;
        GameObject prefabWinLoseDialog = (GameObject)Instantiate(prefab, position, rotation);
        loseDialog = prefabWinLoseDialog.GetComponent<DialogResultMatch>();
        loseDialog.SetRaceAvatar(false);
        loseDialog.SetWinLoseAudioClip(false);
        loseDialog.ShowDialogWithScaling();
        _EnableEarnExtraMoneyButton(loseDialog);
        loseDialog.SetButtonMenu(true, Game.World.GetLang("Menu"), OnClickExit);
        loseDialog.SetButtonNext(true, Game.World.GetLang("Replay"), OnClickReplay);
        loseDialog.SetButtonReplay(false, string.Empty);
        loseDialog.ControlElement(1, true, 20f * Vector3.right);
        loseDialog.ControlElement(8, true, -20f * Vector3.right);
        AudioSource audioSource = loseDialog.gameObject.GetComponent<AudioSource>();
        audioSource.volume = SoundManager.GetInstanse().musicVolume;
        string levelText = "Level " + GetLevelNumber();
        loseDialog.SetTextTitle(true, levelText, 0f);
        loseDialog.SetTextSubTitile(true, Game.World.GetLang(" Failed"), 0f);
        loseDialog.ShowAnimatedScores(START_COINS_COUNT_FOR_ANIMATION, earnedMoney, 0f, SCORE_ANIMATION_DURATION);
    }

    protected virtual void ShowWinPanel()
    {
        const string loadPrefabPath = "Prefabs/DialogResultMatch";
        const int forwardWinLoseDialogRelativeCamera = -3;
        _soundManeger.PauseMusic();
        Object prefab = Resources.Load(loadPrefabPath);
        Vector3 position = Vector3.forward * forwardWinLoseDialogRelativeCamera;
        Quaternion rotation = Quaternion.identity;
        GameObject prefabWinLoseDialog = (GameObject)Instantiate(prefab, position, rotation);
        winDialog = prefabWinLoseDialog.GetComponent<DialogResultMatch>();
        winDialog.SetRaceAvatar(true);
        winDialog.SetWinLoseAudioClip(true);
        winDialog.ShowDialogWithScaling();
        _EnableEarnExtraMoneyButton(winDialog);
        winDialog.SetButtonMenu(true, Game.World.GetLang("Menu"), OnClickExit);
        winDialog.SetButtonNext(true, Game.World.GetLang("Next"), OnClickNextLevelButton);
        winDialog.SetButtonReplay(true, Game.World.GetLang("Replay"), OnClickReplay);
        AudioSource audioSource = winDialog.gameObject.GetComponent<AudioSource>();
        audioSource.volume = SoundManager.GetInstanse().musicVolume;
        string levelText = "Level " + GetLevelNumber();
        winDialog.SetTextTitle(true, levelText, 0f);
        winDialog.ShowAnimatedScores(START_COINS_COUNT_FOR_ANIMATION, earnedMoney, 0f, SCORE_ANIMATION_DURATION);
    }

    private void _EnableEarnExtraMoneyButton(DialogResultMatch dialog)
    {
        if (earnedMoney > 0)
        {
            dialog.SetButtonBonus(true, Game.World.GetLang("Earn 2x BONUS"), OnClickShareButton);
        }
    }

    protected void ShowLosePanel(float delay)
    {
        userStorage.UpdateMoney();
        Invoke("ShowLosePanel", delay);
    }

    public virtual void OnClickExit(Norveren.Event.GameEvent evt)
    {
        // Ignored while a scene is loading. Otherwise tweens stop and the exit runs after 0.1
        // seconds.
        if (Application.isLoadingLevel == false)
        {
            ShowPreloader();
            iTween.Stop();
            Invoke("ExitFromScene", DELAY_EXIT_FROM_SCENE);
        }
        
    }

    public virtual void OnClickReplay(Norveren.Event.GameEvent evt)
    {
        ShowPreloader();
        LoadScene("SinglePlayboard");
    }

    private void ExitFromScene()
    {
        ShowPreloader();
        // Money is refreshed before returning to the chapter scene.
        userStorage.UpdateMoney();
        LoadScene("Chapter");
    }

    public void OnClickShuffleButton(int buttonValue)
    {
        _ShufflePlayerUnits();
    }

    private void _ShufflePlayerUnits()
    {
        CancelInvoke("_SoundNotifyPressStart");
        int rows = grid.GetRowsAmount();
        // Rebuilds only the player's two rows with a fresh shuffle.
        _playerUnitsPositions = GetListUnitsData(rows - 1, rows, grid.GetColumnsAmount(), false);
        grid.ArrangePlayerUnits(playerRace, _playerUnitsPositions);
    }

    private void _ShuffleOpponentUnits()
    {
        CancelInvoke("_SoundNotifyPressStart");
        // Stars are removed first and handed out again to the new arrangement.
        _opponentUnitsPositions = GetListUnitsData(START_ROW_OPPONENT, END_ROW_OPPONENT, grid.GetColumnsAmount(), true);
        _MakeUnitsUnStarred();
        grid.ArrangeOpponentUnitsForSingle(opponentsRace, _opponentUnitsPositions);
        DistributeStars();
    }

    public void OnClickReadyButton(int buttonValue)
    {
        CancelInvoke("_SoundNotifyPressStart");
        // A timer end during arrangement calls this with 1.
        StartRound();
        Dispatch(EVENT_ON_START_GAME,new Norveren.Event.GameEvent());
    }

    public void OnClickPassButton(int buttonValue)
    {
        grid.ResetSelection();
        // Passing is refused on the AI's turn and while the tie panel is open.
        if (_isPlayersTurn && !_IsShowingTiePanel())
        {
            _EnableOrDisablePassButton(false);
            DelayChangeTurn(DELAY_CHANGE_TURN_AFTER_TIME_OVER);
        }
    }

    private bool _IsShowingTiePanel()
    {
        return isTiePanelActive;
    }

    public void OnClickSurrenderButton(int buttonValue)
    {
        HidePreloader();   
        // The exit dialog is created once and shown again on later clicks.
        if (_IsExistObject(dialogExit))
        {
            dialogExit.ShowDialogWithScaling();
            return;
        }
        dialogExit = Dialog.CreateInstance("Exit");
        dialogExit.SetText(Game.World.GetLang("Leave Battle?"));
        dialogExit.AddListener("on_click_yes",_OnClickButtonYesDialogExit);
    }

    private bool _IsExistObject(Object obj)
    {
        return obj != null;
    }

    public virtual void _OnClickButtonYesDialogExit(Norveren.Event.GameEvent evt)
    {
        Game.World.ResetTime();
        HideTurnNotification();
        Destroy(dialogExit.gameObject);
        // Surrender shows the lose panel at once and cancels any pending win panel.
        isGameFinished = true;
        ShowLosePanel();
        _OnGameFinished(false);
        CancelInvoke("ShowWinPanel");
    }

    public void OnClickQuitYesButton(int buttonValue)
    {
        Game.World.ResetTime();
        if (Application.isLoadingLevel == false)
        {
            ShowPreloader();
            iTween.Stop();
            Invoke("ExitFromScene", DELAY_EXIT_FROM_SCENE);
        }
    }

    public void OnClickSoundButton(int id)
    {
        SoundManager.GetInstanse().SwitchSoundsPlaying();
        InitializeMusicButtons();
    }

    public void OnClickMusicButton(int id)
    {
        SoundManager.GetInstanse().SwitchMusicPlaying();
        InitializeMusicButtons();
    }

    public void OnClickContinueButton(int buttonValue)
    {
        _pauseMovingPanel = GetComponentInChildren<MovingPanelController>();
        _pauseMovingPanel.MoveSpriteUp();
        Debug.Log("Attempt to move");
    }

    protected void StartTimer()
    {
        timerCount = MAX_TIMER_TICK;
        // The first tick comes one second from now, and nextFlagTime then advances in whole
        // seconds.
        nextFlagTime = (Time.time + 1f);
        isTimerWorking = true;
    }

    protected void HandleTimerEnd()
    {
        if (_isPlayersTurn && isShowNotifyYourTimeIsOver)
        {
            // The time-over toast appears only on the player's turn and hides after 4 seconds.
            timeIsOverNotification.Open(ToastNotification.ScreenPosition.TOP1);
            timeIsOverNotification.Hide(DIALOG_DELAY);
        }
        isTimerWorking = false;
        // If arrangement time runs out, the round starts itself. During a tie, weapon 2 is chosen
        // and a fresh countdown starts; otherwise the turn passes.
        if (!isRoundStarted)
        {
            OnClickReadyButton(1);
        }
        else if (isTiePanelActive)
        {
            OnClickTieButton(2);
            ResetTimer();
            StartTimer();
        }
        else
        {
            DelayChangeTurn(DELAY_CHANGE_TURN_AFTER_TIME_OVER);
        }
    }

    protected void HandleTimerPeriodEnd()
    {
        timerSprite.SetFrame(timerCount);
    }

    protected void StopTimer()
    {
        isTimerWorking = false;
        timerSprite.Stop();
    }

    protected void ResetTimer()
    {
        // Closes the warning tween, stops the timer, shows the full frame and restarts the
        // countdown.
        timerTween.Close();
        StopTimer();
        timerSprite.SetFrame(MAX_TIMER_TICK);
        StartTimer();
    }

    public void OnClickCancelMagicButton(int buttonValue)
    {
        if (IsMagicUsingAllowed())
        {
            grid.ResetSelection();
            playerMagic.CancelMagic();
            currentMagicPanel.Refresh(playerMagic.GetAvailableMagic());
        }
    }

    public virtual void OnClickTeleportAllyUnitButton()
    {
        Debug.Log("OnClick Teleport");
        // With no stock, the click becomes a purchase of that spell, unless a purchase is already
        // pending.
        if (_HasObjectInStorage("magic_teleport") == false)
        {
            if (_isMagicForBuyClickable == false)
            {
                return;
            }
            _SetMagicBuyPreloader(currentMagicPanel.gameObject.transform.Find("TestButton_Teleport").gameObject);
            _BuyProduct("magic_teleport");
            return;
        }
        // A second click on the active spell cancels it. Otherwise the spell starts only during
        // the player's turn of a started round.
        if (!isMoveFinished)
        {
            return;
        }
        if (!playerMagic.IsMagicAvailable(MagicEffect.Teleport))
        {
            return;
        }
        if (playerMagic.GetCurrentMagicEffect() == MagicEffect.Teleport)
        {
            playerMagic.CancelMagic();
            currentMagicPanel.ResetAllHighlight();
        }
        else if (IsMagicUsingAllowed())
        {
            grid.ResetSelection();
            playerMagic.StartTeleportAllyUnit();
            currentMagicPanel.HighlightSpell(MagicEffect.Teleport);
        }
    }

    private void CancelBlockStrock()
    {
        isBlockStroke = false;
    }

    public virtual void OnClickFireballButton()
    {
        // Follows the same buy-or-toggle rules as the teleport button, for the fireball stock.
        if (_HasObjectInStorage("magic_fireball") == false)
        {
            if (_isMagicForBuyClickable == false)
            {
                return;
            }
            _SetMagicBuyPreloader(currentMagicPanel.gameObject.transform.Find("TestButton_Fireball").gameObject);
            _BuyProduct("magic_fireball");
            return;
        }
        if (!isMoveFinished)
        {
            return;
        }
        if (!playerMagic.IsMagicAvailable(MagicEffect.Fireball))
        {
            return;
        }
        if (playerMagic.GetCurrentMagicEffect() == MagicEffect.Fireball)
        {
            playerMagic.CancelMagic();
            currentMagicPanel.ResetAllHighlight();
        }
        else if (IsMagicUsingAllowed())
        {
            grid.ResetSelection();
            playerMagic.StartFireballMagic();
            grid.ResetSelection();
            currentMagicPanel.HighlightSpell(MagicEffect.Fireball);
        }
    }

    public virtual void OnClickLightningButton()
    {
        // Follows the same buy-or-toggle rules, for the lightning stock under "magic_flash".
        if (_HasObjectInStorage("magic_flash") == false)
        {
            if (_isMagicForBuyClickable == false)
            {
                return;
            }
            _SetMagicBuyPreloader(currentMagicPanel.gameObject.transform.Find("TestButton_Lightning").gameObject);
            _BuyProduct("magic_flash");
            return;
        }
        if (!isMoveFinished)
        {
            return;
        }
        if (!playerMagic.IsMagicAvailable(MagicEffect.Lightning))
        {
            return;
        }
        if (playerMagic.GetCurrentMagicEffect() == MagicEffect.Lightning)
        {
            playerMagic.CancelMagic();
            currentMagicPanel.ResetAllHighlight();
        }
        else if (IsMagicUsingAllowed())
        {
            grid.ResetSelection();
            playerMagic.StartLightninglMagic();
            grid.ResetSelection();
            currentMagicPanel.HighlightSpell(MagicEffect.Lightning);
        }
    }

    public virtual void OnClickFreezeButton()
    {
        // Follows the same buy-or-toggle rules, for the freeze stock.
        if (_HasObjectInStorage("magic_freeze") == false)
        {
            if (_isMagicForBuyClickable == false)
            {
                return;
            }
            _SetMagicBuyPreloader(currentMagicPanel.gameObject.transform.Find("TestButton_Freeze").gameObject);
            _BuyProduct("magic_freeze");
            return;
        }
        if (!isMoveFinished)
        {
            return;
        }
        if (!playerMagic.IsMagicAvailable(MagicEffect.Freeze))
        {
            return;
        }
        if (playerMagic.GetCurrentMagicEffect() == MagicEffect.Freeze)
        {
            playerMagic.CancelMagic();
            currentMagicPanel.ResetAllHighlight();
        }
        else if (IsMagicUsingAllowed())
        {
            grid.ResetSelection();
            playerMagic.UseFreezeMagic();
            grid.ResetSelection();
            currentMagicPanel.HighlightSpell(MagicEffect.Freeze);
        }
    }

    private void _SetMagicBuyPreloader(GameObject currentMagic)
    {
        _magicBuyPreloader = currentMagic;
    }

    private bool _HasObjectInStorage(string thing)
    {
        int productCounter = userStorage.GetProductCount(thing);
        return  productCounter > 0;
    }

    private void _BuyProduct(string productName)
    {
        var magicProduct = userStorage.GetProduct(productName);
        shopModule.BuyThing(magicProduct);
    }

    public void HandleMagicSelectionRequest(Norveren.Event.GameEvent evt)
    {
        if(isGameFinished)
        {
            return;
        }
        Cell cell = (Cell)evt.Target;
        // Strokes are blocked while the spell resolves and unblocked 2 seconds later.
        isBlockStroke = true;
        Invoke("CancelBlockStrock", DELAY_REPEAT_MAKE_PLAYER_MOVE * 4);
        playerMagic.HandleMagicCellSelection(cell);
    }

    protected void MagicResetHandler()
    {
        if (_IsShopModuleInstance() == false)
        {
            return;
        }
        currentMagicPanel.ResetAllHighlight();
        currentMagicPanel.Refresh(playerMagic.GetAvailableMagic());
    }

    protected bool IsMagicUsingAllowed()
    {
        return isRoundStarted && _isPlayersTurn;
    }

    void OnDestroy()
    {
        // Cancels the pending purchase timeout and removes listeners from long-lived singletons,
        // so they do not call into this destroyed component.
        base.OnDestroy();
        CancelInvoke("_HandlerTimeOutForSuccessBuy");
        if (_IsExistObject(userStorage))
        {
            userStorage.RemoveListener("on_synchronize_storage", _OnSynchronizeStorage);
        }
        if(_IsExistObject(_internetService))
        {
            _internetService.RemoveListener("on_internet_state_completed", _OnCheckInternetCompleted);
        }
        Game.World.GetInstance().RemoveListener("on_daily_task_completed", _OnDailyTaskCompleted);
        PlayerPrefs.Save();
    }

    public override string GetChapterInfoString()
    {
        // The chapter file is Resources/Single/Chapters/<player race>/main, a JSON text asset.
        const string waipPath = "Single/Chapters/";
        const string wayMainLevel = "/main";
        string data;
        string stringRace = PlayerPrefs.GetString("playersRace");
        TextAsset mainFile;
        string path = waipPath + stringRace + wayMainLevel;
        mainFile = (TextAsset)Resources.Load(path, typeof(TextAsset));
        data = mainFile.ToString();
        return data;
    }

    public void OnClickShareButton(Norveren.Event.GameEvent evt)
    {
        Game.World.ResetTime();
        // SharePost is given this handler, earnedMoney and both result dialogs.
        var share = new SharePost(OnClickShareButton, earnedMoney, winDialog, loseDialog);
    }

    public Grid GetGrid()
    {
        return grid;
    }
    #region NotifyTurn

    private void _SoundNotifyPressStart()
    {
        _soundManeger.PlayOneShotAudio(_soundManeger._kxeKxe);
    }
    #endregion

    private void _EnableOrDisablePassButton(bool value)
    {
        _passButton.SetActive(value);
    }

    public void HandleSpellUse(MagicEffect spell, List<Cell> celllist)
    {
        // Each spell used removes one unit from storage. Fireball and lightning share the
        // kill-spell label.
        if(spell == MagicEffect.Fireball)
        {
            _HandlerSpellUseFireball();
            return;
        }
        if(spell == MagicEffect.Lightning)
        {
            _HandlerSpellUseLightning();
            return;
        }
        if (spell == MagicEffect.Freeze)
        {
            _HandlerSpellUseFreeze();
            return;
        }
        if (spell == MagicEffect.Teleport)
        {
            _HandlerSpellUseTeleport();
            return;
        }
    }

    private void _HandlerSpellUseTeleport()
    {
        // When the stock reaches 0, the panel is rebuilt so the button shows "+". Otherwise only
        // its count label is updated.
        userStorage.WithdrawObject("magic_teleport");
        if (_HasObjectInStorage("magic_teleport") == false)
        {
            InitializeMagicPanels();
        }
        else
        {
            var magicTeleport = userStorage.GetProduct("magic_teleport");
            teleportCount.text = magicTeleport.count.ToString();
        }
    }

    private void _HandlerSpellUseFreeze()
    {
        userStorage.WithdrawObject("magic_freeze");
        if (_HasObjectInStorage("magic_freeze") == false)
        {
            InitializeMagicPanels();
        }
        else
        {
            var magicFreeze = userStorage.GetProduct("magic_freeze");
            freezeCount.text = magicFreeze.count.ToString();
        }
    }

    private void _HandlerSpellUseLightning()
    {
        userStorage.WithdrawObject("magic_flash");
        if (_HasObjectInStorage("magic_flash") == false)
        {
            InitializeMagicPanels();
        }
        else
        {
            var magicLightning = userStorage.GetProduct("magic_flash");
            killMagicCount.text = magicLightning.count.ToString();
        }
    }

    private void _HandlerSpellUseFireball()
    {
        userStorage.WithdrawObject("magic_fireball");
        if (_HasObjectInStorage("magic_fireball") == false)
        {
            InitializeMagicPanels();
        }
        else
        {
            var magicFireBall = userStorage.GetProduct("magic_fireball");
            killMagicCount.text = magicFireBall.count.ToString();
        }
    }
}
