// Stand-in helper shared by the plugin stand-ins (Soomla, Facebook SDK): runs their answers on the next frame, as the native plugins call back later.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hidden object kept across scene loads; each frame it runs the answers queued before that
/// frame.
/// </summary>
internal class PluginCallbacks : MonoBehaviour
{
    private const string OBJECT_NAME = "PluginCallbacks";

    private static PluginCallbacks _instance;
    private static readonly List<Action> _queue = new List<Action>();

    /// <summary>
    /// Queues an answer for the next frame.
    /// </summary>
    public static void NextFrame(Action answer)
    {
        _queue.Add(answer);

        if (_instance == null)
        {
            GameObject holder = new GameObject(OBJECT_NAME);
            DontDestroyOnLoad(holder);
            _instance = holder.AddComponent<PluginCallbacks>();
        }
    }

    private void Update()
    {
        if (_queue.Count == 0)
        {
            return;
        }

        Action[] answers = _queue.ToArray();
        _queue.Clear();
        foreach (Action answer in answers)
        {
            try
            {
                answer();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}
