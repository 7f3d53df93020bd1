using UnityEngine;
using System.Collections;

public class ChangeTurnGameCommand : GameCommand
{
    /// <summary>
    /// The opponent had no unit left that could move and handed its turn over, flipping the turn on
    /// its own side at once; the turn is flipped here too.
    /// </summary>
    public ChangeTurnGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        controller.DelayChangeTurn(0f);
    }
}
