// Stand-in for TextMesh Pro's TMPro.ShaderUtilities (TextMesh Pro can't be had here): the ids of the
// TextMesh Pro shaders' properties.
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Ids here are read-only, set on class load; TextMesh Pro's are writable, filled by
    /// GetShaderPropertyIDs, which this stub lacks.
    /// </summary>
    public static class ShaderUtilities
    {
        public static readonly int ID_MainTex = Shader.PropertyToID("_MainTex");
        public static readonly int ID_FaceColor = Shader.PropertyToID("_FaceColor");
        public static readonly int ID_FaceDilate = Shader.PropertyToID("_FaceDilate");
        public static readonly int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
        public static readonly int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        public static readonly int ID_OutlineSoftness = Shader.PropertyToID("_OutlineSoftness");
        public static readonly int ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
        public static readonly int ID_UnderlayOffsetX = Shader.PropertyToID("_UnderlayOffsetX");
        public static readonly int ID_UnderlayOffsetY = Shader.PropertyToID("_UnderlayOffsetY");
        public static readonly int ID_UnderlayDilate = Shader.PropertyToID("_UnderlayDilate");
        public static readonly int ID_UnderlaySoftness = Shader.PropertyToID("_UnderlaySoftness");
        public static readonly int ID_GlowColor = Shader.PropertyToID("_GlowColor");
        public static readonly int ID_GlowOffset = Shader.PropertyToID("_GlowOffset");
        public static readonly int ID_GlowOuter = Shader.PropertyToID("_GlowOuter");
        public static readonly int ID_GlowPower = Shader.PropertyToID("_GlowPower");
    }
}
