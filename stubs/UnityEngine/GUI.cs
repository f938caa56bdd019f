// Stand-in for Unity's UnityEngine.GUI (Unity can't be had here): the immediate-mode GUI draws
// nothing; a button reads as pressed in the frame the host presses its caption (GUILayout.press).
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
            return GUILayout.pressed(text);
        }
    }
}
