// Stand-in for Unity's UnityEngine.ParticleSystemTrailTextureMode (Unity can't be had here): how a texture goes along a trail, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemTrailTextureMode
    {
        Stretch = 0,
        Tile = 1,
        DistributePerSegment = 2,
        RepeatPerSegment = 3,
        Static = 4
    }
}
