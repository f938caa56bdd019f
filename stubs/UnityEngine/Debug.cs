// Stand-in for Unity's UnityEngine.Debug (Unity can't be had here): log lines go to standard
// output while unityLogger.logEnabled is set; the drawing calls draw nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static readonly ILogger unityLogger = new Logger();

        private static void write(string kind, object message)
        {
            if (unityLogger.logEnabled) Console.WriteLine(kind + (message ?? "Null"));
        }

        public static void Log(object message)
        {
            write("", message);
        }

        public static void LogWarning(object message)
        {
            write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            write("Exception: ", exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }
}
