/*
 * Creates towers by loading a prefab from Resources and returning its TowerComponent. Every name,
 * whether it matches the freeze tower or not, maps to Prefabs/FreezeTower, and the freeze tower is
 * the only listed name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Gameplay.Towers
{
    public class TowersFactory
    {
        private const string PATH_UNIT_PREFABS = "Prefabs/";
        public const string FREEZE_TOWER_NAME = "FreezeTower";
        

        public TowerComponent CreateTower(string towerName)
        {
            string towerPrefabPath = GetTowerPrefabPathFromName(towerName);
            Object towerPrefab = Resources.Load(towerPrefabPath);
            GameObject towerPrefabClone = (GameObject)Object.Instantiate(towerPrefab);
            // Returns null if the loaded prefab's root has no TowerComponent.
            return towerPrefabClone.GetComponent<TowerComponent>();
        }

        public string GetTowerPrefabPathFromName(string towerName)
        {
            if(towerName.Equals(FREEZE_TOWER_NAME))
            {
                return PATH_UNIT_PREFABS + FREEZE_TOWER_NAME;
            }
            return PATH_UNIT_PREFABS + FREEZE_TOWER_NAME;
        }

        public List<string> GetListNamesPrefab()
        {
            return new List<string>() { FREEZE_TOWER_NAME };
        }
    }
}
