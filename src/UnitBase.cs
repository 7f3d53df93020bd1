/*
 * Base component for board units that holds the unit's cell, alliance, movability and weapon
 * class. Its capability queries can be overridden by subclasses and default to a plain, mortal
 * unit that is not a boss or warrior. Movement is only requested here: RunToPosition stores a
 * target and a flag, either at once or after a delay through StartRunning.
 */
using Norveren.Event;
using UnityEngine;
	
public class UnitBase : Norveren.SceneComponent
{
    public const string EVENT_ON_DESTROY_OPPONENT_UNIT = "on_destroy_unit";
    public const string EVENT_ON_DESTROY_ANY_UNIT = "on_destroy_any_unit";

    public class TypeUnitPrefab
    {
        /// <summary>
        /// Prefab type codes; UnitFactory maps each code to a prefab name and has sound packets
        /// only for codes 1 through 4.
        /// </summary>
        public const int COMMON = 0;
        public const int MUMMY = 1;
        public const int BERSERK = 2;
        public const int DRAGON = 3;
        public const int ANUBIS = 4;
    }

    public Cell cell;
    protected bool isAllied;
    protected bool isMovable;
    [SerializeField]
    protected Vector3 positionToRun;
    protected bool hasToRunToPosition;
    public int unitClass = 6;

    public virtual void Initialize()
    {

    }

    public virtual bool IsBoss()
    {
        return false;
    }

    public virtual bool IsMortal()
    {
        return true;
    }

    public virtual bool IsAllied()
    {
        return isAllied;
    }

    public void SetAlliance(bool state)
    {
        this.isAllied = state;
    }

    public virtual bool IsWarrior()
    {
        return false;
    }

    public virtual bool _IsMovableInThisTime()
    {
        return false;
    }

    public virtual bool IsAvaliabeForAttackByOtherUnit()
    {
        return false;
    }

    public virtual bool IsAbilityMoveOnOneOfClosestCell()
    {
        return false;
    }

    public bool IsUnitExist(UnitBase unit)
    {
        return unit != null;
    }

    public bool IsAlliedForUnit(UnitBase unit)
    {
        // Compares alliance flags, so two enemy units also count as allied with each other; unit
        // must not be null.
        return this.IsAllied() == unit.IsAllied();
    }

    public virtual bool IsMovable()
    {
        return isMovable;
    }

    public void RunToPosition(Vector3 newPosition)
    {
        this.positionToRun = newPosition;
        this.hasToRunToPosition = true;
    }

    public void RunToPosition(Vector3 newPosition, float delay)
    {
        this.positionToRun = newPosition;
        // The flag is cleared first so the unit waits until StartRunning, invoked by name after
        // delay seconds, before it heads to the stored position.
        this.hasToRunToPosition = false;
        this.Invoke("StartRunning", delay);
    }

    public void StartRunning()
    {
        this.hasToRunToPosition = true;
    }

    public void StopRunning()
    {
        this.hasToRunToPosition = false;
    }
}
