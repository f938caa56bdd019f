// Stand-in for Unity's UnityEngine.ParticleSystem.NoiseModule (Unity can't be had here): turbulence on particles' movement, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct NoiseModule
        {
            /// <summary>
            /// Every property reads and writes this shared ParticleSystemModuleValues under its own
            /// name, so a copy of the struct changes the same values. A property that was never set
            /// returns the default passed to get. In Unity the module instead reads and writes its
            /// ParticleSystem directly.
            /// </summary>
            private readonly ParticleSystemModuleValues myValues;

            internal NoiseModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public bool enabled
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public bool separateAxes
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public MinMaxCurve strengthX
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>strengthX's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float strengthXMultiplier
            {
                get { return strengthX.scalar; }
                set
                {
                    MinMaxCurve curve = strengthX;
                    curve.scalar = value;
                    strengthX = curve;
                }
            }

            public MinMaxCurve strengthY
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>strengthY's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float strengthYMultiplier
            {
                get { return strengthY.scalar; }
                set
                {
                    MinMaxCurve curve = strengthY;
                    curve.scalar = value;
                    strengthY = curve;
                }
            }

            public MinMaxCurve strengthZ
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>strengthZ's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float strengthZMultiplier
            {
                get { return strengthZ.scalar; }
                set
                {
                    MinMaxCurve curve = strengthZ;
                    curve.scalar = value;
                    strengthZ = curve;
                }
            }

            /// <summary>The same as strengthX, as in Unity.</summary>
            public MinMaxCurve strength
            {
                get { return strengthX; }
                set { strengthX = value; }
            }

            /// <summary>The same as strengthXMultiplier, as in Unity.</summary>
            public float strengthMultiplier
            {
                get { return strengthXMultiplier; }
                set { strengthXMultiplier = value; }
            }

            public float frequency
            {
                get { return myValues.get(0.5f); }
                set { myValues.set(value); }
            }

            public bool damping
            {
                get { return myValues.get(true); }
                set { myValues.set(value); }
            }

            public int octaveCount
            {
                get { return myValues.get(1); }
                set { myValues.set(value); }
            }

            public float octaveMultiplier
            {
                get { return myValues.get(0.5f); }
                set { myValues.set(value); }
            }

            public float octaveScale
            {
                get { return myValues.get(2f); }
                set { myValues.set(value); }
            }

            public ParticleSystemNoiseQuality quality
            {
                get { return myValues.get(ParticleSystemNoiseQuality.High); }
                set { myValues.set(value); }
            }

            public MinMaxCurve scrollSpeed
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>scrollSpeed's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float scrollSpeedMultiplier
            {
                get { return scrollSpeed.scalar; }
                set
                {
                    MinMaxCurve curve = scrollSpeed;
                    curve.scalar = value;
                    scrollSpeed = curve;
                }
            }

            public bool remapEnabled
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public MinMaxCurve remapX
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>remapX's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float remapXMultiplier
            {
                get { return remapX.scalar; }
                set
                {
                    MinMaxCurve curve = remapX;
                    curve.scalar = value;
                    remapX = curve;
                }
            }

            public MinMaxCurve remapY
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>remapY's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float remapYMultiplier
            {
                get { return remapY.scalar; }
                set
                {
                    MinMaxCurve curve = remapY;
                    curve.scalar = value;
                    remapY = curve;
                }
            }

            public MinMaxCurve remapZ
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>remapZ's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float remapZMultiplier
            {
                get { return remapZ.scalar; }
                set
                {
                    MinMaxCurve curve = remapZ;
                    curve.scalar = value;
                    remapZ = curve;
                }
            }

            /// <summary>The same as remapX, as in Unity.</summary>
            public MinMaxCurve remap
            {
                get { return remapX; }
                set { remapX = value; }
            }

            /// <summary>The same as remapXMultiplier, as in Unity.</summary>
            public float remapMultiplier
            {
                get { return remapXMultiplier; }
                set { remapXMultiplier = value; }
            }

            public MinMaxCurve positionAmount
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve rotationAmount
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve sizeAmount
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }
        }
    }
}
