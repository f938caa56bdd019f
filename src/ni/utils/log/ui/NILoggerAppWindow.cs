using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App;
using UnityEngine;

namespace ni.utils.log.ui
{
    /// <summary>
    /// The application's log window, added to the boot manager's object while logging is on:
    /// every message Unity logs is kept and the last of them are shown in a window over the lower
    /// part of the screen; asyncWriteLogsToFile writes the ones not written yet to a file in the
    /// logs folder, once a second, from the async processor's thread, until stopStream closes the
    /// file.
    /// </summary>
    public class NILoggerAppWindow : MonoBehaviour
    {
        private const long WRITE_INTERVAL_MILLISECONDS = 1000;
        private const int VISIBLE_LINES_COUNT = 20;

        private static readonly List<string> ourLogs = new List<string>();
        private static readonly object ourLock = new object();

        /// <summary>
        /// How many of the collected messages are in the file already.
        /// </summary>
        private int myWrittenCount;
        private StreamWriter myStream;
        private bool myIsStopped;

        /// <summary>
        /// The number of messages collected since the game started.
        /// </summary>
        public static int collectedLogsCount()
        {
            lock (ourLock)
            {
                return ourLogs.Count;
            }
        }

        /// <summary>
        /// The folder the log files are written to, under the application's saves folder; made if
        /// it is missing.
        /// </summary>
        public static string getOrCreateLogsDir()
        {
            string directory = GameContext.ApplicationSavesPath + "/logs";
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// The lines the window shows: the last collected messages, oldest first.
        /// </summary>
        public static List<string> visibleLines()
        {
            lock (ourLock)
            {
                int first = Math.Max(0, ourLogs.Count - VISIBLE_LINES_COUNT);
                return ourLogs.GetRange(first, ourLogs.Count - first);
            }
        }

        private void OnGUI()
        {
            GUILayout.BeginArea(new Rect(0, Screen.height * 2 / 3f, Screen.width, Screen.height / 3f));
            foreach (string line in visibleLines())
            {
                GUILayout.Label(line);
            }
            GUILayout.EndArea();
        }

        private void OnEnable()
        {
            Application.logMessageReceived += onLogMessageReceived;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= onLogMessageReceived;
        }

        private static void onLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            StringBuilder line = new StringBuilder();
            line.Append(DateTime.Now.ToString("HH:mm:ss.fff")).Append(" [").Append(type).Append("] ").Append(condition);
            if (!string.IsNullOrEmpty(stackTrace) && (type == LogType.Error || type == LogType.Exception))
            {
                line.Append('\n').Append(stackTrace);
            }
            lock (ourLock)
            {
                ourLogs.Add(line.ToString());
            }
        }

        /// <summary>
        /// Appends the messages collected since the last call to this run's log file (opened on
        /// the first call), then runs again a second later on the async processor; after
        /// stopStream it does nothing.
        /// </summary>
        public void asyncWriteLogsToFile()
        {
            lock (ourLock)
            {
                if (myIsStopped)
                {
                    return;
                }
                writePendingLogs();
            }
            GameContext.asyncProcessor.Schedule(WRITE_INTERVAL_MILLISECONDS, asyncWriteLogsToFile, "logs writing");
        }

        /// <summary>
        /// Writes what is still pending, closes the log file and stops the writing.
        /// </summary>
        public void stopStream()
        {
            lock (ourLock)
            {
                if (myIsStopped)
                {
                    return;
                }
                myIsStopped = true;
                if (myStream != null)
                {
                    writePendingLogs();
                    myStream.Close();
                    myStream = null;
                }
            }
        }

        private void writePendingLogs()
        {
            if (myStream == null)
            {
                string path = getOrCreateLogsDir() + "/log_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
                myStream = new StreamWriter(path, true, Encoding.UTF8);
            }
            for (; myWrittenCount < ourLogs.Count; myWrittenCount++)
            {
                myStream.WriteLine(ourLogs[myWrittenCount]);
            }
            myStream.Flush();
        }
    }
}
