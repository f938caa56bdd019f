// Stand-in for Unity's UnityEngine.FontStyle (Unity can't be had here): a font's style.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }
}
