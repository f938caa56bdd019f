// Stand-in for Unity's UnityEngine.TextCore.FaceInfo (Unity can't be had here): a font's metrics.
namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        /// <summary>The size, in points, that the font's metrics were sampled at.</summary>
        public float pointSize { get; set; }

        /// <summary>The distance between two lines' baselines at pointSize.</summary>
        public float lineHeight { get; set; }
    }
}
