// Stand-in for Unity's UnityEngine.GUIUtility (Unity can't be had here): the system clipboard is
// a string kept in memory for the run.
namespace UnityEngine
{
    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
