/*
 * On timer expiry, schedules a turn change with zero delay, whatever the packet holds.
 */
using UnityEngine;
using System.Collections;

public class TimerOverGameCommand : GameCommand 
{
    public TimerOverGameCommand (System.Collections.IDictionary packet, OnlinePlayerController controller) : base(controller, packet)
    {
        controller.DelayChangeTurn(0f);
    }
}
