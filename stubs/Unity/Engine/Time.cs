// Part of the stand-in of the Unity engine: virtual time, advanced only by StandIn.Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal const float fixedStep = 0.02f;
        internal static double now;
        internal static double fixedNow;
        internal static double realNow;
        internal static float delta;
        internal static float scale = 1f;
        internal static bool inFixedUpdate;
        internal static int frame;

        // Scaled time; inside FixedUpdate, the time of the fixed step as in the engine.
        public static float time
        {
            get { return (float)(inFixedUpdate ? fixedNow : now); }
        }

        public static float deltaTime
        {
            get { return inFixedUpdate ? fixedStep : delta; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)realNow; }
        }

        // 0 pauses scaled time (time, Invoke, WaitForSeconds, FixedUpdate).
        public static float timeScale
        {
            get { return scale; }
            set { scale = value; }
        }

        internal static void Advance(float seconds)
        {
            frame++;
            realNow += seconds;
            delta = seconds * scale;
            now += delta;
        }

        internal static void Reset()
        {
            now = fixedNow = realNow = 0;
            delta = 0f;
            scale = 1f;
            frame = 0;
        }
    }
}
