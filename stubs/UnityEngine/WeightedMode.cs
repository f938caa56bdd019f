// Stand-in for Unity's UnityEngine.WeightedMode (Unity can't be had here): which tangents of a key are weighted, Unity's names and values.
namespace UnityEngine
{
    public enum WeightedMode
    {
        None = 0,
        In = 1,
        Out = 2,
        Both = 3
    }
}
