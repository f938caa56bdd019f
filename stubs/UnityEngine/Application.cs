// Stand-in for Unity's UnityEngine.Application (Unity can't be had here): a player built as
// "Program" whose data folder is the project's "Assets" folder (the one under the directory the
// player started in), as a full path as Unity's is; OpenURL opens nothing.
namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised by Debug's Log calls for each message, whether or not it is printed.</summary>
        public static event LogCallback logMessageReceived;

        internal static void raiseLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }

        private static readonly string ourDataPath = System.IO.Path.GetFullPath("Assets").Replace('\\', '/');

        public static string dataPath
        {
            get { return ourDataPath; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>The host runs the game as a desktop player with graphics.</summary>
        public static bool isBatchMode
        {
            get { return false; }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        public static string productName
        {
            get { return "Program"; }
        }

        /// <summary>-1: the platform's default rate. Held only; the frame loop runs at its own fixed step.</summary>
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
        }
    }
}
