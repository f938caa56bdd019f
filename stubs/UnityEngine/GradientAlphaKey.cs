// Stand-in for Unity's UnityEngine.GradientAlphaKey (Unity can't be had here): an alpha at a time (0..1) of a Gradient.
namespace UnityEngine
{
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }
}
