// Stand-in for Unity's UnityEngine.ParticleSystem.MainModule (Unity can't be had here): the main settings, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct MainModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal MainModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public float duration
            {
                get { return myValues.get(5f); }
                // The value is set freely here even while the system plays; Unity does not allow
                // changing duration on a playing system and logs an error instead.
                set { myValues.set(value); }
            }

            public bool loop
            {
                get { return myValues.get(true); }
                set { myValues.set(value); }
            }

            public bool prewarm
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startDelay
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startLifetime
            {
                get { return myValues.get(new MinMaxCurve(5f)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startSpeed
            {
                get { return myValues.get(new MinMaxCurve(5f)); }
                set { myValues.set(value); }
            }

            public bool startSize3D
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startSizeX
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startSizeY
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startSizeZ
            {
                get { return myValues.get(new MinMaxCurve(1f)); }
                set { myValues.set(value); }
            }

            /// <summary>The same as startSizeX, as in Unity.</summary>
            public MinMaxCurve startSize
            {
                get { return startSizeX; }
                set { startSizeX = value; }
            }

            public bool startRotation3D
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startRotationX
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startRotationY
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve startRotationZ
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            public float flipRotation
            {
                get { return myValues.get(0f); }
                set { myValues.set(value); }
            }

            public MinMaxGradient startColor
            {
                get { return myValues.get(new MinMaxGradient(Color.white)); }
                set { myValues.set(value); }
            }

            public MinMaxCurve gravityModifier
            {
                get { return myValues.get(new MinMaxCurve(0f)); }
                set { myValues.set(value); }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return myValues.get(ParticleSystemSimulationSpace.Local); }
                set { myValues.set(value); }
            }

            public float simulationSpeed
            {
                get { return myValues.get(1f); }
                set { myValues.set(value); }
            }

            public bool useUnscaledTime
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public ParticleSystemScalingMode scalingMode
            {
                get { return myValues.get(ParticleSystemScalingMode.Local); }
                set { myValues.set(value); }
            }

            public int maxParticles
            {
                get { return myValues.get(1000); }
                set { myValues.set(value); }
            }

            public ParticleSystemStopAction stopAction
            {
                get { return myValues.get(ParticleSystemStopAction.None); }
                set { myValues.set(value); }
            }

            public ParticleSystemCullingMode cullingMode
            {
                get { return myValues.get(ParticleSystemCullingMode.Automatic); }
                set { myValues.set(value); }
            }
        }
    }
}
