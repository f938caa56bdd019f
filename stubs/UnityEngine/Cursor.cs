// Stand-in for Unity's UnityEngine.Cursor (Unity can't be had here): there is no window, so
// there is no cursor to change.
namespace UnityEngine
{
    public static class Cursor
    {
        /// <summary>A null texture means the system's own cursor.</summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
