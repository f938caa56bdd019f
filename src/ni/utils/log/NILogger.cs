using System.Collections.Generic;
using Events;
using ni.utils.str;
using UnityEngine;

namespace ni.utils.log
{
    /// <summary>
    /// Writes channel log entries to Unity's console: Message through Debug.Log, Warning through
    /// Debug.LogWarning, Error and Exception through Debug.LogError. An entry reads
    /// "[channel] message", without the brackets for the empty channel, and a color wraps it in
    /// Unity's rich-text color tag. Entries of a channel that the LoggerConfig suppresses are
    /// dropped at every severity.
    /// </summary>
    public static class NILogger
    {
        private static readonly HashSet<string> mySuppressedChannels = new HashSet<string>();

        /// <summary>
        /// Replaces the suppressed channels with the config's.
        /// </summary>
        public static void setConfig(LoggerConfig config)
        {
            mySuppressedChannels.Clear();
            foreach (ComponentKey suppressed in config.mySuppressedChannels)
            {
                mySuppressedChannels.Add(suppressed.channel);
            }
        }

        /// <summary>
        /// color may be null for the console's own color, and a null channel is the empty one. For
        /// Exception severity message is the exception, written with its stack trace. context and
        /// par are not used: Unity uses context only to select an object from the console entry,
        /// and the message arrives already formatted.
        /// </summary>
        [StackTraceIgnore]
        public static void log(string color, Str channel, UnityEngine.Object context, LogSeverity severity, object message, params object[] par)
        {
            string channelName = channel == null ? "" : channel.String;
            if (mySuppressedChannels.Contains(channelName))
            {
                return;
            }

            string text = message == null ? "" : message.ToString();
            if (channelName.Length > 0)
            {
                text = "[" + channelName + "] " + text;
            }

            if (color != null)
            {
                text = "<color=" + color + ">" + text + "</color>";
            }

            switch (severity)
            {
                case LogSeverity.Message:
                    Debug.Log(text);
                    break;
                case LogSeverity.Warning:
                    Debug.LogWarning(text);
                    break;
                default:
                    Debug.LogError(text);
                    break;
            }
        }
    }
}
