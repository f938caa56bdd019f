// Stand-in for Unity's UnityEngine.ParticleSystemCurveMode (Unity can't be had here): the kind of a MinMaxCurve, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }
}
