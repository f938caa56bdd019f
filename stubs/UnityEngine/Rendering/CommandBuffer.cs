// Stand-in for Unity's UnityEngine.Rendering.CommandBuffer (Unity can't be had here): holds no commands, draws nothing.
namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
        }
    }
}
