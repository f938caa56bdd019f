// Stand-in for Unity's UnityEngine.CursorMode (Unity can't be had here): how Cursor.SetCursor draws the cursor.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }
}
