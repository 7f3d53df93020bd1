/*
 * Only logs a shuffle success when the status converts to 200. A missing status returns early, and
 * no game state is changed either way.
 */
using UnityEngine;
using System.Collections;
using System;

public class SwitchUnitsGameCommand : GameCommand 
{
    public SwitchUnitsGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        if (!packet.Contains("status"))
        {
            return;
        }

        int status = Convert.ToInt32(packet["status"]);
        
        if (status == 200)
        {
            Debug.Log("SwitchUnitsGameCommand [Shuffle Success]");
        }
    }
}
