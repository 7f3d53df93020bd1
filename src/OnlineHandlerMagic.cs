/*
 * Connects the spell panel of an online match to the spell logic and the server. The constructor
 * builds a MagicSupport over the grid singleton, subscribes to its reset and spell-use events, and
 * listens for cell-selection requests from the grid. InitializeMagicPanels picks a panel by the
 * stored race and loads spell counts from user storage into MagicSupport and the count labels. A
 * spell button either dispatches a buy request when the player holds none of that spell, or turns
 * the spell mode on or off. A chosen cell goes to MagicSupport, whose spell-use event withdraws
 * stock, updates the labels and sends the matching server request.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Norveren;
using Norveren.Event;

public class OnlineHandlerMagic : EventDispatcher { 
    /// <summary>
    /// Names of direct children of the root object passed to the constructor; each one holds a
    /// MagicPanel component.
    /// </summary>
    private const string NAME_IRON_MAGIC_PANEL      = "IronMagicPanel";
    private const string NAME_PAPIRUS_MAGIC_PANEL   = "PapirusMagicPanel";

    /// <summary>
    /// Dispatched with a GameEvent that carries the storage product id, for example
    /// "magic_teleport", when the player clicks a spell they hold none of.
    /// </summary>
    public const string EVENT_REQUEST_BUY_MAGIC     = "on_request_buy_magic";

    private MagicSupport                _magic;
    private OnlinePlayerController      _controller;
    
    private GameObject                  _ironMagicPanelObject;
    private GameObject                  _papirusMagicPanelObject;

    private MagicPanel                  _ironMagicPanel;
    private MagicPanel                  _papirusMagicPanel;
    /// <summary>
    /// Panel for the player's race, set by InitializeMagicPanels; the click handlers and
    /// MagicResetHandler all use it, so that method must run first.
    /// </summary>
    private MagicPanel                  _currentMagicPanel;

    private UserStorageComponent        _userStorage;
    /// <summary>
    /// Fireball and lightning share this label, since each race panel shows only one of the two.
    /// </summary>
    private UILabel                     _killMagicCountLabel;
    private UILabel                     _freezeCountLabel;
    private UILabel                     _teleportCountLabel;

    private Grid                        _grid;
    /// <summary>
    /// Button of the last spell whose purchase was requested; ToogleMagicBuyPreloader works on it,
    /// so it is set only after such a click.
    /// </summary>
    private GameObject                  _magicBuyPreloader;

    /// <summary>
    /// Set only when a fireball or lightning request is sent, and read back by the getters below.
    /// </summary>
    private Cell                        _cellTarget;
    private MagicEffect                 _currentMagic;

    /// <summary>
    /// Toggled by SetAllowMagicBuy; when false, clicks on a spell with no stock do nothing.
    /// </summary>
    private bool                        _isMagicForBuyClickable = true;

    
    public OnlineHandlerMagic(GameObject magicPanelRoot) {
        _grid                   = Grid.GetInstance();
        _magic                  = new MagicSupport(_grid);
        _magic.isOnline         = true;


        _magic.OnMagicReset                           += MagicResetHandler;
        _magic.OnSpellUse                             += HandleSpellUse;

        // The grid raises this event with the selected Cell as the event target.
        _grid.AddListener("on_magic_selection_request", HandleMagicSelectionRequest);
        
        _userStorage            = UserStorageComponent.GetInstance();
        _controller             = (OnlinePlayerController) SceneController.GetInstance();

        _ironMagicPanelObject   = magicPanelRoot.transform.FindChild(NAME_IRON_MAGIC_PANEL).gameObject;
        _papirusMagicPanelObject= magicPanelRoot.transform.FindChild(NAME_PAPIRUS_MAGIC_PANEL).gameObject;

        _ironMagicPanel         = _ironMagicPanelObject.GetComponent<MagicPanel>();
        _papirusMagicPanel      = _papirusMagicPanelObject.GetComponent<MagicPanel>();
    }

    public Cell GetTargetCellForApllyMagic() {
        return _cellTarget;
    }

    public MagicEffect GetCurrentMagic() {
        return _currentMagic;
    }

    public void ResetCurrentMagic() {
        _currentMagic = MagicEffect.None;
    }

    public MagicSupport GetMagicSupport() {
        return _magic;
    }

    public void SetAllowMagicBuy(bool state) {
        _isMagicForBuyClickable = state;
    }

    /// <summary>
    /// Does nothing once the round has ended. A missing "playersRace" key falls back to "0", which
    /// selects the iron panel with fireball. "1" selects the papirus panel with lightning. Any
    /// other value leaves the panels and the current panel as they were.
    /// </summary>
    public void InitializeMagicPanels() {
        if (_controller.IsRoundEnded()) {
            return;
        }

        string notRect  = "0";
        string playersRace = PlayerPrefs.GetString("playersRace", notRect);

        string playersRaceIron = 0.ToString();
        string playersRacePapirus = 1.ToString();

        if (playersRace == playersRaceIron) {
            _ironMagicPanelObject.SetActive(true);
            _papirusMagicPanelObject.SetActive(false);

            _InitialMagicCountsLabels(_ironMagicPanelObject, "TestButton_Fireball", "FireBallCount", "magic_fireball");

            _currentMagicPanel = _ironMagicPanel;

        } else if (playersRace == playersRacePapirus) {
            _ironMagicPanelObject.SetActive(false);
            _papirusMagicPanelObject.SetActive(true);

            _InitialMagicCountsLabels(_papirusMagicPanelObject, "TestButton_Lightning", "LightningCount", "magic_flash");

            _currentMagicPanel = _papirusMagicPanel;

        }

        // Counts go into MagicSupport first, so the refresh in MagicResetHandler sees the current
        // stock.
        _UpdateMagicAmount();
        MagicResetHandler();

    }

    /// <summary>
    /// Maps each effect to its storage product id; lightning's product is "magic_flash".
    /// </summary>
    private void _UpdateMagicAmount() {
        _magic.SetMagic(MagicEffect.Fireball, _userStorage.GetProductCount("magic_fireball"));
        _magic.SetMagic(MagicEffect.Lightning, _userStorage.GetProductCount("magic_flash"));
        _magic.SetMagic(MagicEffect.Freeze, _userStorage.GetProductCount("magic_freeze"));
        _magic.SetMagic(MagicEffect.Teleport, _userStorage.GetProductCount("magic_teleport"));
    }


    /// <summary>
    /// Each label shows the stored count, or "+" when the count is not above zero, as a cue to buy.
    /// For example, a freeze count of 3 shows "3", and 0 shows "+".
    /// </summary>
    private void _InitialMagicCountsLabels(GameObject magicPanel, string raceKillMagic, string raceKillMagicChild, string getKillMagic) {
        _killMagicCountLabel = magicPanel.transform.FindChild(raceKillMagic).FindChild(raceKillMagicChild).GetComponent<UILabel>();

        _freezeCountLabel   = magicPanel.transform.FindChild("TestButton_Freeze").FindChild("FreezeCount").GetComponent<UILabel>();
        _teleportCountLabel = magicPanel.transform.FindChild("TestButton_Teleport").FindChild("TeleportCount").GetComponent<UILabel>();

        int killCount       = _userStorage.GetProductCount(getKillMagic);
        _killMagicCountLabel.text  = Convert.ToString(killCount);
        if (!_HasObjectInStorage(getKillMagic)) {
            _killMagicCountLabel.text = "+";
        }

        int freezeCount     = _userStorage.GetProductCount("magic_freeze");
        _freezeCountLabel.text = Convert.ToString(freezeCount);
        if (!_HasObjectInStorage("magic_freeze")) {
            _freezeCountLabel.text = "+";
        }

        int teleportCount   = _userStorage.GetProductCount("magic_teleport");
        _teleportCountLabel.text = Convert.ToString(teleportCount);
        if (!_HasObjectInStorage("magic_teleport")) {
            _teleportCountLabel.text = "+";
        }

    }

    public void       OnClickCancelMagicButton(int buttonValue) {
        if (IsMagicUsingAllowed()) {
            _grid.ResetSelection();
            _magic.CancelMagic();
            _currentMagicPanel.Refresh(_magic.GetAvailableMagic());
        }
    }
    

    /// <summary>
    /// Every spell button follows the same steps. With no stock it requests a purchase. If
    /// MagicSupport reports the spell unavailable, it stops. If the spell is already active, a
    /// second click cancels it. Otherwise the spell starts, but only after the round has begun and
    /// during the player's turn.
    /// </summary>
    public void OnClickTeleportAllyUnitButton() {
        if (!_HasObjectInStorage("magic_teleport")) {
            if (!_isMagicForBuyClickable) return;

            // Remembers the button so that ToogleMagicBuyPreloader can show its loading animation
            // while the purchase runs.
            _SetMagicBuyPreloader(_currentMagicPanel.gameObject.transform.Find("TestButton_Teleport").gameObject);
            Dispatch(EVENT_REQUEST_BUY_MAGIC, new GameEvent("magic_teleport"));
            return;
        }

        if (!_magic.IsMagicAvailable(MagicEffect.Teleport)) {
            return;
        }

        // A second click on the active spell cancels it and clears the panel highlight.
        if (_magic.GetCurrentMagicEffect() == MagicEffect.Teleport) {
            _magic.CancelMagic();
            _currentMagicPanel.ResetAllHighlight();
        } else {
            if (IsMagicUsingAllowed()) {
                _grid.ResetSelection();
                _magic.StartTeleportAllyUnit();
                _currentMagicPanel.HighlightSpell(MagicEffect.Teleport);

            }
        }
    }


    /// <summary>
    /// Fireball version of the same pattern; the grid selection is cleared both before and after
    /// the spell mode starts.
    /// </summary>
    public void OnClickFireballButton() {

        if (!_HasObjectInStorage("magic_fireball")) {
            if (!_isMagicForBuyClickable) return;

            _SetMagicBuyPreloader(_currentMagicPanel.gameObject.transform.Find("TestButton_Fireball").gameObject);
            Dispatch(EVENT_REQUEST_BUY_MAGIC, new GameEvent("magic_fireball"));
            return;
        }

        if (!_magic.IsMagicAvailable(MagicEffect.Fireball)) {
            return;
        }

        if (_magic.GetCurrentMagicEffect() == MagicEffect.Fireball) {
            _magic.CancelMagic();
            _currentMagicPanel.ResetAllHighlight();
        } else {
            if (IsMagicUsingAllowed()) {
                _grid.ResetSelection();
                _magic.StartFireballMagic();
                _grid.ResetSelection();
                _currentMagicPanel.HighlightSpell(MagicEffect.Fireball);

            }
        }
    }


    /// <summary>
    /// Lightning version; its stock is stored under "magic_flash" and its button sits only on the
    /// papirus panel.
    /// </summary>
    public void OnClickLightningButton() {
        if (!_HasObjectInStorage("magic_flash")) {
            if (!_isMagicForBuyClickable) return;

            _SetMagicBuyPreloader(_currentMagicPanel.gameObject.transform.Find("TestButton_Lightning").gameObject);
            Dispatch(EVENT_REQUEST_BUY_MAGIC, new GameEvent("magic_flash"));
            return;
        }

        if (!_magic.IsMagicAvailable(MagicEffect.Lightning)) {
            return;
        }

        if (_magic.GetCurrentMagicEffect() == MagicEffect.Lightning) {
            _magic.CancelMagic();
            _currentMagicPanel.ResetAllHighlight();
        } else {
            if (IsMagicUsingAllowed()) {
                _grid.ResetSelection();
                _magic.StartLightninglMagic();
                _grid.ResetSelection();
                _currentMagicPanel.HighlightSpell(MagicEffect.Lightning);

            }
        }
    }


    /// <summary>
    /// Freeze version; it calls UseFreezeMagic where the other spells call a Start method.
    /// </summary>
    public void OnClickFreezeButton() {
        
        if (!_HasObjectInStorage("magic_freeze")) {
            if (!_isMagicForBuyClickable) return;

            _SetMagicBuyPreloader(_currentMagicPanel.gameObject.transform.Find("TestButton_Freeze").gameObject);
            Dispatch(EVENT_REQUEST_BUY_MAGIC, new GameEvent("magic_freeze"));
            return;
        }

        if (!_magic.IsMagicAvailable(MagicEffect.Freeze)) {
            return;
        }

        if (_magic.GetCurrentMagicEffect() == MagicEffect.Freeze) {
            _magic.CancelMagic();
            _currentMagicPanel.ResetAllHighlight();
        } else {
            if (IsMagicUsingAllowed()) {
                _grid.ResetSelection();
                _magic.UseFreezeMagic();
                _grid.ResetSelection();
                _currentMagicPanel.HighlightSpell(MagicEffect.Freeze);

            }
        }
    }

    private void _SetMagicBuyPreloader(GameObject currentMagic) {
        _magicBuyPreloader = currentMagic;
    }

    private bool _HasObjectInStorage(string thing) {
        return _userStorage.GetProductCount(thing) > 0;
    }

    /// <summary>
    /// Needs a prior buy click to have set _magicBuyPreloader; shows or hides that button's
    /// "LoadingAnimation" child.
    /// </summary>
    public void ToogleMagicBuyPreloader(bool state) {
        _magicBuyPreloader.transform.Find("LoadingAnimation")
            .gameObject.SetActive(state);
    }

    /// <summary>
    /// Ignores blocked cells and any selection the controller's timer does not allow. It then
    /// blocks strokes for a time set by the active spell: 1.5 for fireball and lightning, 0.5 for
    /// teleport and 0 for freeze. These checks read the effect before HandleMagicCellSelection
    /// runs, and only then does that call get the cell.
    /// </summary>
    public void HandleMagicSelectionRequest(GameEvent evt) {
        Cell cell = (Cell) evt.Target;

        if (cell.IsBlocked()) {
            return;
        }

        if (!_controller.IsAllowMagicByTimer()) {
            return;
        }

        if (_magic.GetCurrentMagicEffect() == MagicEffect.Freeze) {
            _controller.BlockStrokeOnSeconds(0);
        }
        
        if (_magic.GetCurrentMagicEffect() == MagicEffect.Fireball) {
            _controller.BlockStrokeOnSeconds(1.5f);
        }

        if (_magic.GetCurrentMagicEffect() == MagicEffect.Teleport) {
            _controller.BlockStrokeOnSeconds(0.5f);
        }

        if (_magic.GetCurrentMagicEffect() == MagicEffect.Lightning) {
            _controller.BlockStrokeOnSeconds(1.5f);
        }

        _magic.HandleMagicCellSelection(cell);
    }

    /// <summary>
    /// Runs on MagicSupport's OnMagicReset event and at the end of InitializeMagicPanels.
    /// </summary>
    void MagicResetHandler() {
        _currentMagicPanel.ResetAllHighlight();
        _currentMagicPanel.Refresh(_magic.GetAvailableMagic());
    }


    private bool IsMagicUsingAllowed() {
        return (_controller.IsRaundStarted() && _controller.IsPlayersTurn());
    }

    /// <summary>
    /// The server method is found by name through reflection. For example, Fireball gives
    /// "SendFireballMagicRequest". Type.GetMethod with only a name finds public methods only, so
    /// the Send methods below must stay public and keep this naming. Stock is withdrawn before the
    /// request is sent.
    /// </summary>
    void HandleSpellUse(MagicEffect spell, List<Cell> cellList) {
        _controller._UpdateClickEventForPassButton();
        string spellName    =  spell.ToString();
        string sender       =  "Send" + spellName + "MagicRequest";
        var    SendMethod   =  this.GetType().GetMethod(sender);


        _UseMagic(spell);


        SendMethod.Invoke(this, new object[] { cellList });
    }

    
    /// <summary>
    /// When the stock reaches zero, InitializeMagicPanels rebuilds the panel so the label shows
    /// "+". Otherwise only this spell's label is updated with the new count.
    /// </summary>
    private void _UseMagic(MagicEffect effect) {      
        string objectName = _GetMagicProductName(effect);
        _userStorage.WithdrawObject(objectName);
        if (!_HasObjectInStorage(objectName)) {
            InitializeMagicPanels();
        } else {
            UILabel label = _GetLabelCountOfMagicEffect(effect);
            label.text = _userStorage.GetProduct(objectName).count.ToString();
        }
        
    }

    /// <summary>
    /// Example: Lightning becomes "lightning", then "flash", giving "magic_flash"; Fireball gives
    /// "magic_fireball".
    /// </summary>
    private string _GetMagicProductName(MagicEffect effect) {
        string name      = effect.ToString().ToLower();
        if (name.Equals("lightning")) {
            name = "flash";
        }

        string objectName = "magic_" + name;
        return objectName;
    }

    /// <summary>
    /// Any effect other than the four spells, including None, throws.
    /// </summary>
    private UILabel _GetLabelCountOfMagicEffect(MagicEffect effect) {
        if (effect == MagicEffect.Fireball || effect == MagicEffect.Lightning) {
            return _killMagicCountLabel;
        }

        if (effect == MagicEffect.Freeze) {
            return _freezeCountLabel;
        }

        if (effect == MagicEffect.Teleport) {
            return _teleportCountLabel;
        }

        throw new Exception("OnlineHandlerMagic::_GetLabelCountOfMagicEffect [No this Effect]");
    }

    /// <summary>
    /// Takes the first cell of the list and sends its y coordinate before x. It then stores the
    /// cell and the effect for GetTargetCellForApllyMagic and GetCurrentMagic.
    /// </summary>
    public void SendFireballMagicRequest(List<Cell> cellList)
    {
        _controller.serverInteractor.SendFireballMagicRequest(cellList[0].coordinates.y, cellList[0].coordinates.x);
        _cellTarget = cellList[0];
        _currentMagic = MagicEffect.Fireball;
    }

    public void SendLightningMagicRequest(List<Cell> cellList)
    {
        _controller.serverInteractor.SendLightningMagicRequest(cellList[0].coordinates.y, cellList[0].coordinates.x);
        _cellTarget   = cellList[0];
        _currentMagic = MagicEffect.Lightning;
    }


    /// <summary>
    /// Unlike fireball and lightning, this leaves _cellTarget and _currentMagic untouched.
    /// </summary>
    public void SendFreezeMagicRequest(List<Cell> cellList)
    {
        _controller.serverInteractor.SendFreezeMagicRequest(cellList[0].coordinates.y, cellList[0].coordinates.x);
    }

    /// <summary>
    /// Reads the first two cells of the list and sends each as y then x, in list order.
    /// </summary>
    public void SendTeleportMagicRequest(List<Cell> cellList)
    {
        _controller.serverInteractor.SendTeleportMagicRequest
        (
            cellList[0].coordinates.y,
            cellList[0].coordinates.x,
            cellList[1].coordinates.y,
            cellList[1].coordinates.x
        );
    }

}
