/*
 * Plays a particle trail that flies from an entity's position along an arc toward the top-right
 * corner of the camera. Particle objects come from a static pool shared by all instances and go
 * back to it when their tween completes. Two static listeners are registered lazily on the first
 * process call. On level unload they destroy the outstanding tweens and pool the active particles.
 * On gameplay pause they toggle the particles. The action reports completion at once, without
 * waiting for the flight.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Core;
using Components;
using Events;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.tween;
using ni.ui;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using Entity = Core.Entity;

namespace rescueteam.logic.actions
{
    public class CreateFaithInGodsEffectAction : ActionBase
    {
        /// <summary>
        /// Idle particle objects. The pool is unbounded and grows only when it is empty at request
        /// time.
        /// </summary>
        private static readonly Stack<ParticlesObject> myParticlesObjectPool = new Stack<ParticlesObject>();
        /// <summary>
        /// Particles currently in flight. The unload and pause listeners iterate over this list.
        /// </summary>
        private static readonly List<ParticlesObject> myActiveParticlesObjects = new List<ParticlesObject>();
        /// <summary>
        /// Running tweens are tracked here so that a level unload can remove them from the tween
        /// engine.
        /// </summary>
        private static readonly List<ITween> myParticlesTweens = new List<ITween>();
        
        private static IListenerHolder levelUnloadListener;
        private static IListenerHolder pauseGameplayListener;

        public override ActionBase createInstance()
        {
            return new CreateFaithInGodsEffectAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            // The listener fields are static, so each listener is registered only once for the
            // lifetime of the process, whichever instance runs first.
            if (levelUnloadListener == null)
            {
                levelUnloadListener = GameContext.eventRouter.registerListener<LevelUnLoadedEvent>((evt) =>
                {
                    for (int i = 0; i < myParticlesTweens.Count; i++)
                    {
                        ITween tween = myParticlesTweens[i];
                        TweenEngine.removeTween(tween);
                        tween.destroy();
                    }
                    
                    // Both lists are cleared only after their loops finish. The loops index into
                    // the lists, and neither pushToPool nor destroy edits them.
                    myParticlesTweens.Clear();

                    for (int i = 0; i < myActiveParticlesObjects.Count; i++)
                    {
                        ParticlesObject particlesObject = myActiveParticlesObjects[i];
                        particlesObject.stop();
                        pushToPool(particlesObject);
                    }
                    
                    myActiveParticlesObjects.Clear();
                });
            }
            if (pauseGameplayListener == null)
            {
                pauseGameplayListener = GameContext.eventRouter.registerListener<GameplayPauseEvent>((evt) =>
                {
                    for (int i = 0; i < myActiveParticlesObjects.Count; i++)
                    {
                        // The current paused state is read from TimeManager rather than from the
                        // event. Each particle is active exactly when gameplay is not paused.
                        myActiveParticlesObjects[i].setActive(!TimeManager.IsPaused);
                    }
                });
            }
            
            ParticlesObject particlesObject = getFromPool();
            UnityEngine.Vector3 position =EntityUtils.getPosition(entity);
            // Start and target share z = 110, so the arc stays in one depth plane.
            particlesObject.transform.localPosition = new UnityEngine.Vector3(position.x, position.y, 110);
            ITween particlesTween = ni.tween.TweenEffects.arcMotionEffect(
                    particlesObject.transform, new UnityEngine.Vector3(CameraUtils.getMaxX() - 1, CameraUtils.getMaxY() - 0.9f, 110));
            // The delegate captures this particle and tween. On arrival it stops the particle,
            // moves it from the active list back to the pool, and drops the tween from tracking.
            particlesTween.setTweenCompletedDelegate(() =>
            {
                particlesObject.stop();
                myActiveParticlesObjects.Remove(particlesObject);
                pushToPool(particlesObject);
                myParticlesTweens.Remove(particlesTween);
            });
            myParticlesTweens.Add(particlesTween);
            myActiveParticlesObjects.Add(particlesObject);
            TweenEngine.addTween(particlesTween);
            particlesObject.play();
            // Completion is signalled immediately, so the action chain continues while the
            // particle is still flying.
            complete();
            return true;
        }

        /// <summary>
        /// Reuses a pooled object when one is available and builds a new one otherwise.
        /// </summary>
        public ParticlesObject getFromPool()
        {
            if (myParticlesObjectPool.Count == 0)
            {
                return createParticlesObject();
            }

            return myParticlesObjectPool.Pop();
        }

        public static void pushToPool (ParticlesObject particlesObject)
        {
            myParticlesObjectPool.Push(particlesObject);
        }

        /// <summary>
        /// Builds a particle object textured with the "work0" frame of the shop resource. Emission
        /// is set by distance travelled (30 per unit), so the trail appears only while the object
        /// moves. The effect runs at 0.15 simulation speed, and rotation over lifetime is 1000
        /// degrees converted to radians. The new object is parked with the window manager before it
        /// is returned.
        /// </summary>
        public ParticlesObject createParticlesObject()
        {
            ParticlesObject particlesObject = ParticlesObjectClass.build("particle", false);
            particlesObject.transform.localScale = new UnityEngine.Vector3(0.8f, 0.8f, 1);
            particlesObject.setTextureFromMA(SystemStrings.str_shopResource, Str.create("work0"), 0);
            
            var main = particlesObject.ParticleSystem.main;
            main.duration = 1;
            main.loop = true;
            main.startLifetime = 0.1f;
            main.startSpeed = -1f;
            main.startSize = 0.2f;
            main.gravityModifier = 8;
	        main.simulationSpace = UnityEngine.ParticleSystemSimulationSpace.Local;
            main.simulationSpeed = 0.15f;
            main.useUnscaledTime = false;
            main.scalingMode = UnityEngine.ParticleSystemScalingMode.Hierarchy;
            main.maxParticles = 300;
            
            var emission = particlesObject.ParticleSystem.emission;
            emission.enabled = true;
            emission.rateOverDistance = 30;

            var shape = particlesObject.ParticleSystem.shape;
            shape.enabled = true;
            shape.shapeType = UnityEngine.ParticleSystemShapeType.Box;
            shape.scale = new UnityEngine.Vector3(2.02f, 0.9f, 1);
            shape.randomDirectionAmount = 1;
            

            var inheritVelocity = particlesObject.ParticleSystem.inheritVelocity;
            inheritVelocity.enabled = true;
            inheritVelocity.mode = UnityEngine.ParticleSystemInheritVelocityMode.Initial;
            inheritVelocity.curveMultiplier = 1.3f;

            var sizeOverLifetime = particlesObject.ParticleSystem.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            sizeOverLifetime.size  = new UnityEngine.ParticleSystem.MinMaxCurve(0, 3);
            
            var rotationOverLifetime = particlesObject.ParticleSystem.rotationOverLifetime;
            rotationOverLifetime.enabled = true;
            rotationOverLifetime.separateAxes = true;
            rotationOverLifetime.zMultiplier = 1;
            rotationOverLifetime.z = UnityEngine.Mathf.Deg2Rad * 1000;

            WindowManager.park(particlesObject);
            return particlesObject;
        }
    }
}
