// Stand-in for the Unity engine: Debug, which writes its logs to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // Set to false to silence Log and LogWarning (errors and exceptions are always written).
        public static bool enabled = true;

        public static void Log(object message)
        {
            if (enabled)
            {
                Console.WriteLine(message);
            }
        }

        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            if (enabled)
            {
                Console.WriteLine("Warning: " + message);
            }
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }
    }
}
