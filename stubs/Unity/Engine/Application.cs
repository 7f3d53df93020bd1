// Part of the stand-in of the Unity engine: Application (scene loading, paths, URLs, quitting).
using System.IO;
using StandIn;

namespace UnityEngine
{
    public static class Application
    {
        // The scene's number: scenes count in the order they were first loaded.
        public static int loadedLevel
        {
            get { return System.Math.Max(0, Runtime.sceneNames.IndexOf(Runtime.loadedScene)); }
        }

        public static string loadedLevelName
        {
            get { return Runtime.loadedScene; }
        }

        public static bool isLoadingLevel
        {
            get { return Runtime.IsLoadingScene; }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Engine.PersistentDataPath);
                return Engine.PersistentDataPath;
            }
        }

        // The host plays the built game, not the editor.
        public static bool isEditor
        {
            get { return false; }
        }

        public static bool runInBackground { get; set; }

        public static ThreadPriority backgroundLoadingPriority { get; set; }

        // Loads at the end of the frame.
        public static void LoadLevel(string name)
        {
            Runtime.LoadScene(name);
        }

        public static void LoadLevel(int index)
        {
            if (index < 0 || index >= Runtime.sceneNames.Count)
            {
                Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Runtime.LoadScene(Runtime.sceneNames[index]);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            return Runtime.LoadSceneAsync(name);
        }

        public static void OpenURL(string url)
        {
            Engine.LastOpenedUrl = url;
            Engine.Log?.Invoke("OpenURL: " + url);
        }

        public static void ExternalEval(string script)
        {
        }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }
}
