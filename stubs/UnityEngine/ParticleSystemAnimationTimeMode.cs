// Stand-in for Unity's UnityEngine.ParticleSystemAnimationTimeMode (Unity can't be had here): what drives a texture animation, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemAnimationTimeMode
    {
        Lifetime = 0,
        Speed = 1,
        FPS = 2
    }
}
