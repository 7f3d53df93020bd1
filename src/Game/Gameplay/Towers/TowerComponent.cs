/*
 * Base behaviour for a tower on the grid: it blocks its own cell, precomputes the cells around it
 * and listens for unit moves and teleports. Each event stores the destination cell, and after a
 * short delay the tower checks whether that destination is one of its surrounding cells. If it is,
 * the subclass applies its spell there through a MagicSupport built on the grid. Initialize must
 * run once before any of this works.
 */
using UnityEngine;
using Norveren.Event;
using System.Collections.Generic;
using System;


namespace Game.Gameplay.Towers
{
    public abstract class TowerComponent : Norveren.SceneComponent
    {
        public const int COEF_OFFSET_IN_ATTACK_MOMENT = 35;
        /// <summary>
        /// Seconds waited after a move or teleport event before the neighbour check runs.
        /// </summary>
        private const float DELAY_TO_FREEZ_UNIT = 0.3f;

        Norveren.SceneController _sceneController;
        Grid _grid;
        public Cell towerCell;
        MagicSupport _magicSupport;

        Cell _moveTo;
        private Vector3 _startLocalPosition;        

        protected abstract void ApplyMagicSpell(MagicSupport magicSupport, Cell targetCell);
        private List<Cell> _closestToTowerCells = new List<Cell>();


        /// <summary>
        /// Order matters: _Initialize fills _grid, which the neighbour scan needs along with the
        /// tower cell set in the step before it. Listeners are added last, once the neighbour list
        /// exists.
        /// </summary>
        public void Initialize(Cell towerCell)
        {
            // Under any other scene controller type the tower stays inert: no cell is blocked and
            // no events are heard.
            if (!_IsValidSceneController())
                return;

            _Initialize();
            _InitializeTowerCellAndMakeItBlocked(towerCell);
            _GetClosestToTowerCells();
            _InitializeEvents();
        }

        public Vector3 GetStartLocalPosition()
        {
            return _startLocalPosition;
        }

        public void ResetDefaultPosition(float delay=0)
        {
            // Invoke finds the method by its name string, so renaming _ResetDefaultPosition stops
            // the reset from happening.
            Invoke("_ResetDefaultPosition",delay);
        }

        private void _ResetDefaultPosition()
        {
            transform.localPosition = _startLocalPosition;
        }

        private void _Initialize()
        {
            _sceneController = Norveren.SceneController.GetInstance();
            _grid = Grid.GetInstance();
            _magicSupport = new MagicSupport(_grid);
            _startLocalPosition = transform.localPosition;
        }

        private void _InitializeTowerCellAndMakeItBlocked(Cell towerCell)
        {
            this.towerCell = towerCell;
            towerCell.SetBlockedWithoutBlockedSprite();
        }

        private void _GetClosestToTowerCells()
        {
            _closestToTowerCells = GetClosestToTowerCells();
        }

        private void _InitializeEvents()
        {
            _sceneController.AddListener("on_teleport_unit_to_empty_cell", _OnTeleportUnit);
            _sceneController.AddListener("on_move_finished", _OnMoveFinished);
        }

        protected void _OnTeleportUnit(GameEvent evnt)
        {
            Debug.Log("TELEPORT");
            // A teleport is handled exactly like a finished move, so its event target must carry
            // the same cell list.
            _OnMoveFinished(evnt);
        }

        private bool _IsValidSceneController()
        {
            return Norveren.SceneController.GetInstance() is SinglePlayerController || Norveren.SceneController.GetInstance() is OnlinePlayerController;
        }

        private void _OnMoveFinished(GameEvent evnt)
        {
            Debug.Log("MOVEFINISHED");
            List<Cell> turn = (List<Cell>)evnt.Target;
            // Index 1 of the event's cell list is kept as the destination, so the list needs at
            // least two entries.
            _moveTo = turn[1];
               
            Invoke("_CheckTowerCellsWithDelay", DELAY_TO_FREEZ_UNIT);           
        }

        private void _CheckTowerCellsWithDelay()
        {
            _CheckCellsForEnemyUnit();
        }

        private List<Cell> GetClosestToTowerCells()
        {
            List<Cell> findCLoseCells = _grid.FindCloseCells(towerCell);

            // The FindCloseCells result is extended with the four diagonal neighbours, reached by
            // stepping up or down and then left or right.
            Cell upCell = _grid.GetUpCell(towerCell);
            Cell upLeftCell = _grid.GetLeftCell(upCell);
            Cell upRightCell = _grid.GetRightCell(upCell);
            findCLoseCells.Add(upLeftCell);
            findCLoseCells.Add(upRightCell);


            Cell downCell = _grid.GetDownCell(towerCell);
            Cell downLeftCell = _grid.GetLeftCell(downCell);
            Cell downRightCell = _grid.GetRightCell(downCell);

            findCLoseCells.Add(downLeftCell);
            findCLoseCells.Add(downRightCell);

            // Any null neighbour is dropped here, so the check loop never compares against null.
            findCLoseCells.RemoveAll( x=> x == null );

            return findCLoseCells;
        }

        private void _CheckCellsForEnemyUnit()
        {           
            // The spell is applied only when the stored destination is one of the surrounding
            // cells; a unit moving anywhere else triggers nothing.
            foreach (Cell cell in _closestToTowerCells)            
                if (cell.Equals(_moveTo))
                    ApplyMagicSpell(_magicSupport, cell);
                
        }
    }
}
