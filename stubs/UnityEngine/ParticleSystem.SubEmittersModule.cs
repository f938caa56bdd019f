// Stand-in for Unity's UnityEngine.ParticleSystem.SubEmittersModule (Unity can't be had here): particle systems that particles start, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct SubEmittersModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal SubEmittersModule(ParticleSystemModuleValues values)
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
