// Stand-in for Unity's UnityEngine.GUI (Unity can't be had here): the immediate-mode GUI draws
// nothing, and no click ever reaches it, so a button reads as not pressed.
namespace UnityEngine
{
    public static class GUI
    {
        /// <summary>The tint of what is drawn next; kept, nothing is drawn with it.</summary>
        public static Color color = Color.white;

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static bool Button(Rect position, string text)
        {
            return false;
        }
    }
}
