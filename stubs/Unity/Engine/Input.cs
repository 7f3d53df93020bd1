// Part of the stand-in of the Unity engine: keys and mouse, set by the host through StandIn.Engine.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Queues key and mouse input from the host through Press and SetMouse, and applies it only in
    /// NextFrame, whose sets and flags the query methods then read. Only mouse button 0 exists
    /// here, so buttons 1 and 2 always give false, unlike Unity, which reports the right and middle
    /// buttons.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static Vector3 mouse;
        private static bool mouseHeld, mouseWanted, mouseDown, mouseUp;

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return up.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && mouseHeld;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && mouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && mouseUp;
        }

        // A pressed key is down in the next frame and up in the one after.
        internal static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        internal static void SetMouse(Vector3 position, bool buttonHeld)
        {
            mouse = position;
            mouseWanted = buttonHeld;
        }

        internal static void NextFrame()
        {
            up.Clear();
            foreach (KeyCode key in down)
            {
                held.Remove(key);
                up.Add(key);
            }
            down.Clear();
            down.UnionWith(pressed);
            held.UnionWith(pressed);
            pressed.Clear();
            mouseDown = mouseWanted && !mouseHeld;
            mouseUp = !mouseWanted && mouseHeld;
            mouseHeld = mouseWanted;
        }

        internal static void Clear()
        {
            held.Clear();
            down.Clear();
            up.Clear();
            pressed.Clear();
            mouse = Vector3.zero;
            mouseHeld = mouseWanted = mouseDown = mouseUp = false;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Menu = 319,
    }
}
