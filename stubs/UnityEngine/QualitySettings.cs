// Stand-in for Unity's UnityEngine.QualitySettings (Unity can't be had here): holds the vsync
// setting it is given; nothing is drawn, so the settings change nothing.
namespace UnityEngine
{
    public static class QualitySettings
    {
        /// <summary>Vertical blanks to wait between frames; 1, Unity's default, waits for each.</summary>
        public static int vSyncCount { get; set; } = 1;

        /// <summary>Nothing is drawn, so there is no quality to change.</summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
        }
    }
}
