// Stand-in for Unity's UnityEngine.Rendering.GraphicsDeviceType (Unity can't be had here): there is no graphics device here, so only Unity's Null device.
namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}
