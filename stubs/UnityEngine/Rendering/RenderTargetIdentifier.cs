// Stand-in for Unity's UnityEngine.Rendering.RenderTargetIdentifier (Unity can't be had here): names the texture given.
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        private readonly Texture myTexture;

        public RenderTargetIdentifier(Texture tex)
        {
            myTexture = tex;
        }
    }
}
