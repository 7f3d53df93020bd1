// Part of the stand-in of the Unity engine: float maths and random numbers.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }
    }

    // Seeded through StandIn.Engine.Seed so that tests can repeat a run.
    public static class Random
    {
        internal static System.Random generator = new System.Random();

        public static float value
        {
            get { return Unit(); }
        }

        // The upper bound is excluded.
        public static int Range(int min, int max)
        {
            return max <= min ? min : generator.Next(min, max);
        }

        // Both bounds are included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * Unit();
        }

        // A number from 0 to 1, both included.
        private static float Unit()
        {
            return generator.Next(0, (1 << 24) + 1) / 16777216f;
        }
    }
}
