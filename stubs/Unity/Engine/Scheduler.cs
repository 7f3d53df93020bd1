// Part of the stand-in of the Unity engine: the frame, Invoke, coroutines, deferred Destroy and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static partial class Runtime
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Nested, Until }

        private sealed class PendingInvoke
        {
            internal MonoBehaviour owner;
            internal string name;
            internal double due;
            internal float rate;
            internal long order;
            internal bool cancelled;
        }

        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, double due)> destroyQueue = new List<(Object, double)>();
        private static long invokeOrder;

        // Scene loading: the scene asked for, the async operation waiting on it, names in order of first load.
        private static string pendingScene;
        private static AsyncOperation pendingOperation;
        private static bool loadingScene;
        internal static readonly List<string> sceneNames = new List<string>();
        internal static string loadedScene = "";

        internal static void Step(float seconds)
        {
            Time.Advance(seconds);
            Input.NextFrame();
            RunStarts();
            RunFixedUpdates();
            RunUpdates(m => m.Update);
            RunInvokes();
            RunCoroutines(false);
            RunUpdates(m => m.LateUpdate);
            RunCoroutines(true);
            RunDestroys();
            RunSceneLoad();
            Compact();
        }

        private static bool Runs(MonoBehaviour behaviour)
        {
            return behaviour.started && behaviour.enabledState && !behaviour.destroyed;
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour behaviour in behaviours.ToArray())
                {
                    if (!behaviour.started && behaviour.awoken && behaviour.enabledState && !behaviour.destroyed)
                    {
                        behaviour.started = true;
                        any = true;
                        Call(behaviour, behaviour.messages.Start);
                    }
                }
            }
        }

        private static void RunFixedUpdates()
        {
            List<MonoBehaviour> fixedOnes = behaviours.FindAll(b => b.messages.FixedUpdate != null);
            while (Time.fixedNow + Time.fixedStep <= Time.now)
            {
                Time.fixedNow += Time.fixedStep;
                Time.inFixedUpdate = true;
                foreach (MonoBehaviour behaviour in fixedOnes)
                {
                    if (Runs(behaviour))
                    {
                        Call(behaviour, behaviour.messages.FixedUpdate);
                    }
                }
                Time.inFixedUpdate = false;
            }
        }

        private static void RunUpdates(Func<Messages, MethodInfo> message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (Runs(behaviour))
                {
                    Call(behaviour, message(behaviour.messages));
                }
            }
        }

        internal static void Invoke(MonoBehaviour owner, string name, float delay, float rate)
        {
            invokes.Add(new PendingInvoke { owner = owner, name = name, due = Time.now + Math.Max(0f, delay), rate = rate, order = invokeOrder++ });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            foreach (PendingInvoke invoke in invokes)
            {
                if (ReferenceEquals(invoke.owner, owner) && (name == null || invoke.name == name))
                {
                    invoke.cancelled = true;
                }
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name)
        {
            return invokes.Exists(i => !i.cancelled && ReferenceEquals(i.owner, owner) && (name == null || i.name == name));
        }

        // Due invokes in the order they fall due; they run whether the behaviour is on or not.
        private static void RunInvokes()
        {
            List<PendingInvoke> due = invokes.FindAll(i => !i.cancelled && i.due <= Time.now);
            due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.order.CompareTo(b.order));
            foreach (PendingInvoke invoke in due)
            {
                if (invoke.cancelled || invoke.owner.destroyed)
                {
                    invoke.cancelled = true;
                    continue;
                }
                if (invoke.rate < 0f)
                {
                    invoke.cancelled = true;
                }
                else
                {
                    invoke.due += invoke.rate;
                }
                MethodInfo method = FindMethod(invoke.owner.GetType(), invoke.name, false, null);
                if (method == null)
                {
                    Debug.LogError("Trying to Invoke method: " + invoke.owner.GetType().Name + "." + invoke.name + " couldn't be called.");
                }
                Call(invoke.owner, method);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, string methodName, bool hasArgument, object argument)
        {
            MethodInfo method = FindMethod(owner.GetType(), methodName, hasArgument, argument);
            IEnumerator routine = null;
            if (method != null && typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                routine = (IEnumerator)Call(owner, method, method.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { argument });
            }
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine(owner, routine, methodName);
        }

        // Runs the routine at once up to its first yield, as the engine does.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!owner.owner.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine co in coroutines)
            {
                if (ReferenceEquals(co.owner, owner) && which(co))
                {
                    co.done = true;
                }
            }
        }

        private static void Unschedule(MonoBehaviour behaviour)
        {
            StopCoroutines(behaviour, co => true);
            CancelInvoke(behaviour, null);
        }

        private static void Advance(Coroutine co)
        {
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (co.done)
            {
                return;
            }
            if (!more)
            {
                co.done = true;
                foreach (Coroutine waiter in co.waiters)
                {
                    if (!waiter.done)
                    {
                        Advance(waiter);
                    }
                }
                return;
            }
            object current = co.routine.Current;
            co.resumeFrame = Time.frame + 1;
            co.waitObject = current;
            // Here any other yielded value waits one frame before it resumes, and that includes
            // null, a plain IEnumerator, WaitForFixedUpdate and a CustomYieldInstruction. Unity
            // treats three of these differently. It runs a yielded IEnumerator to its end as a
            // nested coroutine before resuming. It resumes after WaitForFixedUpdate only once the
            // next fixed step has run. It keeps a coroutine waiting while a
            // CustomYieldInstruction's keepWaiting is true.
            co.wait = Wait.Frame;
            if (current is WaitForSeconds seconds)
            {
                co.wait = Wait.Seconds;
                co.wakeTime = Time.now + seconds.seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                co.wait = Wait.EndOfFrame;
            }
            else if (current is Coroutine nested && !nested.done)
            {
                co.wait = Wait.Nested;
                nested.waiters.Add(co);
            }
            else if (current is WWW || current is AsyncOperation)
            {
                co.wait = Wait.Until;
            }
        }

        private static bool Ready(Coroutine co)
        {
            if (co.done || Time.frame < co.resumeFrame)
            {
                return false;
            }
            switch (co.wait)
            {
                case Wait.Frame:
                    return true;
                case Wait.Seconds:
                    return Time.now >= co.wakeTime;
                case Wait.Until:
                    return co.waitObject is WWW www ? www.isDone : ((AsyncOperation)co.waitObject).isDone;
                default:
                    return false;
            }
        }

        // After Update: those whose wait is over; at the end of the frame: those waiting for it.
        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (endOfFrame ? !co.done && co.wait == Wait.EndOfFrame : Ready(co))
                {
                    Advance(co);
                }
            }
        }

        private static void RunDestroys()
        {
            List<(Object target, double due)> due = destroyQueue.FindAll(d => d.due <= Time.now);
            destroyQueue.RemoveAll(d => d.due <= Time.now);
            foreach ((Object target, double _) in due)
            {
                DestroyNow(target);
            }
        }

        internal static void LoadScene(string name)
        {
            pendingScene = name;
            pendingOperation = null;
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            pendingScene = name;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        internal static bool IsLoadingScene
        {
            get { return pendingScene != null || loadingScene; }
        }

        // At the end of a frame: an async load reports 0.9 and waits for allowSceneActivation.
        private static void RunSceneLoad()
        {
            if (pendingScene == null)
            {
                return;
            }
            AsyncOperation operation = pendingOperation;
            if (operation != null)
            {
                operation.progress = 0.9f;
                if (!operation.allowSceneActivation)
                {
                    return;
                }
            }
            string name = pendingScene;
            pendingScene = null;
            pendingOperation = null;
            LoadSceneNow(name);
            if (operation != null)
            {
                operation.progress = 1f;
                operation.isDone = true;
            }
        }

        // Destroys all but the DontDestroyOnLoad roots, then lets the host build the scene.
        private static void LoadSceneNow(string name)
        {
            loadingScene = true;
            try
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.destroyed && (object)go.transform.parentField == null && !go.keepOnLoad)
                    {
                        DestroyGameObject(go);
                    }
                }
                Compact();
                loadedScene = name;
                if (!sceneNames.Contains(name))
                {
                    sceneNames.Add(name);
                }
                bool known = false;
                BeginBuild();
                try
                {
                    known = Engine.SceneBuilder != null && Engine.SceneBuilder(name);
                }
                catch (Exception e)
                {
                    known = true;
                    Debug.LogException(e);
                }
                finally
                {
                    EndBuild();
                }
                if (!known)
                {
                    Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                }
            }
            finally
            {
                loadingScene = false;
            }
        }

        private static void Compact()
        {
            objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(co => co.done);
            invokes.RemoveAll(i => i.cancelled);
        }

        internal static void Quit()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.awoken && !behaviour.destroyed)
                {
                    Call(behaviour, behaviour.messages.OnApplicationQuit);
                }
            }
        }

        // Everything goes, DontDestroyOnLoad objects included (their OnDisable and OnDestroy run).
        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && (object)go.transform.parentField == null)
                {
                    DestroyGameObject(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            pending.Clear();
            buildDepth = 0;
            assetDepth = 0;
            invokes.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            pendingOperation = null;
            loadingScene = false;
            sceneNames.Clear();
            loadedScene = "";
        }
    }
}
