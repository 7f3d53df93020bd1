/*
 * Keeps a charge count per spell and runs each cast against a Grid. A Start or Use method puts the
 * grid into a selection mode and records the current effect, then HandleMagicCellSelection sends
 * each clicked cell to that effect's handler. The handler checks the target, spends a charge,
 * raises OnSpellUse and calls the matching Apply method. Fireball and Lightning spawn a Comet
 * prefab, Teleport moves or swaps units, and Freeze freezes enemy units. Every spawned effect
 * object stays in _listMagicAnimations until it reports it has finished, and _ResetMagic closes
 * each cast.
 */
using UnityEngine;
using System.Collections.Generic;
using Norveren;
using Norveren.Event;

public class MagicSupport : EventDispatcher
{
    public const string EVENT_ON_TELEPORT_UNIT_TO_EMPTY_CELL = "on_teleport_unit_to_empty_cell";

    public delegate void MagicEventsHandler();
    public delegate void MagicKillsUnitEventHandler(Unit unit);
    public delegate void SpellUseEventHandler(MagicEffect spell, List<Cell> cellList);
    private const float OFFSET_TELEPORT_ANIMATION = 0.01f;
    private const float OFFSET_APPLIED_ANIMATION = 0.01f;
    /// <summary>
    /// Passed as the last argument to ChangeUnitTo when a king or hole is hit.
    /// </summary>
    private const float DELAY_VISIBLE_KING_AND_HOLE_AFTER_ATTACK = 0.75f;
    private const float DELAY_MAGIC_CHEATER_SOUND = 1.5f;
    /// <summary>
    /// Used as the destroy speed for units killed by Fireball or Lightning, and also for removing
    /// the phantom copy left behind at a teleport's source cell.
    /// </summary>
    private const float UNIT_FIREBALL_SHOT_SELFDESTROY_SPEED = 1f;
    private const int FLY_STAR_DELAY_FOR_NON_WARRIOR_UNITS = 1;
    /// <summary>
    /// Limits the cheater sound to two plays, because nothing in this class resets
    /// _countPlayKillSound.
    /// </summary>
    private const int MAX_COUNT_KILL_SOUND = 2;


    /// <summary>
    /// The three events start with empty handlers, so they can be raised without a null check.
    /// </summary>
    public event MagicEventsHandler OnMagicReset = () => { };
    public event SpellUseEventHandler OnSpellUse = (spell, cellList) => { };
    public event MagicKillsUnitEventHandler MagicKillsUnitEvent = (unit) => { };

    private Grid _grid;
    private MagicEffect _currentMagicEffect;
    /// <summary>
    /// Double-move state: while _isDoubleMoveEnabled is set, OnChangeTurn counts _doubleMovesLeft
    /// down.
    /// </summary>
    private int _doubleMovesLeft;
    private bool _isDoubleMoveEnabled = false;
    /// <summary>
    /// Charges left for each effect. The Handle and Apply methods index it directly, so an effect
    /// must be added through AddMagic or SetMagic before it is cast.
    /// </summary>
    private Dictionary<MagicEffect, int> _magicAvailable = new Dictionary<MagicEffect, int>();
    /// <summary>
    /// Cells picked during the current cast. For Teleport it holds at most the cell of the selected
    /// allied unit.
    /// </summary>
    private List<Cell> magicCells = new List<Cell>();
    /// <summary>
    /// Effect objects that are still playing. Each is added when spawned and removed by its finish
    /// or self-destroy callback.
    /// </summary>
    private List<GameObject> _listMagicAnimations = new List<GameObject>();
    private int _countPlayKillSound = 0;

    /// <summary>
    /// If isOnline is set, Fireball and Lightning clicks only raise OnSpellUse and apply nothing
    /// here. If isEmulator is set, they raise the event and also apply locally. Freeze reads
    /// isOnline to pick its duration.
    /// </summary>
    public bool isEmulator = false;
    public bool isOnline = false;
   /// <summary>
   /// When set, Fireball and Lightning also accept blocked cells as targets.
   /// </summary>
   private bool _isAllowDestroyBlockOnCell = false;

    public MagicSupport(Grid grid)
    {
        _grid = grid;
    }

    public Dictionary<MagicEffect, int> GetAvailableMagic()
    {
        return _magicAvailable;
    }

    /// <summary>
    /// An existing entry gets amount added and returns at once, so only a newly created entry is
    /// clamped. For example, AddMagic(Freeze, -2) on a missing key stores 0.
    /// </summary>
    public void AddMagic(MagicEffect magicEffect, int amount)
    {
        if (_magicAvailable.ContainsKey(magicEffect))
        {
            _magicAvailable[magicEffect] += amount;
            return;
        }
        else
        {
            _magicAvailable.Add(magicEffect, amount);
        }

        if (_magicAvailable[magicEffect] < 0)
        {
            _magicAvailable[magicEffect] = 0;
        }
    }

    public void SetStateAllowDestroyBlockOnCell(bool state)
    {
        _isAllowDestroyBlockOnCell = state;
    }

    /// <summary>
    /// Overwrites an existing entry as given. Only a new entry is clamped to 0.
    /// </summary>
    public void SetMagic(MagicEffect magicEffect, int amount)
    {
        if (_magicAvailable.ContainsKey(magicEffect))
        {
            _magicAvailable[magicEffect] = amount;
            return;
        }
        else
        {
            _magicAvailable.Add(magicEffect, amount);
        }

        if (_magicAvailable[magicEffect] < 0)
        {
            _magicAvailable[magicEffect] = 0;
        }
    }

    /// <summary>
    /// Every cast ends here: the effect is cleared, the highlighted cells are turned off, and the
    /// grid returns to normal selection before OnMagicReset fires.
    /// </summary>
    private void _ResetMagic()
    {
        _currentMagicEffect = MagicEffect.None;

        foreach (Cell cell in magicCells) {
            cell.DisableSelectionArea();
        }

        magicCells.Clear();

        _grid.WaitForMagicSelection(UnitSelectionType.NORMAL);
        _grid.ResetSelection();
        _grid.ResetMagicSelectionCounter();

        if (OnMagicReset != null)
        {
            OnMagicReset();
        }
    }

    public void CancelMagic()
    {
        _ResetMagic();
    }

    public MagicEffect GetCurrentMagicEffect()
    {
        return _currentMagicEffect;
    }

    /// <summary>
    /// Effects with no handler here, None included, ignore the click.
    /// </summary>
    public void HandleMagicCellSelection(Cell cell)
    {
       

        if (_currentMagicEffect == MagicEffect.Teleport)
        {
           _HandleTeleportAllyUnitCellClick(cell);
        } else if (_currentMagicEffect == MagicEffect.Fireball)
        {
            _HandleFireballCellClick(cell);
        } else if (_currentMagicEffect == MagicEffect.Lightning)
        {
            _HandleLightingCellClick(cell);
        } else if (_currentMagicEffect == MagicEffect.Freeze)
        {
            _HandleFreezeCellClick(cell);
        }
    }

    //===================================
    // TELEPORT
    //===================================
    public void StartTeleportAllyUnit()
    {
        _grid.WaitForMagicSelection(UnitSelectionType.MAGIC_MOVEMENT);
        _currentMagicEffect = MagicEffect.Teleport;
    }

    /// <summary>
    /// Teleport takes two clicks: first a cell with an allied unit, then a free cell. Blocked
    /// cells, boss cells and enemy units are ignored, and clicking another ally replaces the
    /// earlier pick.
    /// </summary>
    private void _HandleTeleportAllyUnitCellClick(Cell cell)
    {
        if (cell.IsBlocked())
        {
            return;
        }

        if (cell.HasBoss() == true)
        {
            return;
        }

        if (cell.HasUnit())
        {
            if (cell.unit.IsAllied() == true)
            {
                if (magicCells.Count > 0)
                {
                    _grid.ResetSelection();
                }

                magicCells.Clear();
                magicCells.Add(cell);
                _grid.DoUnitSelect(cell);
            }
        } else
        {
            // A free cell completes the spell only after an ally has been picked. OnSpellUse
            // receives [source, destination].
            if (magicCells.Count == 1)
            {
                List<Cell> unitAndTaretCell = new List<Cell>();
                unitAndTaretCell.Add(magicCells[0]);
                unitAndTaretCell.Add(cell);

                OnSpellUse(MagicEffect.Teleport, unitAndTaretCell);

                ApplyTeleportAllyUnit(cell);
            }            
        }
    }

    /// <summary>
    /// Needs magicCells[0] set by an earlier ally click, and a Teleport entry in _magicAvailable.
    /// </summary>
    public void ApplyTeleportAllyUnit(Cell targetCell)
    {
        _magicAvailable[MagicEffect.Teleport] = _magicAvailable[MagicEffect.Teleport] - 1;
        TeleportUnit(magicCells[0], targetCell);
        _ResetMagic();
    }

    //===================================
    // FIREBALL
    //===================================

    public void StartFireballMagic()
    {
        _grid.WaitForMagicSelection(UnitSelectionType.MAGIC_KILL);
        _currentMagicEffect = MagicEffect.Fireball;
    }

    /// <summary>
    /// A cell is a valid target if it holds an enemy unit base, or if it is blocked while block
    /// destruction is allowed. An allied unit on an unblocked cell is rejected.
    /// </summary>
    private bool _IsAllowAttackCellByKillMagic(Cell cell)
    {
        UnitBase cellUnitBase = cell.GetUnitBase();
        bool isEnemyUnitBase = cellUnitBase != null && cellUnitBase.IsAllied() == false;
        bool isEmptyBlockCell = cell.IsBlocked() && _isAllowDestroyBlockOnCell;

        return isEnemyUnitBase || isEmptyBlockCell;
    }

    private void _HandleFireballCellClick(Cell targetCell)
    {
        if(_IsAllowAttackCellByKillMagic(targetCell) == false)
        {
            return;
        }

        // The charge is spent before the mode branch, so online mode spends it even though the
        // effect is not applied here.
        _magicAvailable[MagicEffect.Fireball] = _magicAvailable[MagicEffect.Fireball] - 1;

        if (isOnline)
        {
            List<Cell> cell = new List<Cell>();
            cell.Add(targetCell);

            OnSpellUse(MagicEffect.Fireball, cell);
        }
        else if (isEmulator) {

            List<Cell> cell = new List<Cell>();
            cell.Add(targetCell);

            OnSpellUse(MagicEffect.Fireball, cell);

            ApplyFireballMagic(targetCell);
        } else
        {
            ApplyFireballMagic(targetCell);
        }
    }

    /// <summary>
    /// Picks a random clip from magicCheaterSounds and plays it after 1.5 seconds. The counter goes
    /// up before the empty-array check, so a call that finds no clips still counts as a play.
    /// </summary>
    private void _PlayKillMagicSound(Cell targetCell)
    {
        if (_IsAllowPlayKillMagicSound(targetCell))
        {
            _countPlayKillSound++;

            SoundManager soundManager = SoundManager.GetInstanse();
            int soundCount = soundManager.magicCheaterSounds.Length;

            if (soundCount == 0)
            {
                return;
            }

            int randomValue = Random.Range(0, soundCount);
            AudioClip clip = soundManager.magicCheaterSounds[randomValue];
            soundManager.PlayOneShotAudio(clip, DELAY_MAGIC_CHEATER_SOUND);
        }
    }

    /// <summary>
    /// The target must hold an allied unit base, and fewer than MAX_COUNT_KILL_SOUND plays may have
    /// happened.
    /// </summary>
    private bool _IsAllowPlayKillMagicSound(Cell targetCell)
    {
        return targetCell.GetUnitBase() != null
                && targetCell.GetUnitBase().IsAllied()
                && _countPlayKillSound < MAX_COUNT_KILL_SOUND;
    }

    /// <summary>
    /// After the comet is spawned, aimed and tracked, exactly one outcome runs. A boss gets a
    /// boss-attack event, an empty cell only resets, a king or hole is converted, and any other
    /// unit is killed.
    /// </summary>
    public void ApplyFireballMagic(Cell targetCell)
    {
        Debug.Log("ApplyFireballMagic");
        targetCell.DisableCellShadowed();
        GameObject cometGameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Comet"));
        Comet comet = cometGameObject.GetComponent<Comet>();
        comet.Shoot(targetCell);
        _OnStartCometAnimation(comet);
        _PlayKillMagicSound(targetCell);
       
        // The boss is checked first, so a boss cell never reaches the unit branches.
        if (targetCell.HasBoss())
        {
            Dispatch("on_attack_boss_by_magic", new GameEvent());         
            _ResetMagic() ;
            return;
        }

        if (targetCell.unit == null) {
            _ResetMagic();
            return;
        }

        if (targetCell.unit.IsKing()) {

            _OnAttackKingByKillMagic(targetCell.unit);

        } else if (targetCell.unit.IsHole()) {

            _OnAttackHoleByKillMagic(targetCell.unit);

        } else {

            MagicKillsUnitEvent(targetCell.unit);
            targetCell.unit.DestroyYourself(UNIT_FIREBALL_SHOT_SELFDESTROY_SPEED);
            _ResetMagic();
        }
    }

    private void _OnAttackHoleByKillMagic(Unit holeUnit)
    {
        // Evaluates to 0, while the king branch passes 1.
        int typeChangeHole = (int) Vector2.zero.x;
        holeUnit.ChangeUnitTo(100, typeChangeHole, true, true, DELAY_VISIBLE_KING_AND_HOLE_AFTER_ATTACK);
        holeUnit.isVisible = true;
        holeUnit.FlyStarToGridStar(FLY_STAR_DELAY_FOR_NON_WARRIOR_UNITS);
        _ResetMagic();
    }

    private void _OnAttackKingByKillMagic(Unit kingUnit)
    {
        int typeChangeHole = (int) Vector2.one.x;
        kingUnit.ChangeUnitTo(100, typeChangeHole, false, false, DELAY_VISIBLE_KING_AND_HOLE_AFTER_ATTACK);
        kingUnit.isVisible = true;
        kingUnit.FlyStarToGridStar(FLY_STAR_DELAY_FOR_NON_WARRIOR_UNITS);
        _ResetMagic();     
    }

    //======================================
    // LIGHTING
    //======================================

    public void StartLightninglMagic()
    {
        _grid.WaitForMagicSelection(UnitSelectionType.MAGIC_KILL);
        _currentMagicEffect = MagicEffect.Lightning;
    }

    private void _HandleLightingCellClick(Cell targetCell)
    {
        if (_IsAllowAttackCellByKillMagic(targetCell) == false)
        {
            return;
        }

        _magicAvailable[MagicEffect.Lightning] = _magicAvailable[MagicEffect.Lightning] - 1;

        if (isOnline)
        {
            List<Cell> cell = new List<Cell>();
            cell.Add(targetCell);

            OnSpellUse(MagicEffect.Lightning, cell);
        } else if (isEmulator) {
            List<Cell> cell = new List<Cell>();
            cell.Add(targetCell);

            OnSpellUse(MagicEffect.Lightning, cell);

            ApplyLightningMagic(targetCell);
        } else
        {
            ApplyLightningMagic(targetCell);
        }
    }

    /// <summary>
    /// Same outcomes as ApplyFireballMagic, but it spawns the Lightning prefab.
    /// </summary>
    public void ApplyLightningMagic(Cell targetCell)
    {
        targetCell.DisableCellShadowed();
        GameObject cometGameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Lightning"));
        Comet comet = cometGameObject.GetComponent<Comet>();
        comet.Shoot(targetCell);
        _OnStartCometAnimation(comet);
        _PlayKillMagicSound(targetCell);
        if (targetCell.HasBoss())
        {
            Dispatch("on_attack_boss_by_magic", new GameEvent());        
            _ResetMagic();
            return;
        }

        if (targetCell.unit == null) {
            _ResetMagic();
            return;
        }

        if (targetCell.unit.IsKing()) {

            _OnAttackKingByKillMagic(targetCell.unit);

        } else if (targetCell.unit.IsHole()) {

            _OnAttackHoleByKillMagic(targetCell.unit);
        } else {

            MagicKillsUnitEvent(targetCell.unit);
            targetCell.unit.DestroyYourself(UNIT_FIREBALL_SHOT_SELFDESTROY_SPEED);
            _ResetMagic();
        }
    }

    //------------------------------------------
    // MAGIC IN EMPTY CELLS
    //------------------------------------------
    public void ApplyMagicInEmptyCell(MagicEffect magicEffect, Cell targetCell)
    {
        string magicPrefab = string.Empty;

        // Every effect other than Lightning uses the Comet prefab.
        if (magicEffect == MagicEffect.Lightning){
            magicPrefab = "Prefabs/Lightning";
        } else {
            magicPrefab = "Prefabs/Comet";
        }

        GameObject cometGameObject = (GameObject)Instantiate(Resources.Load(magicPrefab));
        Comet comet = cometGameObject.GetComponent<Comet>();
        comet.Shoot(targetCell);
        _OnStartCometAnimation(comet);
    }

    //------------------------------------------
    // COMET ANIMATION
    //------------------------------------------
    private void _OnStartCometAnimation(Comet cometComponent)
    {
        // The peak event unblocks the target cell, and the finish event stops the comet being
        // tracked.
        cometComponent.AddListener(Comet.EVENT_ON_FINISH_ANIMATION, _OnFinishAnimationComet);
        cometComponent.AddListener(Comet.EVENT_ON_MAX_PEAK_ANIMATION, _OnMaxPeakAnimationComet);
        _listMagicAnimations.Add(cometComponent.gameObject);
    }

    private void _OnMaxPeakAnimationComet(GameEvent evt)
    {
        Comet cometTarget = (Comet)evt.Target;
        // Lets a blocked target cell become unblocked in the middle of the animation, not when the
        // comet lands.
        cometTarget.GetTargetCell().SetBlocked(false);
    }

    private void _OnFinishAnimationComet(GameEvent evt)
    {
        Comet cometTarget = (Comet)evt.Target;
        _listMagicAnimations.Remove(cometTarget.gameObject);
    }

    //--------------------------------------------
    // IS CASTING MAGIC
    //--------------------------------------------
    public bool IsPalyingAnimation()
    {
        // True while any comet, teleport or applied animation has been registered and has not yet
        // reported that it is done.
        return _listMagicAnimations.Count != 0;
    }

    //--------------------------------------------
    // TELEPORT CELLS
    //--------------------------------------------
    public void TeleportUnit(Cell cellFrom, Cell cellTo)
    {
        // A cell with no unit and no boss is an empty target and receives the unit. Any other cell
        // swaps units with the source.
        if (cellTo.HasUnit() == false && cellTo.HasBoss() == false)
        {
            if (cellTo.HasItem())
            {   
                // Packs the move as (fromX, fromY, toX, toY) for the item-pickup event.
                Vector4 vec4From = new Vector4(cellFrom.coordinates.x, cellFrom.coordinates.y, cellTo.coordinates.x, cellTo.coordinates.y);
                Dispatch("on_pickup_item_by_teleport", new GameEvent(vec4From));
            }

            _TeleportUnitToEmptyCell(cellFrom, cellTo);

            List<Cell> cellList = new List<Cell>();
            cellList.Add(cellFrom);
            cellList.Add(cellTo);

            // Broadcast through SceneController with the list [from, to].
            SceneController.GetInstance().Dispatch(EVENT_ON_TELEPORT_UNIT_TO_EMPTY_CELL, new GameEvent(cellList));

        } else
        {
            Debug.Log("MagicSupport::TeleportUnit [ToOccupiedCell]");
            _TeleportUnitToOccupiedCell(cellFrom, cellTo);
        }
    }

    private void _TeleportUnitToEmptyCell(Cell cellFrom, Cell cellTo)
    {
        Debug.Log("From = " + cellFrom + " To = " + cellTo);

        cellTo.DisableSelectionArea();
        cellFrom.DisableSelectionArea();
        cellFrom.unit.StopRunning();
        // A copy of the unit is made at the source with the same pose, scale and parent, so it can
        // fade out where the unit was.
        GameObject newUnit = (GameObject)Instantiate(cellFrom.unit.gameObject, cellFrom.unit.transform.position, cellFrom.unit.transform.rotation);
        newUnit.transform.localScale = cellFrom.unit.transform.lossyScale;
        newUnit.transform.parent = cellFrom.unit.transform.parent;
        Unit unitComponent = newUnit.GetComponent<Unit>();
       
        newUnit.transform.GetChild(1).transform.gameObject.SetActive(false);

        // The original unit moves to the destination, and the copy briefly takes its place in
        // cellFrom.
        cellTo.unit = cellFrom.unit;
        cellFrom.unit = unitComponent;

        cellTo.unit.transform.position = cellTo.transform.position;
        cellTo.unit.Appear(false);

        cellTo.unit.cell = cellTo;

        // The copy fades out as a phantom and cellFrom is left empty.
        cellFrom.unit.RemoveAsFantom(UNIT_FIREBALL_SHOT_SELFDESTROY_SPEED);
        cellFrom.unit = null;

        PlayTeleportAnimation(cellTo);
        PlayTeleportAnimation(cellFrom);
    }

    private void _TeleportUnitToOccupiedCell(Cell cellFrom, Cell cellTo)
    {
        cellTo.DisableSelectionArea();
        cellFrom.DisableSelectionArea();
        cellFrom.unit.StopRunning();
        PlayTeleportAnimation(cellTo);
        PlayTeleportAnimation(cellFrom);
        // Both units replay their appear animation before their cell references and positions are
        // swapped.
        cellFrom.unit.Appear(false);
        cellTo.unit.Appear(false);

        Unit temporarayUnit = cellFrom.unit;
        cellFrom.unit = cellTo.unit;
        cellFrom.unit.cell = cellFrom;

        cellTo.unit = temporarayUnit;
        cellTo.unit.cell = cellTo;

        cellFrom.unit.transform.position = cellFrom.transform.position;
        cellTo.unit.transform.position = cellTo.transform.position;
      
    }

    /// <summary>
    /// Vector3.forward is (0,0,1), so the effect sits 0.01 lower in z than the cell. playSound
    /// turns the prefab's AudioSource on or off.
    /// </summary>
    public void PlayTeleportAnimation(Cell cell, bool playSound = true)
    {
        Object prefab = Resources.Load("Prefabs/Teleport", typeof(GameObject));
        GameObject teleportAnimation = (GameObject)Instantiate(prefab);
        _OnStartTeleportAnimation(teleportAnimation);
        teleportAnimation.GetComponent<AudioSource>().enabled = playSound;
        teleportAnimation.transform.position = cell.transform.position - OFFSET_TELEPORT_ANIMATION * Vector3.forward;
    }

    private void _OnStartTeleportAnimation(GameObject teleportAnimation)
    {
        _listMagicAnimations.Add(teleportAnimation);      
        // The prefab must carry a SelfDestroy component, whose event removes the object from
        // tracking.
        teleportAnimation.GetComponent<SelfDestroy>().AddListener(SelfDestroy.EVENT_ON_SELF_DESTROY, _OnDestroyTeleportAnimation);
    }

    private void _OnDestroyTeleportAnimation(GameEvent evt)
    {
        SelfDestroy selfDestoyTarget = (SelfDestroy)evt.Target;
        _listMagicAnimations.Remove(selfDestoyTarget.gameObject);
    }

    //-------------------------------------------
    // Freeze Magic
    //-------------------------------------------
    public void PlayMagicAppliedAnimation(Cell cell)
    {
        Object prefab = Resources.Load("Prefabs/MagicAppliedAnimation", typeof(GameObject));
        GameObject magicAppliedAnimation = (GameObject)Instantiate(prefab);
        _OnStartFreezeAnimation(magicAppliedAnimation);
        magicAppliedAnimation.transform.position = cell.transform.position - OFFSET_APPLIED_ANIMATION * Vector3.forward;

    }

    private void _OnStartFreezeAnimation(GameObject magicAppliedAnimation)
    {
        // Registered like the teleport effect, so IsPalyingAnimation stays true until it
        // self-destroys.
        magicAppliedAnimation.GetComponent<SelfDestroy>().AddListener(SelfDestroy.EVENT_ON_SELF_DESTROY, _OnDestroyFreezeAnimation);
        _listMagicAnimations.Add(magicAppliedAnimation);
    }

    private void _OnDestroyFreezeAnimation(GameEvent evt)
    {
        SelfDestroy selfDestoyTarget = (SelfDestroy)evt.Target;
        _listMagicAnimations.Remove(selfDestoyTarget.gameObject);
    }

    public void UseFreezeMagic()
    {
        _grid.WaitForMagicSelection(UnitSelectionType.MAGIC_KILL);
        _currentMagicEffect = MagicEffect.Freeze;
    }

    /// <summary>
    /// Only enemy units can be frozen. Empty cells and allies are ignored and no charge is spent.
    /// Freeze always raises OnSpellUse and applies locally, whatever the mode.
    /// </summary>
    private void _HandleFreezeCellClick(Cell targetCell)
    {
        if (targetCell.HasUnit() == false)
        {
            return;
        }

        if (targetCell.unit.IsAllied() == false)
        {
            _magicAvailable[MagicEffect.Freeze] = _magicAvailable[MagicEffect.Freeze] - 1;

            List<Cell> cellList = new List<Cell>();
            cellList.Add(targetCell);

            OnSpellUse(MagicEffect.Freeze, cellList);

            ApplyFreezeMagic(targetCell);
        }
    }

    public void ApplyFreezeMagic(Cell targetCell)
    {
        // 5 when offline, 3 when online.
        int freezeTimes = 5;

        if (isOnline) {
            freezeTimes = 3;
        }

        // If the cell has become empty, the animation and reset still run.
        if (targetCell.HasUnit()) {
            targetCell.unit.SetUnitFrozen(freezeTimes);
        } 

        PlayMagicAppliedAnimation(targetCell);
        _ResetMagic();
    }

    //--------------------------------------------
    // DOUBLE MOVE 
    //--------------------------------------------
    public void OnChangeTurn()
    {
        // For example, with _doubleMovesLeft at 2 the second turn change brings it to 0 and turns
        // double move off.
        if (_isDoubleMoveEnabled == false)
        {
            return;
        }
        _doubleMovesLeft--;

        if (_doubleMovesLeft <= 0)
        {
            _isDoubleMoveEnabled = false;
        }
    }

    //--------------------------------------------
    // IS MAGIC AVAILABLE
    //--------------------------------------------
    public bool IsMagicAvailable(MagicEffect effect)
    {
        // The dictionary indexer throws KeyNotFoundException if the effect was never added. A
        // count of 0 or less returns false.
        if (_magicAvailable[effect] > 0)
        {
            return true;
        } else
        {
            return false;
        }
    }

}
