// Stand-in for TextMesh Pro's TMPro.TextAlignmentOptions (TextMesh Pro can't be had here): a
// horizontal alignment (low byte) combined with a vertical one (high byte), with TMP's values.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 0x101,
        Top = 0x102,
        TopRight = 0x104,
        TopJustified = 0x108,
        TopFlush = 0x110,
        TopGeoAligned = 0x120,

        Left = 0x201,
        Center = 0x202,
        Right = 0x204,
        Justified = 0x208,
        Flush = 0x210,
        CenterGeoAligned = 0x220,

        BottomLeft = 0x401,
        Bottom = 0x402,
        BottomRight = 0x404,
        BottomJustified = 0x408,
        BottomFlush = 0x410,
        BottomGeoAligned = 0x420,

        BaselineLeft = 0x801,
        Baseline = 0x802,
        BaselineRight = 0x804,
        BaselineJustified = 0x808,
        BaselineFlush = 0x810,
        BaselineGeoAligned = 0x820,

        MidlineLeft = 0x1001,
        Midline = 0x1002,
        MidlineRight = 0x1004,
        MidlineJustified = 0x1008,
        MidlineFlush = 0x1010,
        MidlineGeoAligned = 0x1020,

        CaplineLeft = 0x2001,
        Capline = 0x2002,
        CaplineRight = 0x2004,
        CaplineJustified = 0x2008,
        CaplineFlush = 0x2010,
        CaplineGeoAligned = 0x2020
    }
}
