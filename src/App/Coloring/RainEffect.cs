/*
 * Selects a rain camera shader by path and sets no material properties, so the shader uses the
 * material's existing values.
 */
using ni.camera.effects;
using ni.serialization;
using ni.utils.material;
using UnityEngine;

namespace App.Coloring
{
    [ExecuteInEditMode]
    public class RainEffect : BaseCameraEffect
    {
        public override void updateOnAwake()
        {
            shader = Shader.Find("VellaLio/Other/RainShader");
        }

        public override void updateCameraShader()
        {

        }
    }
}
