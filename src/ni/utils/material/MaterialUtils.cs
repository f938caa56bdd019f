/*
 * Keeps a reusable pool of Unity materials. allocMaterial takes a pooled material if one exists or
 * creates a new one, then sets its name, shader and a fixed set of shader properties to defaults
 * and records it as busy. freeMaterial renames a material and moves it from the busy set back to
 * the free pool. The two static collections hold all this shared state, and shader property IDs
 * are resolved once so setters never look up names by string.
 */
using UnityEngine;
using System.Collections.Generic;
using Collections;
using App;
using Rendering = UnityEngine.Rendering;

namespace ni.utils.material {
    public static class MaterialUtils {

        /// <summary>
        /// Orders map entries by ascending Value: a negative result means x's Value is smaller than
        /// y's.
        /// </summary>
        public class ValueComparer : Comparer<HashMap<string, int>.Entry> {

            public override int Compare(HashMap<string, int>.Entry x, HashMap<string, int>.Entry y) { return x.Value - y.Value; }
        }
        /// <summary>
        /// Each shader is looked up once by Shader.Find when the class is first initialized, and
        /// Unity yields null for a shader it cannot find.
        /// </summary>
        public static readonly Shader shaderHSBA = Shader.Find(ConfigConstants.MeshAnimatorShader().String),
             shaderHSBAWithTiling = Shader.Find("VellaLio/Other/HSBAWithTiling"),
             shaderUVParticles = Shader.Find("VellaLio/Other/uvParticles"),
             shaderComplexTint = Shader.Find("VellaLio/Other/ComplexTint"),
             shaderAdditiveSoft = Shader.Find("VellaLio/Other/AdditiveSoft"),
             shaderUnlitColor = Shader.Find("Unlit/Color"),
             shaderAlphaBlended = Shader.Find("VellaLio/Other/AlphaBlended"),
             shaderStencilMask = Shader.Find("VellaLio/StencilMask");
        /// <summary>
        /// Materials passed to freeMaterial, waiting for allocMaterial to reuse them.
        /// </summary>
        private static readonly ObjectPool<Material> myFreeMaterials = new ObjectPool<Material>(2000);
        /// <summary>
        /// Materials handed out by allocMaterial and not yet passed to freeMaterial.
        /// </summary>
        private static readonly HashSet<Material> myBusyMaterials = new HashSet<Material>();
        /// <summary>
        /// Cached integer IDs for shader properties; the two blend-mode entries use names without a
        /// leading underscore, so they must match the shader exactly as written.
        /// </summary>
        public static readonly int _MainTex = Shader.PropertyToID("_MainTex"),
        _HSLAAdjust = Shader.PropertyToID("_HSLAAdjust"),
        _Tint = Shader.PropertyToID("_Tint"),
        _TilesX = Shader.PropertyToID("_TilesX"),
        _TilesY = Shader.PropertyToID("_TilesY"),
        _MySrcMode = Shader.PropertyToID("MySrcMode"),
        _MyDstMode = Shader.PropertyToID("MyDstMode"),
        _Ranges = Shader.PropertyToID("_Ranges"),
        _RangesColors = Shader.PropertyToID("_RangesColors"),
        _RangesLength = Shader.PropertyToID("_RangesLength"),
        _Darken = Shader.PropertyToID("_Darken"),
        _Stencil = Shader.PropertyToID("_Stencil"),
        _StencilMask = Shader.PropertyToID("_StencilMask"),
        _StencilComp = Shader.PropertyToID("_StencilComp"),
        _DownSampleValue = Shader.PropertyToID("_DownSampleValue"),
        _UVX0 = Shader.PropertyToID("_UVX0"),
        _UVY0 = Shader.PropertyToID("_UVY0"),
        _UVX1 = Shader.PropertyToID("_UVX1"),
        _UVY1 = Shader.PropertyToID("_UVY1"),
        _DarkenBeginTime = Shader.PropertyToID("_DarkenBeginTime"),
        _DarkenEndTime = Shader.PropertyToID("_DarkenEndTime"),
        _USE_FOW = Shader.PropertyToID("_USE_FOW"),
        _DEBUG_FOW = Shader.PropertyToID("_DEBUG_FOW"),
        _Outline = Shader.PropertyToID("_Outline"),
        _OutlineColor = Shader.PropertyToID("_OutlineColor"),
        _OutlineWidth = Shader.PropertyToID("_OutlineWidth"),
        _UnderlayColor = Shader.PropertyToID("_UnderlayColor"),
        _UnderlayOffsetX = Shader.PropertyToID("_UnderlayOffsetX"),
        _UnderlayOffsetY = Shader.PropertyToID("_UnderlayOffsetY"),
        _UnderlayDilate = Shader.PropertyToID("_UnderlayDilate"),
        _UnderlaySoftness = Shader.PropertyToID("_UnderlaySoftness"),
        _GlowColor = Shader.PropertyToID("_GlowColor"),
        _GlowOffset = Shader.PropertyToID("_GlowOffset"),
        _GlowInner = Shader.PropertyToID("_GlowInner"),
        _GlowOuter = Shader.PropertyToID("_GlowOuter"),
        _GlowPower = Shader.PropertyToID("_GlowPower"),
        _OutlineThickness = Shader.PropertyToID("_OutlineThickness"),
        _FaceSoftness = Shader.PropertyToID("_FaceSoftness"),
        _Color = Shader.PropertyToID("_Color"),
        _TintColor = Shader.PropertyToID("_TintColor"),
        _OccludeMap = Shader.PropertyToID("_OccludeMap"),
         _StencilID = Shader.PropertyToID("_StencilID"),
        _Intensity = Shader.PropertyToID("_Intensity")
        ;
        /// <summary>
        /// Only forgets the tracked materials; it does nothing to the Material objects themselves.
        /// </summary>
        public static void clearCache() { myFreeMaterials.Clear(); myBusyMaterials.Clear(); }
        public static int getMaterialsCount() { return myFreeMaterials.Size() + myBusyMaterials.Count; }
        public static Material allocMaterial(string name, Shader shader) {
            Material mat;
            // A pooled material is reused first, and a new one is built only when the pool is
            // empty.
            if (myFreeMaterials.Size() == 0) mat = new Material(shader); else mat = myFreeMaterials.Pop();
            mat.name = name;
            // The shader is set even on a new material, because a pooled one may still carry a
            // different shader from its last use.
            mat.shader = shader;
            // Defaults are reset so a reused material keeps none of the listed state: zero HSLA
            // adjust and tint with alpha 1, 1x1 tiling, SrcAlpha/OneMinusSrcAlpha blending, no
            // ranges, no darkening, stencil values 0 and white color; properties not listed here,
            // such as _MainTex, keep their earlier values.
            mat.SetVector(_HSLAAdjust, new Vector4(0f, 0f, 0f, 1f));
            mat.SetVector(_Tint, new Vector4(0f, 0f, 0f, 1f));

            mat.SetFloat(_TilesX, 1f);
            mat.SetFloat(_TilesY, 1f);

            mat.SetInt(_MySrcMode, (int)Rendering.BlendMode.SrcAlpha);
            mat.SetInt(_MyDstMode, (int)Rendering.BlendMode.OneMinusSrcAlpha);
            mat.SetInt(_RangesLength, 0);
            mat.SetFloat(_Darken, 0);
            mat.SetInt(_StencilMask, 0);
            mat.SetFloat(_StencilComp, 0);
            mat.SetColor(_Color, new Color(1, 1, 1, 1));

            myBusyMaterials.Add(mat);
            return mat;
        }
        public static void freeMaterial(Material material) {
            // No properties are cleared here; allocMaterial resets them when the material is
            // handed out again.
            material.name = "free";
            myFreeMaterials.Push(material);
            myBusyMaterials.Remove(material);
        }
        public static void report() {
        }
    }
}
