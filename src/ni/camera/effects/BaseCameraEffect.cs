/*
 * Base class for full-screen camera effects. The material is built lazily from the shader field,
 * OnRenderImage blits the source through it by default, and it is destroyed with the object. Awake
 * calls updateOnAwake and object creation calls updateCameraShader; both are empty hooks for
 * subclasses.
 */
using ni.game.based;
using UnityEngine;

namespace ni.camera.effects
{
using static BaseObject;

[ExecuteInEditMode]
public class BaseCameraEffect : BaseObject
{
    public Shader shader;
    private Material _material;

    protected Material material {
        get {
            if (!_material) {
                _material = new Material(shader);
            }
            return _material;
        }
    }

    public override void onObjectCreated() {
        base.onObjectCreated();
        updateCameraShader();
    }

    protected override void onDestroyEvent() {
        base.onDestroyEvent();
        staticDestroy(material);
    }

    public virtual void updateOnAwake() { }
    
    public virtual void updateCameraShader() {}

    void Awake() { updateOnAwake(); }

    public virtual void OnRenderImage(RenderTexture src, RenderTexture dst) {
        Graphics.Blit(src, dst, material);
    }
}
}
