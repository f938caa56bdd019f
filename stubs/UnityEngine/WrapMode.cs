// Stand-in for Unity's UnityEngine.WrapMode (Unity can't be had here): what a curve does before its first and after its last key, Unity's names and values.
namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1
    }
}
