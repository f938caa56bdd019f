/*
 * Sends a stencil id and a tint color to a complex tint camera shader and stores both in JSON.
 * updateOnAwake looks up the shader by path. updateCameraShader uses MaterialUtils property keys,
 * while serialization uses literal strings of the same names.
 */
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class ComplexTintEffect : BaseCameraEffect
    {
        public float _StencilID;
        public Color _Color;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/ComplexTint");
        }

        public override void updateCameraShader()
        {
            material.SetFloat(MaterialUtils._StencilID, _StencilID);
            material.SetColor(MaterialUtils._Color, _Color);
        }

        public override void serialize(JsonSerializer k)
        {
            base.serialize(k);

            k.add("_StencilID", _StencilID);
            k.add("_Color", ni.serialization.SerializerHelper.stringFromColor(_Color));
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            // The stencil id is kept as a float in the field and in JSON, to match the SetFloat
            // call.
            _StencilID = k.getFloat("_StencilID");
            _Color = ni.serialization.SerializerHelper.colorFromString(k.getString("_Color"));
        }
    }
}
