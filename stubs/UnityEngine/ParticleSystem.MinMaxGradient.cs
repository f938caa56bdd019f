// Stand-in for Unity's UnityEngine.ParticleSystem.MinMaxGradient (Unity can't be had here): a color
// setting of particles - a color, two colors, a gradient or two. Evaluates nothing.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct MinMaxGradient
        {
            private Color myColorMin;
            private Color myColorMax;
            private Gradient myGradientMin;
            private Gradient myGradientMax;

            public ParticleSystemGradientMode mode { get; set; }

            public MinMaxGradient(Color color) : this()
            {
                mode = ParticleSystemGradientMode.Color;
                myColorMax = color;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                mode = ParticleSystemGradientMode.Gradient;
                myGradientMax = gradient;
            }

            /// <summary>The color of Color mode, which is colorMax, as in Unity.</summary>
            public Color color
            {
                get { return myColorMax; }
                set { myColorMax = value; }
            }

            public Color colorMin
            {
                get { return myColorMin; }
                set { myColorMin = value; }
            }

            public Color colorMax
            {
                get { return myColorMax; }
                set { myColorMax = value; }
            }

            /// <summary>The gradient of Gradient mode, which is gradientMax, as in Unity.</summary>
            public Gradient gradient
            {
                get { return myGradientMax; }
                set { myGradientMax = value; }
            }

            public Gradient gradientMin
            {
                get { return myGradientMin; }
                set { myGradientMin = value; }
            }

            public Gradient gradientMax
            {
                get { return myGradientMax; }
                set { myGradientMax = value; }
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }
        }
    }
}
