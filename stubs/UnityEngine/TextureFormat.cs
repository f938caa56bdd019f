// Stand-in for Unity's UnityEngine.TextureFormat (Unity can't be had here): Unity's values; pixels here are kept as Colors whatever the format.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGBAFloat = 20
    }
}
