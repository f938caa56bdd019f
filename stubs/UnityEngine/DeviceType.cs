// Stand-in for Unity's UnityEngine.DeviceType (Unity can't be had here): the kinds of device, as SystemInfo.deviceType reports them.
namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }
}
