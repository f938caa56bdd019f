using ni.serialization;
using UnityEngine;

namespace ni.animation
{
    /// <summary>
    /// One hue recolouring rule of a renderer: colours whose hue lies in myHueRange are changed by
    /// myHueRangeColors. Active rules go to the shader (RendererHolder). A value type: copies are
    /// independent, and two rules with the same values are equal.
    /// </summary>
    public struct HueChange : ISerializable
    {
        /// <summary>
        /// The hues that are changed. On an object: x and y are the left and right hue (0..1, the
        /// range wraps past 0 when x > y), z the soft edge. In the coloring editor: x the hue and y
        /// the width in degrees, z the soft edge.
        /// </summary>
        public Vector4 myHueRange;
        /// <summary>
        /// The change. On an object: x the hue offset in degrees, y the saturation and z the
        /// brightness multiplier, w the lightness change. In the coloring editor: x the target hue,
        /// y, z and w the same on -100..100 scales.
        /// </summary>
        public Vector4 myHueRangeColors;
        public bool myIsActive;

        public HueChange(Vector4 hueRange, Vector4 hueRangeColors, bool isActive)
        {
            myHueRange = hueRange;
            myHueRangeColors = hueRangeColors;
            myIsActive = isActive;
        }

        public void serialize(JsonSerializer serializer)
        {
            addVector4(serializer, "hueRange", myHueRange);
            addVector4(serializer, "hueRangeColors", myHueRangeColors);
            serializer.add("isActive", myIsActive);
        }

        /// <summary>
        /// A missing "isActive" reads as active.
        /// </summary>
        public void unSerialize(JsonSerializer serializer)
        {
            myHueRange = serializer.getVector4("hueRange", new Vector4(0, 0, 0, 0));
            myHueRangeColors = serializer.getVector4("hueRangeColors", new Vector4(0, 0, 0, 0));
            myIsActive = serializer.getBool("isActive", true);
        }

        /// <summary>
        /// Writes the {x, y, z, w} object that JsonSerializer.getVector4 reads.
        /// </summary>
        private static void addVector4(JsonSerializer serializer, string key, Vector4 value)
        {
            JsonSerializer vector = serializer.addObject(key);
            vector.add("x", value.x);
            vector.add("y", value.y);
            vector.add("z", value.z);
            vector.add("w", value.w);
        }
    }
}
