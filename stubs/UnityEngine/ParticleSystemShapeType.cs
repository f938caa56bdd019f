// Stand-in for Unity's UnityEngine.ParticleSystemShapeType (Unity can't be had here): the shape particles start from, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemShapeType
    {
        Cone = 4,
        Box = 5,
        Circle = 10
    }
}
