/*
 * Wraps a Unity ParticleSystem as a scene BaseObject. Setup runs through either onObjectCreated or
 * the static construct. Each adds the ParticleSystem, caches its main module and renderer, and
 * wraps the renderer in a RendererHolder. It then points the entity's RendererComponent back at
 * the object and gives it the HSBA material. The texture setters swap material or texture on that
 * holder and finish with updateShader. Serialization writes only the class name and transform
 * data.
 */
using App;
using Components;
using ni.animation;
using ni.camera;
using ni.manuscript;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using System;
using System.Diagnostics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ni.game.based {
    public abstract class ParticlesObjectClass : ParticlesObject {
        /// <summary>
        /// Creates the instance with startObjectCreation and wires it through construct. Unless
        /// autorun is true, the particle system ends up stopped.
        /// </summary>
        public static ParticlesObject build(string objectName, bool autorun = false) {
            ParticlesObject particlesObject = startObjectCreation<ParticlesObject>();

            construct(particlesObject, objectName, autorun);

            return particlesObject;
        }

        /// <summary>
        /// Repeats the wiring of onObjectCreated through the public setters, so an instance made by
        /// startObjectCreation gets the same components and material.
        /// </summary>
        public static void construct(ParticlesObject particlesObject, string objectName, bool autorun = false) {
            particlesObject.name = objectName;
            particlesObject.ParticleSystem = particlesObject.addComponent<ParticleSystem>();
            particlesObject.MainModule = particlesObject.ParticleSystem.main;
            particlesObject.PSRenderer = particlesObject.ParticleSystem.GetComponent<ParticleSystemRenderer>();

            // The renderer holder gets the particle renderer, the transform component and a lambda
            // that always returns true.
            particlesObject.rendererHolder = new RendererHolder(particlesObject.PSRenderer, particlesObject.TransformDataComponent, () => true);
            // Links the entity's renderer slot back to this object, as onObjectCreated does.
            particlesObject.getEntity().getComponent<RendererComponent>(RendererComponent.index).baseObject = particlesObject;

            particlesObject.rendererHolder.allocMaterial("ParticleSystem", ni.utils.material.MaterialUtils.shaderHSBA);

            if (!autorun) {
                // Stopping here keeps the system idle until play() is called.
                particlesObject.stop();
            }
        }
    }

    public class ParticlesObject : BaseObject {
        private ParticleSystem myParticleSystem;
        /// <summary>
        /// ParticleSystem.MainModule is a struct that forwards to its particle system, so writes
        /// through this cached copy (as in loop) still change the live system.
        /// </summary>
        private ParticleSystem.MainModule myMainModule;
        private ParticleSystemRenderer myRenderer;

        public ParticleSystem.MainModule MainModule {
            get => myMainModule;
            set => myMainModule = value;
        }

        public ParticleSystemRenderer PSRenderer {
            get => myRenderer;
            set => myRenderer = value;
        }

        public override void onObjectCreated() {
            myParticleSystem = addComponent<ParticleSystem>();
            myMainModule = myParticleSystem.main;
            myRenderer = myParticleSystem.GetComponent<ParticleSystemRenderer>();

            rendererHolder = new RendererHolder(myRenderer, TransformDataComponent, () => true);
            getEntity().getComponent<RendererComponent>(RendererComponent.index).baseObject = this;

            rendererHolder.allocMaterial("ParticleSystem", ni.utils.material.MaterialUtils.shaderHSBA);
        }

        public void setShader(Shader shader) {
            rendererHolder.allocMaterial("particles", shader);
        }

        /// <summary>
        /// Loads the texture by resource name and sets it on the renderer holder, then refreshes
        /// the shader. The material already allocated is kept.
        /// </summary>
        public void setTexture(Str textureName, int srcMode = 5, int dstMode = 10) {
            var texture = GameContext.resourceManager.Load<Texture>(textureName);
            rendererHolder.setTexture(texture.Asset());

            updateShader();
        }

        /// <summary>
        /// Switches to the UV particle shader, then takes the atlas texture and one frame's UV
        /// rectangle from the animation JSON registered under maName.
        /// </summary>
        public void setTextureFromMA(Str maName, Str sequence, int frameIndex, int srcMode = 5, int dstMode = 10) {
            rendererHolder.allocMaterial("particles", ni.utils.material.MaterialUtils.shaderUVParticles);

            JsonSerializer serializer = AnimatorRegistry.getJson(maName);

            if (serializer != null) {
                Str atlasPath = serializer.getStr("atlas");
                var _texture = GameContext.resourceManager.Load<Texture>(atlasPath);
                rendererHolder.setTexture(_texture.Asset());

                var frame = AnimatorRegistry.readFrame(AnimatorRegistry.getSequenceSerializer(serializer, sequence).getJsonSerializerArray("frames"), frameIndex);
                // setUVs takes min x, min y, max x, max y. For example, myUV (0.25, 0.5) with
                // myUVSize (0.25, 0.25) gives 0.25, 0.5, 0.5, 0.75.
                rendererHolder.setUVs(frame.myUV.x, frame.myUV.y, frame.myUV.x + frame.myUVSize.x, frame.myUV.y + frame.myUVSize.y);
            } else
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "Cannot find serializer for " + maName);

            // The blend modes and updateShader run in both branches, including when the serializer
            // was not found.
            SrcMode = srcMode;
            DstMode = dstMode;

            updateShader();
        }

        public bool isStopActionDestroy() {
            // Reads stopAction from a fresh main module of the system, not from the cached copy.
            return ParticleSystem.main.stopAction == ParticleSystemStopAction.Destroy;
        }

        public void play() {
            myParticleSystem.Play();
        }

        public void stop() {
            myParticleSystem.Stop();
        }

        public ParticleSystem ParticleSystem {
            get => myParticleSystem;
            set => myParticleSystem = value;
        }

        public bool loop {
            get => myMainModule.loop;
            set => myMainModule.loop = value;
        }

        public override void serialize(JsonSerializer serializer) {
            // Only the class name and transform data are written, so particle settings, textures
            // and blend modes are not part of the saved state.
            serializer.add("class", GetType().ToString());

            serializeTransformData(serializer);
        }

        public override void unSerialize(JsonSerializer serializer) {
            unSerializeTransformData(serializer);

            name = serializer.getString("name", "");

            // A stored name of "BaseObject" is replaced by the class name; an absent name becomes
            // the empty string.
            if (name == "BaseObject") {
                name = "ParticlesObject";
            }
        }

        /// <summary>
        /// Returns a fixed unit box at the origin, whatever the particles actually cover.
        /// </summary>
        public override Bounds calculateMaxAABB() {
            return new Bounds(Vector3.zero, Vector3.one);
        }
    }
}
