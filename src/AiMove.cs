using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Norveren;
using Norveren.Event;

#pragma warning disable 219, 169, 618



/// <summary>
/// Ai move. Методы определения возможности хода и соперника и выбора лучшего варианта хода. 
/// </summary>
public class AiMove : EventDispatcher
{   
    #region Constants
    
    protected const float TIE_DIFFICULTY_MULTIPLAYER = 0.7f;
    public const float COEF_RELATIVE_WIN_LOSE = 100f;
    public const string EVENT_DELAY_REPEAT_CALL_AI_MOVE = "on_delay_repeat_call_event";
    public const string AI_HAS_NOT_STROKE = "on_ai_has_no_stroke";

   
    #region Old
    protected const float DIFFICULTY_MULTIPLAYER = 0.9f;  // 0 - 1.0 where 1.0 - 100% win ai, 0.9 - ai wins in 10% unhandled moves              

    public const float MOVE_COST_RUN_AWAY_DANDER_CELL = 30f;                // Decreese stroke cost if ai's unit lefts danger cell 
    public const float COAST_MOVE_FORWARD_EMPTY_CELL = 5f;                // Increase stroke cost if AI unit is moved at direction forward of its home
    public const float START_MOVE_COST_ON_EMPTY_CELL = 5f;                // Initial cost kof stroke on empty cell
    public const float SIMPLE_MOVE_COAST_WIN_VISIBLE_UNIT = 15f; // Inc stroke cost to target unit if cuurent ai's unit is mightier(if target unit would be visible) 
    public const float SIMPLE_MOVE_COAST_RANDOM_UNIT = 10f; // Random cost exemption before simple moving
    public const float MOVE_COAST_RUN_ON_PREVIOUS_POSIOTION = -50f; // Decriese stroke to current ai's unit's cell
    public const float MOVE_COAST_ATTACK_KING_BY_WALLHACK_MAX = 10f; // Maximun weight of stroke to target unit when cuurent ai's unit is mighty than player's unit(if target unit would be visibl)
    public const float MOVE_COAST_ATTACK_AND_LOSE_PLAYER_BY_WALLHACK = -50f; // Dec stroke to current ai's unit's cell if target unit would be visible
    public const float MOVE_COAST_ATTACK_AND_TIE = 5f; // Inc stroke to target unit
    public const float MOVE_COAST_ATTACK_VISIBLE_KING = 5000f; // Inc stroke to target unit
    public const float MOVE_COAST_WIN_PLAYER_BY_WALLHACK = 25f;  // Inc stroke to target unit                            
    public const float MOVE_COAST_WIN_VISIBLE_PLAYER = 1000f; // Inc stroke to target unit
    public const float MOVE_COST_BLOCK_STROKE = -1000f; // Stroke cost on busy or blocked cell
    public const float MOVE_COST_ATTACK_BY_STROKED_UNIT = 50f; // Ex stroke cost of AI's unit that stroked attacked player's unit                  
    public const int MOVE_COAST_RUN_AWAY_VISIBLE_WIN_PLAYER_UNIT = 100; // Inc stroke cost run from player's unit 
    #endregion
    #region New
    //CoastAttack
    public const float MOVE_COST_REMOTE_ATTACK_VISIBLE_KING = 5000f; // Remote attack visible king unit
    public const float MOVE_COST_REMOTE_ATTACK_VISIBLE_UNIT = 4000f; // Remote attack visible unit
    public const float MOVE_COST_REMOTE_ATTACK_COWARDLY_UNIT_IN_ONE_STROKE = 3500f; //Remote attack cowardly targetkind of unit in one stroke
    public const float MOVE_COST_REMOTE_ATTACK_COWARDLY_UNIT_BY_PURSUIT = 3200f;  // Remote attack cowardly targetkind of unit by persuit
    public const float MOVE_COST_REMOTE_ATTACK_UNVISIBLE_UNIT = 3000f;  //Remote attack unvisible kust unit
    //CostSecure
    public const float MOVE_COAST_REMOTE_SECURE_VISIBLE_UNIT = 2000f; //Remotr secure attacked visible unit 

    /// <summary>
    /// Целевой вес обнаруженных родов войск для начала атаки
    /// </summary>
    /// <value>The coef destroyed player unit for attack.</value>
    public const float COEF_DESTROYED_PLAYER_UNIT_FOR_ATTACK = 0.75f;  
    #endregion

    #region Magic constants
    /// <summary>
    /// Минимаьный вес хода. Необходим для инициализации расчетов лучшего хода
    /// </summary>
    public const float MIN_VALUE_FIND_BEST_MOVE = 100f;                                                   

    #endregion
    #endregion

    #region Privates
    private const int DEFAULT_DIFFICULTY = 200;

    /// <summary>
    /// Класс юнита короля
    /// </summary>
    private const int KING_UNIT_CLASS = 4;

    private AiMagic _aiMagic;

    /// <summary>
    /// Соответствует ходу, который необходимо сделать ИИ. От куда ходить
    /// </summary>
    /// <value>The move from cell.</value>
    private Cell _cellToMoveFrom;

    /// <summary>
    /// Соответствует ходу, который необходимо сделать ИИ. Куда ходить
    /// </summary>
    /// <value>The move to cell.</value>
    private Cell _cellToMoveTo;

    /// <summary>
    /// Последняя цель ИИ.
    /// </summary>
    /// <value>The last target cell.</value>
    private UnityEngine.Object _lastTargetCell;

    /// <summary>
    /// Инкапсулирует системные константы, такие как количетво фигур на игровой доске. Вместо хардкод констант. 
    /// </summary>
    /// <value>The grid.</value>
    private Grid _grid;

    /// <summary>
    /// Последняя ячейка с которой ходил игрок. Необходимо для подсчета уровня опасности для начала хода ИИ(и наоборот, убегания ИИ) 
    /// </summary>
    /// <value>The last cell from player.</value>
    private Cell _lastCellMoveFromPlayer;

    /// <summary>
    /// Последняя ячейка в которую совершил ход игрок. Необходима для перемещения ИИ вслед за ходом игрока.
    /// </summary>
    /// <value>The last cell to player.</value>
    private Cell _lastCellMoveToPlayer;

    /// <summary>
    /// Предел фигур одного класса. Метод возвращает количество фигур одного класса на поле боя
    /// </summary>
    private int _countUnitOfWarriorType;

    /// <summary>
    /// Контроллер игрового цикла. Доступ к истории ходов
    /// </summary>
    /// <value>The controller.</value>
    private SinglePlayerController _controller;

    /// <summary>
    /// Стоимость стартового хода в класс Stroke
    /// </summary>
    /// <value>The start move coast.</value>
    private float _startMoveCoast = -100f;

    /// <summary>
    /// Цель -> Вес стороны(_dictWeightStrokeEnemyUnits). Словарь. В нем перечисляется
    /// совокупность шагов и их вес в числовом выражении. Ключом является сам ход.
    /// seee class Stroke
    /// </summary>
    /// <value>The dict weight moves enemy units.</value>
    private Dictionary<AiMove.Stroke, float> _dictWeightStrokeEnemyUnits = new Dictionary<Stroke, float>();

    /// <summary>
    /// Всегда меньше или равно СountUnitOfWarriorType
    /// Хранит выместые фигуры игроком в текущем матче. Формат: 
    /// ключ: UnitClass.class 
    /// int -> count
    /// Учет фигур проиходит только по типу рода войск (3 лучника 2 пехотинца 2 всадника)
    /// </summary>
    /// <value>The dict destroyed player units.</value>
    private Dictionary<int, int> _dictDestroyedPlayerUnits = new Dictionary<int, int>();


    /// <summary>
    /// Делегат стоимости ходов
    /// </summary>
    /// <param name="currentCell">Current cell.</param>
    /// <param name="targetCell">Target cell.</param>
    private delegate float MoveCostFunction (Cell currentCell, Cell targetCell);
    #endregion

    #region Constructors
    /// <summary>
    /// Конструку(-тор). В конструкторе я поставил слушаетля события окончания хода. 
    /// конструктор выполняется 1 раз за сессию
    /// </summary>
    /// <param name="aiMagic">Ai magic.</param>
    public AiMove (AiMagic aiMagic)
    {        
        _aiMagic = aiMagic;
        _grid = Grid.GetInstance();
        _controller = (SinglePlayerController) SceneController.GetInstance ();

        _controller.AddListener ("on_destroy_any_unit", _OnDestroyAnyUnit);       
       
        _countUnitOfWarriorType = _GetCountUnitsOfWarriorType ();
	_controller.OnChangeTurn += OnChangeTurn;
    }

    /// <summary>
    /// Количество юнитов одного рода войск по количеству столбцов доски
    /// </summary>
    /// <returns>The count units of warrior type.</returns>
    private int _GetCountUnitsOfWarriorType ()
    {
        // Equals columns minus one. For example, 8 columns gives (16 - 2) / 2 = 7 units per class,
        // the denominator used in _RecalculateDictCoefDestroyedPlayerUnits.
        return (_grid.GetColumnsAmount () * 2 - 2) / 2;
    }

    /// <summary>
    /// Вызывает проверку последнего хода игрока. методом <see cref="SinglePlayerController.GetLastStroke()"/>
    /// </summary>
    private void OnChangeTurn ()
    {

        // Cleared on every turn change, so the stored player move is at most one turn old.
        _ResetLastPlayerMovedCells();

        // The cells are recorded only when the turn just changed to the player.
        if (!_controller.IsPlayerTurn ())
        {
            return;
        }       

        // The stroke list is read as [0] = from cell and [1] = to cell.
        List<Cell> lastStroke = _controller.GetLastStroke();

        if(!_IsLastCellMoveFromPlayerExist(lastStroke))
        {
            return;
        }

        // Stored only if the destination still holds a unit that passes IsAllied(), i.e. the
        // moving piece survived there.
        if(_IsLastMovedPlayerExist(lastStroke))
        {
            _SetLastPlayerMovedCells(lastStroke);
        }

       
    }

    private void _SetLastPlayerMovedCells (List<Cell> stroke)
    {
        _lastCellMoveFromPlayer = stroke [0];
        _lastCellMoveToPlayer = stroke [1];
    }


    private static bool _IsLastMovedPlayerExist (List<Cell> stroke)
    {
        return stroke [1].unit != null && stroke [1].unit.IsAllied();
    }

    private bool _IsLastCellMoveFromPlayerExist (List<Cell> stroke)
    {
        return stroke [0] != null;
    }

    private void _ResetLastPlayerMovedCells ()
    {
        _lastCellMoveFromPlayer = null;
        _lastCellMoveToPlayer = null;        
    }
    #endregion

    #region Methods defining AI kind

    /// <summary>
    /// Осуществляет увеличение счета уничтоженных юнитов. Определяем родовой вес. 
    /// </summary>
    /// <param name="evt">Evt.</param>
    private void _OnDestroyAnyUnit (GameEvent evt)
    {
        UnitBase unitBase = (UnitBase)evt.Target;

        // Boss units are checked first and skipped; only the others are cast to Unit and counted.
        if(unitBase.IsBoss())
        {
            return;
        }

        Unit destroyedUnit = (Unit)evt.Target;
      
        // Only units for which IsAllied() holds are counted in _dictDestroyedPlayerUnits.
        if(destroyedUnit.IsAllied())
        {
            _AddDestroyedPlayerUnit(destroyedUnit);
        }
       
    }

    private void _AddDestroyedPlayerUnit (Unit destroyedUnit)
    {
        int unitClassDestroyedUnit = destroyedUnit.unitClass;

        if(_dictDestroyedPlayerUnits.ContainsKey(unitClassDestroyedUnit))
        {
            _dictDestroyedPlayerUnits[unitClassDestroyedUnit]++;
        }
        else
        {
            _dictDestroyedPlayerUnits.Add(unitClassDestroyedUnit, 1);
        }
    }

    private bool _IsLastMovedPlayerLostOrPassStroke ()
    {
        return _lastCellMoveFromPlayer == null || (_lastCellMoveToPlayer.HasUnit() && !_lastCellMoveToPlayer.unit.IsAllied ());
    }

    /// <summary>
    /// Выбирает ход ИИ. Возвращает ход как Vector4 (откуда x, y; куда x, y), либо Vector4.zero, если хода нет
    /// </summary>
    /// <returns>The AI move.</returns>
    public Vector4 MakeAIMove ()
    {
        // Drops the remembered player move when the player passed, or when the destination cell
        // now holds an AI unit, i.e. the player's piece lost that fight. The pursuit and secure
        // strategies then do nothing.
        if (_IsLastMovedPlayerLostOrPassStroke ())
        {
            _ResetLastPlayerMovedCells ();
        }

        List<Cell> opponentCellsWithWarrior = _aiMagic.GetAiWarriorsCells ();

        if (!_IsMovableOpponentUnitExist ())
        {
            Dispatch (AI_HAS_NOT_STROKE, new GameEvent ());
            // Vector4.zero is the "no move" result; listeners of AI_HAS_NOT_STROKE handle the
            // skip.
            return Vector4.zero;
        }

        // Cleared here because the local pass below adds strokes with Add, which throws on a key
        // that is already present.
        _dictWeightStrokeEnemyUnits.Clear ();
        // Fills the dictionary with at most one stroke per movable AI unit: that unit's best
        // neighbouring move under the chosen cost function.
        _FindBestMove (opponentCellsWithWarrior);

        // Empty means every unit was frozen, or no neighbour scored at least the starting cost of
        // -100. Only a teleport can help then, so the move is returned as zero and a repeat call
        // is requested by event.
        if (!_IsAiTargetCellAllowed ())
        {
            _EffortTeleportForExemptBlockedOpponentUnit ();
            return Vector4.zero;
        }

        // Adds remote-strategy weight on top of the local scores. _AddWeightStroke sums onto an
        // existing stroke when the same first step was already scored.
        _CorrectWeight ();
        Stroke bestStroke = _GetBestStrokeFromDictWeightStrokeEnemyUnits ();
        return bestStroke.ToVector4 ();
    }

    /// <summary>
    /// Возвращает ход с наибольшим весом
    /// </summary>
    /// <returns>The best stroke.</returns>
    private Stroke _GetBestStrokeFromDictWeightStrokeEnemyUnits ()
    {
        // If several strokes share the maximum weight, the first one enumerated wins. The remote
        // weights (3000 to 5000) are far above any local score, so a stroke that got one wins over
        // plain local moves.
        return _dictWeightStrokeEnemyUnits.First (x => x.Value == _dictWeightStrokeEnemyUnits.Values.Max ()).Key;
    }

    /// <summary>
    /// Возвращает индекс класса юнита(3 класса[лучники ,пехотинцы, всадники]), который был чаще всего уничтожен.
    /// Родовой вес. _dictDestroyedPlayerUnits - Словарь. Ключ - уничтоженный класс юнита. Значение - количество уничтоженных за раунд юнитов
    /// </summary>
    /// <returns>The type unit of max destroyed unit.</returns>
    private int _MarkPlayerUnits () {
        
        // When exactly one king cell remains possible, the king class (4) is returned instead of a
        // destroyed-unit class.
        if (_IsPlayerKindDetectedExactly ())
        {
            return KING_UNIT_CLASS;
        }

        Dictionary<int, float> dictCoefDestroyedUnitsByUnitClass = _RecalculateDictCoefDestroyedPlayerUnits();
        
        
        if(!_IsDictionaryEmpty(dictCoefDestroyedUnitsByUnitClass))
        {
            return _GetUnitClassOfMaxDestroyedUnit(dictCoefDestroyedUnitsByUnitClass);
        }

        // 0 is the "no preference" value checked in _AttackUnvisiblePlayerUnit.
        return 0;  // 0 - non specified type

    }

    private int _GetUnitClassOfMaxDestroyedUnit (Dictionary<int, float> dictCoefDestroyedUnitsByUnitClass)
    {
        float maxValue = dictCoefDestroyedUnitsByUnitClass.Values.Max();


        // With 7 units per class, 0.75 needs at least 6 destroyed of one class (6 / 7 = 0.857; 5 /
        // 7 = 0.714 is not enough). Below that, 0 means no preference.
        if (maxValue >= COEF_DESTROYED_PLAYER_UNIT_FOR_ATTACK)
        {
               //min coef for attack passed
        return dictCoefDestroyedUnitsByUnitClass.Where(x => x.Value == maxValue).First().Key;
        }

        return 0;

    }
    #endregion



    #region New methods 
    /// <summary>
    /// Определяет присутствует ли только 1 ячейки король. 
    /// </summary>
    /// <returns><c>true</c>, if player kind detected exactly was ised, <c>false</c> otherwise.</returns>
    private bool _IsPlayerKindDetectedExactly ()
    {
        List<Cell> posibleCellsOfKing = _aiMagic.RecalculatePosibleKingCell();
        return posibleCellsOfKing.Count == 1;
    }

    private bool _IsDictionaryEmpty (IDictionary dictionary)
    {
        return dictionary.Count == 0;
    }

    /// <summary>
    /// Определяет выгодный боевой отряд для атаки. Вычисляет вес(приоритет) на атаку. Выводит уничтоженных юнитов. Родовой вес. 
    /// </summary>
    /// <returns>The dict coef destroyed player units.</returns>
    private Dictionary<int, float> _RecalculateDictCoefDestroyedPlayerUnits ()
    {
        Dictionary<int, float> dictCoefDestroyedUnitsByUnitClass = new Dictionary<int, float>();

        foreach (int destroyedUnitClass in _dictDestroyedPlayerUnits.Keys)
        {
            //destroyed units for end turns
            int destroyedUnits = _dictDestroyedPlayerUnits [destroyedUnitClass];
            // Example: 2 destroyed archers out of 7 per class gives 0.286.
            float coefDestroyedUnits = (float)destroyedUnits / _countUnitOfWarriorType;   // Нормирует вес на граф родов войск (3 лучника - 1.0 все атакованы, 1 лучник - 0.333~ атакован Из 3х бойцов родов войск)
            dictCoefDestroyedUnitsByUnitClass.Add (destroyedUnitClass, coefDestroyedUnits);
        }

        return dictCoefDestroyedUnitsByUnitClass;
    }
    #endregion

    #region  Weight finding and recalculate functoins

    //Remote attack coward player unit
    private void _AttackCowardlyUnit (ref bool state)
    {
        if (_lastCellMoveFromPlayer == null)
        {
            return;
        }

        // Looks near the cell the player left for a visible AI unit and takes its class as the
        // class to send.
        Cell visiblePlayerCell = _grid.FindCloseCell (
                                     _lastCellMoveFromPlayer,
        x => x.HasUnit () && !x.unit.IsAllied () && x.unit.isVisible
                                 );

        if (!_grid.IsExistObject (visiblePlayerCell))
        {
            return;
        }

        Unit targetFriendlyUnit = visiblePlayerCell.unit;
        int typeForWinPlayerUnit = targetFriendlyUnit.unitClass;

        // The search is anchored on the player's destination. A match is moved straight onto that
        // cell as a one-step stroke, without pathfinding.
        Cell closestFriendlyWarrior = _grid.FindCloseCell (
                                          _lastCellMoveToPlayer,
        x => x.HasUnit () && !x.unit.IsAllied () && x.unit.unitClass.Equals (typeForWinPlayerUnit)
                                      );

        // One stroke
        if (_grid.IsExistObject (closestFriendlyWarrior))
        {
            AiMove.Stroke path = new Stroke (closestFriendlyWarrior, _lastCellMoveToPlayer);
            _AddWeightStroke (path, MOVE_COST_REMOTE_ATTACK_COWARDLY_UNIT_IN_ONE_STROKE);
  
            state = true;
            return;
        }

        // Otherwise a path is built from the visible unit's cell toward the player's destination.
        Path pathToTarget = _FindMinPathToCell (targetFriendlyUnit.cell, _lastCellMoveToPlayer);

        if (!_grid.IsExistObject (pathToTarget))
        {
            return;
        }

        _AddWeightStroke (pathToTarget, MOVE_COST_REMOTE_ATTACK_COWARDLY_UNIT_BY_PURSUIT);

        state = true;
    }

    //Remote secure attacked visible unit
    private void _SecureAttackedVisibleUnit (ref bool state)
    {
        if (_lastCellMoveFromPlayer == null)
        {
            return;
        }

        // Finds a visible AI warrior next to the player's destination, the one the player has just
        // threatened.
        Cell visiblePlayerCell = _grid.FindCloseCell (
                                     _lastCellMoveToPlayer,
        x => x.HasUnit () && !x.unit.IsAllied () && x.unit.isVisible && x.unit.IsWarrior ()
                                 );

        if (!_grid.IsExistObject (visiblePlayerCell))
        {
            return;
        }

        Unit aiKing = _GetRandomPosiblePlayerKing();
        Unit attackedVisibleUnit = visiblePlayerCell.unit;

        // Passes that AI unit as the only attacker, so the path goes from it toward one randomly
        // picked possible king cell, weighted with 2000.
        _AttackTargetUnit(aiKing, KING_UNIT_CLASS, ref state, MOVE_COAST_REMOTE_SECURE_VISIBLE_UNIT, attackedVisibleUnit);

        if(state)
        {
            // Freeze is used only once a securing stroke has been recorded.
            _aiMagic.UseFreeze(_lastCellMoveToPlayer);
        }

    }

    /// <summary>
    /// Selects the random posible player king/king Class unit. For exeption of depends on onely posible cell for player's king cell
    /// </summary>
    /// <returns>The random posible player king.</returns>
    private Unit _GetRandomPosiblePlayerKing ()
    {
        List<Cell> posibleCellsOfPlayerKing = _aiMagic.RecalculatePosibleKingCell();
        // Shuffling spreads the attempts over all possible king cells instead of always aiming at
        // the same one.
        ExtentionMethods.Shuffle<Cell>(posibleCellsOfPlayerKing); //randomize unit in posible cells
        return posibleCellsOfPlayerKing [0].unit;
    }

    /// <summary>
    /// Выполняет расчет слабых и сильных ячеек. Расчитывает вес ключевой точки для принятия решения хода
    /// </summary>
    private void _CorrectWeight () {

        // A local move already scoring 100 or more, such as a winning attack on a visible unit
        // worth 1000, is kept as is and the remote strategies are skipped.
        if(_IsMoveCoastFunctionFindBestMove())
        {
            return;
        }

        // The strategies below run in fixed priority order: visible king, visible unit, securing,
        // cowardly unit, then hidden units. The first one that adds a stroke stops the chain, so
        // reordering changes the AI's priorities.
        bool isHasBestStroke = false;

        // Computed before the chain because only the last strategy uses it. Calling it also
        // recalculates the possible king cells in _aiMagic.
        int unitClassKillUnitCount = _MarkPlayerUnits();

        _AttackVisibleKing(ref isHasBestStroke, false);

        if(isHasBestStroke)
        {
            return;
        }

        //Get one from more coast target units from this turn and prev turn
        _AttackVisiblePlayerUnit(ref isHasBestStroke);

        if (isHasBestStroke)
        {
            return;
        }

        _SecureAttackedVisibleUnit(ref isHasBestStroke);

        if(isHasBestStroke)
        {
            return;
        }

        _AttackCowardlyUnit(ref isHasBestStroke);

        if(isHasBestStroke)
        {
            return;
        }

        _AttackUnvisiblePlayerUnit(ref isHasBestStroke, unitClassKillUnitCount);
          
    }

    /// <summary>
    /// Цель. Выяснить останавливат ли текущий метод поиска лучшего хода (_dictWeightStrokeEnemyUnits)
    /// </summary>
    /// <returns><c>true</c>, if move coast function find best move was ised, <c>false</c> otherwise.</returns>
    private bool _IsMoveCoastFunctionFindBestMove ()
    {
        // Max() throws on an empty dictionary. It is only reached from _CorrectWeight, after
        // MakeAIMove has checked through _IsAiTargetCellAllowed that at least one stroke exists.
        return _dictWeightStrokeEnemyUnits.Values.Max() >= MIN_VALUE_FIND_BEST_MOVE;
    }

    /// <summary>
    /// Фунция определяет кратчайший путь для унитов AI вокруг ячейки в которой competitior's камень.
    /// </summary>
    /// <returns>The attac kto target unit.</returns>
    /// <param name="targetUnit">Target unit.</param>
    /// <param name="probabilityTargetUnitClass">Probability target unit class.</param>
    /// <param name="state">State.</param>
    /// <param name="weight">Weight.</param>
    /// <param name="attackerAiUnit">Attacker ai unit.</param>
    private Path _AttackTargetUnit (Unit targetUnit,  int probabilityTargetUnitClass, ref bool state, float weight, Unit attackerAiUnit = null)
    {
        Cell cellOfAttackedUnit = targetUnit.cell;
        List<Cell> warriosCellsForAttacks = _FormListAiWarriorUnits(targetUnit, probabilityTargetUnitClass, attackerAiUnit);
        Dictionary<Cell, List<Path>> pathsToAttackedByBattleKind = _CalculateAllPathsFromCellsToCell (warriosCellsForAttacks, cellOfAttackedUnit);

        if (_IsDictionaryEmpty(pathsToAttackedByBattleKind))
        {
            return null;
        }

        Path minPath = _GetMinPath(pathsToAttackedByBattleKind);

        if(!_grid.IsExistObject(minPath))
        {
            return null;
        }

        _AddWeightStroke (minPath, weight);
            
        state = true;

        return minPath;
    }


    /// <summary>
    /// Forms the list ai warrior units. Сортирует юнитов ai по атакуемому виду войск (scatter to variant)
    /// </summary>
    /// <returns>The list ai warrior units.</returns>
    /// <param name="targetUnit">Target unit.</param>
    /// <param name="probabilityTargetUnitClass">Probability target unit class.</param>
    /// <param name="attackerAiUnit">Attacker ai unit.</param>
    private List<Cell> _FormListAiWarriorUnits (Unit targetUnit, int probabilityTargetUnitClass, Unit attackerAiUnit)
    {
        int winWeaponAiWarrior = targetUnit.GetWinWeapon (probabilityTargetUnitClass);

        List<Cell> warriosCellsForAttacks = new List<Cell>();

        if(attackerAiUnit != null)
        {
            warriosCellsForAttacks.Add(attackerAiUnit.cell);
        }
        else
        {
            warriosCellsForAttacks = _aiMagic.GetAiWarriorsCells ();
            // Keeps only AI warriors whose class equals the class that GetWinWeapon returned for
            // the target.
            warriosCellsForAttacks = warriosCellsForAttacks.Where (x => x.unit.unitClass.Equals (winWeaponAiWarrior)).ToList();
        }

        return warriosCellsForAttacks;
    }

    // Find the smallest way between unit and visible unit co target competitor's unit 
    private void _AttackVisiblePlayerUnit (ref bool state)
    {

        // Player units stay in only if they have a free neighbour or a neighbouring AI unit.
        IEnumerable<Cell> playersCells = _aiMagic.GetPlayerCells ()
                                         .Where (
                                             x => _grid.FindCloseCells (x, 
                                                                        y => y.GetUnitBase() == null && !y.IsBlocked() || 
                                                     y.unit != null && !y.unit.IsAllied()
                                                                       ).Count > 0
                                         );
        
        List <Cell> aiCells = _aiMagic.GetAiWarriorsCells ();
        // AI units without any free neighbour cannot make a first step and are dropped before the
        // costly path search.
        aiCells.RemoveAll( x => _grid.FindCloseCells (x, y => y.GetUnitBase() == null && !y.IsBlocked()).Count == 0);                              

        List<Cell> playersVisibleCells = playersCells.Where (x => x.unit.isVisible && !x.unit.IsHole()).ToList();
        Dictionary<Cell, List<Path>> pathsToVisible = _CalculateAllPathsFromCellsToCells (aiCells, playersVisibleCells);

        // Per attacker, this removes paths whose end unit's class equals the attacker's
        // GetWinWeapon value. The dictionary is keyed by AI cells at this point.
        _ExcludePathsToMightUnit(pathsToVisible);
       
        Path pathToAttackVisible = _GetMinPath (pathsToVisible);

        if(!_grid.IsExistObject(pathToAttackVisible))
        {
            return;
        }

        _AddWeightStroke(pathToAttackVisible, MOVE_COST_REMOTE_ATTACK_VISIBLE_UNIT);

        state = true;
     
    
    }

    /// <summary>
    /// Исключает пути к юнитам, которых побеждает класс юнита ключевой ячейки
    /// </summary>
    /// <param name="pathsToVisible">Paths to visible.</param>
    private void _ExcludePathsToMightUnit (Dictionary<Cell, List<Path>> pathsToVisible)
    {
        //Вес юнита должен быть уже определен!
        foreach (Cell visibleUnitCell in pathsToVisible.Keys)
        {
            int winWeapon = visibleUnitCell.unit.GetWinWeapon(visibleUnitCell.unit.unitClass);

            pathsToVisible[visibleUnitCell].RemoveAll(x => x.GetEndPath().unit.unitClass == winWeapon);
        }
    }

    // Go to unvisible player area. Incremetal by field free from alle cells.
    private void _AttackUnvisiblePlayerUnit (ref bool state, int preferenceTypeUnitClass  = 0)
    {
        IEnumerable<Cell> playersCells = _aiMagic.GetPlayerCells ()
                                         .Where (
                                             x => _grid.FindCloseCells (x, 
                                                                        y => y.GetUnitBase() == null && !y.IsBlocked() || 
                                                     y.unit != null && !y.unit.IsAllied()
                                                                       ).Count > 0
                                         );

        List <Cell> aiCells = _aiMagic.GetAiWarriorsCells ();
        aiCells.RemoveAll( x => _grid.FindCloseCells (x, y => y.GetUnitBase() == null && !y.IsBlocked()).Count == 0); 

        if(preferenceTypeUnitClass != 0)
        {
            //if leave one  or more or other class units 
            List<Cell> unitCellsOfPreferenceType = aiCells.Where(x => x.unit.unitClass == preferenceTypeUnitClass).ToList();

            if(_grid.IsListCellsExist(unitCellsOfPreferenceType))
            {
                // Narrowed to the preferred class only when at least one such unit can move;
                // otherwise all movable units are kept.
                aiCells = new List<Cell>(unitCellsOfPreferenceType);
            }
        }

        // Only hidden player units are targets here; visible ones were handled earlier in the
        // chain.
        List<Cell> playersinVisibleCells = playersCells.Where (x => !x.unit.isVisible).ToList();
        Dictionary<Cell, List<Path>> pathsToVisible = _CalculateAllPathsFromCellsToCells (aiCells, playersinVisibleCells);
        Path pathToAltackVisible = _GetMinPath (pathsToVisible);

        if (!_grid.IsExistObject (pathToAltackVisible))
        {
            return;
        }

        _AddWeightStroke (pathToAltackVisible, MOVE_COST_REMOTE_ATTACK_UNVISIBLE_UNIT);
        state = true;
    }


    /// <summary>
    /// Расчитывает пути от ячеек в любую из ячеек
    /// </summary>
    /// <returns>The all paths from cells to cell.</returns>
    /// <param name="listfromCells">Listfrom cells.</param>
    /// <param name="listToCells">List to cells.</param>
    private Dictionary<Cell, List<Path>> _CalculateAllPathsFromCellsToCells (List<Cell> listfromCells, List<Cell> listToCells)
    {
        Dictionary<Cell, List<Path>> paths = new Dictionary<Cell, List<Path>>();

        foreach (Cell fromCell in listfromCells)
        {
            foreach (Cell toCell in listToCells)
            {
                Path minPath = _FindMinPathToCell(fromCell, toCell);

                AddPath (paths, minPath, fromCell);
            }
        }
        return paths;
    }

    /// <summary>
    /// Paths are grouped by their start cell, so each AI unit gets its own list.
    /// </summary>
    private void AddPath (Dictionary<Cell, List<Path>> paths, Path addedPath, Cell keyPath)
    {
        if(!_grid.IsExistObject(addedPath))
        {
            return;
        }

        // A path of one cell has no first step to turn into a Stroke, so it is dropped.
        if(!addedPath.IsContainsPath())
        {
            return;
        }

        if (paths.ContainsKey (keyPath))
        {
            paths[keyPath].Add (addedPath);
        }
        else
        {
            List<Path> addedList = new List<Path>();

            addedList.Add(addedPath);
            paths.Add(keyPath, addedList);
        }
    }

    // Go towards player's king class unit by each unit class
    private void _AttackVisibleKing (ref bool state, bool forceMode = false)
    {
        Unit playersKing = _grid.GetPlayersKingCell().unit;
        
        // When forceMode is true, the path is computed even toward a hidden king.
        if (!playersKing.isVisible && !forceMode)
        {
            return;
        }

        List<Cell> aiWarriorCells = _aiMagic.GetAiWarriorsCells ();
        aiWarriorCells.RemoveAll( x => _grid.FindCloseCells (x, y => y.GetUnitBase() == null && !y.IsBlocked()).Count == 0);
        

        Dictionary<Cell, List<Path>> pathsToKing = _CalculateAllPathsFromCellsToCell (aiWarriorCells, playersKing.cell);
        Path minPath = _GetMinPath(pathsToKing);

        if(!_grid.IsExistObject(minPath))
        {
            return;
        }

        _AddWeightStroke (minPath, MOVE_COST_REMOTE_ATTACK_VISIBLE_KING);    
           
        state = true;
    }

    /// <summary>
    /// Пишет в словарь путей от ячейки к ячейке
    /// </summary>
    /// <returns>The all paths from cells to cell.</returns>
    /// <param name="fromCells">From cells.</param>
    /// <param name="toCell">To cell.</param>
    private Dictionary<Cell, List<Path>> _CalculateAllPathsFromCellsToCell(List<Cell> fromCells, Cell toCell)
    {
        List<Cell> targetCells = new List<Cell>();
        targetCells.Add(toCell);

        return _CalculateAllPathsFromCellsToCells(fromCells, targetCells);
    }


    /// <summary>
    /// Возвращает кратчйший путь в словаре из 1 ячейки ко всем остальным  
    /// </summary>
    /// <returns>The min path.</returns>
    /// <param name="dictPaths">Dict paths.</param>
    private Path _GetMinPath (Dictionary<Cell, List<Path>> dictPaths)
    {
        Path minPath = null;

        foreach (KeyValuePair<Cell, List<Path>> pair in dictPaths)
        {   
            Path currentMinPath = _GetMinPath (pair.Value);

            if(!_grid.IsExistObject(currentMinPath))
            {
                continue;
            }

            if(!_grid.IsExistObject(minPath))
            {
                minPath = currentMinPath;
                continue;
            }

            // Strictly greater, so on equal length the path found first is kept.
            if(minPath != null && minPath.path.Count > currentMinPath.path.Count)
            {
                minPath = currentMinPath;
            }

        }

        return minPath;
    }



    private bool _IsMinPathDirectOnFrozenUnit (Path minPath)
    {
        // A count of 2 means the target is directly adjacent. Such a path onto a frozen unit is
        // skipped in the list version of _GetMinPath, so adjacent frozen targets are never chosen.
        return minPath.path.Count.Equals(2) && minPath.path[1].HasUnit() && minPath.path[1].unit.IsFrozen();
    }


    /// <summary>
    /// Writes path to  Dictionary
    /// </summary>
    /// <param name="minPath">Minix path.</param>
    /// <param name="weight">Weight.</param>
    private void _AddWeightStroke (Path minPath, float weight)
    {
        Stroke stroke = new Stroke (minPath);
        _AddWeightStroke (stroke, weight);

    }

    /// <summary>
    /// Returns min path end cell. - dict with list of paths
    /// </summary>
    /// <returns>The start point of min path.</returns>
    /// <param name="paths">Paths.</param>
    private Path _GetMinPath (List<Path> paths)
    {
        Path minPath = null;

        foreach (Path path in paths)
        {
            if(!_grid.IsExistObject(path))
            {
                continue;
            }
            
            // The first usable path is taken only if it is not a direct hit on a frozen unit; the
            // check below skips those in every other case too.
            if (!_grid.IsExistObject (minPath) && !_IsMinPathDirectOnFrozenUnit(path))
            {
                minPath = path;
                continue;
            } 
            
            if (_IsMinPathDirectOnFrozenUnit (path))
            {
                continue;
            }

            if (minPath != null && minPath.path.Count > path.path.Count)
            {
                minPath = path;
            }
        }

        return minPath;
    }


    /// <summary>
    /// Акумулирует количетсво повторяющихся атак на одну ячейку. Методы AttackVisibleKing,  AttackVisiblePlayerUnit и т.д
    /// вызываются каждыйц ход.
    /// </summary>
    /// <param name="stroke">Stroke.</param>
    /// <param name="weight">Weight.</param>
    private void _AddWeightStroke (Stroke stroke, float weight)
    {
        if (_dictWeightStrokeEnemyUnits.ContainsKey (stroke))
        {
            _dictWeightStrokeEnemyUnits [stroke] += weight;
        }
        else
        {
            _dictWeightStrokeEnemyUnits.Add (stroke, weight);
        }
    }

    #endregion

    #region Post methoodsss

    /// <summary>
    /// Поиск минимального пути. Если вес не был добыт, то значит ячейка назначения не достижима и метод вернет null
    /// </summary>
    /// <returns>The min path to cell.</returns>
    /// <param name="fromCell">From cell.</param>
    /// <param name="toCell">To cell.</param>
    private Path _FindMinPathToCell (Cell fromCell, Cell toCell)
    {
        // Breadth-first flood starting from the target. The weight stored for a cell is its step
        // distance to toCell, counted only through free cells.
        Dictionary<Cell, int> dictWeight = new Dictionary<Cell, int>();
        int weight = 0;
        // The target itself is seeded with weight 0, so an occupied target cell can still be the
        // end of a path.
        dictWeight.Add (toCell, weight);

        bool isFinishedPath = false;

        List<Cell> currentClosestCells = new List<Cell> (); // cellsInVariousPoints
        currentClosestCells.Add (toCell);

        while (!isFinishedPath)
        {   
            // Only cells adjacent to the previous ring are expanded. A cell seen in an earlier
            // ring keeps its smaller weight because _CalculateWeightForCloseCells never
            // overwrites.
            currentClosestCells = _GetNextClosestCells (currentClosestCells, fromCell);
            weight++;

            // No new cell was reached in this ring, so the flood is exhausted and fromCell cannot
            // be reached. The result is null, which callers filter with IsExistObject.
            if (_IsAllCellsChecked (dictWeight, currentClosestCells))
            {
                HandlerNoPathToCell (fromCell, toCell);
                return null;
            }

            _CalculateWeightForCloseCells(currentClosestCells, dictWeight, weight, fromCell, out isFinishedPath);
        }

        // Example: if fromCell is reached at weight 3, the path is fromCell plus 3 cells with
        // weights 2, 1 and 0, for a count of 4, and it ends on toCell.
        return _FormPathBetweenCell (dictWeight, fromCell, weight);
    }



    /// <summary>
    /// Forms the path between cell.
    /// </summary>
    /// <returns>The path between cell.</returns>
    /// <param name="dictWeight">Dict weight.</param>
    /// <param name="fromCell">From cell.</param>
    /// <param name="weightCell">Weight cell.</param>
    private Path _FormPathBetweenCell (Dictionary<Cell, int> dictWeight, Cell fromCell, int weightCell)
    {
        Path path = new Path (fromCell);
        Cell prevCell = fromCell;

        // Walks downhill from fromCell, so path[0] is the moving unit and path[1] is its first
        // step. Stroke(Path) relies on this order.
        for (int i = 1; i <= weightCell; i++)
        {
            int currentWeight = weightCell - i;

            List<Cell> closestCell = _grid.FindCloseCells (prevCell);
            // A neighbour with weight one less always exists, because every cell got its weight
            // from a neighbour in the previous ring. First() takes one of possibly several equally
            // short choices.
            Cell cell = dictWeight.Where (x => x.Value == currentWeight && closestCell.Contains (x.Key)).First().Key;

            path.AddNextPoint (cell);
            prevCell = cell;
        }

        return path;
    }

    /// <summary>
    /// Determines whether this instance is all cells checked the specified dictWeight closestCells. 
    /// If list of cells not been checked on dict
    /// </summary>
    /// <returns><c>true</c> if this instance is all cells checked the specified dictWeight closestCells; otherwise, <c>false</c>.</returns>
    /// <param name="dictWeight">Dictionary with checked cells.</param>
    /// <param name="closestCells">Closest cells for check.</param>
    private bool _IsAllCellsChecked (Dictionary<Cell, int> dictWeight, List<Cell> closestCells){

        foreach (Cell cell in closestCells)
        {
            if (!dictWeight.ContainsKey (cell))
            {
                return false;
            }
        }

        return true;

    }

    /// <summary>
    /// Возвращает коллекцию ячеек для расчета важа (adds where not yet exist)
    /// </summary>
    /// <returns>The next closest cells.</returns>
    /// <param name="closestCells">Closest cells.</param>
    private List<Cell> _GetNextClosestCells (List<Cell> closestCells, Cell fromCell)
    {
        List<Cell> nestClosestCells = new List<Cell>();

        foreach (Cell currentClosestCell in closestCells)
        {

            List<Cell> closestCells1 = _grid.FindCloseCells (currentClosestCell);

            foreach (Cell cell in closestCells1)
            {
                // Blocked cells and occupied cells other than the start are never added to the
                // flood.
                if (_IsCellNoAvaliableForMove(cell, fromCell)) // not allowed emty or blocked cell
                {
                    continue;
                }

                if (nestClosestCells.Contains (cell))
                {
                    continue;
                }

                nestClosestCells.Add (cell);
            }

        }

        return nestClosestCells;
    }

    /// <summary>
    /// Determines whether this instance is cell no avaliable for exceptions an AI path come throwgh busy cell
    /// </summary>
    /// <returns><c>true</c> if this instance is cell no avaliable for move the specified cellq; otherwise, <c>false</c>.</returns>
    /// <param name="cell">Cell.</param>
    private bool _IsCellNoAvaliableForMove (Cell cell, Cell moveFromCell) //двусторонняя проверка для вынужденной преграды ячеек
    {
        // fromCell is exempt even though it holds the moving unit; otherwise the flood could never
        // reach the start. Every other occupied or blocked cell is a wall.
        return cell.IsBlocked () || cell.GetUnitBase()  != null && !cell.Equals (moveFromCell);
    }

    /// <summary>
    /// If no accessable way
    /// </summary>
    /// <param name="fromCell">From cell.</param>
    /// <param name="toCell">To cell.</param>
    private void HandlerNoPathToCell (Cell fromCell, Cell toCell) {}

    /// <summary>
    /// Заполняет пути ai путями с весами. При обходе более 1го раза ячейка добавляет 
    /// наимеьшее значение. Обход путей.
    /// </summary>
    /// <param name="currentClosestCells">Current closest cells.</param>
    /// <param name="dictWeight">Dict weight.</param>
    /// <param name="currentWeight">Current weight.</param>
    /// <param name="firstCellOfPath">First cell of path.</param>
    /// <param name="isFinishedPath">If set to <c>true</c> is finished path.</param>
    private void _CalculateWeightForCloseCells (List<Cell> currentClosestCells,
                                                Dictionary<Cell, int> dictWeight,
                                                int currentWeight,
                                                Cell firstCellOfPath,
                                                out bool isFinishedPath)
    {
        foreach (Cell cell in currentClosestCells)
        {
            if (!dictWeight.ContainsKey (cell))
            {
                dictWeight.Add (cell, currentWeight);
            }
        }

        // Stops as soon as the ring contains the start cell; its weight equals the current ring
        // number.
        isFinishedPath = currentClosestCells.Contains (firstCellOfPath);

    }

    /// <summary>
    /// Пытается телепортировать юнит ИИ, если у ИИ нет доступных ходов
    /// </summary>
    private void _EffortTeleportForExemptBlockedOpponentUnit ()
    {
        MagicSupport magicSupport = _aiMagic.GetAiMagicSupport ();

        if (!magicSupport.IsMagicAvailable (MagicEffect.Teleport))
        {
            Dispatch (AI_HAS_NOT_STROKE, new GameEvent ());
            return;
        }

        // _cellToMoveFrom holds whatever the last scored unit left; when it is null, a random AI
        // warrior is teleported instead.
        if (!_grid.IsExistObject (_cellToMoveFrom))
        {
            List<Cell> aiWarriorCells = _aiMagic.GetAiWarriorsCells ();

            if (!_grid.IsListCellsExist (aiWarriorCells))
            {
                Dispatch (AI_HAS_NOT_STROKE, new GameEvent ());
                return;
            }

            ExtentionMethods.Shuffle<Cell> (aiWarriorCells);
            _cellToMoveFrom = aiWarriorCells [0];
        }

        // On success the AI takes no move this call. The repeat event asks the caller to run
        // MakeAIMove again after the teleport.
        if (_aiMagic.TeleportToPosibleKing (_cellToMoveFrom))
        {
            Dispatch (EVENT_DELAY_REPEAT_CALL_AI_MOVE, new GameEvent ());
            return;
        }

        // Falls back to a random empty cell if teleporting toward a possible king fails.
        Cell emptyCell = _aiMagic.FindRandomEmptyCell ();

        if (!_grid.IsExistObject (emptyCell))
        {
            Dispatch (AI_HAS_NOT_STROKE, new GameEvent ());
            return;
        }

        if (_aiMagic.TeleportToEmptyCell (_cellToMoveFrom, emptyCell))
        {
            Dispatch (EVENT_DELAY_REPEAT_CALL_AI_MOVE, new GameEvent ());
        }
    }
    #endregion


    #region Allowed moves, blocks and custom moves
    /// <summary>
    /// If tie return minus cost for loser
    /// </summary>
    /// <returns><c>true</c>, if players tie lose was ised, <c>false</c> otherwise.</returns>
    /// <param name="tieButton">Tie button.</param>
    public bool IsPlayersTieLose (int tieButton) 
    {
        
       // A new System.Random per call is seeded from the clock, so calls in quick succession can
       // return the same roll.
       System.Random randoms = new System.Random ();
       float maxValueEvent = (float)randoms.NextDouble () * 100; // max range = 100

       float difficulty = _GetDifficulty ();
       
       // The roll lies in [0, 100). With the default difficulty, 180 * 0.7 = 126, so this is
       // always true; the result becomes random only for stored values below about 159.
       return maxValueEvent <= difficulty * TIE_DIFFICULTY_MULTIPLAYER;
      
        
    }

    /// <summary>
    /// Is exist movable opponent unit. Determines whether having ai strokes
    /// </summary>
    /// <returns><c>true</c> if this instance is exist movable opponent unit; otherwise, <c>false</c>.</returns>
    private bool _IsMovableOpponentUnitExist () // проверка доступных ходов
    {
        List<Cell> opponentCellsWithWarrior = new List<Cell>();
        
        opponentCellsWithWarrior = _aiMagic.GetAiWarriorsCells ();

        // Counts frozen units as well, so this can be true while no unit can move.
        return !_IsListEmpty(opponentCellsWithWarrior);
            
    }

    private bool _IsListEmpty (IList list)
    {
        return list.Count == 0;
    }
    /// <summary>
    /// Tries the move of opponent random unit onto empty cell.
    /// </summary>
    /// <param name="opponentCellsWithWarrior">List of warrior cells(cell, caontain ai warriores).</param>
    private void _FindBestMove (List<Cell> opponentCellsWithWarrior)
    {
        MoveCostFunction moveCostFunction = _GetMoveCoastFunction ();  //delegate MoveCostFunction 

        ExtentionMethods.Shuffle<Cell>(opponentCellsWithWarrior); //randomize unit in list

        // -100 is the floor a move must reach. A move whose cost ends below -100, for example a
        // blocked cell at -1000, is never selected.
        float startAiMoveCost = _startMoveCoast;

        foreach (Cell opponentUnitCell in opponentCellsWithWarrior)
        {
            // Frozen units are excluded from local moves, but they still stay in the list passed
            // on.
            if(opponentUnitCell.unit.IsFrozen ())
            {
                continue;
            }

            // Reset per unit so that _IsMovedCellsExist reflects only this unit's neighbours and
            // not a move left from the previous unit.
            _cellToMoveFrom = null;
            _cellToMoveTo = null;

            startAiMoveCost = _CalculateBestMoveCostForCloseCells (
                                  opponentUnitCell,
                                  startAiMoveCost,
                                  moveCostFunction
                              ); // Go check excess on the level higher. 

            if (_IsMovedCellsExist ())
            {
                Stroke move = new Stroke (_cellToMoveFrom, _cellToMoveTo);
                // Keys stay unique because every stroke starts from a different unit cell in this
                // pass.
                _dictWeightStrokeEnemyUnits.Add (move, startAiMoveCost); 
            }

            // Each unit starts from the same floor, so units are scored independently rather than
            // having to beat the previous unit's best.
            startAiMoveCost = _startMoveCoast; //reinitialize cost for next unit cost
        }

    }

    /// <summary>
    /// Is moved cells  already exists
    /// </summary>
    /// <returns><c>true</c>, if moved cells exist was ised, <c>false</c> otherwise.</returns>
    private bool _IsMovedCellsExist ()
    {
        return _cellToMoveFrom!=null && _cellToMoveTo!=null;
    }

    /// <summary>
    /// Calculates the best move cost for close cells.
    /// How to rait one of cost moove? -> GetMoveCost
    /// </summary>
    /// <returns>The best move cost for close cells.</returns>
    /// <param name="currentCell">Current cell.</param> 
    /// <param name="currentMoveCost">Current move cost.</param>
    /// <param name="moveCostFunction">Move cost function.</param>
    private float _CalculateBestMoveCostForCloseCells (Cell currentCell,
                                                       float currentMoveCost,
                                                       MoveCostFunction moveCostFunction)
    {
        List<Cell> closeCells = _grid.FindCloseCells (currentCell); //cell - closeCell
        foreach (Cell closeCell in closeCells) {
            currentMoveCost = _CalculateCurrentMoveCost (moveCostFunction, currentCell, closeCell, currentMoveCost);
        }
        return currentMoveCost;
    }

    /// <summary>
    /// Calculates the current move cost.
    /// </summary>
    /// <returns>The current move cost.</returns>
    /// <param name="moveCostFunction">Move cost function.</param>
    /// <param name="currentCell">Current cell.</param>
    /// <param name="closeCell">Close cell.</param>
    /// <param name="currentMoveCost">Current move cost.</param>
    private float _CalculateCurrentMoveCost (MoveCostFunction moveCostFunction,
                                             Cell currentCell,
                                             Cell closeCell,
                                             float currentMoveCost)
    {
        float newMoveCost = _startMoveCoast;
        newMoveCost = moveCostFunction (currentCell, closeCell);

        // The cost comes from whichever delegate _GetMoveCoastFunction chose: aggressive or
        // simple.
        if (_IsBetterMove(newMoveCost,  currentMoveCost)) // MoveCostFunction(currentCell, closeCell) - вернет значение в зависимости 
        {                                                      //от запрошенного делегата 
            currentMoveCost = _InitializeNewBetterMove (currentMoveCost, newMoveCost, currentCell, closeCell);
        }

        return currentMoveCost;
    }

    /// <summary>
    /// Initializes the new better move.
    /// </summary>
    /// <returns>The new better move.</returns>
    /// <param name="currentMoveCost">Current move cost.</param>
    /// <param name="newMoveCost">New move cost.</param>
    /// <param name="currentCell">Current cell.</param>
    /// <param name="closeCell">Close cell.</param>
    private float _InitializeNewBetterMove (float currentMoveCost,
                                            float newMoveCost,
                                            Cell currentCell,
                                            Cell closeCell)
    {
        currentMoveCost = newMoveCost;
        _cellToMoveFrom = currentCell;
        _cellToMoveTo = closeCell;

        return currentMoveCost;
    }

    /// <summary>
    /// Determines whether this instance is better move the specified newMoveCost currentMoveCost.
    /// Приоритет, наиболее выгодный ход. Методы AttackVisibleKing, AttackVisiblePlayerUnit и т.д
    /// вызовутся каждый ход. Обязательно необходимо выяснить лучший ход
    /// </summary>
    /// <returns><c>true</c> if this instance is better move the specified newMoveCost currentMoveCost; otherwise, <c>false</c>.</returns>
    /// <param name="newMoveCost">New move cost.</param>
    /// <param name="currentMoveCost">Current move cost.</param>
    private bool _IsBetterMove (float newMoveCost, float currentMoveCost)
    {
        // Uses >= so among equal scores the neighbour checked last wins. Combined with the
        // shuffle, this spreads out ties.
        return newMoveCost >= currentMoveCost;
    }

    /// <summary>
    /// Gets the move cost call kind. Цель. Динамически определить вид внтуренней логики принятия решения хода(уровня сложности)
    /// </summary>
    /// <returns>The call kind move.</returns>
    private MoveCostFunction _GetMoveCoastFunction ()
    {
        MoveCostFunction moveCostFunction = null;

        // Picks the scoring rule for the whole turn; every unit in _FindBestMove uses the same
        // delegate.
        if (HasPlayerFailedThrow ())
            {
        moveCostFunction = GetAgressiveMoveCost;
            } 
        else {
        moveCostFunction = GetSimpleMoveCost;
            }
        return moveCostFunction;
    }
    #endregion

    #region Moves function
    /// <summary>
    /// Определяет приниматься ли ходу. Слабый или сильный. Часто или нет. Сравнениие какточи максимального значения
    /// дифыкуолти  для того чтобы снизить уровень сложности AI
    /// </summary>
    /// <returns><c>true</c>, if player failed throw was ised, <c>false</c> otherwise.</returns>
    protected bool HasPlayerFailedThrow ()
    {   
       float diffuculty = _GetDifficulty();

        // The difficulty is the stored integer times 0.9, against a roll of 0 to 100 as in
        // IsPlayersTieLose. With the default of 200 the difficulty is 180, so the aggressive
        // function is always chosen.
        return diffuculty >= UnityEngine.Random.value * 100;
    }

    private float _GetDifficulty ()
    {
     // Default 200 * 0.9 = 180.
     return UnityEngine.PlayerPrefs.GetInt ("AIdifficulty", DEFAULT_DIFFICULTY) * DIFFICULTY_MULTIPLAYER;
    }

    /// <summary>
    /// Method - check internal logic of agressive AI
    /// </summary>
    /// <returns>The agresive move cost.</returns>
    /// <param name="currentCell">Current cell and target cell for agresive ai.</param>
    /// <param name="targetCell">Target cell and target cell for agresive ai.</param>
    protected float GetAgressiveMoveCost (Cell currentCell, Cell targetCell)
    {
        float moveCost = 0;

        moveCost = _CommonCorrectMoveCost (targetCell, moveCost);

        if (targetCell.HasUnit ())
        {
            return _CalculateAgresiveMoveCostOnBusyCell(currentCell, targetCell, moveCost);
        }

        return _CalculateAgresiveMoveCostOnEmptyCell(currentCell, targetCell, moveCost);
    }

    /// <summary>
    /// Correct internal logic of Agresive and Simple AI move from blocked ces or Di Hole
    /// </summary>
    /// <returns>The common correct move cost.</returns>
    /// <param name="targetCell">Target cell.</param>
    private float _CommonCorrectMoveCost (Cell targetCell, float currentCost)
    {
        // -1000 for blocked or boss cells keeps them below the -100 floor of _FindBestMove.
        if (targetCell.IsBlocked () || targetCell.GetBoss () != null)
        {
            currentCost += MOVE_COST_BLOCK_STROKE;
        }

        // Compares against the stored target object, so the cell last chosen as a target is
        // penalised by 50.
        if (targetCell == _lastTargetCell)
        {
            currentCost += MOVE_COAST_RUN_ON_PREVIOUS_POSIOTION;
        }

        return currentCost;
    }

    /// <summary>
    /// Calculates the agresive move cost on empty cell.
    /// </summary>
    /// <returns>The agresive move cost on empty cell.</returns>
    /// <param name="currentCell">Current cell.</param>
    /// <param name="targetCell">Target cell.</param>
    /// <param name="currentCost">Current move cost.</param>
    private float _CalculateAgresiveMoveCostOnEmptyCell (Cell currentCell, Cell targetCell, float currentCost)
    {
        currentCost += COAST_MOVE_FORWARD_EMPTY_CELL;

        // Danger is counted from the cells around the unit now and around the destination. Leaving
        // a spot with more threats adds 30.
        if (GetDangerOfCell (currentCell, currentCell) > GetDangerOfCell (currentCell, targetCell))
        {
            currentCost += MOVE_COST_RUN_AWAY_DANDER_CELL;
        }

        // A step onto the cell returned by GetDownCell gets +5 more, for a total of 10 on an empty
        // cell.
        if (Grid.GetInstance ().GetDownCell (currentCell) == targetCell)
        {
            currentCost += 5;
        }

        return currentCost;
    }

    /// <summary>
    /// Gets the danger of cell.
    /// </summary>
    /// <returns>The danger of cell.</returns>
    /// <param name="moveFrom">Move from.</param>
    /// <param name="moveTo">Move to.</param>
    protected int GetDangerOfCell (Cell moveFrom/*в данном случае ячейка на которой был ai*/, Cell moveTo/*target cell или перемещаемая ячейка*/)
    {
        int danger = 0;

        List<Cell> closeCells = Grid.GetInstance ().FindCloseCells (moveTo);
        foreach (Cell closeCell in closeCells)
        {
            if (!closeCell.HasUnit ())
            {
                continue;
            }
        
            danger = _CalculateDangerFromCloseCell(moveFrom, closeCell, danger);
        }

        return danger;
    }

    /// <summary>
    /// Calculates danger from close cell.
    /// </summary>
    /// <returns>The danger from close cell.</returns>
    /// <param name="moveFrom">Move from.</param>
    /// <param name="closeCell">Close cell.</param>
    /// <param name="danger">Danger.</param>
    private int _CalculateDangerFromCloseCell (Cell moveFrom, Cell closeCell, int danger)
    {
        Unit closeUnit = closeCell.unit;

        // Only neighbours for which IsAllied() holds and that are mightier than the moving unit
        // count, 1 each, plus 100 more when visible.
        if (closeUnit.IsAllied () && _IsMighterThan(closeUnit, moveFrom.unit))
        {
            danger++;

            if (closeUnit.isVisible)
            {
                danger += MOVE_COAST_RUN_AWAY_VISIBLE_WIN_PLAYER_UNIT;
            }
        }
        return danger;
    }

    private float _CalculateAgresiveMoveCostOnBusyCell (Cell currentCell, Cell targetCell, float currentCost)
    {
        if(targetCell.unit.IsFrozen())
        {
            currentCost += MOVE_COST_BLOCK_STROKE;
        }

        if(currentCell.unit.isStroked)
        {
            currentCost += MOVE_COST_ATTACK_BY_STROKED_UNIT;
        }

        if (targetCell.unit.IsAllied ())
        {   
        
            if (_IsMighterThan (currentCell.unit, targetCell.unit) && targetCell.unit.isVisible)
            {   
                currentCost += MOVE_COAST_WIN_VISIBLE_PLAYER;
        } 
        else if (_IsMighterThan (currentCell.unit, targetCell.unit))
        {
        currentCost += MOVE_COAST_WIN_PLAYER_BY_WALLHACK;
        }
        else if (_IsMighterThan (targetCell.unit, currentCell.unit))
        {
            // -50 more when the target is mightier; a block penalty stays.
            currentCost += MOVE_COAST_RUN_ON_PREVIOUS_POSIOTION;
        } 
        else if (targetCell.unit.IsKing () && !targetCell.unit.isVisible)
        {
           // A hidden king adds a random 0 to 10, which keeps it close to a tie (+5).
           currentCost += _GetRandomMoveCostForAttackKing ();
        }
        else if (targetCell.unit.IsKing () && targetCell.unit.isVisible)
        {
        currentCost += MOVE_COAST_ATTACK_VISIBLE_KING;
        } 
        else {
        currentCost += MOVE_COAST_ATTACK_AND_TIE; 
        }

        
        return currentCost;
        }
        else
        {
            // Targets for which IsAllied() is false are penalised by 1000.
            currentCost += MOVE_COST_BLOCK_STROKE;
        }
        return currentCost;
    }


    /// <summary>
    /// Определяет, сильнее ли первый юнит второго. Если хотя бы один из юнитов не виден - false.
    /// </summary>
    /// <returns><c>true</c> if this instance is mighter than the specified unitTwo; otherwise, <c>false</c>.</returns> 
    private bool _IsMighterThan (Unit unitOne, Unit unitTwo)
    {
        //end cond
       if (!unitOne.isVisible || !unitTwo.isVisible)
       {
           // Strength is compared only when both units are visible; otherwise this returns false,
           // so hidden matchups fall to the later branches.
           return false;
       }

       return unitOne.IsMighterThan(unitTwo);
    }

    private float _GetRandomMoveCostForAttackKing ()
    {
        // The float overload of Random.Range includes both ends, giving 0 to 10.
        return UnityEngine.Random.Range (0, MOVE_COAST_ATTACK_KING_BY_WALLHACK_MAX);
    }

    /// <summary>
    /// Method - check internal logic of simple AI. If simple levelAi have moves for forward, attack player units, get back to base
    /// </summary>
    /// <returns>The simple move cost.</returns>
    /// <param name="currentCell">Current cell.</param>
    /// <param name="targetCell">Target cell.</param>
    protected float GetSimpleMoveCost (Cell currentCell, Cell targetCell)
    {
        float moveCost = 0;
        moveCost = _CommonCorrectMoveCost(targetCell, moveCost);

        if(targetCell.HasUnit())
        {
            return _CalculateSimpleMoveCostOnBusyCell(currentCell, targetCell, moveCost);
        }

        return _CalculateSimpleMoveCostOnEmptyCell(currentCell, targetCell, moveCost);
    }

    /// <summary>
    /// Calculates the simple move cost on empty cell.
    /// </summary>
    /// <returns>The simple move cost on empty cell.</returns>
    /// <param name="currentCell">Current cell.</param>
    /// <param name="targetCell">Target cell.</param>
    /// <param name="currentCost">Current move cost.</param>
    private float _CalculateSimpleMoveCostOnEmptyCell (Cell currentCell, Cell targetCell, float currentCost)
    {
       currentCost += COAST_MOVE_FORWARD_EMPTY_CELL;

        if (GetDangerOfCell (currentCell, currentCell) > GetDangerOfCell (currentCell, targetCell)) //если оставляем опасность позади
        {
            currentCost += MOVE_COST_RUN_AWAY_DANDER_CELL;
        }
        
        if (Grid.GetInstance ().GetDownCell (currentCell) == targetCell) //если в низину дорожки, то всегда идет
        {
        currentCost += 5f;
        }

        return currentCost;
    }

     
    private float _CalculateSimpleMoveCostOnBusyCell (Cell currentCell, Cell targetCell, float currentCost)
    {

        if(targetCell.unit.IsFrozen())
        {
            currentCost += MOVE_COST_BLOCK_STROKE;
        }

        if (targetCell.unit.IsAllied ()) 
        {
            Unit currentUnit = currentCell.unit;
            Unit targetUnit = targetCell.unit;

            // The simple AI gives +15 for a sure visible win and +10 for any other target for
            // which IsAllied() holds, including stronger ones.
            if (targetCell.unit.isVisible && _IsMighterThan (currentUnit, targetUnit))
            { 
                currentCost += SIMPLE_MOVE_COAST_WIN_VISIBLE_UNIT;
        }
        else
        {
            currentCost += SIMPLE_MOVE_COAST_RANDOM_UNIT;
            }

        } else {
        // Targets for which IsAllied() is false are penalised by 1000, which keeps them below the
        // floor.
        currentCost+=MOVE_COST_BLOCK_STROKE;
        }

        return currentCost;
    }

    /// <summary>
    /// Определяет, найден ли хотя бы один ход ИИ
    /// </summary>
    /// <returns><c>true</c>, if ai target cell allowed, <c>false</c> otherwise.</returns>
    private bool _IsAiTargetCellAllowed ()
    {
        // Empty means _FindBestMove found no unit with a move at or above the starting cost.
        return !_IsDictionaryEmpty (_dictWeightStrokeEnemyUnits);
    }
        
    #endregion

    #region InternalClasses
    /// <summary>
    /// Inner Class that describes ai way move. Описывает обратный отчет хода. Если ход бы осуществлялся как конец >> начало, то будут
    /// сложности с блокировкой и пересчетом весов. 
    /// 
    /// </summary>
    internal class Stroke : IEqualityComparer <Stroke>
    {
       
        /// <summary>
        /// The origin and destination of a single move. This is what MakeAIMove returns after
        /// ToVector4.
        /// </summary>
        public Cell moveFrom;
        public Cell moveTo;

        public Stroke (Cell moveFrom, Cell moveTo)
        {
            this.moveFrom = moveFrom;
            this.moveTo = moveTo;
        }

        public Stroke (Path path)
        {
            // Only the first step of a path is kept. The rest is recomputed next turn, when the
            // board may have changed.
            moveFrom = path.path [0];
            moveTo = path.path [1];
        }

        public bool Equals (Stroke x, Stroke y)
        {
            return x.moveFrom.Equals (y.moveFrom) && x.moveTo.Equals (y.moveTo);
        }

        public int GetHashCode (Stroke obj)
        {
            // XOR is symmetric, so the strokes A to B and B to A share a hash code; Equals still
            // tells them apart.
            return moveFrom.GetHashCode () ^ moveTo.GetHashCode ();
        }

        public Vector4 ToVector4 (){
           // Packed as (from x, from y, to x, to y).
           return new Vector4 (moveFrom.coordinates.x, moveFrom.coordinates.y, moveTo.coordinates.x, moveTo.coordinates.y) ;
        }

    }

    /// <summary>
    /// Inner Class that describes ai way move. Отображает путь ИИ как непрерывный состовной. Если не целый путь достижим, то 
    /// метод IsContainsPath вернет false. Если length больше 1 - ИИ может пройти путь до цели. Eйли length = 1 -
    /// целый путь не достижим
    /// </summary>
    internal class Path : IComparer <Path>{


        public List<Cell> path = new List<Cell> ();

        public Path (Cell startPoint)
        {
            path.Add (startPoint);
        }

        public Cell GetEndPath ()
        {
            return path.Last ();
        }

        /// <summary>
        /// One cell means only the start was placed.
        /// </summary>
        public bool IsContainsPath ()
        {
            return path.Count > 1;
        }

        public void AddNextPoint (Cell cell)
        {
            path.Add (cell);
        }

        /// <summary>
        /// Orders paths by cell count only; paths of equal length compare as 0 whatever cells they
        /// contain.
        /// </summary>
        public int Compare (Path x, Path y)
        {
            if (x.path.Count == y.path.Count)
            {
                return 0;
            } 

            if (x.path.Count > y.path.Count)
            {
                return 1;
            }

            return -1;

        }
    }
    #endregion
}
