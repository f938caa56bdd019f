/*
 * Drives a sine and cosine distortion camera shader from five floats and stores them in JSON.
 * updateOnAwake finds the shader by path, and updateCameraShader copies the X and Y pairs and the
 * time scale to the material. The serialize pair writes and reads the same keys after the base
 * class.
 */
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class SinCosDistortionEffect : BaseCameraEffect
    {
        /// <summary>
        /// The A and B values are set per axis. By default the A pair is 25 and the B pair is 0.01,
        /// and no Range limits any of them.
        /// </summary>
        public float _AX = 25;
        public float _AY = 25;
        public float _BX = 0.01f;
        public float _BY = 0.01f;
        public float _TimeScale = 1f;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Distortion/SinCosDistortion");
        }

        public override void updateCameraShader()
        {
            material.SetFloat("_AX", _AX);
            material.SetFloat("_AY", _AY);
            material.SetFloat("_BX", _BX);
            material.SetFloat("_BY", _BY);
            material.SetFloat("_TimeScale", _TimeScale);
        }

        public override void serialize(JsonSerializer k)
        {
            base.serialize(k);

            k.add("_AX", _AX);
            k.add("_AY", _AY);
            k.add("_BX", _BX);
            k.add("_BY", _BY);
            k.add("_TimeScale", _TimeScale);
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            _AX = k.getFloat("_AX");
            _AY = k.getFloat("_AY");
            _BX = k.getFloat("_BX");
            _BY = k.getFloat("_BY");
            _TimeScale = k.getFloat("_TimeScale");
        }
    }
}
