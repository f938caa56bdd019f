// Stand-in for Unity's UnityEngine.Debug (Unity can't be had here): log lines go to standard
// output while unityLogger.logEnabled is set, and each message is handed to
// Application.logMessageReceived; the drawing calls draw nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static readonly ILogger unityLogger = new Logger();

        private static void write(string kind, object message, LogType type)
        {
            if (unityLogger.logEnabled) Console.WriteLine(kind + (message ?? "Null"));
            Application.raiseLogMessageReceived((message ?? "Null").ToString(), "", type);
        }

        public static void Log(object message)
        {
            write("", message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            write("Warning: ", message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            write("Error: ", message, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            write("Exception: ", exception, LogType.Exception);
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
