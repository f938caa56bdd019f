/*
 * Feeds a clouds camera shader and saves its settings as JSON. updateOnAwake looks the shader up
 * by path, and updateCameraShader copies the ten fields onto the inherited material. serialize and
 * _unSerializeImpl write and read the same ten values under keys equal to the field names, each
 * after the base class has done its own part. Colors are stored as strings through
 * SerializerHelper.
 */
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class CloudsEffect : BaseCameraEffect
    {
        /// <summary>
        /// These are plain public floats with no Range, so neither the inspector nor loading bounds
        /// them. _Direction and the switch fields start at 0 unless set.
        /// </summary>
        public float _Amount = 0.9f;
		public float _Cloudiness = 1f;
		public float _Direction;
		public float _Transparancy = 0.25f;
		public float _Switch0;
		public float _Switch1;
		public float _Switch2;
		public float _SwitchColor;
		public Color _Color;
		public float _Speed = 0.001f;

        public override void updateOnAwake()
        {
            // Shader.Find returns null when no shader has this path, and then shader stays null.
            shader = Shader.Find("VellaLio/Clouds/Clouds");
        }

        public override void updateCameraShader()
        {
            material.SetFloat("_Amount", _Amount);
            material.SetFloat("_Cloudiness", _Cloudiness);
            material.SetFloat("_Direction", _Direction);
            material.SetFloat("_Transparancy", _Transparancy);
            material.SetFloat("_Switch0", _Switch0);
            material.SetFloat("_Switch1", _Switch1);
            material.SetFloat("_Switch2", _Switch2);
            material.SetFloat("_SwitchColor", _SwitchColor);
            material.SetColor("_Color", _Color);
            material.SetFloat("_Speed", _Speed);
        }

        public override void serialize(JsonSerializer k)
        {
            // The base writes first, then these keys follow. Each key here must match the one read
            // in _unSerializeImpl, or that value will not survive a save and load.
            base.serialize(k);

            k.add("_Amount", _Amount);
            k.add("_Cloudiness", _Cloudiness);
            k.add("_Direction", _Direction);
            k.add("_Transparancy", _Transparancy);
            k.add("_Switch0", _Switch0);
            k.add("_Switch1", _Switch1);
            k.add("_Switch2", _Switch2);
            k.add("_SwitchColor", _SwitchColor);
            k.add("_Color", ni.serialization.SerializerHelper.stringFromColor(_Color));
            k.add("_Speed", _Speed);
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            _Amount = k.getFloat("_Amount");
            _Cloudiness = k.getFloat("_Cloudiness");
            _Direction = k.getFloat("_Direction");
            _Transparancy = k.getFloat("_Transparancy");
            _Switch0 = k.getFloat("_Switch0");
            _Switch1 = k.getFloat("_Switch1");
            _Switch2 = k.getFloat("_Switch2");
            _SwitchColor = k.getFloat("_SwitchColor");
            _Color = ni.serialization.SerializerHelper.colorFromString(k.getString("_Color"));
            _Speed = k.getFloat("_Speed");
        }
    }
}
