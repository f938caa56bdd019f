// Stand-in for Unity's UnityEngine.ParticleSystemRenderMode (Unity can't be had here): how particles are drawn, Unity's names and values.
namespace UnityEngine
{
    public enum ParticleSystemRenderMode
    {
        Billboard = 0,
        Stretch = 1,
        HorizontalBillboard = 2,
        VerticalBillboard = 3,
        Mesh = 4,
        None = 5
    }
}
