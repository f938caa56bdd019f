// Stand-in for Unity's UnityEngine.GUIStyleState (Unity can't be had here): the colours of an
// IMGUI style in one state, held only.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }
}
