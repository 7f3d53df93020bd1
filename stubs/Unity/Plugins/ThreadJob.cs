// Stand-in of the "ThreadedJob" snippet (global ThreadJob): runs a job's work on a thread and finishes it on the polling thread.
using System;
using System.Threading;
using UnityEngine;

/// <summary>
/// Start() runs ThreadFunction() on a background thread; Update(), polled by the owner, calls
/// OnFinished() on the owner's thread once that work has ended.
/// </summary>
public abstract class ThreadJob
{
    private readonly object _lock = new object();
    private bool _isDone;
    private bool _finishedCalled;
    private Thread _thread;

    public bool IsDone
    {
        get
        {
            lock (_lock)
            {
                return _isDone;
            }
        }
    }

    public virtual void Start()
    {
        _thread = new Thread(Run);
        _thread.IsBackground = true;
        _thread.Start();
    }

    /// <summary>
    /// True once the work has ended; the first such call runs OnFinished().
    /// </summary>
    public virtual bool Update()
    {
        if (!IsDone)
        {
            return false;
        }

        if (!_finishedCalled)
        {
            _finishedCalled = true;
            OnFinished();
        }
        return true;
    }

    protected virtual void ThreadFunction()
    {
    }

    protected virtual void OnFinished()
    {
    }

    private void Run()
    {
        try
        {
            ThreadFunction();
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }

        lock (_lock)
        {
            _isDone = true;
        }
    }
}
