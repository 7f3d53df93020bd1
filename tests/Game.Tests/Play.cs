// Test helper: the game running on the host's scene and prefab tables, frames stepped without sleeping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        public Play(string scene = "MainMobile", params (string key, string value)[] prefs)
        {
            Engine.Reset();
            Engine.PlayerPrefsPath = null;
            Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Engine.Log = line => Log.Add(line);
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

        /// <summary>Runs frames for that many seconds of game time.</summary>
        public void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += Program.FrameTime)
            {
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
