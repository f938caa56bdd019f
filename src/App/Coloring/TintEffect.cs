/*
 * Applies a tint color at a set intensity through a tint camera shader found by path. It saves
 * both to JSON under their field names, after the base class's data.
 */
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class TintEffect : BaseCameraEffect
    {
        public float _Intensity = 0.1f;
        /// <summary>
        /// _Tint has no initializer, so it is the all-zero Color, fully transparent black, until it
        /// is assigned or loaded.
        /// </summary>
        public Color _Tint;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/TintShader");
        }

        public override void updateCameraShader()
        {
            material.SetColor("_Tint", _Tint);
            material.SetFloat("_Intensity", _Intensity);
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
