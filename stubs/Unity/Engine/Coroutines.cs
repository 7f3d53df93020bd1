// Part of the stand-in of the Unity engine: what a coroutine can wait for.
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal bool done;
        internal Runtime.Wait wait;
        internal int resumeFrame;
        internal double wakeTime;
        internal object waitObject;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }
    }

    // Scaled time, so it waits forever while Time.timeScale is 0.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Resumes after LateUpdate of the same frame.
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // A scene load started by Application.LoadLevelAsync.
    public class AsyncOperation : YieldInstruction
    {
        internal AsyncOperation()
        {
        }

        public bool isDone { get; internal set; }

        // Stops at 0.9 while allowSceneActivation is false; 1 once the scene is loaded.
        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;
    }
}
