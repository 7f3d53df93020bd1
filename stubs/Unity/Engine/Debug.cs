// Part of the stand-in of the Unity engine: the log, sent to StandIn.Engine.Log.
using System;
using StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            Write("Warning: " + (message == null ? "Null" : message.ToString()));
        }

        public static void LogError(object message)
        {
            Write("Error: " + (message == null ? "Null" : message.ToString()));
        }

        // The exception's type, message and stack.
        public static void LogException(Exception exception)
        {
            Write("Exception: " + exception);
        }

        private static void Write(string line)
        {
            Engine.Log?.Invoke(line);
        }
    }
}
