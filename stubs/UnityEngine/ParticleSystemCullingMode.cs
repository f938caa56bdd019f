// Stand-in for Unity's UnityEngine.ParticleSystemCullingMode (Unity can't be had here): what a system does off screen, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemCullingMode
    {
        Automatic = 0,
        PauseAndCatchup = 1,
        Pause = 2,
        AlwaysSimulate = 3
    }
}
