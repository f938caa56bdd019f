// Stand-in for Unity's UnityEngine.ParticleSystem.LightsModule (Unity can't be had here): lights on particles, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct LightsModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal LightsModule(ParticleSystemModuleValues values)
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
