// Stand-in for Unity's UnityEngine.GUILayoutOption (Unity can't be had here): a layout constraint
// such as GUILayout.MaxWidth; nothing is laid out, so it carries nothing.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }
}
