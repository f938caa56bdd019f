// Stand-in for Unity's UnityEngine.ParticleSystemTrailMode (Unity can't be had here): how trails are made, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemTrailMode
    {
        PerParticle = 0,
        Ribbon = 1
    }
}
