// Stand-in for Unity's UnityEngine.ParticleSystem.TriggerModule (Unity can't be had here): particles' trigger events, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct TriggerModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal TriggerModule(ParticleSystemModuleValues values)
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
