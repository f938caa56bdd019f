// Stand-in for Unity's UnityEngine.ParticleSystemStopAction (Unity can't be had here): what happens when a system stops, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemStopAction
    {
        None = 0,
        Disable = 1,
        Destroy = 2,
        Callback = 3
    }
}
