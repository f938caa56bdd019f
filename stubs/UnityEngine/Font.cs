// Stand-in for Unity's UnityEngine.Font (Unity can't be had here): a font asset known by its
// name; nothing is drawn, so it holds no glyphs.
namespace UnityEngine
{
    public class Font : Object
    {
    }
}
