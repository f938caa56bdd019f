// Stand-in for Unity's UnityEngine.ParticleSystem.LimitVelocityOverLifetimeModule (Unity can't be had here): the limit of particles' speed, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct LimitVelocityOverLifetimeModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal LimitVelocityOverLifetimeModule(ParticleSystemModuleValues values)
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
