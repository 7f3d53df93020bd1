// Part of the stand-in of the Unity engine: StandIn.Engine, the side of the engine that the host drives.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace StandIn
{
    public static class Engine
    {
        // Builds the named scene's objects; false for an unknown scene (the load then logs an error).
        public static Func<string, bool> SceneBuilder;

        // Builds the prefab asset for a Resources path, or returns null.
        public static Func<string, GameObject> PrefabBuilder;

        // Where Debug.Log lines go.
        public static Action<string> Log = line => System.Console.WriteLine(line);

        // The PlayerPrefs file; null keeps them in memory.
        public static string PlayerPrefsPath;

        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");

        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string DeviceId = "device-" + StableHash(Environment.MachineName);

        // Host -> "http://127.0.0.1:PORT" for WWW; no other host is ever called.
        public static Dictionary<string, string> HostMap = ParseHostMap(Environment.GetEnvironmentVariable("GAME_HOST_MAP"));

        // WWW requests still waiting for their answer.
        public static int PendingRequests
        {
            get { return WWW.pending; }
        }

        public static string LastOpenedUrl;

        public static bool QuitRequested;

        public static int Seed
        {
            set { UnityEngine.Random.generator = new System.Random(value); }
        }

        // All live scene objects (prefab assets left out).
        public static IEnumerable<GameObject> SceneObjects
        {
            get { return Runtime.objects.FindAll(go => !go.destroyed); }
        }

        // As Application.LoadLevel: the scene loads at the end of the next Step.
        public static void LoadScene(string name)
        {
            Runtime.LoadScene(name);
        }

        // One frame: time; input; Start; FixedUpdate; Update; Invoke; coroutines; LateUpdate;
        // WaitForEndOfFrame; deferred Destroy; a pending scene load.
        public static void Step(float deltaSeconds)
        {
            Runtime.Step(deltaSeconds);
        }

        // OnApplicationQuit on every live behaviour.
        public static void Quit()
        {
            Runtime.Quit();
        }

        // Back to a blank engine for the next test; the hooks and settings above stay.
        public static void Reset()
        {
            Runtime.Reset();
            Resources.Clear();
            Time.Reset();
            UnityEngine.Input.Clear();
            Screen.Reset();
            PlayerPrefs.Unload();
            Social.Reset();
            LastOpenedUrl = null;
            QuitRequested = false;
        }

        public static void PressKey(KeyCode key)
        {
            UnityEngine.Input.Press(key);
        }

        public static void SetMouse(Vector3 screenPosition, bool buttonHeld)
        {
            UnityEngine.Input.SetMouse(screenPosition, buttonHeld);
        }

        // Between these, Awake and OnEnable of new components wait, as while a scene loads; calls may nest.
        public static void BeginBuild()
        {
            Runtime.BeginBuild();
        }

        public static void EndBuild()
        {
            Runtime.EndBuild();
        }

        // "a.example=http://127.0.0.1:5080;b.example=http://127.0.0.1:5081"
        private static Dictionary<string, string> ParseHostMap(string setting)
        {
            Dictionary<string, string> map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (setting ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    map[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
                }
            }
            return map;
        }

        private static string StableHash(string text)
        {
            uint hash = 2166136261;
            foreach (char c in text)
            {
                hash = (hash ^ c) * 16777619;
            }
            return hash.ToString("x8");
        }
    }
}
