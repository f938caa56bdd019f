// Stand-in for Unity's UnityEngine.GUIStyle (Unity can't be had here): an IMGUI style; holds its
// settings, and measures text roughly, as there are no fonts.
namespace UnityEngine
{
    public class GUIStyle
    {
        /// <summary>Unity's default size when fontSize is 0.</summary>
        private const int DefaultFontSize = 13;

        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();

        /// <summary>Each character half the font size wide, one line the font size high.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : DefaultFontSize;
            int length = content.text == null ? 0 : content.text.Length;
            return new Vector2(length * size * 0.5f, size);
        }
    }
}
