// Stand-in for Unity's UnityEngine.RenderTexture (Unity can't be had here): a texture of a size that nothing renders into.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        /// <summary>The texture that reads of the screen (Texture2D.ReadPixels) would come from.</summary>
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>A new texture each time (Unity's pool of temporaries is not kept).</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }
}
