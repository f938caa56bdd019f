// Stand-in for Unity's UnityEngine.ParticleSystem.VelocityOverLifetimeModule (Unity can't be had here): particles' velocity over their life, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct VelocityOverLifetimeModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal VelocityOverLifetimeModule(ParticleSystemModuleValues values)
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
                get { return myValues.get(new MinMaxCurve(0f)); }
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
                get { return myValues.get(new MinMaxCurve(0f)); }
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
                get { return myValues.get(new MinMaxCurve(0f)); }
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

            public MinMaxCurve orbitalX
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>orbitalX's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float orbitalXMultiplier
            {
                get { return orbitalX.scalar; }
                set
                {
                    MinMaxCurve curve = orbitalX;
                    curve.scalar = value;
                    orbitalX = curve;
                }
            }

            public MinMaxCurve orbitalY
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>orbitalY's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float orbitalYMultiplier
            {
                get { return orbitalY.scalar; }
                set
                {
                    MinMaxCurve curve = orbitalY;
                    curve.scalar = value;
                    orbitalY = curve;
                }
            }

            public MinMaxCurve orbitalZ
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>orbitalZ's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float orbitalZMultiplier
            {
                get { return orbitalZ.scalar; }
                set
                {
                    MinMaxCurve curve = orbitalZ;
                    curve.scalar = value;
                    orbitalZ = curve;
                }
            }

            public MinMaxCurve orbitalOffsetX
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>orbitalOffsetX's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float orbitalOffsetXMultiplier
            {
                get { return orbitalOffsetX.scalar; }
                set
                {
                    MinMaxCurve curve = orbitalOffsetX;
                    curve.scalar = value;
                    orbitalOffsetX = curve;
                }
            }

            public MinMaxCurve orbitalOffsetY
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>orbitalOffsetY's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float orbitalOffsetYMultiplier
            {
                get { return orbitalOffsetY.scalar; }
                set
                {
                    MinMaxCurve curve = orbitalOffsetY;
                    curve.scalar = value;
                    orbitalOffsetY = curve;
                }
            }

            public MinMaxCurve orbitalOffsetZ
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>orbitalOffsetZ's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float orbitalOffsetZMultiplier
            {
                get { return orbitalOffsetZ.scalar; }
                set
                {
                    MinMaxCurve curve = orbitalOffsetZ;
                    curve.scalar = value;
                    orbitalOffsetZ = curve;
                }
            }

            public MinMaxCurve radial
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>radial's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float radialMultiplier
            {
                get { return radial.scalar; }
                set
                {
                    MinMaxCurve curve = radial;
                    curve.scalar = value;
                    radial = curve;
                }
            }

            public MinMaxCurve speedModifier
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>speedModifier's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float speedModifierMultiplier
            {
                get { return speedModifier.scalar; }
                set
                {
                    MinMaxCurve curve = speedModifier;
                    curve.scalar = value;
                    speedModifier = curve;
                }
            }
        }
    }
}
