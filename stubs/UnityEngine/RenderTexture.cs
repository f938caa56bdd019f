// Stand-in for Unity's UnityEngine.RenderTexture (Unity can't be had here): holds nothing, draws nothing.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
    }
}
