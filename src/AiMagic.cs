/*
 * Decides and casts the computer side's spells during its turn on the shared Grid singleton. Spell
 * charges live in the MagicSupport passed to the constructor, seeded from optional level data, and
 * each cast through these helpers removes one charge. AiTurnMagic runs king protection first and
 * then an attack on the player's king. Both steps read the hidden player king's likely position
 * from possiblePlayerKingCells, which RecalculatePosibleKingCell rebuilds from the player's units.
 * The damage spell is Fireball for the IRON race and Lightning otherwise, and teleport targets are
 * picked by scoring empty cells by their neighbours.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;

public class AiMagic {
    /// <summary>
    /// Charges removed per cast; _GetWeightSecurityForCell also adds it as the +1 score for each
    /// non-allied neighbour.
    /// </summary>
    private const int ONE_UNIT_MAGIC = 1;
    /// <summary>
    /// Penalty per allied neighbour when scoring a teleport destination, e.g. four non-allied and
    /// one allied neighbour score 4 - 4 = 0, which is never picked.
    /// </summary>
    private const int DELTA_SECURITY_WEIGHT = 4;
    /// <summary>
    /// Hidden AI-unit limits for protecting the king: the little-field limit applies up to
    /// COLUMN_AMOUNT_FOR_CHANGE_LOGIK_PROTECT_KING columns, the big-field limit above it.
    /// </summary>
    private const int MIN_VALUE_POSIBLE_HIDDEN_KING_FOR_LITTLE_FIELD = 3;
    private const int MIN_VALUE_POSIBLE_HIDDEN_KING_FOR_BIG_FIELD = 4;
    private const int COLUMN_AMOUNT_FOR_CHANGE_LOGIK_PROTECT_KING = 4;
    private const int MAGIC_COUNT_FOR_CHANGE_LOGIK_ATTACK = 2;
    /// <summary>
    /// Hidden player-unit limit for attacking when at most MAX_RANGE_ACCEPT_MAGIC charges are left.
    /// </summary>
    private const int MIN_POSIBLE_PLAYER_KING_FOR_ATTACK = 3;
    /// <summary>
    /// MAX_RANGE_ACCEPT_MAGIC is also the total-charge cutoff in _IsAttackPossibilityPlayerKing.
    /// </summary>
    private const int MIN_RANGE_ACCEPT_MAGIC = 1;
    private const int MAX_RANGE_ACCEPT_MAGIC = 2;

    /// <summary>
    /// Candidate cells for the player's king. RecalculatePosibleKingCell clears and refills it, and
    /// the attack helpers shuffle it in place, so its order is random and only meaningful after a
    /// rebuild.
    /// </summary>
    protected List<Cell> possiblePlayerKingCells = new List<Cell>();
    protected MagicSupport opponentMagic;
    protected Game.World.Race opponentRace;
    /// <summary>
    /// Candidate most recently drawn by _FindRandomEmptyCellClosePosiblePlayerKing.
    /// </summary>
    protected Cell posiblePlayerKing;
    protected Grid grid;

    public MagicEffect currentMagic;
    Dictionary<Unit,int> _dictTypeEnemyUnitHypothesis = new Dictionary<Unit, int>();

    /// <summary>
    /// The online and emulator flags are set before any counts. Without levelData no counts are
    /// set, so MagicSupport keeps whatever it already held.
    /// </summary>
    public AiMagic(MagicSupport opponentMagic, Dictionary<string, object> levelData = null) {
        this.opponentMagic = opponentMagic;
        this.opponentRace = Game.World.GetOpponentRace();
        grid = Grid.GetInstance();
        _InitializeMagicSupport();

        if (levelData == null) return;

        // When levelData is given, the "magic" key must exist because the dictionary indexer
        // throws on a missing key, unlike the count keys, which are checked with ContainsKey.
        bool needInitializeMagic = Convert.ToBoolean(levelData["magic"]);
        if (needInitializeMagic) {
            _InitializeMagicCount(levelData);
        }
        else {
            _InitializeMagicCountByZero();
        }
    }

    /// <summary>
    /// Returns the first visible allied unit next to the AI king, or null. Which unit counts as
    /// first depends on the order of FindCloseCells.
    /// </summary>
    Unit _GetVisibleDangerUnit() {
        Cell playerKingCell = grid.GetOpponentsKingCell();
        List<Cell> listCellsWithDangerUnit = grid.FindCloseCells(playerKingCell, x => x.unit != null && x.unit.IsAllied() && x.unit.isVisible);
        if (grid.IsListCellsExist(listCellsWithDangerUnit)) {
            return listCellsWithDangerUnit[0].unit;
        }
        return null;
    }

    /// <summary>
    /// Only the race's own damage spell is zeroed, along with Freeze and Teleport.
    /// </summary>
    void _InitializeMagicCountByZero() {
        _InitializeKillMagicCount(0);
        opponentMagic.SetMagic(MagicEffect.Freeze, 0);
        opponentMagic.SetMagic(MagicEffect.Teleport, 0);
    }

    public MagicSupport GetAiMagicSupport() {
        return opponentMagic;
    }

    void _InitializeMagicSupport() {
        opponentMagic.isOnline = false;
        opponentMagic.isEmulator = true;
    }

    /// <summary>
    /// Each count key is optional and defaults to 0. Values are parsed from their string form, so a
    /// boxed 2 or the text "2" both work, while non-numeric text makes int.Parse throw.
    /// </summary>
    void _InitializeMagicCount(Dictionary<string, object> levelData) {
        int killMagicCount = 0;
        if (levelData.ContainsKey("killMagic")) {
            killMagicCount = int.Parse(levelData["killMagic"].ToString());
        }

        _InitializeKillMagicCount(killMagicCount);
        int freezeMagicCount = 0;
        int teleportMagicCount = 0;

        if (levelData.ContainsKey("freezeMagic")) {
            freezeMagicCount = int.Parse(levelData["freezeMagic"].ToString());
        }
        if (levelData.ContainsKey("teleportMagic")) {
            teleportMagicCount = int.Parse(levelData["teleportMagic"].ToString());
        }

        opponentMagic.SetMagic(MagicEffect.Freeze, freezeMagicCount);
        opponentMagic.SetMagic(MagicEffect.Teleport, teleportMagicCount);
    }

    /// <summary>
    /// Sets only the race's damage spell; the other damage effect's count is left untouched.
    /// </summary>
    void _InitializeKillMagicCount(int killMagicCount) {
        if (_IsOpponentRaceIron()) {
            opponentMagic.SetMagic(MagicEffect.Fireball, killMagicCount);
        }
        else {
            opponentMagic.SetMagic(MagicEffect.Lightning, killMagicCount);
        }
    }

    /// <summary>
    /// Protection spends charges before the attack runs, so the attack sees only the counts left
    /// over and may cast a second spell in the same turn.
    /// </summary>
    public void AiTurnMagic() {
        _ProtectionAiKing();
        _AttackPlayerKing();
    }

    void _AttackPlayerKing() {
        // Nothing is cast unless the player king exists and is visible, or few enough hidden
        // player units remain for the current charges.
        bool isAttackPossibility = _IsAttackPossibilityPlayerKing();
        if (!isAttackPossibility) return;
        // Evaluating this also rebuilds possiblePlayerKingCells, because the && in
        // _ChooseMagicForAttackAiKing always runs _IsPlayerKingDetectExectly first.
        MagicEffect magicToUse = _ChooseMagicForAttackAiKing();

        if (magicToUse == MagicEffect.None) return;

        bool isUsedMagic = false;
        // If the teleport returns false, for example because no empty cell borders the chosen
        // candidate, control falls through to the damage spell.
        if (magicToUse == MagicEffect.Teleport) {
            isUsedMagic = TeleportToPosibleKing();
        }

        if (isUsedMagic) {
            return;
        }
        Cell playerKingCell = grid.GetPlayersKingCell();
        // When the king is visible, the target is the first adjacent allied unit that is not a
        // hole. ShootKillMagic returns false and casts nothing when no damage charge is left.
        if (playerKingCell.unit.isVisible) {
           var closeUnitToKing = grid.FindCloseCells(playerKingCell, x => x.unit != null && x.unit.IsAllied() && !x.unit.IsHole());
           if (closeUnitToKing.Count > 0) {
                ShootKillMagic(closeUnitToKing[0]);
                return;
            }
        }
       
        // The list is reshuffled to pick a random candidate, and a visible candidate is left
        // unshot.
        possiblePlayerKingCells.Shuffle();
        if (possiblePlayerKingCells[0].unit.isVisible) {
            //magic is not used
            return;
        }
        ShootKillMagic(possiblePlayerKingCells[0]);
    }

    MagicEffect _ChooseMagicForAttackAiKing() {
        // Teleport is chosen only when the king is pinned to exactly one cell; otherwise the same
        // count rule as protection decides.
        if (_IsPlayerKingDetectExectly() && _IsTeleportMagicExist()) {
            return MagicEffect.Teleport;
        }
        return _ChooseMagicForProtectAiKing();
    }

    bool _IsTeleportMagicExist() {
        return opponentMagic.GetAvailableMagic()[MagicEffect.Teleport] > 0;
    }

    bool _IsPlayerKingDetectExectly() {
        // Rebuilds the shared candidate list as a side effect.
        RecalculatePosibleKingCell();
        return possiblePlayerKingCells.Count == 1;
    }

    /// <summary>
    /// Example: no visible king, 2 damage and 1 teleport charges give a total of 3, which exceeds
    /// 2, so it attacks only if 3 or fewer hidden, unstroked player units remain. A total of 1 or 2
    /// falls back to the fixed limit of 3.
    /// </summary>
    bool _IsAttackPossibilityPlayerKing() {
        Cell playerKingCell = grid.GetPlayersKingCell();

        if (!grid.IsExistObject(playerKingCell)) {
            return false;
        }

        if (playerKingCell.unit.isVisible) {
            return true;
        }

        List<Cell> playerCells = GetPlayerCells();

        List<Cell> playerWarriorCells = playerCells.Where(x => !x.unit.isVisible && !x.unit.isStroked).ToList();
        MagicEffect killMagicEffect = GetKillMagicEffect();
        int amountKillMagic = opponentMagic.GetAvailableMagic()[killMagicEffect];
        int amountTeleportMagic = opponentMagic.GetAvailableMagic()[MagicEffect.Teleport];
        int allmagicuse = amountKillMagic + amountTeleportMagic;
        if (allmagicuse == 0) {
            return false;
        }
        if (allmagicuse > MAX_RANGE_ACCEPT_MAGIC) {
            return playerWarriorCells.Count <= allmagicuse;
        }
        return playerWarriorCells.Count <= MIN_POSIBLE_PLAYER_KING_FOR_ATTACK;
    }

    /// <summary>
    /// Returns a random empty, non-blocked cell anywhere on the grid, or null when there is none.
    /// </summary>
    public Cell FindRandomEmptyCell() {
        List<Cell> cellsWithoutUnits = _GetEmptyCells();
        cellsWithoutUnits.Shuffle();

        if (grid.IsListCellsExist(cellsWithoutUnits)) {
            return cellsWithoutUnits[0];
        }
        return null;
    }

    List<Cell> _GetEmptyCells() {
        Dictionary<Vector2, Cell>.ValueCollection allCells = grid.GetCells().Values;
        List<Cell> cellsWithoutUnits = new List<Cell>();

        foreach (Cell cell in allCells) {
            if (_IsEmptyCell(cell)) {
                cellsWithoutUnits.Add(cell);
            }
        }
        return cellsWithoutUnits;
    }

    /// <summary>
    /// A cell is empty only when it has no unit base at all and is not blocked.
    /// </summary>
    bool _IsEmptyCell(Cell cell) {
        return !grid.IsExistObject(cell.GetUnitBase()) && !cell.IsBlocked();
    }

    Cell _FindEmptyCellClosePosiblePlayerKingCell() {
        RecalculatePosibleKingCell();
        return _FindRandomEmptyCellClosePosiblePlayerKing();
    }

    /// <summary>
    /// Draws a random candidate king, then a random non-blocked neighbour of it for which HasUnit
    /// is false. It returns null when there are no candidates or no such neighbour.
    /// </summary>
    Cell _FindRandomEmptyCellClosePosiblePlayerKing() {
        Cell cell = null;
        if (!grid.IsListCellsExist(possiblePlayerKingCells)) {
            return null;
        }
        possiblePlayerKingCells.Shuffle();
        posiblePlayerKing = possiblePlayerKingCells[0];
        List<Cell> closePosPlayerKingCells = _FindCloseCellsNonBlocked(posiblePlayerKing);
        List<Cell> cellsWithoutUnit = new List<Cell>();

        foreach (Cell closeCell in closePosPlayerKingCells) {
            if (!closeCell.HasUnit()) {
                cellsWithoutUnit.Add(closeCell);
            }
        }

        if (grid.IsListCellsExist(cellsWithoutUnit)) {
            cellsWithoutUnit.Shuffle();
            cell = cellsWithoutUnit[0];
        }

        return cell;
    }

    /// <summary>
    /// A player unit is a candidate when it is not stroked, or when it is visible and a hole, since
    /// &amp;&amp; binds tighter than ||. Example: three hidden, unstroked units give three
    /// candidates.
    /// </summary>
    public List<Cell> RecalculatePosibleKingCell() {
        possiblePlayerKingCells.Clear();
        List<Cell> playerCells = GetPlayerCells();
        foreach (Cell cell in playerCells) {
            if (!cell.unit.isStroked || cell.unit.isVisible && cell.unit.IsHole()) {
                possiblePlayerKingCells.Add(cell);
            }
            // A visible king overrides the scan, so the list is reduced to that single cell and
            // returned at once, even if other candidates were already added.
            if (cell.unit.isVisible && cell.unit.IsKing()) {
                possiblePlayerKingCells.Clear();
                possiblePlayerKingCells.Add(cell);
                return possiblePlayerKingCells;
            }

        }
        return possiblePlayerKingCells;
    }

    /// <summary>
    /// Protection first tries to teleport a counter-unit next to a visible attacker that no
    /// adjacent AI unit can already beat. If that does not happen, it falls back to the general
    /// protection spell.
    /// </summary>
    void _ProtectionAiKing() {
        bool isProtectPossibility = _IsProtectAiKing();
        if (!isProtectPossibility) return;

        bool isMagicUsed = false;
         //(check for king pretection)
        Unit dangerUnit = _GetVisibleDangerUnit();
        // A null danger unit counts as already handled, so the teleport attempt, which
        // dereferences the unit, is skipped.
        if (!_IsDangerUnitKillThroughAiMove(dangerUnit)) {
            isMagicUsed = _EffortTeleportWinUnitToDangerUnit(dangerUnit);
        }
        if (isMagicUsed) return;

        _EffortMagicForProtectKing();
    }



    bool _IsDangerUnitKillThroughAiMove(Unit dangerUnit) {
        if (dangerUnit == null) return true;

        // Asks the danger unit which class beats it, then looks for a non-allied neighbour of
        // exactly that class.
        int dangerUnitWinWeaponClass = dangerUnit.GetWinWeapon(dangerUnit.unitClass);
        List<Cell> closeCellsWithAiUnit = grid.FindCloseCells(dangerUnit.cell
            , x => x.unit != null && !x.unit.IsAllied() && x.unit.unitClass.Equals(dangerUnitWinWeaponClass));

        return closeCellsWithAiUnit.Count > 0;
    }

    bool _EffortTeleportWinUnitToDangerUnit(Unit dangerUnit) {
        bool isMagicUsed = false;
        if (!opponentMagic.IsMagicAvailable(MagicEffect.Teleport)) return false;

        int dangerUnitWinWeaponClass = dangerUnit.GetWinWeapon(dangerUnit.unitClass);

        List<Cell> cellsWithAiUnits = GetAiCells();

        // all units which win dangerUnit
        List<Cell> cellsWithWinUnit;
        // Every AI unit of the winning class, wherever it stands on the grid, is a candidate to
        // move.
        cellsWithWinUnit = cellsWithAiUnits.Where(x => x.unit.unitClass == dangerUnitWinWeaponClass).ToList();

        List<Cell> cellsNearDangerUnit =  grid.FindCloseCells(dangerUnit.cell, x => x.GetUnitBase() == null && !x.IsBlocked()).ToList();
        if (grid.IsListCellsExist(cellsWithWinUnit) && grid.IsListCellsExist(cellsNearDangerUnit)) {
            // Takes the first winning unit and the first free, non-blocked cell beside the
            // attacker, then spends one teleport charge.
            _ApplyTeleportUnit(cellsWithWinUnit[0], cellsNearDangerUnit[0]);
            isMagicUsed = true;
        }
        return isMagicUsed;
    }

    /// <summary>
    /// Example: on a 5-column field, protection is needed when the AI king is visible or when 4 or
    /// fewer of its units are hidden and unstroked.
    /// </summary>
    bool _IsProtectAiKing() {
        Cell kingCell = grid.GetOpponentsKingCell();
        if (!grid.IsExistObject(kingCell)) {
            return false;
        }
        if (kingCell.unit.isVisible) {
            return true;
        }

        List<Cell> aiCells = GetAiCells();
        List<Cell> aiWarriorCells = aiCells.Where(x => !x.unit.isVisible && !x.unit.isStroked).ToList();

        if (grid.GetColumnsAmount() <= COLUMN_AMOUNT_FOR_CHANGE_LOGIK_PROTECT_KING) {
            return aiWarriorCells.Count <= MIN_VALUE_POSIBLE_HIDDEN_KING_FOR_LITTLE_FIELD;
        }
        return aiWarriorCells.Count <= MIN_VALUE_POSIBLE_HIDDEN_KING_FOR_BIG_FIELD;
    }

    /// <summary>
    /// Acts on the first non-blocked neighbour of the AI king that holds an allied unit, then
    /// stops. The chooser only ever returns a damage spell, Teleport or None.
    /// </summary>
    void _EffortMagicForProtectKing() {
        Cell kingCell = grid.GetOpponentsKingCell();
        List<Cell> closeToKingCell = _FindCloseCellsNonBlocked(kingCell);
        MagicEffect magicForProtectAiKing = _ChooseMagicForProtectAiKing();
        if (magicForProtectAiKing == MagicEffect.None) return;

        foreach (Cell closeCell in closeToKingCell) {
            if (!closeCell.HasUnit()) continue;

            Unit unit = closeCell.unit;
            if (!unit.IsAllied()) continue;
            if (magicForProtectAiKing == MagicEffect.Fireball || magicForProtectAiKing == MagicEffect.Lightning) {
                // Strikes the threatening neighbour itself.
                ShootKillMagic(closeCell);
                break;
            }
            if (magicForProtectAiKing == MagicEffect.Teleport) {
                // Passes the king's own cell, so the unit that gets moved is the one standing on
                // the king cell.
                _SaveAIUnitWithTeleport(kingCell);
                break;
            }
        }
    }

    bool _IsAcceptMagic() {
        int random = UnityEngine.Random.Range(MIN_RANGE_ACCEPT_MAGIC, MAX_RANGE_ACCEPT_MAGIC);
        return random == MIN_RANGE_ACCEPT_MAGIC;
    }

    bool _IsKillMagicAvaliable() {
        MagicEffect killMagicEffect = GetKillMagicEffect();
        return opponentMagic.IsMagicAvailable(killMagicEffect);
    }

    bool _IsAnyMagicAvaliable() {
        return _IsKillMagicAvaliable() || opponentMagic.IsMagicAvailable(MagicEffect.Freeze) || opponentMagic.IsMagicAvailable(MagicEffect.Teleport);
    }

    protected MagicEffect GetKillMagicEffect() {
        if (_IsOpponentRaceIron()) {
            return MagicEffect.Fireball;
        }
        return MagicEffect.Lightning;
    }

    MagicEffect _GetRandomAvaliableMagicEffect() {
        if (!_IsAnyMagicAvaliable()) return MagicEffect.None;

        List<MagicEffect> listMagics = opponentMagic.GetAvailableMagic().Keys.ToList();
        listMagics.Shuffle();

        return listMagics[0];
    }

    bool _IsOpponentRaceIron() {
        return opponentRace == Game.World.Race.IRON;
    }

    /// <summary>
    /// Example: 2 damage and 1 teleport charges give the damage spell, 1 and 3 give Teleport, 2 and
    /// 2 give the damage spell, and 0 and 0 give None.
    /// </summary>
    MagicEffect _ChooseMagicForProtectAiKing() {
        int amountKillMagic = 0;
        if (_IsKillMagicAvaliable()) {
            MagicEffect killMagicEffect = GetKillMagicEffect();
            amountKillMagic = opponentMagic.GetAvailableMagic()[killMagicEffect];
        }
        int amountTeleportMagic = opponentMagic.GetAvailableMagic()[MagicEffect.Teleport];

        if (amountKillMagic > 0 && amountKillMagic > amountTeleportMagic) {
            return GetKillMagicEffect();
        }
        if (amountTeleportMagic > 0 && amountTeleportMagic > amountKillMagic) {
            return MagicEffect.Teleport;
        }
        if (amountKillMagic == amountTeleportMagic && amountKillMagic > 0) {

            return GetKillMagicEffect();
        }

        return MagicEffect.None;
    }

    /// <summary>
    /// Collects allied units whose class value is 3 or less.
    /// </summary>
    protected List<Cell> GetPlayersWarriorsCells() {
        Dictionary<Vector2, Cell>.ValueCollection allCells = grid.GetCells().Values;
        List<Cell> cellsWithPlayersUnit = new List<Cell>();

        foreach (Cell cell in allCells) {
            if (!cell.HasUnit()) {
                continue;
            }
            if (_IsPlayerWarriorUnitInCell(cell)) {
                cellsWithPlayersUnit.Add(cell);
            }
        }
        return cellsWithPlayersUnit;
    }

    bool _IsPlayerWarriorUnitInCell(Cell cell) {
        return cell.unit.IsAllied() && cell.unit.unitClass <= 3;
    }

    /// <summary>
    /// Collects non-allied units that are not frozen and whose class value is 3 or less.
    /// </summary>
    public List<Cell> GetAiWarriorsCells() {
        Dictionary<Vector2, Cell>.ValueCollection allCells = grid.GetCells().Values;
        List<Cell> cellsWithOpponentsUnit = new List<Cell>();

        foreach (Cell cell in allCells) {
            if (!grid.IsExistObject(cell.unit)) {
                continue;
            }
            if (_IsOpponentWarriorUnitNotFrozen(cell)) {
                cellsWithOpponentsUnit.Add(cell);
            }
        }
        return cellsWithOpponentsUnit;
    }

    public List<Cell> GetPlayerCells() {
        Dictionary<Vector2, Cell>.ValueCollection allCells = grid.GetCells().Values;
        List<Cell> cellsWithPlayersUnit = new List<Cell>();
        foreach (Cell cell in allCells) {
            if (cell.unit != null && cell.unit.IsAllied()) {
                cellsWithPlayersUnit.Add(cell);
            }
        }
        return cellsWithPlayersUnit;
    }

    public List<Cell> GetAiCells() {
        Dictionary<Vector2, Cell>.ValueCollection allCells = grid.GetCells().Values;
        List<Cell> cellsWithPlayersUnit = new List<Cell>();
        foreach (Cell cell in allCells) {
            if (cell.unit != null && !cell.unit.IsAllied()) {
                cellsWithPlayersUnit.Add(cell);
            }
        }
        return cellsWithPlayersUnit;
    }

    bool _IsOpponentWarriorUnitNotFrozen(Cell cell) {
        return !cell.unit.IsAllied() && !cell.unit.IsFrozen() && cell.unit.unitClass <= 3;
    }

    List<Cell> _FindCloseCellsNonBlocked(Cell cell) {
        List<Cell> closeCells = grid.FindCloseCells(cell);
        List<Cell> closeCellsNonBlocked = new List<Cell>();

        foreach (Cell closeCell in closeCells) {
            if (closeCell.IsBlocked()) continue;
            closeCellsNonBlocked.Add(closeCell);
        }

        return closeCellsNonBlocked;
    }

    /// <summary>
    /// Any effect other than Lightning casts a fireball, and no charge is deducted here, unlike in
    /// _ApplyKillMagic.
    /// </summary>
    protected void ShootBossMagic(MagicEffect magicEffect,Cell cell) {
        if (magicEffect==MagicEffect.Lightning) {
            opponentMagic.ApplyLightningMagic(cell);
        } else {
            opponentMagic.ApplyFireballMagic(cell);
        }
    }

    /// <summary>
    /// Returns false without casting when the race's damage spell has no charges.
    /// </summary>
    protected bool ShootKillMagic(Cell cell) {
        if (!_IsKillMagicAvaliable()) return false;
        _ApplyKillMagic(cell);
        return true;
    }

    /// <summary>
    /// Casts the race's damage spell on the cell and spends one charge of that same effect.
    /// </summary>
    void _ApplyKillMagic(Cell cell) {
        if (_IsOpponentRaceIron()) {
            opponentMagic.ApplyFireballMagic(cell);
            opponentMagic.AddMagic(MagicEffect.Fireball, -ONE_UNIT_MAGIC);
        }
        else {
            opponentMagic.ApplyLightningMagic(cell);
            opponentMagic.AddMagic(MagicEffect.Lightning, -ONE_UNIT_MAGIC);
        }
    }

    /// <summary>
    /// Does nothing when no freeze charge is left; otherwise casts and spends one.
    /// </summary>
    public void UseFreeze(Cell cell) {
        if (!opponentMagic.IsMagicAvailable(MagicEffect.Freeze)) return;
        _ApplyFreezeMagic(cell);
    }

    void _ApplyFreezeMagic(Cell cell) {
        opponentMagic.ApplyFreezeMagic(cell);
        opponentMagic.AddMagic(MagicEffect.Freeze, -ONE_UNIT_MAGIC);
    }

    /// <summary>
    /// First picks a random empty neighbour of the AI king, then prefers the best-scoring cell on
    /// the whole grid when one scores above zero. It returns true once teleport is available, even
    /// when no destination was found and nothing moved.
    /// </summary>
    bool _SaveAIUnitWithTeleport(Cell cellWithUnit) {
        if (!opponentMagic.IsMagicAvailable(MagicEffect.Teleport)) return false;

        Cell cellToTeleport = null;
        List<Cell> cellsToTeleport = FindClosestCellsToAIKing();
        if (grid.IsListCellsExist(cellsToTeleport)) {
            cellsToTeleport.Shuffle();
            cellToTeleport = cellsToTeleport[0];
        }

        Cell securityCell = _FindSecurityCell();
        if (grid.IsExistObject(securityCell)) {
            cellToTeleport = securityCell;
        }

        if (grid.IsExistObject(cellToTeleport)) {
            opponentMagic.TeleportUnit(cellWithUnit, cellToTeleport);
            opponentMagic.AddMagic(MagicEffect.Teleport, -ONE_UNIT_MAGIC);
        }

        return true;
    }

    /// <summary>
    /// Rebuilds the candidates and finds an empty cell beside a random one. If a cell is given,
    /// that unit is moved there; otherwise a random unfrozen AI warrior is moved, with visible
    /// warriors preferred.
    /// </summary>
    public bool TeleportToPosibleKing(Cell cellToTeleport = null) {
        if (!opponentMagic.IsMagicAvailable(MagicEffect.Teleport)) return false;

 
        Cell cell = _FindEmptyCellClosePosiblePlayerKingCell();
        if (!grid.IsExistObject(cell)) {
            return false;
        }

        if (grid.IsExistObject(cellToTeleport)) {
            _ApplyTeleportUnit(cellToTeleport, cell);
            return true;
        }

        List<Cell> cellsWarriorWithAiUnit = GetAiWarriorsCells();
        // If any warriors are visible, only those are considered.
        var cellsWithAiVisibleUnit = cellsWarriorWithAiUnit.Where(x => x.unit.isVisible).ToList();
        if (cellsWithAiVisibleUnit.Count>0) {
            cellsWarriorWithAiUnit = new List<Cell>(cellsWithAiVisibleUnit);
        }
        if (grid.IsListCellsExist(cellsWarriorWithAiUnit)) {
            cellsWarriorWithAiUnit.Shuffle();
            _ApplyTeleportUnit(cellsWarriorWithAiUnit[0], cell);
        }

        // Still reports true when no warrior was available to move.
        return true;
    }

    public bool TeleportToEmptyCell(Cell cellFrom, Cell cellTo) {
        // Checks only that a charge exists; whether cellTo is empty is left to the caller.
        if (!opponentMagic.IsMagicAvailable(MagicEffect.Teleport)) return false;
       
        _ApplyTeleportUnit(cellFrom, cellTo);
        return true;
    }

    void _ApplyTeleportUnit(Cell cellFrom, Cell cellTo) {
        opponentMagic.TeleportUnit(cellFrom, cellTo);
        opponentMagic.AddMagic(MagicEffect.Teleport, -ONE_UNIT_MAGIC);
    }

    /// <summary>
    /// Scans every cell and keeps the highest score, starting from 0, so only cells scoring above
    /// zero are chosen. On ties the first cell seen is kept, and null is returned when no empty
    /// cell scores positive.
    /// </summary>
    Cell _FindSecurityCell() {
        Cell securityCell = null;
        int weightSecurity = 0;

        foreach (Cell currentCell in grid.GetCells().Values) {
            weightSecurity = _FindMostSecurityCell(currentCell, weightSecurity, ref securityCell);
        }
        return securityCell;
    }

    /// <summary>
    /// Carries the best score seen so far through the scan and updates the ref cell only on a
    /// strictly higher score.
    /// </summary>
    int _FindMostSecurityCell(Cell currentCell, int weightSecurity, ref Cell cellSucurity) {
        if (!_IsEmptyCell(currentCell)) return weightSecurity;
        if (currentCell.IsBlocked()) return weightSecurity;

        int currentWeightSecurity = _GetWeightSecurityForCell(currentCell);

        if (currentWeightSecurity > weightSecurity) {
            weightSecurity = currentWeightSecurity;
            cellSucurity = currentCell;
        }
        return weightSecurity;
    }

    /// <summary>
    /// Example: three non-allied neighbours and no allied one score 3, while three non-allied and
    /// one allied score 3 - 4 = -1. Blocked neighbours are ignored.
    /// </summary>
    int _GetWeightSecurityForCell(Cell currentCell) {
        int weightSecurity = 0;
        List<Cell> closeCells = _FindCloseCellsNonBlocked(currentCell);  

        foreach (Cell closeCell in closeCells) {
            if (closeCell.HasUnit()) {
                if (!closeCell.unit.IsAllied()) {
                    weightSecurity += ONE_UNIT_MAGIC;
                }
                else {
                    weightSecurity -= DELTA_SECURITY_WEIGHT;
                }
            }
        }
        return weightSecurity;
    }

    /// <summary>
    /// Returns null when the AI king is absent; otherwise returns its empty, non-blocked
    /// neighbours.
    /// </summary>
    protected List<Cell> FindClosestCellsToAIKing() {

        Cell cell = grid.GetOpponentsKingCell();
        if (!grid.IsExistObject(cell)) {
            return null;
        }
        List<Cell> closeCellsNonBlocked = grid.FindCloseCells(cell);
        List<Cell> cellsWithoutUnit = new List<Cell>();

        foreach (Cell closeCell in closeCellsNonBlocked) {
            if (_IsEmptyCell(closeCell)) {
                cellsWithoutUnit.Add(closeCell);
            }
        }
        return cellsWithoutUnit;
    }

    /// <summary>
    /// Unity's integer Range excludes the upper bound, so the result is 1 or 2.
    /// </summary>
    public int GetRandomWarriorUnitClass() {
        return UnityEngine.Random.Range(1, 3);
    }
}
