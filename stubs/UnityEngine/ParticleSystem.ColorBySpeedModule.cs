// Stand-in for Unity's UnityEngine.ParticleSystem.ColorBySpeedModule (Unity can't be had here): particles' color by their speed, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct ColorBySpeedModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal ColorBySpeedModule(ParticleSystemModuleValues values)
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
