/*
 * A board unit in a rock-paper-scissors game, which can also be a king or a hole. It holds the
 * class codes and decides combat with IsMighterThan. It also manages the star, frozen state,
 * selection aura, sounds and destruction, and leaves drawing to a UnitAnimation it adds in
 * Initialize. Initialize must run before animation, star, frozen, selection and sound calls,
 * because it finds child objects, the grid and the parent's UnitStateComponent. Each frame, Update
 * moves the unit toward a pending offset target, then toward an inherited run target. Delayed
 * actions use Invoke, which calls the parameterless overloads by name.
 */
using System.Collections.Generic;
using Norveren.Event;
using UnityEngine;

public class Unit : UnitBase
{
    public const float OFFSET_UNIT_KING_ANIMATION = -200f;

    public const float OFFSET_UNIT_PLAY_ANIMATION_ONCE = -40f;

    public const float OFFSET_UNIT_ABOUT_FIGHT = -60f;
    /// <summary>
    /// Evaluates to -120.
    /// </summary>
    public const float DOUBLE_OFFSET_UNIT_ABOUT_FIGHT = 2 * OFFSET_UNIT_ABOUT_FIGHT;

    public const float DELAY_CHANGE_UNIT_TO_NORMAL_HOLE = 0.75f;

    private const int NUMBER_CHILD_STAR_SPRITE = 3;

    public const uint FPS_GAF_MOVIE_CLIP = 20u;

    public const int UNIT_CLASS_NOTHING = 0;
    public const int UNIT_CLASS_SCISSORS = 1;
    /// <summary>
    /// Class codes: 0 nothing, 1 scissors, 2 stone, 3 paper, 4 king, 5 hole. Paper and stone are
    /// not in cyclic order.
    /// </summary>
    public const int UNIT_CLASS_PAPER = 3, UNIT_CLASS_STONE = 2, UNIT_CLASS_KING = 4, UNIT_CLASS_HOLE = 5;
    
    public const float MIN_RANDOM_RANGE = 200f;
    public const float MAX_RANDOM_RANGE = 1000f, NORMAL_RANDOM_RANGE = 0f, DELTA_IDLE_RATE = 5f;
    /// <summary>
    /// A class code at or above this value means "keep the current class", as IsNewClass shows.
    /// </summary>
    public const int MAXIMUM_CLASS_INT_THAT_NO_CHANGE_UNIT_CLASS = 100;

    /// <summary>
    /// Unit classes as the single-player code names them. BASIC_KING is the hole's class (a unit
    /// that falls into the hole turns it to BASIC_KING, as the tutorial and the online game turn it
    /// to 5) and GHOST is the king's (an army holds one of each; boss levels drop the opponent's
    /// GHOST). DOUBLE_TIE is no class: ChangeUnitTo keeps the unit's class and only redraws it.
    /// </summary>
    public enum UnitColor
    {
        VOID = UNIT_CLASS_NOTHING,
        BASIC_KING = UNIT_CLASS_HOLE,
        GHOST = UNIT_CLASS_KING,
        DOUBLE_TIE = MAXIMUM_CLASS_INT_THAT_NO_CHANGE_UNIT_CLASS
    }

    public const int TIME_FORBIDEN_IDLE_ANIMATION_AFTER_CHANGE_UNIT_CLASS = 3;
    public const float COUNT_IDLE_ANIMATIONS = 3f;

    public const int LAST_INDEX_WARRIOR_UNIT = 3;
    public const int COUNT_TYPE_WARRIOR_UNIT = 3;

    public const float DEFAULT_POSITION_SPRITE_UNIT_ABOUT_Z = -0.2f;
    public const float DEFAULT_LOCAL_POSITION_GAF_SPRITE = -6.1f;


    private bool _isFrozen;
    private UISprite _frozenSprite;
    private bool _isSetHeightSprite = false;

    private bool _isTieWinning;

    public GAF.Core.GAFBakedMovieClip gafMovieClip;

    public bool isStarUnit;
    public bool isVisible;

    private string currentAnimationClip = string.Empty;

    private bool _hasMoved;
    private Star _star;
    public GameObject starGameObject;
    /// <summary>
    /// Decremented on every OnChangeTurn.
    /// </summary>
    private int tieWinRoundsLeft;

    public string unitDirection; // "left" or "right"
    public string unitRace; // "red" or "blue"
    public string visibilityString;

    public bool isStroked; // flag, when this unit was stroked by another. Required for dealing by lighting stream on stroked cell
    public List<Cell> lastStrokedCells; //содержит клетки на которые UNIT ступал в этом раунде, нужно для обведения спрайта

    //========= Required for Running of The Unit =============

    private float _runningSpeed = 0.5f;
    /// <summary>
    /// Both movement targets advance by _runningSpeed × deltaTime world units per frame. At 60 fps
    /// that is about 0.0083 units per frame.
    /// </summary>
    private Vector3 _positionToOffset = Vector3.zero;
    /// <summary>
    /// False while the unit is still moving toward _positionToOffset.
    /// </summary>
    private bool _isArrivedOffsetPosition = true;
    private Grid _grid;

    [SerializeField] private List<AudioClip> _moveUnitSoundList;
    private AudioClip _unitMoveSound;
    private AudioClip _diraOoops;
    private GameObject _selectionAnimation;
    public GameObject starOnUnitPrefab;
    public string classString;

    private UISprite _starSprite;

    //======== State Components ==============
    private UnitStateComponent _unitStateComponent;
    private UnitAnimation _unitAnimation;

    /// <summary>
    /// Counts down in OnChangeTurn and may go below zero.
    /// </summary>
    private int _frozenRoundsLeft;

    //============= LifeCircle Section =============

    private void OnApplicationPause(bool state)
    {
        // Called on both pause and resume, and resumes clip playback either way.
        gafMovieClip.play();
    }

    public override void Initialize()
    {
        _Initialize();
        // Picks a random idle animation once setup is done.
        _unitAnimation.RandomIdleAnimation();
    }

    private void _Initialize()
    {
        lastStrokedCells = new List<Cell>();
        _grid = Grid.GetInstance();

        // The clip must have children named "Sprite (IceCube)" and "Sprite", and the unit needs
        // "selection_animation". A missing child ends in a NullReferenceException.
        Transform iceSprite = gafMovieClip.transform.FindChild("Sprite (IceCube)");
        _frozenSprite = iceSprite.GetComponent<UISprite>();

        _selectionAnimation = base.transform.FindChild("selection_animation").gameObject;
        _starSprite = gafMovieClip.transform.FindChild("Sprite").GetComponent<UISprite>();

        _InitializeSounds();

        _unitStateComponent = base.transform.parent.gameObject.GetComponent<UnitStateComponent>();
        // A new UnitAnimation is added on each _Initialize call.
        _unitAnimation = base.gameObject.AddComponent<UnitAnimation>();
        _unitAnimation.Initialize(_unitStateComponent, gafMovieClip,this);
    }

    private void _InitializeSounds()
    {
        // The serialized sound list must hold at least one clip.
        _unitMoveSound = _moveUnitSoundList[0];
        _diraOoops = SoundManager.GetInstanse()._diraOops;
    }

    private void Update()
    {
        // Offset movement runs before run movement in every frame.
        _OffsetUnit();
        KeepRunning();
    }


    //============= Cell Variables ==========

    override public bool _IsMovableInThisTime()
    {
        // A unit can move this turn only if it is a warrior and is not frozen.
        return IsWarrior() && !IsFrozen();
    }

    override public bool IsWarrior()
    {
        // Any class other than king and hole counts as a warrior, including class 0 (nothing).
        return !IsKing() && !IsHole();
    }

    override public bool IsAllied()
    {
        return isAllied;
    }

    override public bool IsMortal()
    {
        // Holes are the only units that cannot die.
        return !IsHole();
    }


    //=============== Unit Actions, ref to Game.Gameplay.Field.cs ==============

    public void Appear(bool playAnimation)
    {
        if (playAnimation)
        {
            PlayAnimationOnce();
        }
    }

    //======== Star ==========

    public void MakeUnitStarred(StarGrid starGrid)
    {
        // The star is a child of the unit at the unit's position. The star sprite is shown at the
        // "positionStar" child.
        starGameObject = Instantiate(starOnUnitPrefab);
        _star = starGameObject.GetComponent<Star>();

        starGameObject.transform.parent = base.gameObject.transform;
        starGameObject.transform.position = base.gameObject.transform.position;

        _starSprite.gameObject.SetActive(true);
        _starSprite.transform.position = base.gameObject.transform.FindChild("positionStar").transform.position;

        _star.SetStarGrid(starGrid);
        isStarUnit = true;
    }


    public void MakeUnitUnStarred()
    {
        // Destroyed immediately, so starGameObject is dead by the time this method returns.
        DestroyImmediate(starGameObject);
        _star = null;

        _starSprite.gameObject.SetActive(false);
        isStarUnit = false;
    }

    //===== Offset Unit ========
    private void _OffsetUnit()
    {
        // MoveTowards never overshoots, so the exact equality check below is eventually met. For
        // example, 0.01 units at 60 fps takes two frames.
        if (!_isArrivedOffsetPosition)
        {
            base.gameObject.transform.position = Vector3.MoveTowards(base.gameObject.transform.position,
                                                                     _positionToOffset,
                                                                     _runningSpeed*Time.deltaTime);
        }

        if (_IsUnitArrivedOffsetPos())
        {
            _isArrivedOffsetPosition = true;
        }
    }

    private bool _IsUnitArrivedOffsetPos()
    {
        // True only while still moving, so arrival is recorded once.
        return base.transform.position == _positionToOffset && !_isArrivedOffsetPosition;
    }

    //===== Running Unit ==========
    protected void KeepRunning()
    {
        // hasToRunToPosition and positionToRun are inherited fields that the caller sets.
        if (!hasToRunToPosition)
        {
            return;
        }

        base.transform.position = Vector3.MoveTowards(base.transform.position,
                                                      positionToRun,
                                                      _runningSpeed*Time.deltaTime);
        if (_IsUnitArrivedTargetPosition())
        {
            hasToRunToPosition = false;
        }
    }

    private bool _IsUnitArrivedTargetPosition()
    {
        return base.transform.position == positionToRun && hasToRunToPosition;
    }

    //======== ClassUnitActions =======
    public bool IsNewClass(int classInt)
    {
        // For example, 5 switches the unit to a hole and 100 keeps its class.
        return classInt < MAXIMUM_CLASS_INT_THAT_NO_CHANGE_UNIT_CLASS;
    }

    public void ChangeUnitToNormalHole(float delay)
    {
        // Invoke runs the parameterless overload after delay seconds.
        Invoke("ChangeUnitToNormalHole", delay);
    }

    public void ChangeUnitToNormalHole()
    {
        _unitAnimation.ChangeUnitToNormalHole();
    }

    public void ChangeUnitTo(int classInt, int visibilityInt, bool playAnimation, bool moveCloser, float delay)
    {
        _unitAnimation.ChangeUnitTo(classInt, visibilityInt, playAnimation, moveCloser, delay);
    }

    public void ChangeUnitTo(int classInt, int visibilityInt, bool playAnimation, bool moveCloser, bool isNeedPlaySound = true)
    {
        _unitAnimation.ChangeUnitTo(classInt, visibilityInt, playAnimation, moveCloser, isNeedPlaySound);
    }

    //============== Destruction Unit ===========

    public void RemoveAsFantom(float delay)
    {
        // For a star unit, the clip is reparented to the star's parent before the star object is
        // destroyed. isStarUnit is left unchanged.
        if (isStarUnit)
        {
            Debug.Log(gafMovieClip);
            Debug.Log(starGameObject);
            gafMovieClip.transform.parent = starGameObject.transform.parent;
            Destroy(starGameObject);
        }

        // After the delay the unit is only deactivated, not destroyed.
        Invoke("RemoveAsFantom", delay);
    }

    private void RemoveAsFantom()
    {
        base.gameObject.SetActive(false);
    }

    public void DestroyYourself()
    {
        Debug.Log("Unit::DestroyYourself");
        //Снятие выделения с клетки, на которую ступил этот юнит
        if (lastStrokedCells.Count == 1 && lastStrokedCells[0] != null)
        {
            // Only the first two recorded cells lose their highlight.
            lastStrokedCells[0].SetHighlight(false);
        }
        if (lastStrokedCells.Count == 2)
        {
            if (lastStrokedCells[0] != null)
            {
                lastStrokedCells[0].SetHighlight(false);
            }
            if (lastStrokedCells[1] != null)
            {
                lastStrokedCells[1].SetHighlight(false);
            }
        }

        // List.Remove drops one occurrence per cell. If two units recorded cell A, one entry for A
        // stays, and the loops below highlight it again.
        if (IsAllied())
        {
            foreach (Cell tmpCell in lastStrokedCells)
            {
                _grid.movedPlayerCells.Remove(tmpCell);
            }
        }
        else
        {
            foreach (Cell tmpCell in lastStrokedCells)
            {
                _grid.movedOpponentCells.Remove(tmpCell);
            }
        }

        // Every cell still recorded for either side is highlighted again, so shared cells stay
        // lit.
        foreach (Cell tmpCell in _grid.movedPlayerCells)
        {
            tmpCell.SetHighlight(true);
        }
        foreach (Cell tmpCell in _grid.movedOpponentCells)
        {
            tmpCell.SetHighlight(true);
        }

        // Must run before Destroy, because FlyStarToGridStar detaches the star from the unit so it
        // survives.
        FlyStarToGridStar();

        // Clears the cell's reference only when the cell still points to this unit.
        _ClearCellBeforeDestroy();
        Destroy(base.gameObject);
    }

    public void FlyStarToGridStar(float delay)
    {
        Invoke("FlyStarToGridStar", delay);
    }

    /// <summary>
    /// Runs at most once, because isStarUnit is cleared. It moves the clip's "Sprite" under the
    /// star, detaches the star from the unit, then calls _ChechFlyStar to show the star and start
    /// its flight.
    /// </summary>
    public void FlyStarToGridStar()
    {
        if (!isStarUnit)
        {
            return;
        }
        isStarUnit = false;
        gafMovieClip.transform.FindChild("Sprite").transform.parent = starGameObject.transform;
        _star.sprite = starGameObject.transform.GetChild(0).GetComponent<UISprite>();
        _star.transform.parent = null;
        _star.transform.gameObject.name = "StarOnUnit";
        _star.transform.gameObject.transform.GetChild(0).gameObject.SetActive(false);
        _ChechFlyStar();
    }

    private void _ClearCellBeforeDestroy()
    {
        if (!_IsExist(cell))
        {
            return;
        }

        if (!_IsExist(cell.unit))
        {
            return;
        }

        if (cell.unit.Equals(this))
        {
            cell.unit = null;
        }
    }

    /// <summary>
    /// Because obj is typed as object, == null compares references. A destroyed Unity object
    /// therefore still counts as existing.
    /// </summary>
    private bool _IsExist(object obj)
    {
        return !(obj == null);
    }

    private void _ChechFlyStar()
    {
        _star.transform.gameObject.transform.GetChild(0).gameObject.SetActive(true);
        _star.FlyToStarsPanel();
    }

    /// <summary>
    /// Both events are dispatched at once; the opponent event only for non-allied units. The unit
    /// is destroyed only after the delay.
    /// </summary>
    public void DestroyYourself(float delay)
    {
        if (!isAllied)
        {
            GameEvent evt = new GameEvent();
            evt.Target = this;
            Norveren.SceneController.GetInstance().Dispatch(EVENT_ON_DESTROY_OPPONENT_UNIT, evt);
        }

        Norveren.SceneController.GetInstance().Dispatch(EVENT_ON_DESTROY_ANY_UNIT, new GameEvent(this));
        Invoke("DestroyYourself", delay);
    }

    //======== Unit Animations ========

    public void PlayAnimationOnce(uint toFrame = 0, Cell targetCell = null)
    {
        // Only the frame reaches the animation, which always gets null as its cell. targetCell is
        // used only for the offset.
        _unitAnimation.PlayAnimationOnce(toFrame, null);
        _CalculatePositionToOffset(targetCell);
    }

    /// <summary>
    /// Example: with 5 columns the target is 0.1 units left of the cell. A null cell leaves the
    /// offset state as it was.
    /// </summary>
    private void _CalculatePositionToOffset(Cell targetCell)
    {
        if (targetCell != null)
        {
            float oneColumnOffset = 0.5f/targetCell.parentGrid.GetColumnsAmount();

            _positionToOffset = targetCell.transform.position + new Vector3(-oneColumnOffset, 0f, 0f);
            _isArrivedOffsetPosition = false;
        }
    }


    /// <summary>
    /// Returns the class that numWeapon beats: scissors give paper, stone gives scissors, paper
    /// gives stone. Any other value gives 0.
    /// </summary>
    public int GetLoseWeapon(int numWeapon)
    {
        if (numWeapon == 1)
        {
            return 3; //papir
        }
        if (numWeapon == 2)
        {
            return 1; //scisors
        }
        if (numWeapon == 3)
        {
            return 2; //stone
        }
        return 0; //none 
    }

    /// <summary>
    /// Returns the class that beats numWeapon: scissors give stone, stone gives paper, paper gives
    /// scissors. Any other value gives 0.
    /// </summary>
    public int GetWinWeapon(int numWeapon)
    {
        if (numWeapon == 1)
        {
            return 2; // stone
        }
        if (numWeapon == 2)
        {
            return 3; // papir
        }
        if (numWeapon == 3)
        {
            return 1; // scissors
        }
        return 0; //none
    }



    public void PlayKingAttackAnimation(float delay = 0.2f)
    {
        Debug.Log("PlayKingAttackAnimation");
        _unitAnimation.PlayKingAttackAnimation(delay);
    }

    public void PlayAttackAnimation()
    {
        _unitAnimation.PlayAttackAnimation();
    }


    //============= UNIT Info ===========

    public bool HasMoved()
    {
        return _hasMoved;
    }

    public void SetUnitMoved()
    {
        _hasMoved = true;
    }

    public bool IsKing()
    {
        return unitClass == UNIT_CLASS_KING;
    }

    public bool IsHole()
    {
        return unitClass == UNIT_CLASS_HOLE;
    }

    public bool IsPaper()
    {
        return unitClass == UNIT_CLASS_PAPER;
    }

    public bool IsScissors()
    {
        return unitClass == UNIT_CLASS_SCISSORS;
    }

    public bool IsStone()
    {
        return unitClass == UNIT_CLASS_STONE;
    }

    public bool IsNone()
    {
        return unitClass == UNIT_CLASS_NOTHING;
    }

    protected void PlayIdleAnimation()
    {
        _unitAnimation.PlayIdleAnimation();
    }

    //============ Play Some Sounds =============

    public void PlayUnitMoveSound()
    {
        // Sets the volume on this unit's AudioSource. The hole sound goes through SoundManager
        // instead.
        GetComponent<AudioSource>().volume = SoundManager.GetInstanse().GetSoundsVolume();
        GetComponent<AudioSource>().PlayOneShot(_unitMoveSound);
    }

    public void PlayHoleEatSound()
    {
        Debug.Log("Unit::PlayHoleEatSound");
        GetComponent<AudioSource>().volume = SoundManager.GetInstanse().GetSoundsVolume();
        SoundManager.GetInstanse().PlayOneShotAudio(_diraOoops);
    }

    //============= Some Selection Manipulation ==========

    public void EnableSelectionAura()
    {
        _selectionAnimation.SetActive(true);
    }

    public void DisableSelectionAura()
    {
        _selectionAnimation.SetActive(false);
    }

    //============= Frozen Manipulation ===========

    public void SetUnitFrozen(int rounds)
    {
        // rounds counts OnChangeTurn calls. For example, 2 unfreezes the unit on the second turn
        // change.
        _isFrozen = true;
        _frozenSprite.gameObject.SetActive(true);
        _frozenRoundsLeft = rounds;
    }

    public void SetUnitUnFrozen()
    {
        _isFrozen = false;
        _frozenSprite.gameObject.SetActive(false);
    }

    public bool IsFrozen()
    {
        return _isFrozen;
    }

    public void StopUnitToWinInTie()
    {
        _isTieWinning = false;
    }

    public void OnChangeTurn()
    {
        // Decremented even when the unit is not frozen.
        _frozenRoundsLeft--;
        if (_isFrozen && _frozenRoundsLeft <= 0)
        {
            SetUnitUnFrozen();
        }

        tieWinRoundsLeft--;
        if (_isTieWinning && tieWinRoundsLeft <= 0)
        {
            StopUnitToWinInTie();
        }
    }


    //==== Return true, when this unit can be attacked by another unit
    override public bool IsAvaliabeForAttackByOtherUnit()
    {
        // Frozen units cannot be attacked.
        return (!_isFrozen);
    }

    /// <summary>
    /// True if any adjacent cell that is not blocked is empty or holds a non-allied unit that can
    /// be attacked.
    /// </summary>
    override public bool IsAbilityMoveOnOneOfClosestCell()
    {
        //этот метод может сработать только в том случае, если юнит, 
        //потенциально возможно - может двигаться (КОРОЛЬ и заморожен не подавали и не проверяем)
        if (!IsMovable())
        {
            return false;
        }

        //формируем список ближайших клеток для данного юнита
        List<Cell> closeCells = _grid.FindCloseCells(cell);
        UnitBase closeUnit;
        foreach (Cell closeCell in closeCells)
        {
            closeUnit = closeCell.unit;

            if (closeCell.IsBlocked())
            {
                continue;
            }

            if (!IsUnitExist(closeUnit))
            {
                return true;
            }
            if (!IsAlliedForUnit(closeUnit) && closeUnit.IsAvaliabeForAttackByOtherUnit())
            {
                // существует и не заморожен
                return true;
            }
        }

        return false;
    }

    override public bool IsMovable()
    {
        return (!IsHole() && !IsKing() && !IsFrozen());
    }

    /// <summary>
    /// Same class never wins. If either side is not a warrior, the hole and king rules apply;
    /// otherwise rock-paper-scissors decides. For example, stone against scissors returns true.
    /// </summary>
    public bool IsMighterThan(Unit enemy)
    {
        if (unitClass == enemy.unitClass)
        {
            return false;
        }

        if (!IsWarrior() || !enemy.IsWarrior())
        {
            return _IsMighterThanForNonWarriorUnit(enemy);
        }


        if (IsScissors())
        {
            return _IsScissorsUnitMighter(enemy);
        }
        if (IsStone())
        {
            return _IsStoneUnitMighter(enemy);
        }
        if (IsPaper())
        {
            return _IsPaperUnitMighter(enemy);
        }

        return false;
    }


    /// <summary>
    /// A hole beats everything and a king beats nothing. Otherwise a warrior beats a king and loses
    /// to a hole.
    /// </summary>
    private bool _IsMighterThanForNonWarriorUnit(Unit enemy)
    {
        if (IsHole())
        {
            return true;
        }
        if (IsKing())
        {
            return false;
        }

        if (enemy.IsKing())
        {
            return true;
        }
        if (enemy.IsHole())
        {
            return false;
        }

        return false;
    }


    private bool _IsPaperUnitMighter(Unit unit)
    {
        if (unit.IsScissors())
        {
            return false;
        }
        if (unit.IsStone())
        {
            return true;
        }
        if (unit.IsHole())
        {
            return false;
        }

        return false;
    }

    private bool _IsStoneUnitMighter(Unit unit)
    {
        if (unit.IsPaper())
        {
            return false;
        }
        if (unit.IsScissors())
        {
            return true;
        }
        if (unit.IsHole())
        {
            return false;
        }

        return false;
    }

    private bool _IsScissorsUnitMighter(Unit unit)
    {
        if (unit.IsStone())
        {
            return false;
        }
        if (unit.IsPaper())
        {
            return true;
        }
        if (unit.IsHole())
        {
            return false;
        }

        return false;
    }
}
