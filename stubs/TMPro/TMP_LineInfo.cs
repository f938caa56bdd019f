// Stand-in for TextMesh Pro's TMPro.TMP_LineInfo (TextMesh Pro can't be had here): one laid out line.
namespace TMPro
{
    public struct TMP_LineInfo
    {
        /// <summary>The line's area in the text's local space.</summary>
        public Extents lineExtents;
    }
}
