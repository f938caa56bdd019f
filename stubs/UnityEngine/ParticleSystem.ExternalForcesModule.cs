// Stand-in for Unity's UnityEngine.ParticleSystem.ExternalForcesModule (Unity can't be had here): wind zones' and force fields' effect, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct ExternalForcesModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal ExternalForcesModule(ParticleSystemModuleValues values)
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
