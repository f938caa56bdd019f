/*
 * Writes log entries for one channel at one fixed severity, passing them to NILogger or to an
 * entity's own log component. LoggerSet creates one of these per severity per channel.
 */
using ni.utils.log;
using ni.utils.str;
using UnityEngine;

namespace App
{
    public class Logger
    {
        private readonly LogSeverity mySeverity;
        private readonly Str myChannel = Str.Empty;

        /// <summary>
        /// A null channel falls back to Str.Empty, so myChannel is never null.
        /// </summary>
        public Logger(Str channel, LogSeverity severity)
        {
            if (channel != null)
            {
                myChannel = channel;
            }

            mySeverity = severity;
        }

        [StackTraceIgnore]
        public void Log(string color, string message, System.Exception exception, params object[] par)
        {
            NILogger.log(color, myChannel, null, mySeverity, exception, par);
        }

        [StackTraceIgnore]
        public void Log(string color, string message, params object[] par)
        {
            NILogger.log(color, myChannel, null, mySeverity, message, message, par);
        }

        [StackTraceIgnore]
        public void Log(string message, params object[] par)
        {
            // Same as the coloured overload, with no colour.
            NILogger.log(null, myChannel, null, mySeverity, message, message, par);
        }

        /// <summary>
        /// Writes only into the entity's LogComponent, not to NILogger. A null entity, or one
        /// without that component, logs nothing.
        /// </summary>
        [StackTraceIgnore]
        public void Log(Core.Entity entity, string message, params object[] par)
        {
            if (entity != null)
            {
                Spots.LogComponent logComponent;
                if ((logComponent = entity.getComponent<Spots.LogComponent>(Spots.LogComponent.index)) != null)
                {
                    logComponent.Log(null, myChannel, null, mySeverity, message, message, par);
                }
            }
        }
    }
}
