/*
 * Groups the four severity loggers of one channel, all made in the constructor. The getters return
 * those same instances every time, so callers may keep them.
 */
using ni.utils.log;
using ni.utils.str;
using UnityEngine;

namespace App
{
    public class LoggerSet
    {
        private bool myIsSuppressed;
        private readonly Logger myMessageLogger;
        private readonly Logger myWarningLogger;
        private readonly Logger myErrorLogger;
        private readonly Logger myExceptionLogger;

        public LoggerSet(Str channel)
        {
            myMessageLogger = new Logger(channel, LogSeverity.Message);
            myWarningLogger = new Logger(channel, LogSeverity.Warning);
            myErrorLogger = new Logger(channel, LogSeverity.Error);
            myExceptionLogger = new Logger(channel, LogSeverity.Exception);
        }

        public Logger GetMessageLogger()
        {
            return myMessageLogger;
        }

        public Logger GetWarningLogger()
        {
            return myWarningLogger;
        }

        public Logger GetErrorLogger()
        {
            return myErrorLogger;
        }

        public Logger GetExceptionLogger()
        {
            return myExceptionLogger;
        }

        /// <summary>
        /// Stores a flag; SetSuppressed is its only writer.
        /// </summary>
        public void SetSuppressed(bool suppressed)
        {
            myIsSuppressed = suppressed;
        }

        public bool IsSuppressed()
        {
            return myIsSuppressed;
        }


        /// <summary>
        /// Writes straight to the Unity console, with no channel or severity.
        /// </summary>
        [LogUnityOnly]
        public static void LogToUnity(object message)
        {
            UnityEngine.Debug.Log(message);
        }
    }
}
