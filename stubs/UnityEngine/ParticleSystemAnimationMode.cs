// Stand-in for Unity's UnityEngine.ParticleSystemAnimationMode (Unity can't be had here): where a texture animation's frames come from, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemAnimationMode
    {
        Grid = 0,
        Sprites = 1
    }
}
