// Stand-in for Unity's UnityEngine.ParticleSystemRenderer (Unity can't be had here): holds how a particle system would be drawn; draws nothing.
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode = ParticleSystemRenderMode.Billboard;
        public Material trailMaterial;
    }
}
