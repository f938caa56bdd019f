// Stand-in for Unity's UnityEngine.ParticleSystemScalingMode (Unity can't be had here): which scale applies to particles, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
        Shape = 2
    }
}
