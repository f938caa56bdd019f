/*
 * Applies a tint color at a set intensity through a second tint camera shader and saves both
 * values. It matches TintEffect except for the shader path and the property keys in
 * updateCameraShader, which come from MaterialUtils instead of literal strings. The JSON keys stay
 * literal.
 */
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class Tint2Effect : BaseCameraEffect
    {
        public float _Intensity = 0.1f;
        public Color _Tint;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/TintShader2");
        }

        public override void updateCameraShader()
        {
            material.SetColor(MaterialUtils._Tint, _Tint);
            material.SetFloat(MaterialUtils._Intensity, _Intensity);
        }

        public override void serialize(JsonSerializer k)
        {
            base.serialize(k);

            k.add("_Tint", ni.serialization.SerializerHelper.stringFromColor(_Tint));
            k.add("_Intensity", _Intensity);
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            _Tint = ni.serialization.SerializerHelper.colorFromString(k.getString("_Tint"));
            _Intensity = k.getFloat("_Intensity");
        }
    }
}
