/*
 * Finishes a local spell once the server answers. The unit class from "unit", or 0 when it is
 * absent, is written into the target cell's unit before lightning or fireball is applied. Other
 * magic kinds apply nothing, and the current magic is reset in every case.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerUseMagicGameCommand : GameCommand
{
    public PlayerUseMagicGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        int unitIndex = 0;

        if (packet.Contains("unit"))
        {
            unitIndex = Convert.ToInt32(packet["unit"]);
            OnPlayerUseMagic(unitIndex);
        } else {
            OnPlayerUseMagic(unitIndex);
        }
    }

    public void OnPlayerUseMagic (int unitClass)
    {
        var handler = controller.GetHandlerMagic();

        if (handler.GetCurrentMagic() == MagicEffect.Lightning)
        {
            var cell = handler.GetTargetCellForApllyMagic();
            // The server-supplied class overwrites the target unit's class before the effect runs.
            cell.unit.unitClass = unitClass;
            handler.GetMagicSupport().ApplyLightningMagic(cell);
            
        } else if (handler.GetCurrentMagic() == MagicEffect.Fireball)
        {
            var cell = handler.GetTargetCellForApllyMagic();
            cell.unit.unitClass = unitClass;
            handler.GetMagicSupport().ApplyFireballMagic(cell);
        }

        handler.ResetCurrentMagic();
    }
}
