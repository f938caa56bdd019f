/*
 * Drives an HSBA camera shader. updateOnAwake finds the shader by path, and updateCameraShader
 * sends two range bounds and an adjustment vector to the material. Only the two bounds go through
 * serialize and _unSerializeImpl.
 */
using System;
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class HsbaEffect : BaseCameraEffect
    {
        [Range(0.0f, 1.0f)]
        public float _HSLRangeMin = 0.0f;
        [Range(0.0f, 1.0f)]
        public float _HSLRangeMax = 1.0f;
        /// <summary>
        /// This vector is sent with SetVector under a MaterialUtils key but is not serialized.
        /// After loading, it keeps whatever value the component already held.
        /// </summary>
        public Vector4 _HSLAAdjust = new Vector4(0, 0, 0, 1);

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/HSBA");
        }

        public override void updateCameraShader()
        {
            material.SetFloat("_HSLRangeMin", _HSLRangeMin);
            material.SetFloat("_HSLRangeMax", _HSLRangeMax);
            material.SetVector(MaterialUtils._HSLAAdjust, _HSLAAdjust);
        }

        public override void serialize(JsonSerializer k)
        {
            base.serialize(k);

            k.add("_HSLRangeMin", _HSLRangeMin);
            k.add("_HSLRangeMax", _HSLRangeMax);
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            _HSLRangeMin = k.getFloat("_HSLRangeMin");
            _HSLRangeMax = k.getFloat("_HSLRangeMax");
        }
    }
}
