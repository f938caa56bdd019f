/*
 * Drives a cartoon water camera shader. updateOnAwake finds the shader by its path, and
 * updateCameraShader copies the eight inspector fields onto the inherited material under matching
 * property names. This class has no serialize or _unSerializeImpl override, so it does not write
 * these fields to JSON or read them back.
 */
using System;
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class CartoonWaterEffect : BaseCameraEffect
    {
        /// <summary>
        /// Range only limits the inspector slider. Code can still assign values outside 0 to 1000,
        /// and they reach the shader unchanged.
        /// </summary>
        [Range(0.0f, 1000.0f)]
        public float _WaveSpeed = 0.85f;
        [Range(0.0f, 1000.0f)]
        public float _Scale = 256.0f;
        [Range(0.0f, 1000.0f)]
        public float _Fallof = 64.0f;
        [Range(0.0f, 1000.0f)]
        public float _Spread = 10.0f;
        [Range(0.0f, 1000.0f)]
        public float _TTT = 512.0f;

        public Color _GroundColor;
        public Color _ShineColor;

        [Range(0.0f, 1.0f)]
        public float _FinalAlpha = 0.2f;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Water/CartoonWater");
        }

        public override void updateCameraShader()
        {
            material.SetFloat("_WaveSpeed", _WaveSpeed);
            material.SetFloat("_Scale", _Scale);
            material.SetFloat("_Fallof", _Fallof);
            material.SetFloat("_Spread", _Spread);
            material.SetFloat("_TTT", _TTT);
            material.SetColor("_GroundColor", _GroundColor);
            material.SetColor("_ShineColor", _ShineColor);
            material.SetFloat("_FinalAlpha", _FinalAlpha);
        }
    }
}
