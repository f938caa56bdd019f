// Stand-in for Unity's UnityEngine.ParticleSystemSimulationSpace (Unity can't be had here): the space particles move in, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }
}
