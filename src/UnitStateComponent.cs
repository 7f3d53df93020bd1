/*
 * Tracks the units that currently hold an active state for its GameObject, and moves the grid's
 * tower around it. SetActiveState adds or removes a unit. On activation, it pushes the tower back
 * if the unit's cell row is below the tower's row. IsActiveState reports whether any tracked unit
 * remains. Start listens for "on_move_finished" on the scene controller, which puts the tower back
 * at its default position after each move.
 */
using System;
using System.Collections.Generic;
using Norveren;
using Game.Gameplay;
using Game.Gameplay.Towers;
using UnityEngine;

public class UnitStateComponent : MonoBehaviour
{
    private List<object> _listInstance = new List<object>();
    private int _instanceId;

    //LifeCircle
    private void Start()
    {
        _InitializeEvents();
    }

    private void _InitializeEvents()
    {
        Norveren.SceneController.GetInstance().AddListener("on_move_finished", _OnFinishedTurn);
    }

    //CALLBACKS
    private void _OnFinishedTurn(Norveren.Event.GameEvent evt)
    {
        Grid grid = Grid.GetInstance();
        TowerComponent towerComponent = grid.GeTowerComponent();
        if (towerComponent)
        {
            // Undoes every back offset built up during the move.
            towerComponent.ResetDefaultPosition(0f);
        }
    }
    
    //Public Interface
    public void SetActiveState(bool state, UnitBase unit)
    {
        // The tower offset is applied on each activation, even when the unit is already tracked.
        if (state)
        {
            _HandlerTowerOffset(unit);
            _AddNewInstance(unit);
        }
        else
        {
            _RemoveOldInstance(unit);
        }

        // On a List<object> this drops only true null references.
        _listInstance.RemoveAll(x => x == null);
    }

    private void _HandlerTowerOffset(UnitBase unit)
    {
        Grid grid = Grid.GetInstance();
        TowerComponent towerComponent = grid.GeTowerComponent();
        if (!towerComponent || towerComponent.towerCell == null)
        {
            return;
        }

        if (unit.cell.coordinates.y < towerComponent.towerCell.coordinates.y)
        {
            // Vector3.back lowers local z by 35 each time. For example, two activations shift the
            // tower by 70 until the next reset.
            towerComponent.gameObject.transform.localPosition = towerComponent.gameObject.transform.localPosition + (Vector3.back * 35);
        }
    }

    private void _RemoveOldInstance(object instance)
    {
        if (_listInstance.Contains(instance))
        {
            _listInstance.Remove(instance);
        }
    }

    private void _AddNewInstance(object instance)
    {
        if (!_listInstance.Contains(instance))
        {
            _listInstance.Add(instance);
        }
    }

    public bool IsActiveState()
    {
        // Equals reaches UnityEngine.Object's override, which reports destroyed units as equal to
        // null, so destroyed units are pruned before counting.
        _listInstance.RemoveAll(x => x.Equals(null));
        return (_listInstance.Count > 0);
    }
}
