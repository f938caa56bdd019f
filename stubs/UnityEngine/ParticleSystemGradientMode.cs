// Stand-in for Unity's UnityEngine.ParticleSystemGradientMode (Unity can't be had here): the kind of a MinMaxGradient, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }
}
