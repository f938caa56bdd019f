using System;
using System.IO;
using App;
using ni.utils.log.ui;

namespace ni.utils.mail
{
    /// <summary>
    /// Reports for the developers. The project names no mail server or address, so a report is
    /// kept as a file in the debug reports folder (GameContext.GetDebugReportsPath), one file a
    /// report, named by the time it was made.
    /// </summary>
    public static class MailSender
    {
        /// <summary>
        /// Keeps the text of an exception report (level, message, stack trace, type).
        /// </summary>
        public static void sendExceptionToDevelopers(string report)
        {
            writeReport("exception", report);
        }

        /// <summary>
        /// Keeps the message together with a copy of the log files written so far, in a folder of
        /// its own.
        /// </summary>
        public static void sendExceptionWithAttachment(string message)
        {
            string folder = writeReport("logs", message);
            string logsDirectory = NILoggerAppWindow.getOrCreateLogsDir();
            foreach (string logFile in Directory.GetFiles(logsDirectory))
            {
                File.Copy(logFile, Path.Combine(folder, Path.GetFileName(logFile)), true);
            }
        }

        /// <summary>
        /// Writes report.txt into a new folder of the reports folder and returns that folder.
        /// </summary>
        private static string writeReport(string kind, string text)
        {
            string folder = GameContext.GetDebugReportsPath() + "/" + kind + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff");
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "/report.txt", text);
            return folder;
        }
    }
}
