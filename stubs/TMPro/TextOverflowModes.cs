// Stand-in for TextMesh Pro's TMPro.TextOverflowModes (TextMesh Pro can't be had here): what text
// does where it doesn't fit its rect.
namespace TMPro
{
    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6
    }
}
