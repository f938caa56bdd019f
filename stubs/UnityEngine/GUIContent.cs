// Stand-in for Unity's UnityEngine.GUIContent (Unity can't be had here): what an IMGUI control shows.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }
}
