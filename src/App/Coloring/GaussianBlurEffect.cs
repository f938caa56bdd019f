/*
 * Configures a Gaussian blur camera shader from five floats and saves them. updateOnAwake picks
 * the shader by path, and updateCameraShader copies the radius, resolution, both step sizes and
 * brightness onto the inherited material. serialize and _unSerializeImpl save and restore the same
 * five under their field names, after the base class's data.
 */
using System;
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class GaussianBlurEffect : BaseCameraEffect
    {
        [Range(0.0f, 30.0f)]
        public float _Radius = 15.0f;
        /// <summary>
        /// Unlike the fields around it, _Resolution has no Range attribute, so the inspector shows
        /// a plain number field with no slider.
        /// </summary>
        public float _Resolution = 800.0f;
        [Range(0.0f, 100f)]
        public float _HorizontalStep = 0.5f;
        [Range(0.0f, 100f)]
        public float _VerticalStep = 0.5f;
        [Range(0.0f, 2.0f)]
        public float _Brightness = 1.0f;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Blur/GaussianBlur");
        }

        public override void updateCameraShader()
        {
            material.SetFloat("_Radius", _Radius);
            material.SetFloat("_Resolution", _Resolution);
            material.SetFloat("_HorizontalStep", _HorizontalStep);
            material.SetFloat("_VerticalStep", _VerticalStep);
            material.SetFloat("_Brightness", _Brightness);
        }

        public override void serialize(JsonSerializer k)
        {
            base.serialize(k);

            k.add("_Radius", _Radius);
            k.add("_Resolution", _Resolution);
            k.add("_HorizontalStep", _HorizontalStep);
            k.add("_VerticalStep", _VerticalStep);
            k.add("_Brightness", _Brightness);
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            // Loaded values are assigned as they are. Range limits the inspector only, so a saved
            // radius above 30 stays above 30.
            _Radius = k.getFloat("_Radius");
            _Resolution = k.getFloat("_Resolution");
            _HorizontalStep = k.getFloat("_HorizontalStep");
            _VerticalStep = k.getFloat("_VerticalStep");
            _Brightness = k.getFloat("_Brightness");
        }
    }
}
