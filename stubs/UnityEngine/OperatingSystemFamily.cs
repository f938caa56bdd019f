// Stand-in for Unity's UnityEngine.OperatingSystemFamily (Unity can't be had here): as SystemInfo.operatingSystemFamily reports it.
namespace UnityEngine
{
    public enum OperatingSystemFamily
    {
        Other = 0,
        MacOSX = 1,
        Windows = 2,
        Linux = 3
    }
}
