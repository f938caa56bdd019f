// Stand-in for Unity's UnityEngine.ParticleSystem.SizeOverLifetimeModule (Unity can't be had here): particles' size over their life, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal SizeOverLifetimeModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public bool enabled
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public MinMaxCurve x
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>x's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float xMultiplier
            {
                get { return x.scalar; }
                set
                {
                    MinMaxCurve curve = x;
                    curve.scalar = value;
                    x = curve;
                }
            }

            public MinMaxCurve y
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>y's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float yMultiplier
            {
                get { return y.scalar; }
                set
                {
                    MinMaxCurve curve = y;
                    curve.scalar = value;
                    y = curve;
                }
            }

            public MinMaxCurve z
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>z's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float zMultiplier
            {
                get { return z.scalar; }
                set
                {
                    MinMaxCurve curve = z;
                    curve.scalar = value;
                    z = curve;
                }
            }

            /// <summary>The same as x, as in Unity.</summary>
            public MinMaxCurve size
            {
                get { return x; }
                set { x = value; }
            }

            /// <summary>The same as xMultiplier, as in Unity.</summary>
            public float sizeMultiplier
            {
                get { return xMultiplier; }
                set { xMultiplier = value; }
            }

            public bool separateAxes
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }
        }
    }
}
