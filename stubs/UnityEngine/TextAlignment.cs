// Stand-in for Unity's UnityEngine.TextAlignment (Unity can't be had here): how lines of text align to each other.
namespace UnityEngine
{
    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
