// Stand-in for Unity's UnityEngine.ParticleSystem.ColorOverLifetimeModule (Unity can't be had here): particles' color over their life, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal ColorOverLifetimeModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public bool enabled
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public MinMaxGradient color
            {
                get { return myValues.get(new MinMaxGradient(Color.white)); }
                set { myValues.set(value); }
            }
        }
    }
}
