// Stand-in for Unity's UnityEngine.Keyframe (Unity can't be had here): one key of an AnimationCurve.
namespace UnityEngine
{
    public struct Keyframe
    {
        /// <summary>
        /// Plain public fields here, where Unity's Keyframe exposes these as properties.
        /// </summary>
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;
        public float inWeight;
        public float outWeight;
        public WeightedMode weightedMode;

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
            this.inWeight = inWeight;
            this.outWeight = outWeight;
            weightedMode = WeightedMode.None;
        }
    }
}
