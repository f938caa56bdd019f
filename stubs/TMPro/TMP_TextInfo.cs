// Stand-in for TextMesh Pro's TMPro.TMP_TextInfo (TextMesh Pro can't be had here): what laying out a
// text gave, here its character count and lines.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_LineInfo[] lineInfo;
    }
}
