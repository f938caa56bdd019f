/*
 * Sets up a water surface camera shader from four floats: a scroll, a wave speed, and an X
 * frequency and amplitude. updateOnAwake finds the shader by path, and updateCameraShader copies
 * the values to the material. The serialize pair uses the field names as JSON keys, after the base
 * class.
 */
using System;
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class WaterSurfaceEffect : BaseCameraEffect
    {
        /// <summary>
        /// _ScrollX is the only field whose Range allows negative values, from -10 to 10, and it
        /// defaults to 0.
        /// </summary>
        [Range(-10.0f, 10.0f)]
        public float _ScrollX = 0.0f;
        [Range(0.0f, 100.0f)]
        public float _WaveSpeed = 10.0f;
        [Range(0.0f, 100.0f)]
        public float _FrequencyX = 34f;
        [Range(0.0f, 100.0f)]
        public float _AmplitudeX = 0.005f;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Water/WaterSurface");
        }

        public override void updateCameraShader()
        {
            material.SetFloat("_ScrollX", _ScrollX);
            material.SetFloat("_WaveSpeed", _WaveSpeed);
            material.SetFloat("_FrequencyX", _FrequencyX);
            material.SetFloat("_AmplitudeX", _AmplitudeX);
        }

        public override void serialize(JsonSerializer k)
        {
            base.serialize(k);

            k.add("_ScrollX", _ScrollX);
            k.add("_WaveSpeed", _WaveSpeed);
            k.add("_FrequencyX", _FrequencyX);
            k.add("_AmplitudeX", _AmplitudeX);
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            _ScrollX = k.getFloat("_ScrollX");
            _WaveSpeed = k.getFloat("_WaveSpeed");
            _FrequencyX = k.getFloat("_FrequencyX");
            _AmplitudeX = k.getFloat("_AmplitudeX");
        }
    }
}
