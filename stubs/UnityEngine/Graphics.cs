// Stand-in for Unity's UnityEngine.Graphics (Unity can't be had here): nothing is drawn, so these do nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }

        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
        }
    }
}
