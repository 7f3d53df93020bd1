/*
 * Turns match events into daily-task updates. Each destroyed opponent unit flagged isStarUnit
 * sends a progress step of 1 to the world dispatcher. When the world reports a completed daily
 * task, a notification shows for 2.5 seconds.
 */
using Norveren.Event;
using Game.UI;


public class HandlerPvpDailyTaskComponent
{
    //--------------------  CONSTRUCT  --------------------
    public HandlerPvpDailyTaskComponent(OnlinePlayerController controller)
    {
        controller.AddListener("on_destroy_unit", _OnDestroyOpponentUnit);

        Game.World.GetInstance().AddListener("on_daily_task_completed", _OnDailyTaskCompleted);
    }

    //--------------------  HANDLERS (GAME EVENTS)  --------------------
    //--------------------  DAILY TASK  --------------------
    //--------------------  KILL_ENEMY  --------------------
    private void _OnDestroyOpponentUnit(GameEvent evt)
    {
        // The cast assumes the event target is a Unit; any other target throws
        // InvalidCastException.
        var unit = (Unit)evt.Target;
        if (unit.isStarUnit)
        {
            Game.World.GetInstance().Dispatch("on_update_daily_progress", new GameEvent(1));
        }
    }

    //--------------------  CONTROL_UI  --------------------
    private void _OnDailyTaskCompleted(GameEvent evnt)
    {
        NotificationDialog.CreateInstance().Show(2.5f);
    }
}
