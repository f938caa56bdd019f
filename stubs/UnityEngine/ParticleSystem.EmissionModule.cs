// Stand-in for Unity's UnityEngine.ParticleSystem.EmissionModule (Unity can't be had here): how many particles are emitted, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct EmissionModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal EmissionModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public bool enabled
            {
                get { return myValues.get(true); }
                set { myValues.set(value); }
            }

            public MinMaxCurve rateOverTime
            {
                get { return myValues.get(new MinMaxCurve(10f)); }
                set { myValues.set(value); }
            }

            /// <summary>rateOverTime's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float rateOverTimeMultiplier
            {
                get { return rateOverTime.scalar; }
                set
                {
                    MinMaxCurve curve = rateOverTime;
                    curve.scalar = value;
                    rateOverTime = curve;
                }
            }

            public MinMaxCurve rateOverDistance
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>rateOverDistance's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float rateOverDistanceMultiplier
            {
                get { return rateOverDistance.scalar; }
                set
                {
                    MinMaxCurve curve = rateOverDistance;
                    curve.scalar = value;
                    rateOverDistance = curve;
                }
            }

            public int burstCount
            {
                get { return myValues.get(0); }
                set { myValues.set(value); }
            }
        }
    }
}
