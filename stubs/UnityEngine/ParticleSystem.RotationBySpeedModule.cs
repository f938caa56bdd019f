// Stand-in for Unity's UnityEngine.ParticleSystem.RotationBySpeedModule (Unity can't be had here): particles' rotation by their speed, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct RotationBySpeedModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal RotationBySpeedModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public bool enabled
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }
        }
    }
}
