// Test helper: the game running on the host's scene and prefab tables, frames stepped without sleeping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class Play
    {
        public readonly List<string> Log = new List<string>();
        public readonly Commands Commands;

        private static Dictionary<FieldInfo, object> _statics;

        public Play(string scene = "MainMobile", params (string key, string value)[] prefs)
        {
            Engine.Reset();
            RestoreStatics();
            Engine.PlayerPrefsPath = null;
            Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            // Sockets' callbacks log from their own threads.
            Engine.Log = line => { lock (Log) Log.Add(line); };
            Engine.Seed = 1;
            foreach (var pref in prefs)
            {
                PlayerPrefs.SetString(pref.key, pref.value);
            }
            Tables.Install();
            Commands = new Commands(line => Log.Add(line));
            if (scene != null)
            {
                Engine.LoadScene(scene);
                Run(0.1f);
            }
        }

        /// <summary>
        /// Each test is a new run of the game: the game's static fields go back to their values
        /// before the first run (collections as new copies).
        /// </summary>
        private static void RestoreStatics()
        {
            if (_statics == null)
            {
                _statics = new Dictionary<FieldInfo, object>();
                foreach (Type type in typeof(Norveren.SceneController).Assembly.GetTypes())
                {
                    if (type.ContainsGenericParameters)
                    {
                        continue;
                    }
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsLiteral && !field.IsInitOnly)
                        {
                            _statics[field] = field.GetValue(null);
                        }
                    }
                }
            }
            foreach (KeyValuePair<FieldInfo, object> saved in _statics)
            {
                object value = saved.Value;
                if (value is System.Collections.ICollection && !(value is Array))
                {
                    value = Activator.CreateInstance(value.GetType(), value);
                }
                saved.Key.SetValue(null, value);
            }
        }

        /// <summary>
        /// The test runs on a thread of the pool, which has as many threads as cores: with one or two,
        /// a socket's callback (connect, receive) waited half a second or more for a new thread while
        /// the frames ran on, and the game's timeouts ran out before its answer came.
        /// </summary>
        static Play()
        {
            ThreadPool.GetMinThreads(out int workers, out int ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 8), Math.Max(ports, 8));
        }

        /// <summary>
        /// Runs frames for that many seconds of game time; a frame waits while a WWW request is pending
        /// or a callback (of a socket, say) is queued on the thread pool and not yet started.
        /// </summary>
        public void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += Program.FrameTime)
            {
                SpinWait.SpinUntil(() => Engine.PendingRequests == 0 && ThreadPool.PendingWorkItemCount == 0, 10000);
                Engine.Step(Program.FrameTime);
            }
        }

        /// <summary>Runs a host command and the frames it asks for.</summary>
        public void Do(string command)
        {
            Run(Commands.Execute(command));
        }

        public List<string> Texts => Commands.Texts();

        public bool Shows(string text) => Texts.Any(t => t.Contains(text));

        public T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    }
}
