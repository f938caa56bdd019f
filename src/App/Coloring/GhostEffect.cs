/*
 * Sets up a ghost camera shader from five float fields and keeps them in JSON. updateOnAwake finds
 * the shader by path, and updateCameraShader sends the fields to the material each time it is
 * called. The serialize pair writes and reads them under their field names, after the base class's
 * share.
 */
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class GhostEffect : BaseCameraEffect
    {
        /// <summary>
        /// _Iterations is a float. It is sent with SetFloat and loaded with getFloat, so this class
        /// never rounds a fractional count.
        /// </summary>
        public float _Iterations = 10;
        public float _Radius = 0.01f;
        public float _TimeScale = 0.1f;
        public float _ShadowBrightness = 500f;
        public float _Brightness = 0.5f;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/GhostShader");
        }

        public override void updateCameraShader()
        {
            material.SetFloat("_Iterations", _Iterations);
            material.SetFloat("_Radius", _Radius);
            material.SetFloat("_TimeScale", _TimeScale);
            material.SetFloat("_ShadowBrightness", _ShadowBrightness);
            material.SetFloat("_Brightness", _Brightness);
        }

        public override void serialize(JsonSerializer k)
        {
            base.serialize(k);

            k.add("_Iterations", _Iterations);
            k.add("_Radius", _Radius);
            k.add("_TimeScale", _TimeScale);
            k.add("_ShadowBrightness", _ShadowBrightness);
            k.add("_Brightness", _Brightness);
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            _Iterations = k.getFloat("_Iterations");
            _Radius = k.getFloat("_Radius");
            _TimeScale = k.getFloat("_TimeScale");
            _ShadowBrightness = k.getFloat("_ShadowBrightness");
            _Brightness = k.getFloat("_Brightness");
        }
    }
}
