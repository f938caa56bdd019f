// Stand-in for Unity's UnityEngine.ParticleSystemAnimationType (Unity can't be had here): which frames of a sheet are played, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemAnimationType
    {
        WholeSheet = 0,
        SingleRow = 1
    }
}
