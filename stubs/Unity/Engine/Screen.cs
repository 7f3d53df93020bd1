// Part of the stand-in of the Unity engine: the screen and the device.
using StandIn;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1280;

        public static int height { get; private set; } = 720;

        // The display's resolution: here, the window's.
        public static Resolution currentResolution
        {
            get { return new Resolution { width = width, height = height }; }
        }

        public static int sleepTimeout { get; set; }

        /// <summary>
        /// The fullscreen flag is ignored in this stub, unlike Unity, which applies it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset()
        {
            width = 1280;
            height = 720;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return Engine.DeviceId; }
        }
    }
}
