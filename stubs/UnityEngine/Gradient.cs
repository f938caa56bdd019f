// Stand-in for Unity's UnityEngine.Gradient (Unity can't be had here): holds its color and alpha keys; evaluates nothing.
namespace UnityEngine
{
    public class Gradient
    {
        // Unity's new gradient: white and opaque from start to end.
        private GradientColorKey[] myColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] myAlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>A copy of the keys, as in Unity.</summary>
        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[]) myColorKeys.Clone(); }
            set { myColorKeys = (GradientColorKey[]) value.Clone(); }
        }

        /// <summary>A copy of the keys, as in Unity.</summary>
        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[]) myAlphaKeys.Clone(); }
            set { myAlphaKeys = (GradientAlphaKey[]) value.Clone(); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }
}
