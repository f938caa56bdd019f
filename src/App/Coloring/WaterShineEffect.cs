/*
 * Drives a water shine camera shader from a cell size and two colors given channel by channel.
 * updateOnAwake finds the shader by path, and updateCameraShader sends each float to the material
 * separately. serialize and _unSerializeImpl write and read all eight values under their field
 * names, after the base class's share.
 */
using System;
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class WaterShineEffect : BaseCameraEffect
    {
        [Range(0.0f, 1000.0f)]
        public float _CellSize = 8.0f;

		/// <summary>
		/// The ground color is split into three floats instead of a Color, so it is saved as plain
		/// numbers rather than a SerializerHelper string. Its defaults are 0.6, 0.6 and 0.8.
		/// </summary>
		[Range(0.0f, 1.0f)]
		public float _RedGround = 0.6f;
		[Range(0.0f, 1.0f)]
		public float _GreenGround = 0.6f;
		[Range(0.0f, 1.0f)]
		public float _BlueGround = 0.8f;

		[Range(0.0f, 1.0f)]
		public float _RedShine = 0.85f;
		[Range(0.0f, 1.0f)]
		public float _GreenShine = 0.9f;
		[Range(0.0f, 1.0f)]
		public float _BlueShine = 1.0f;
		/// <summary>
		/// Only the shine color has an alpha value; the ground color has three channels.
		/// </summary>
		[Range(0.0f, 1.0f)]
		public float _AlphaShine = 0.1f;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Water/WaterShine");
        }

        public override void updateCameraShader()
        {
            material.SetFloat("_CellSize", _CellSize);
            material.SetFloat("_RedGround", _RedGround);
            material.SetFloat("_GreenGround", _GreenGround);
            material.SetFloat("_BlueGround", _BlueGround);
            material.SetFloat("_RedShine", _RedShine);
            material.SetFloat("_GreenShine", _GreenShine);
            material.SetFloat("_BlueShine", _BlueShine);
            material.SetFloat("_AlphaShine", _AlphaShine);
        }

        public override void serialize(JsonSerializer k)
        {
            base.serialize(k);

            k.add("_CellSize", _CellSize);
            k.add("_RedGround", _RedGround);
            k.add("_GreenGround", _GreenGround);
            k.add("_BlueGround", _BlueGround);
            k.add("_RedShine", _RedShine);
            k.add("_GreenShine", _GreenShine);
            k.add("_BlueShine", _BlueShine);
            k.add("_AlphaShine", _AlphaShine);
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            // Values read back are not clamped to the 0 to 1 Range shown in the inspector.
            _CellSize = k.getFloat("_CellSize");
            _RedGround = k.getFloat("_RedGround");
            _GreenGround = k.getFloat("_GreenGround");
            _BlueGround = k.getFloat("_BlueGround");
            _RedShine = k.getFloat("_RedShine");
            _GreenShine = k.getFloat("_GreenShine");
            _BlueShine = k.getFloat("_BlueShine");
            _AlphaShine = k.getFloat("_AlphaShine");
        }
    }
}
