/*
 * Runs a turn timer that counts down from 30 to 0, one tick per second of game time, while the
 * owner calls UpdateTimer repeatedly. At tick 5 on the player's turn it opens the tween, and at
 * tick 2 it raises the pre-exit event. At 0 it restarts the count and raises a period-finished
 * event. The first finish after FirstStartTimer is reported as the first period, and later ones as
 * ordinary periods.
 */
using Norveren.Event;
using UnityEngine;


public class OnlineGameTimer : EventDispatcher
{
    //-------------------- CONST --------------------
    public const string EVENT_FIRST_START = "on_first_start_timer";
    public const string EVENT_FIRST_PERIOD_FINISHED = "on_first_period_finished_timer";
    public const string EVENT_PERIOD_FINISHED = "on__period_finished_timer";
    public const string EVENT_ON_PRE_EXIT_TIME = "on_pre_exit_time_timer";
    public const int MINIMAL_TICK_VALUE_FOR_ALLOW_NET_REQUEST = 2;
    public const int MAXIMAL_TICK_VALUE_FOR_ALLOW_NET_REQUEST = 30;
    //--------------------  CONST STATIC  --------------------
    private const int COUNT_TICK_FOR_RESET_GAME_TIMER = 29;
    //--------------------  PRIVATE FIELD  --------------------
    private UISpriteAnimation _timerSprite;
    private TimerTween _timerTween;
    private int _countPeriod;
    private bool _isWorking;
    private float _nextFlagTime;
    /// <summary>
    /// Starts at 29, but _Start sets it to 30 before any counting, so GetCurrentTick returns 29
    /// only before the first start.
    /// </summary>
    private int _tickCount = 29;


    public OnlineGameTimer(UISpriteAnimation timerSprite)
    {
        _timerSprite = timerSprite;
        _timerTween = timerSprite.GetComponent<TimerTween>();
    }

    //--------------------  HANDLERS (GAME EVENTS)  --------------------
    public void FirstStartTimer()
    {
        _countPeriod = 0;
        _Start();
        Dispatch(EVENT_FIRST_START, new GameEvent());
    }


    private void _HandlerTickFinished()
    {
        // The sprite frame is one below the tick: at tick 29 it shows frame 28, and _Start shows
        // frame 29 at tick 30.
        _timerSprite.SetFrame(_tickCount - 1);
    }

    public void Stop()
    {
        _timerTween.Close();
        _isWorking = false;

        _timerSprite.Stop();
    }

    public void ResetTimer()
    {
        _countPeriod++;
        Stop();
        _Start();
    }

    //--------------------  GETTERS  --------------------
    public int GetCurrentTick()
    {
        return _tickCount;
    }
    //--------------------  COMMON METHODS  --------------------

    private void _Start()
    {
        _timerSprite.SetFrame(COUNT_TICK_FOR_RESET_GAME_TIMER);

        _tickCount = MAXIMAL_TICK_VALUE_FOR_ALLOW_NET_REQUEST;
        _nextFlagTime = Time.time + 1;
        _isWorking = true;
    }

    public void UpdateTimer(bool isPlayerTurn)
    {
        if (!IsOneTickFinished())
        {
            return;
        }

        _tickCount--;
        // The schedule moves on by exactly one second instead of being re-read from Time.time.
        // After a long frame, each later call takes one tick until the schedule catches up.
        _nextFlagTime++;

        // A stopped timer still decrements its tick and advances its schedule, but it opens
        // nothing and dispatches nothing.
        if (!_isWorking)
        {
            return;
        }

        if (IsTimeToShow() && isPlayerTurn)
        {
            _timerTween.Open();
        }

        if (_tickCount == 2)
        {
            Dispatch(EVENT_ON_PRE_EXIT_TIME, new GameEvent());
        }

        // At 0, HandlerPeriodFinished restarts the count at 30 before dispatching, so listeners
        // already see the fresh count.
        if (IsFinishedTime())
        {
            _timerTween.Close();
            HandlerPeriodFinished();
        }
        else
        {
            _HandlerTickFinished();
        }
    }

    public bool IsAllowNetRequests()
    {
        // The second test is true at every tick except 30, so this returns true from tick 2 up to
        // 29.
        return ((_tickCount >= MINIMAL_TICK_VALUE_FOR_ALLOW_NET_REQUEST) &&
                (_tickCount != MAXIMAL_TICK_VALUE_FOR_ALLOW_NET_REQUEST));
    }

    protected bool IsFinishedTime()
    {
        return _tickCount == 0;
    }

    protected bool IsTimeToShow()
    {
        return _tickCount == 5;
    }

    protected bool IsOneTickFinished()
    {
        return Time.time >= _nextFlagTime;
    }

    private bool _IsFirstPeriodTimer()
    {
        return _countPeriod == 1;
    }

    protected void HandlerPeriodFinished()
    {
        // ResetTimer runs first, so _countPeriod is already incremented when tested. The first
        // finish after FirstStartTimer sees 1, and later finishes see 2 and up.
        ResetTimer();

        if (_IsFirstPeriodTimer())
        {
            Dispatch(EVENT_FIRST_PERIOD_FINISHED, new GameEvent());
            return;
        }
        
        Dispatch(EVENT_PERIOD_FINISHED, new GameEvent());
    }
}
