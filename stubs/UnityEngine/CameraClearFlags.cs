// Stand-in for Unity's UnityEngine.CameraClearFlags (Unity can't be had here).
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }
}
