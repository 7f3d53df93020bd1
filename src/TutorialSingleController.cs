/*
 * Runs a scripted tutorial match as a state machine keyed by the float _phase. Start lays out both
 * sides, subscribes to three grid events and enters phase 0. Proceed, shuffle, ready, fireball and
 * weapon buttons, along with cell clicks, magic-target picks and move requests from the grid, only
 * take effect when _phase and the touched coordinates match the current step. Some steps then run
 * a scripted AI move or a delayed Invoke to reach the next phase. Phase 21 shows a win dialog
 * awarding 100 coins; its bonus button runs the world-initialisation and storage-update path that
 * ends in a share post.
 */
using System;
using System.Collections.Generic;
using Norveren.Event;
using Norveren.Social;
using Game;
using Game.UI;
using UnityEngine;

public class TutorialSingleController : Game.SceneController {
    #region constants
    private const int OFFSET_SCORE_INDICATOR = 30; // смещение жетонов
    /// <summary>
    /// Multiplied by -Vector3.forward in _ShowWinDialog, so the win dialog is spawned at z = -3.
    /// </summary>
    private const int OFFSET_WIN_DIALOG_ABOUT_Z = 3;
    /// <summary>
    /// Used as 30 * Vector3.up for the two win-dialog elements shown in _ShowWinDialog.
    /// </summary>
    private const int OFFSET_COINS_LABEL = 30;
    /// <summary>
    /// Both the animated score target in the win dialog and the amount handed to SharePost.
    /// </summary>
    private const int EARNED_MONEY_FOR_TUTORIAL = 100; // количество монет за завершения обучения
    private const int ANIMATION_DURATION = 3; // продолжительность анимации в секундах
    private const float DELAY_LOAD_SCENE = 0.1f; // задержка перед загрузкой сцены
    /// <summary>
    /// Serves two roles: the preloader hide delay in Start and the delay before reloading the main
    /// scene when the internet check reports offline.
    /// </summary>
    private const float DELAY_LOAD_SCENE_OFFLINE_MODE = 1f;
    /// <summary>
    /// Passed as the last argument to ChangeUnitTo when the first AI unit is transformed in phase
    /// 6.
    /// </summary>
    private const float DELAY_CHANGE_UNIT = 0.7f; // задержка перед преображением юнита
    private const float DELAY_DO_PHASE_SEVEN = 2f; // задержка перед фазой семь
    private const float DELAY_DO_PHASE_TWENTY_ONE = 2f; // задержка перед фазой 21
    private const float DELAY_TELEPORT_WEAPON = 2f; // задержка перед телепортированием юнита на котором стоит оружие
    private const float DELAY_CHANGE_UNIT_TO_SCISSORS = 2.5f; // задержка перед преображением юнита в ножницы
    private const float UNIT_FIREBALL_SHOT_DISAPPEAR_SPEED = 0.5f; // скорость исчезновения юнита в которого попадает фаирбол
    private const float UNIT_FIREBALL_SHOT_SELFDESTROY_SPEED = 1f; // скорость самоликвидации юнита в которого попадает фаирбол
    #endregion

    #region variables
    /// <summary>
    /// Raises the cell-click, magic-selection and move-request events this class reacts to, and
    /// performs every scripted move.
    /// </summary>
    [SerializeField]
    private Grid _grid;
    [SerializeField]
    private GameObject _pauseMenuPannel;
    [SerializeField]
    private GameObject _magicPanel;
    [SerializeField]
    private GameObject _buttonsPanel;
    [SerializeField]
    private GameObject _tipPhase0;
    [SerializeField]
    private GameObject _tipPhase05;
    [SerializeField]
    private GameObject _tipPhase1;
    [SerializeField]
    private GameObject _tipPhase2;
    [SerializeField]
    private GameObject _tipPhase3;
    [SerializeField]
    private GameObject _tipPhase4;
    [SerializeField]
    private GameObject _tipPhase5;
    [SerializeField]
    private GameObject _tipPhase6;
    [SerializeField]
    private GameObject _tipPhase7;
    [SerializeField]
    private GameObject _tipPhase85;
    [SerializeField]
    private GameObject _tipPhase10;
    [SerializeField]
    private GameObject _tipPhase11;
    [SerializeField]
    private GameObject _tipPhase13;
    [SerializeField]
    private GameObject _tipPhase14;
    [SerializeField]
    private GameObject _tipPhase145;
    [SerializeField]
    private GameObject _tipPhase15;
    [SerializeField]
    private GameObject _tipPhase16;
    [SerializeField]
    private GameObject _tipPhase19;
    [SerializeField]
    private Vector2 _playerKing1stPosition; // позиция короля, удариться который нужно для перехода к следующей фазе
    [SerializeField]
    private Vector2 _playerKing2ndPosition; // позиция на которую новый король перейдет после ударения старого
    [SerializeField]
    private Vector2 _playerUnit1StartCoordinates;
    [SerializeField]
    private Vector2 _playerUnit1Phase3MoveToCoordinates;
    [SerializeField]
    private Vector2 _playerUnit1Phase4MoveToCoordinates;
    [SerializeField]
    private Vector2 _playerUnit1Phase9MoveToCoordinates;
    [SerializeField]
    private Vector2 _playerUnit1Phase11MoveToCoordinates;
    [SerializeField]
    private Vector2 _playerUnit1Phase15MoveToCoordinates;
    [SerializeField]
    private Vector2 _aiUnit1StartCoordinates;
    [SerializeField]
    private Vector2 _aiUnit1Phase2MoveToCoordinates;
    [SerializeField]
    private Vector2 _aiUnit2StartCoordinates;
    [SerializeField]
    private Vector2 _aiUnit2Phase5MoveToCoordinates;
    [SerializeField]
    private Vector2 _aiUnit2Phase8MoveToCoordinates;
    [SerializeField]
    private Vector2 _aiUnit2Phase10MoveToCoordinates;
    [SerializeField]
    private Vector2 _aiUnit3Phase14MoveFromCoordinates;
    [SerializeField]
    private Vector2 _aiUnit3Phase14MoveToCoordinates;
    [SerializeField]
    private Vector2 _aiUnitPhase7ToBeShootWithFireballCoordinates; // координаты, юнита которого ты будешь нашиваться через огненный шар
    /// <summary>
    /// Reused as the wait before phases 6, 12, 14 and 18 and before the phase 14.5 tip, so changing
    /// it retimes all of those steps together.
    /// </summary>
    [SerializeField]
    private float _aiMoveDelay;
    [SerializeField]
    private float _phase4Delay;
    [SerializeField]
    private DialogWindow _tieDialog;
    [SerializeField]
    private GameObject _cancelMagicButton;
    [SerializeField]
    private GameObject _fireballButtonHighlight;
    [SerializeField]
    private GameObject _proceddButton;
    [SerializeField]
    private DialogWindow _winPanel;
    /// <summary>
    /// Float so half-steps such as 0.5, 8.5 and 14.5 can sit between whole phases. These values are
    /// exactly representable in binary, which keeps the == comparisons used everywhere reliable.
    /// Start resets it to 0 whatever the inspector holds.
    /// </summary>
    [SerializeField]
    private float _phase;
    [SerializeField]
    private SinglePlayerController _controller;
    [SerializeField]
    private MagicPanel _magicPanelComponent;
    [SerializeField]
    private UISprite _fireballIconSprite;
    [SerializeField]
    private UISprite _fireballIconDisabledSprite;
    [SerializeField]
    private AudioClip _ironMusic;
    [SerializeField]
    private AudioClip _egyptMusic;
    [SerializeField]
    private AudioClip _startMusic;
    [SerializeField]
    private ObjectFitSizeToCamera _scaler;
    protected SocialComponent _socialComponent;
    private InternetServiceComponent _internetService;
    /// <summary>
    /// Set to 1, 2 or 3 by the weapon buttons, then read in phase 17 to transform the player's unit
    /// and derive the defender's weapon.
    /// </summary>
    private int chooseWeapon;
    /// <summary>
    /// Hands the defending cell from phase 17 to _TeleportWeaponUnit, which runs later through
    /// Invoke and reads this field.
    /// </summary>
    private Cell _cellForTeleportWeapon;
    private Dialog _dialogExit;
    private DialogResultMatch winDialog;
    private SoundManager _soundManager;
    /// <summary>
    /// Set once in OnFinishUpdateStorage. After that, the share button skips world initialisation
    /// and posts directly.
    /// </summary>
    private bool _isAlreadyUpdateStorage;
    private SharePost _sharePost;

    #endregion

    /// <summary>
    /// Ordering matters: listeners are attached before units are arranged and the phase is set, so
    /// the first click already finds _phase at 0 and the grid populated.
    /// </summary>
    public override void Start() {
        base.Start();
        gameObject.AddComponent<SystemButtonBack>();

        // инициализировать
        // всплывающие окна
        ShowPreloader();
        // The preloader is shown and then hidden after 1 second, covering scene setup.
        HidePreloaderWithDelay(DELAY_LOAD_SCENE_OFFLINE_MODE);

        // Music
        _soundManager = SoundManager.GetInstanse();
        // Stopping and then resuming restarts playback with the newly assigned clip.
        _soundManager.SetAudioClip(_ironMusic);
        _soundManager.StopMusic();
        _soundManager.ProceedMusic();

        // All three grid events are routed into the phase checks below. Clicks that don't match
        // the current phase are ignored.
        _grid.AddListener("on_any_cell_click", OnSellSelection);
        _grid.AddListener("on_magic_selection_request", _OnMagicCellSelection);
        _grid.AddListener("on_move_request", _OnMoveRequest);
        // The player starts with the layout from GetFirstPlayerUnitsPositions; the shuffle step
        // later replaces it with GetMainPlayerUnitsPositions.
        _grid.ArrangePlayerUnits(
            "0",
            GetFirstPlayerUnitsPositions());
        _grid.ArrangeOpponentUnitsForSingle("1", GetAiUnitsPositions());
        _phase = 0;
        _controller.InitializeMusicButtons();
        // Lets the single-player controller end the tutorial early by loading the Main scene.
        _controller.AddListener("EVENT_FOR_EXIT_TUTORIAL", _LoadMainMenu);

        _DoPhase0();
    }

    /// <summary>
    /// Adds and initialises the analytics component and fits the scaler to the camera.
    /// </summary>
    protected override void OnInit() {
        var analiticManager = gameObject.AddComponent<AnaliticManager>();
        analiticManager.Initialize(true);
        _scaler.Initialize();
    }

    protected override void OnStart() {
        Dispatch(EVENT_ON_INSTALL_APP);
    }

    private void _LoadMainMenu(GameEvent evt) {
        _controller.LoadScene("Main");
    }

    #region callbacks
    /// <summary>
    /// Only acts in phase 1: it swaps in the main layout and moves on to phase 2. Presses at any
    /// other time do nothing.
    /// </summary>
    private void OnClickShuffleButton() {
        if(_phase == 1) {
            _grid.ArrangePlayerUnits(
                "0",
                GetMainPlayerUnitsPositions());
            _DoPhase2();
        }
    }

    /// <summary>
    /// In phase 4, it swaps the button panel for the magic panel before phase 5, which the fireball
    /// step relies on later.
    /// </summary>
    private void OnClickReadyButton() {
        if(_phase == 4) {
            _buttonsPanel.SetActive(false);
            _magicPanel.SetActive(true);
            _DoPhase5();
        }
    }

    /// <summary>
    /// One button drives five transitions. For example, with _phase at 8.5 a press runs _DoPhase9,
    /// which moves the second AI unit and lands on phase 10. In phases with no branch here, a press
    /// does nothing.
    /// </summary>
    private void OnClickProceedButton() {
        if(_phase == 0) {
            _DoPhase05();
        } else if(_phase == 0.5f) {
            _DoPhase1();
        } else if(_phase == 8.5f) {
            _DoPhase9();
        } else if(_phase == 14) {
            _DoPhase145();
        } else if(_phase == 14.5f) {
            _DoPhase15();
        }
    }

    /// <summary>
    /// Resets world time and stops every iTween animation before the main scene loads.
    /// _LoadMainScene is scheduled twice here, so the guard inside it decides which call actually
    /// loads.
    /// </summary>
    private void OnClickExitButton(GameEvent evt) {
        World.ResetTime();
        // перезагружаем сцену
        Invoke("_LoadMainScene", DELAY_LOAD_SCENE);
        ShowPreloader();
        // нужно убить все анимации
        iTween.Stop();
        Invoke("_LoadMainScene", DELAY_LOAD_SCENE);
    }

    /// <summary>
    /// Application.isLoadingLevel is true once a load is under way, so later scheduled calls return
    /// without starting a second load.
    /// </summary>
    private void _LoadMainScene() {
        // так как Invoke может вызываться неограниченное количество раз
        // нужно предусмотреть это
        if(!Application.isLoadingLevel) {
            LoadScene("Main");
        }
    }

    /// <summary>
    /// First press: initialises the world through the base OnInit and waits for the internet check.
    /// Once storage has been updated, presses go straight to _SharePost.
    /// </summary>
    private void OnClickShareButton(GameEvent evt) {
        World.ResetTime();
        if (_isAlreadyUpdateStorage) {
            _SharePost();
            return;
        }
        _InitializeWorld();
       
        ShowPreloader();
        World.GetInstance().AddListener("on_first_check_internet", _OnCheckInternet);
    }

    /// <summary>
    /// Calls the base class OnInit directly, which skips this class's own OnInit override
    /// (analytics and scaler setup).
    /// </summary>
    private void _InitializeWorld() {
        base.OnInit();
    }

    /// <summary>
    /// evt.Target carries true when online. In offline mode, the main scene is reloaded after 1
    /// second. In every case, the first-start flag for the main menu is cleared.
    /// </summary>
    private void _OnCheckInternet(GameEvent evt) {
        bool isOnline = (bool)evt.Target;
        bool isOffline = !isOnline;

        OnCheckInternetInTutorial(isOffline);
        World.SetFirstStartMainMenuScene(false);
        if (isOffline) {
            Invoke("_LoadMainScene", DELAY_LOAD_SCENE_OFFLINE_MODE);
        }
    }

    #endregion

    #region phases
    /// <summary>
    /// Each phase method sets _phase, hides the previous tip and shows its own. Methods that also
    /// move units do so through _grid with fixed inspector coordinates.
    /// </summary>
    private void _DoPhase0() {
        _phase = 0;
        _tipPhase0.SetActive(true);
    }

    private void _DoPhase05() {
        _phase = 0.5f;
        _tipPhase0.SetActive(false);
        _tipPhase05.SetActive(true);
    }

    private void _DoPhase1() {
        _phase = 1;
        _tipPhase05.SetActive(false);
        _tipPhase1.SetActive(true);
    }

    private void _DoPhase2() {
        _phase = 2;
        _tipPhase1.SetActive(false);
        _tipPhase2.SetActive(true);
    }

    private void _DoPhase3() {
        _phase = 3;
        _tipPhase2.SetActive(false);
        _tipPhase3.SetActive(true);
    }

    private void _DoPhase4() {
        _phase = 4;
        _tipPhase3.SetActive(false);
        _tipPhase4.SetActive(true);
    }

    private void _DoPhase5() {
        _tipPhase4.SetActive(false);
        _phase = 5;
        _tipPhase5.SetActive(true);
    }

    /// <summary>
    /// Scripted AI turn: transforms the first AI unit, moves it, then waits 2 seconds before phase
    /// 7 shows its tip.
    /// </summary>
    private void _DoPhase6() {
        _phase = 6;
        Cell cell = _grid.GetCellByCoordinates(_aiUnit1StartCoordinates);
        Cell moveTo = _grid.GetCellByCoordinates(_aiUnit1Phase2MoveToCoordinates);
        // Vector3.zero.x is 0, so key is 0 here. Phases 17, 20 and 14.5 use 1.
        int key = (int)Vector3.zero.x; // неопределенный тип врага

        cell.unit.ChangeUnitTo(3, key, false, false, DELAY_CHANGE_UNIT);
        _grid.MoveUnit(cell, moveTo, string.Empty, true);

        _tipPhase6.SetActive(false);
        // Invoke looks methods up by name, so renaming any phase method invoked this way also
        // needs the string changed.
        Invoke("_DoPhase7", DELAY_DO_PHASE_SEVEN);
    }

    private void _DoPhase7() {
        _phase = 7;
        _tipPhase7.SetActive(true);
    }

    /// <summary>
    /// Carries out the player's attack from the phase 3 cell to the phase 4 cell. It is triggered
    /// from _OnMoveRequest, which does not move the unit itself in phase 7.
    /// </summary>
    private void _DoPhase8() {
        _phase = 8;
        _tipPhase7.SetActive(false);
        Cell cellStart = _grid.GetCellByCoordinates(_playerUnit1Phase3MoveToCoordinates);
        Cell cellMoveTo = _grid.GetCellByCoordinates(_playerUnit1Phase4MoveToCoordinates);
        this.HandleUnitAttackWin(cellStart, cellMoveTo);
        _DoPhase85();
    }

    private void _DoPhase85() {
        _phase = 8.5f;
        _tipPhase85.SetActive(true);
    }

    /// <summary>
    /// Moves the second AI unit from its start cell to its phase 5 target, then goes straight to
    /// phase 10.
    /// </summary>
    private void _DoPhase9() {
        _tipPhase85.SetActive(false);
        _phase = 9;
        Cell cell = _grid.GetCellByCoordinates(_aiUnit2StartCoordinates);
        Cell moveTo = _grid.GetCellByCoordinates(_aiUnit2Phase5MoveToCoordinates);
        _grid.MoveUnit(cell, moveTo, string.Empty, true);
        _DoPhase10();
    }

    private void _DoPhase10() {
        _phase = 10;
        _tipPhase10.SetActive(true);
    }

    /// <summary>
    /// Reached only from OnClickFireballButton in phase 10. The magic pick that follows is handled
    /// in _OnMagicCellSelection.
    /// </summary>
    private void _DoPhase11() {
        _phase = 11;
        _tipPhase10.SetActive(false);
        _tipPhase11.SetActive(true);

        // грид из той ветки что была до мажика
        // нуждается в этой операции так как
        // монитор клика долже знать что от него нужно
        // понимать
        _grid.WaitForMagicSelection(1);
    }

    /// <summary>
    /// Runs after the fireball delay and moves the second AI unit one step further, from its phase
    /// 5 cell to its phase 8 cell.
    /// </summary>
    private void _DoPhase12() {
        _phase = 12;
        Cell cell = _grid.GetCellByCoordinates(_aiUnit2Phase5MoveToCoordinates);
        Cell moveTo = _grid.GetCellByCoordinates(_aiUnit2Phase8MoveToCoordinates);
        _grid.MoveUnit(cell, moveTo, string.Empty, true);

        _tipPhase11.SetActive(false);
        _DoPhase13();
    }

    /// <summary>
    /// Hides the cancel button and highlight, and sets the fireball icon to the disabled sprite's
    /// name, so the spell looks used.
    /// </summary>
    private void _DoPhase13() {
        _phase = 13;
        _cancelMagicButton.SetActive(false);
        _fireballButtonHighlight.SetActive(false);

        // выкл подсветку
        _fireballIconSprite.spriteName = _fireballIconDisabledSprite.spriteName;

        _tipPhase13.SetActive(true);
    }

    /// <summary>
    /// Reached via Invoke after the player's move to the phase 9 cell in phase 13.
    /// </summary>
    private void _DoPhase14() {
        _phase = 14;
        _tipPhase14.SetActive(true);
        _tipPhase13.SetActive(false);
    }

    /// <summary>
    /// The second AI unit moves from its phase 8 cell into the phase 10 cell through
    /// HandleAttackOnHole. The next tip waits _aiMoveDelay so the unit's death is seen first.
    /// </summary>
    private void _DoPhase145() {
        _phase = 14.5f;
        Cell cellStart = _grid.GetCellByCoordinates(_aiUnit2Phase8MoveToCoordinates);
        Cell cellMoveTo = _grid.GetCellByCoordinates(_aiUnit2Phase10MoveToCoordinates);
        HandleAttackOnHole(cellStart, cellMoveTo);

        _tipPhase14.SetActive(false);
        // задержка подсказки, для показа того, что юнит умер
        Invoke("_ActivateTip145", _aiMoveDelay);
    }

    private void _ActivateTip145() {
        _tipPhase145.SetActive(true);
    }

    private void _DoPhase15() {
        _tipPhase145.SetActive(false);
        _phase = 15;
        _tipPhase15.SetActive(true);
    }

    private void _DoPhase16() {
        _tipPhase15.SetActive(false);

        _phase = 16;
        _tieDialog.ShowDialogWithScaling();
        _tipPhase16.SetActive(true);
    }

    /// <summary>
    /// Runs after a weapon button press in phase 16, with chooseWeapon already set.
    /// </summary>
    private void _DoPhase17() {
        _phase = 17;

        _tieDialog.HideDialogWithScaling();
        _tipPhase16.SetActive(false);

        // Vector2.one.x is 1, so key is 1.
        int key = (int)Vector2.one.x; // неопределенный тип врага

        // вместо цикла, всегда один элемент и тд
        Cell cellKhsp = _grid.GetCellByCoordinates(_playerUnit1Phase9MoveToCoordinates);
        Cell cellAi = _grid.GetCellByCoordinates(_playerUnit1Phase11MoveToCoordinates);

        // The player's unit becomes the chosen weapon. The defender gets whatever GetLoseWeapon
        // returns for that choice, and then the attack is resolved.
        cellKhsp.unit.ChangeUnitTo(chooseWeapon, key, true, true, true);

        // создаём юнита который будет здесь обороняться
        int weapon = cellKhsp.unit.GetLoseWeapon(chooseWeapon);
        cellAi.unit.ChangeUnitTo(weapon, key, true, true, true);

        this.HandleUnitAttackWin(cellKhsp, cellAi);

        // Stored before the two Invokes so the teleport, 2 seconds later, finds the cell. The
        // change to weapon 1 (the value OnClickScissorsWeapon stores) is delayed 2.5 seconds, so
        // it lands after the teleport starts.
        _cellForTeleportWeapon = cellAi;
        cellAi.unit.ChangeUnitTo(1, key, true, true, DELAY_CHANGE_UNIT_TO_SCISSORS);

        // The teleport fires at 2 seconds and phase 18 after _aiMoveDelay; which comes first
        // depends on the inspector value.
        Invoke("_TeleportWeaponUnit", DELAY_TELEPORT_WEAPON);
        Invoke("_DoPhase18", _aiMoveDelay);
    }

    private void _TeleportWeaponUnit() {
        MagicSupport m = new MagicSupport(_grid);
        m.PlayTeleportAnimation(_cellForTeleportWeapon, true);
    }

    /// <summary>
    /// Scripted move of a third AI unit between two inspector cells, followed by the final tip 1.5
    /// seconds later.
    /// </summary>
    private void _DoPhase18() {
        _phase = 18;
        Cell cellStart = _grid.GetCellByCoordinates(_aiUnit3Phase14MoveFromCoordinates);
        Cell cellEnd = _grid.GetCellByCoordinates(_aiUnit3Phase14MoveToCoordinates);

        _grid.MoveUnit(cellStart, cellEnd, string.Empty, true);

        Invoke("_DoPhase19", 1.5f);
    }

    private void _DoPhase19() {
        _phase = 19;
        _tipPhase19.SetActive(true);
    }

    /// <summary>
    /// Final attack: the target cell's unit is transformed before the player's unit moves in, then
    /// the king animation plays and phase 21 follows after 2 seconds.
    /// </summary>
    private void DoPhase20() {
        _phase = 20;
        Cell cellStart = _grid.GetCellByCoordinates(_playerUnit1Phase11MoveToCoordinates);
        Cell cellMoveTo = _grid.GetCellByCoordinates(_playerUnit1Phase15MoveToCoordinates);

        int key = (int)Vector2.one.x; // неопределенный тип врага
        cellMoveTo.unit.ChangeUnitTo(4, key, false, false, true);

        this.HandleUnitAttackWin(cellStart, cellMoveTo);
        _PlayKingAttackAnimation();

        Invoke("DoPhase21", DELAY_DO_PHASE_TWENTY_ONE);
    }

    private void _PlayKingAttackAnimation() {
        // Finds the king through the controller's grid instead of _grid.
        Grid g = _controller.GetGrid();
        g.GetPlayersKingCell().unit.PlayKingAttackAnimation(0.2f);
    }

    /// <summary>
    /// Hides the last tip and pause menu, dispatches the tutorial-finished event and pauses music
    /// before showing the result.
    /// </summary>
    private void DoPhase21() {
        _phase = 21;
        _tipPhase19.SetActive(false);
        _pauseMenuPannel.SetActive(false);
        Dispatch(EVENT_ON_FINISH_TUTORIAL);

        _soundManager.PauseMusic();

        _ShowWinDialog();
    }

    /// <summary>
    /// Builds the result dialog from the Resources prefab; the field winDialog is later handed to
    /// SharePost.
    /// </summary>
    private void _ShowWinDialog() {

        UnityEngine.Object prefab = Resources.Load("Prefabs/DialogResultMatch");
        // Gives (0, 0, -3).
        Vector3 position = -OFFSET_WIN_DIALOG_ABOUT_Z * Vector3.forward;
        Quaternion rotation = Quaternion.identity;
        GameObject winWindowObject = (GameObject)Instantiate(
            prefab, 
            position, 
            rotation);
        winDialog = winWindowObject.GetComponent<DialogResultMatch>();

        winDialog.SetWinLoseAudioClip(true);
        winDialog.ShowDialogWithScaling();
        winDialog.SetTextTitle(true, World.GetLang("  Tutorial"));
        winDialog.SetTextSubTitile(true, World.GetLang("Completed"));
        // The bonus button starts the share flow, and the replay button, labelled Next, leaves for
        // the main scene. The menu and next buttons are hidden.
        winDialog.SetButtonBonus(true, World.GetLang("Earn 2x BONUS"), OnClickShareButton);
        winDialog.SetButtonMenu(false, "");
        winDialog.SetButtonNext(false, "");
        winDialog.SetButtonReplay(true, World.GetLang("Next"), OnClickExitButton);
        // Elements 4 and 6 are shown and raised by 30 units; element 2 is hidden.
        winDialog.ControlElement(4, true, OFFSET_COINS_LABEL * Vector3.up);
        winDialog.ControlElement(6, true, OFFSET_COINS_LABEL * Vector3.up);
        winDialog.ControlElement(2, false, Vector3.zero);
        // Matches the dialog's own audio to the current music volume.
        AudioSource audio = winDialog.gameObject.GetComponent<AudioSource>();
        audio.volume = _soundManager.musicVolume;
        // Animates the score from 0 to 100 over 3 seconds.
        winDialog.ShowAnimatedScores(
                0,
                EARNED_MONEY_FOR_TUTORIAL,
                0f,
                ANIMATION_DURATION
            );
    }
    #endregion

    /// <summary>
    /// The checks are separate ifs, not else-ifs. A phase change made in one block (2 to 3, 3 to 4)
    /// is already visible to the blocks below it during the same click.
    /// </summary>
    private void OnSellSelection(GameEvent evt) {

        Cell cell = (Cell)evt.Target;
        Debug.Log("On selection " + cell.coordinates);
        print("_phase: " + this._phase);
        // проверка на фазу и то что было нажато куда нужно
        if(this._phase == 2) {
            if(cell.coordinates == _playerKing1stPosition) {
                _grid.DoUnitSelect(cell);
                _DoPhase3();
            }
        }

        // Clicking the second king position teleports the unit from the first king position to it
        // and clears the selection.
        if(this._phase == 3) {
            if(cell.coordinates == _playerKing2ndPosition) {
                Cell pos = _grid.GetCellByCoordinates(_playerKing1stPosition);
                MagicSupport m = new MagicSupport(_grid);
                m.TeleportUnit(pos, cell);
                _grid.ResetSelection();
                _DoPhase4();
            }
        }

        // Any click in phase 5 swaps tip 5 for tip 6, but only a click on the unit's start cell
        // selects it.
        if(this._phase == 5) {
            if(cell.coordinates == _playerUnit1StartCoordinates) {
                _grid.DoUnitSelect(cell);
            }
            _tipPhase5.SetActive(false);
            _tipPhase6.SetActive(true);
        }

        if(this._phase == 7) {
            if(cell.coordinates == _playerUnit1Phase3MoveToCoordinates) {
                _grid.DoUnitSelect(cell);
            }
        }

        if(this._phase == 13) {
            if(cell.coordinates == _playerUnit1Phase4MoveToCoordinates) {
                _grid.DoUnitSelect(cell);
            }
        }

        if(this._phase == 15) {
            if(cell.coordinates == _playerUnit1Phase9MoveToCoordinates) {
                _grid.DoUnitSelect(cell);
            }
        }

        if(this._phase == 19) {
            if(cell.coordinates == _playerUnit1Phase11MoveToCoordinates) {
                _grid.DoUnitSelect(cell);
            }
        }
    }

    /// <summary>
    /// Only the designated target in phase 11 counts. It gets the fireball, and phase 12 is
    /// scheduled after _aiMoveDelay.
    /// </summary>
    private void _OnMagicCellSelection(GameEvent evt) {
        Cell cell = (Cell)evt.Target;

        Debug.Log("On magic selection");
        if(this._phase == 11) {
            if(cell.coordinates == _aiUnitPhase7ToBeShootWithFireballCoordinates) {
                this._ApplyFireball(cell);
                Invoke("_DoPhase12", _aiMoveDelay);
                // Clears the grid's pending magic selection that _DoPhase11 started.
                _grid.ResetMagicSelectionCounter();
            }
        }
    }

    /// <summary>
    /// evt.Target is a two-cell list: index 0 is the origin and index 1 the destination. Only the
    /// destination is checked against the phase's target.
    /// </summary>
    private void _OnMoveRequest(GameEvent evt) {
        List<Cell> cellList = (List<Cell>)evt.Target;
        // In phases 5 and 13, the unit is moved here. In phases 7, 15 and 19, the called phase
        // method performs or skips the move itself.
        Cell cellFrom = cellList[0];
        Cell cellTo = cellList[1];

        if(this._phase == 5) {
            if(cellTo.coordinates == _playerUnit1Phase3MoveToCoordinates) {
                _grid.MoveUnit(cellFrom, cellTo, string.Empty, true);
                Invoke("_DoPhase6", _aiMoveDelay);
            }
        } else if(this._phase == 7) {
            if(cellTo.coordinates == _playerUnit1Phase4MoveToCoordinates) {
                _DoPhase8();
            }
        } else if(this._phase == 13) {
            if(cellTo.coordinates == _playerUnit1Phase9MoveToCoordinates) {
                _grid.MoveUnit(cellFrom, cellTo, string.Empty, true);
                Invoke("_DoPhase14", _aiMoveDelay);
            }
        } else if(this._phase == 15) {
            if(cellTo.coordinates == _playerUnit1Phase11MoveToCoordinates) {
                _DoPhase16();
            }
        } else if(this._phase == 19) {
            // The cheer plays on every move request in phase 19, even when the destination is not
            // the target.
            _soundManager.PlayOneShotAudio(_soundManager._kingVictoryHurey, 0.0f);
            if(cellTo.coordinates == _playerUnit1Phase15MoveToCoordinates) {
                DoPhase20();
            }
        }
    }

    #region clickhelpers
    /// <summary>
    /// Acts only in phase 10; it enters the magic-selection phase and highlights the fireball
    /// spell.
    /// </summary>
    public void OnClickFireballButton() {
        if(this._phase == 10) {
            _DoPhase11();
            _magicPanelComponent.HighlightSpell(MagicEffect.Fireball);
        }
    }

    /// <summary>
    /// The three weapon buttons store 1, 2 or 3 and share OnClickWeapon, which moves on only in
    /// phase 16.
    /// </summary>
    protected void OnClickScissorsWeapon() {
        chooseWeapon = 1;
        OnClickWeapon();
    }

    protected void OnClickStoneWeapon() {
        chooseWeapon = 2;
        OnClickWeapon();
    }

    protected void OnClickPaperWeapon() {
        chooseWeapon = 3;
        OnClickWeapon();
    }

    protected void OnClickWeapon() {
        if(this._phase == 16) {
            _DoPhase17();
        }
    }

    #endregion

    #region actions
    /// <summary>
    /// A winning attack is scripted as a plain move into the target cell.
    /// </summary>
    protected void HandleUnitAttackWin(Cell moveFrom, Cell moveTo) {
        _grid.MoveUnit(moveFrom, moveTo, string.Empty, true);
    }

    /// <summary>
    /// The comet is instantiated and shot at the cell, and the target unit is destroyed at the same
    /// time, without waiting for the comet.
    /// </summary>
    private void _ApplyFireball(Cell targetCell) {
        UnityEngine.Object prefab = Resources.Load("Prefabs/Comet");
        GameObject prefabInstance = (GameObject)Instantiate(prefab);
        Comet comet = prefabInstance.GetComponent<Comet>();
        comet.Shoot(targetCell);

        // убить юнит которого настигла ракета
        targetCell.unit.DestroyYourself(UNIT_FIREBALL_SHOT_SELFDESTROY_SPEED);
    }

    /// <summary>
    /// Moves the unit into the target cell with the grid's dying move, clears the selection, then
    /// transforms the unit there and forces it visible.
    /// </summary>
    private void HandleAttackOnHole(Cell cellFrom, Cell cellTo) {
        _grid.MoveUnitToDie(cellFrom, cellTo, string.Empty, true);
        _grid.ResetSelection();

        int key = (int)Vector3.one.x; // неопределенный тип врага

        cellTo.unit.ChangeUnitTo(5, key, true, true, true);
        cellTo.unit.isVisible = true;
    }
    #endregion

    #region positions
    /// <summary>
    /// Eight entries with first component 1–4 and second 5 or 6. These are the same pairs as
    /// GetFirstPlayerUnitsPositions, but the third component differs; for example, (1,5) holds 2 at
    /// start and 5 after the shuffle.
    /// </summary>
    protected List<Vector4> GetMainPlayerUnitsPositions() {
        return new List<Vector4>{
            new Vector4(1, 5, 5, 0),
            new Vector4(2, 5, 3, 0),
            new Vector4(3, 5, 1, 0),
            new Vector4(4, 5, 4, 0),
            new Vector4(1, 6, 2, 0),
            new Vector4(2, 6, 3, 0),
            new Vector4(3, 6, 1, 0),
            new Vector4(4, 6, 3, 0)
        };
    }

    /// <summary>
    /// Layout used by Start; phase 1's shuffle replaces it.
    /// </summary>
    protected List<Vector4> GetFirstPlayerUnitsPositions() {
        return new List<Vector4>{
            new Vector4(1, 5, 2, 0),
            new Vector4(2, 5, 4, 0),
            new Vector4(3, 5, 1, 0),
            new Vector4(4, 5, 3, 0),
            new Vector4(1, 6, 1, 0),
            new Vector4(2, 6, 5, 0),
            new Vector4(3, 6, 1, 0),
            new Vector4(4, 6, 3, 0)
        };
    }

    /// <summary>
    /// Eight entries whose second component is 1 or 2, given to the grid as side "1".
    /// </summary>
    protected List<Vector4> GetAiUnitsPositions() {
        return new List<Vector4>{
            new Vector4(1, 1, 2, 0),
            new Vector4(2, 1, 5, 0),
            new Vector4(3, 1, 1, 0),
            new Vector4(4, 1, 3, 0),
            new Vector4(1, 2, 1, 0),
            new Vector4(2, 2, 3, 0),
            new Vector4(3, 2, 1, 0),
            new Vector4(4, 2, 2, 0)
        };
    }
    #endregion

    #region SurrenderButton

    /// <summary>
    /// The first call creates the dialog, sets its text and subscribes to its yes button. Later
    /// calls reuse the stored instance and show it with scaling.
    /// </summary>
    public void OnClickSurrenderButton(int buttonValue) {
        HidePreloader();
        // Unity overloads != on UnityEngine.Object, so a destroyed dialog also counts as missing
        // and is recreated.
        if (_IsExistObject(_dialogExit)) {
            _dialogExit.ShowDialogWithScaling();
        } else {
            _dialogExit = Dialog.CreateInstance("Exit");
            _dialogExit.SetText(World.GetLang("Skip Tutorial?"));
            _dialogExit.AddListener("on_click_yes", _OnClickButtonYesDialogExit);
        }
    }

    /// <summary>
    /// Skipping the tutorial resets world time and loads the main scene behind the preloader.
    /// </summary>
    private void _OnClickButtonYesDialogExit(GameEvent someevent) {
        World.ResetTime();
        ShowPreloader();
        LoadScene("Main");
    }
    
    #endregion
    /// <summary>
    /// Called after storage updates. The base handler always runs, but the flag lets only the first
    /// call trigger the share post.
    /// </summary>
    protected override void OnFinishUpdateStorage(GameEvent evt) {
        Debug.Log("Turorial::OnFinishUpdateStorage");
        base.OnFinishUpdateStorage(evt);
        if (_isAlreadyUpdateStorage) {
            return;
        }
        _isAlreadyUpdateStorage = true;

        World.SetFirstStartMainMenuScene(false);
        _SharePost();
    }

    /// <summary>
    /// Each call builds a new SharePost with the share callback, the 100-coin reward and the win
    /// dialog, replacing the previous instance in the field.
    /// </summary>
    private void _SharePost() {
        _sharePost = new SharePost(
            OnClickShareButton, 
            EARNED_MONEY_FOR_TUTORIAL, 
            winDialog);
    }

    private bool _IsExistObject(UnityEngine.Object obj) {
        return obj != null;
    }
}
