// Stand-in for Unity's UnityEngine.ParticleSystem.MinMaxCurve (Unity can't be had here): a value
// of a particle setting - a constant, two constants, or a curve times a multiplier. Evaluates nothing.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct MinMaxCurve
        {
            private ParticleSystemCurveMode myMode;
            private float myCurveMultiplier;
            private AnimationCurve myCurve;
            private float myConstantMin;
            private float myConstantMax;

            public MinMaxCurve(float constant)
            {
                myMode = ParticleSystemCurveMode.Constant;
                myCurveMultiplier = 0f;
                myCurve = null;
                myConstantMin = 0f;
                myConstantMax = constant;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                myMode = ParticleSystemCurveMode.Curve;
                myCurveMultiplier = multiplier;
                myCurve = curve;
                myConstantMin = 0f;
                myConstantMax = 0f;
            }

            public MinMaxCurve(float min, float max)
            {
                myMode = ParticleSystemCurveMode.TwoConstants;
                myCurveMultiplier = 0f;
                myCurve = null;
                myConstantMin = min;
                myConstantMax = max;
            }

            public ParticleSystemCurveMode mode
            {
                get { return myMode; }
            }

            /// <summary>The constant of Constant mode, which is constantMax, as in Unity.</summary>
            public float constant
            {
                get { return myConstantMax; }
            }

            public float constantMin
            {
                get { return myConstantMin; }
            }

            public float constantMax
            {
                get { return myConstantMax; }
            }

            public AnimationCurve curve
            {
                get { return myCurve; }
            }

            /// <summary>
            /// What a module's "...Multiplier" property reads and writes, as in Unity: the curve
            /// multiplier in the curve modes, constantMax in the constant modes.
            /// </summary>
            internal float scalar
            {
                get { return myMode == ParticleSystemCurveMode.Constant || myMode == ParticleSystemCurveMode.TwoConstants ? myConstantMax : myCurveMultiplier; }
                set
                {
                    if (myMode == ParticleSystemCurveMode.Constant || myMode == ParticleSystemCurveMode.TwoConstants) myConstantMax = value;
                    else myCurveMultiplier = value;
                }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }
    }
}
