/*
 * Stars up to three opponent AI units as soon as the object is built. It collects the AI warrior
 * cells from the grid instance, shuffles them, and calls MakeUnitStarred with the star grid on the
 * first cells that hold a unit.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvpStarredUnitComponent {
    public const int MAX_COUNT_STARRED_UNIT = 3;

    private StarGrid _starGrid;

    public PvpStarredUnitComponent(StarGrid starGrid) {
        _starGrid = starGrid;
        _DistributeStars();
    }

    private void _DistributeStars() {
        MagicSupport _magicSupport = new MagicSupport(Grid.GetInstance());
        AiMagic _aiMagic = new AiMagic(_magicSupport, null);
        List<Cell> opponentWarriors = _aiMagic.GetAiWarriorsCells();
        opponentWarriors.Shuffle<Cell>();
        int countStarredUnits = _GetMaxCountStarredUnits();
        _MakeUnitsStarred(countStarredUnits, opponentWarriors);
    }

    private int _GetMaxCountStarredUnits() {
        return MAX_COUNT_STARRED_UNIT;
    }

    private void _MakeUnitsStarred(int countStarredUnits, List<Cell> opponentWarriors) {
        // An empty cell still uses up one of the slots, so fewer units can be starred. For
        // example, with five cells where the second is empty, the loop checks indices 0–2 and
        // stars two units.
        for (int i = 0; i <= countStarredUnits - 1 && i < opponentWarriors.Count; i++) {
            if ( ! opponentWarriors[i].HasUnit()) {
                continue;
            }
            opponentWarriors[i].unit.MakeUnitStarred(_starGrid);
        }        
    }
}
