/*
 * Feeds a sun rays camera shader with an _X value, two ray colors and two speeds, and saves them
 * as JSON. updateOnAwake finds the shader by path, and updateCameraShader sets all five on the
 * material. serialize and _unSerializeImpl store the same keys, using SerializerHelper to turn
 * each color into a string and back.
 */
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class SunRaysEffect : BaseCameraEffect
    {
        public float _X = 0;
        public float _Speed1 = 1.5f;
        public float _Speed2 = 1.1f;
        /// <summary>
        /// The ray colors have no initializer, so they start as the default Color with all four
        /// channels at 0 until set in the inspector or loaded.
        /// </summary>
        public Color _RayColor1;
        public Color _RayColor2;

        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Sun/SunRays");
        }

        public override void updateCameraShader()
        {
            material.SetFloat("_X", _X);
            material.SetColor("_RayColor1", _RayColor1);
            material.SetColor("_RayColor2", _RayColor2);
            material.SetFloat("_Speed1", _Speed1);
            material.SetFloat("_Speed2", _Speed2);
        }

        public override void serialize(JsonSerializer k)
        {
            base.serialize(k);

            k.add("_X", _X);
            k.add("_RayColor1", ni.serialization.SerializerHelper.stringFromColor(_RayColor1));
            k.add("_RayColor2", ni.serialization.SerializerHelper.stringFromColor(_RayColor2));
            k.add("_Speed1", _Speed1);
            k.add("_Speed2", _Speed2);
        }

        protected override void _unSerializeImpl(JsonSerializer k)
        {
            base._unSerializeImpl(k);

            _X = k.getFloat("_X");
            _RayColor1 = ni.serialization.SerializerHelper.colorFromString(k.getString("_RayColor1"));
            _RayColor2 = ni.serialization.SerializerHelper.colorFromString(k.getString("_RayColor2"));
            _Speed1 = k.getFloat("_Speed1");
            _Speed2 = k.getFloat("_Speed2");
        }
    }
}
