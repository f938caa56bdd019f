// Stand-in for Unity's UnityEngine.ParticleSystemInheritVelocityMode (Unity can't be had here): when particles take the emitter's velocity, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemInheritVelocityMode
    {
        Initial = 0,
        Current = 1
    }
}
