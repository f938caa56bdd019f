/*
 * Glow post effect. On Awake it loads a highlight material and sets the blur shader before the
 * base material is first built, so that material uses blur. It also creates a screen-sized render
 * texture and a command buffer aimed at it. Each frame the buffer runs into that texture, and the
 * result is blurred and composited over the image.
 */
using ni.utils.material;
using UnityEngine;
using UnityEngine.Rendering;

namespace ni.camera.effects
{
using static MaterialUtils;
using static Screen;

[ExecuteInEditMode]
public class GlowPostEffect : BaseCameraEffect
{
    RenderTexture m_highlightRT;
    RenderTargetIdentifier m_rtID;
    CommandBuffer m_renderBuffer;
    Material m_highlightMaterial;

    public override void updateOnAwake() {
        base.updateOnAwake();
        m_highlightMaterial = new Material(Shader.Find("VellaLio/Other/highlightobject"));
        shader = Shader.Find("VellaLio/Blur/GaussianBlur");
        CreateBuffers();
    }

    public override void updateCameraShader() { }

    /// <summary>
    /// Blurs the highlight texture into a temporary texture. Pass 0 then runs on the temporary with
    /// the unblurred highlights as occlusion map, and pass 1 blends the source with that result
    /// into dst. The temporary is released after the last blit.
    /// </summary>
    public override void OnRenderImage(RenderTexture src, RenderTexture dst) {
        RenderHighlights();
        var renderTexture = RenderTexture.GetTemporary(width, height, 0);
        Graphics.Blit(m_highlightRT, renderTexture, material);
        
        m_highlightMaterial.SetTexture(_OccludeMap, m_highlightRT);
        Graphics.Blit(renderTexture, renderTexture, m_highlightMaterial, 0);
        
        m_highlightMaterial.SetTexture(_OccludeMap, renderTexture);
        Graphics.Blit(src, dst, m_highlightMaterial, 1);
        RenderTexture.ReleaseTemporary(renderTexture);
    }

    void CreateBuffers() {
        m_highlightRT = new RenderTexture(width, height, 0);
        m_rtID = new RenderTargetIdentifier(m_highlightRT);
        m_renderBuffer = new CommandBuffer();
    }

    void RenderHighlights() {
        m_renderBuffer.SetRenderTarget(m_rtID);
        RenderTexture.active = m_highlightRT;
        Graphics.ExecuteCommandBuffer(m_renderBuffer);
        RenderTexture.active = null;
    }
}
}
