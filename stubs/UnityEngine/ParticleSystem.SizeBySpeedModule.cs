// Stand-in for Unity's UnityEngine.ParticleSystem.SizeBySpeedModule (Unity can't be had here): particles' size by their speed, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct SizeBySpeedModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal SizeBySpeedModule(ParticleSystemModuleValues values)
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
