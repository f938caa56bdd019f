// Stand-in for Unity's UnityEngine.ParticleSystem.InheritVelocityModule (Unity can't be had here): the emitter's velocity that particles take, with
// Unity's defaults; the values are kept by the ParticleSystem.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct InheritVelocityModule
        {
            private readonly ParticleSystemModuleValues myValues;

            internal InheritVelocityModule(ParticleSystemModuleValues values)
            {
                myValues = values;
            }

            public bool enabled
            {
                get { return myValues.get(false); }
                set { myValues.set(value); }
            }

            public ParticleSystemInheritVelocityMode mode
            {
                get { return myValues.get(ParticleSystemInheritVelocityMode.Initial); }
                set { myValues.set(value); }
            }

            public float curveMultiplier
            {
                get { return myValues.get(0f); }
                set { myValues.set(value); }
            }
        }
    }
}
