// Stand-in for Unity's UnityEngine.ParticleSystemNoiseQuality (Unity can't be had here): the quality of the noise module, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemNoiseQuality
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}
