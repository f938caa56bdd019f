// Stand-in for Unity's UnityEngine.ParticleSystem.CollisionModule (Unity can't be had here): particles' collisions, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct CollisionModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal CollisionModule(ParticleSystemModuleValues values)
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
