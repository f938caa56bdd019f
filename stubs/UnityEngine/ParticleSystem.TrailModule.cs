// Stand-in for Unity's UnityEngine.ParticleSystem.TrailModule (Unity can't be had here): particles' trails, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        /// <summary>
        /// The values are only stored and read back here. No trail geometry is ever built from
        /// them, unlike Unity, which renders trails using these settings.
        /// </summary>
        public struct TrailModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal TrailModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public bool enabled
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public ParticleSystemTrailMode mode
            {
                get { return myValues.get(ParticleSystemTrailMode.PerParticle); }
                set { myValues.set(value); }
            }

            public float ratio
            {
                get { return myValues.get(1f); }
                set { myValues.set(value); }
            }

            public MinMaxCurve lifetime
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>lifetime's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float lifetimeMultiplier
            {
                get { return lifetime.scalar; }
                set
                {
                    MinMaxCurve curve = lifetime;
                    curve.scalar = value;
                    lifetime = curve;
                }
            }

            public float minVertexDistance
            {
                get { return myValues.get(0.2f); }
                set { myValues.set(value); }
            }

            public ParticleSystemTrailTextureMode textureMode
            {
                get { return myValues.get(ParticleSystemTrailTextureMode.Stretch); }
                set { myValues.set(value); }
            }

            public bool worldSpace
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public bool dieWithParticles
            {
                get { return myValues.get(true); }
                set { myValues.set(value); }
            }

            public bool sizeAffectsWidth
            {
                get { return myValues.get(true); }
                set { myValues.set(value); }
            }

            public bool sizeAffectsLifetime
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public bool inheritParticleColor
            {
                get { return myValues.get(true); }
                set { myValues.set(value); }
            }

            public MinMaxGradient colorOverLifetime
            {
                get { return myValues.get(new MinMaxGradient(Color.white)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve widthOverTrail
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>widthOverTrail's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float widthOverTrailMultiplier
            {
                get { return widthOverTrail.scalar; }
                set
                {
                    MinMaxCurve curve = widthOverTrail;
                    curve.scalar = value;
                    widthOverTrail = curve;
                }
            }

            public MinMaxGradient colorOverTrail
            {
                get { return myValues.get(new MinMaxGradient(Color.white)); }
                set { myValues.set(value); }
            }

            public bool generateLightingData
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public int ribbonCount
            {
                get { return myValues.get(1); }
                set { myValues.set(value); }
            }

            public float shadowBias
            {
                get { return myValues.get(0.5f); }
                set { myValues.set(value); }
            }

            public bool splitSubEmitterRibbons
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public bool attachRibbonsToTransform
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }
        }
    }
}
