// Stand-in for Unity's UnityEngine.ParticleSystem.TextureSheetAnimationModule (Unity can't be had here): particles' texture animation, with
// Unity's defaults; the values are kept by the ParticleSystem.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class ParticleSystem
    {
        /// <summary>
        /// The values are only stored and read back here. Nothing samples them to pick frames,
        /// unlike Unity, which draws particles from sheet tiles using these settings.
        /// </summary>
        public struct TextureSheetAnimationModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal TextureSheetAnimationModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public bool enabled
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public ParticleSystemAnimationMode mode
            {
                get { return myValues.get(ParticleSystemAnimationMode.Grid); }
                set { myValues.set(value); }
            }

            public ParticleSystemAnimationTimeMode timeMode
            {
                get { return myValues.get(ParticleSystemAnimationTimeMode.Lifetime); }
                set { myValues.set(value); }
            }

            public float fps
            {
                get { return myValues.get(30f); }
                set { myValues.set(value); }
            }

            public int numTilesX
            {
                get { return myValues.get(1); }
                set { myValues.set(value); }
            }

            public int numTilesY
            {
                get { return myValues.get(1); }
                set { myValues.set(value); }
            }

            public ParticleSystemAnimationType animation
            {
                get { return myValues.get(ParticleSystemAnimationType.WholeSheet); }
                set { myValues.set(value); }
            }

            public float frameOverTimeMultiplier
            {
                get { return myValues.get(1f); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startFrame
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            /// <summary>startFrame's multiplier (its constant in the constant modes), as in Unity.</summary>
            public float startFrameMultiplier
            {
                get { return startFrame.scalar; }
                set
                {
                    MinMaxCurve curve = startFrame;
                    curve.scalar = value;
                    startFrame = curve;
                }
            }

            public int cycleCount
            {
                get { return myValues.get(1); }
                set { myValues.set(value); }
            }

            public int rowIndex
            {
                get { return myValues.get(0); }
                set { myValues.set(value); }
            }

            public UVChannelFlags uvChannelMask
            {
                get { return myValues.get((UVChannelFlags) (-1)); }
                set { myValues.set(value); }
            }

            public Vector2 speedRange
            {
                get { return myValues.get(new Vector2(0f, 1f)); }
                set { myValues.set(value); }
            }
        }
    }
}
