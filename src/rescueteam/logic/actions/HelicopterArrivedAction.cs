/*
 * Lands an arriving helicopter and then winds its engine down. The landing receives the
 * helicopter's current speed, along with a callback that runs stopEngine. stopEngine schedules a
 * job that switches to run0 and tweens the animation FPS down to 0. When that tween ends, the
 * entity's descriptor is unbound. The action completes immediately.
 */
using App;
using App.Processing;
using ni.animation;
using ni.animation.mesh;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.tween;
using ni.tween.ease;
using ni.utils;
using Core;
using Components;
using ni.utils.math;
using Entity = Core.Entity;

namespace rescueteam.logic.actions
{
    public class HelicopterArrivedAction : ActionBase
    {
        /// <summary>
        /// Duration given to the tween that lowers the rotor FPS to zero.
        /// </summary>
        private static float myHelicopterStopEngineTime = 1.4f;

        public override ActionBase createInstance()
        {
            return new HelicopterArrivedAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            if (checkAllConditions(entity))
            {
                SpeedComponent speed = entity.GetComponent<SpeedComponent>(SpeedComponent.index);
                
                RescueTeamLevel.helicopterLanding(
                    entity, speed.GetSpeed(), entity, SystemStrings.str_owner, 0.0f
                    , () =>
                    {
                        stopEngine(entity);
                    });
            }
            complete();
            return true;
        }

        /// <summary>
        /// The animator is fetched now, but the sequence change and the tween run inside a job
        /// scheduled with zero delay. The tween goes from the current FPS to 0, and each value is
        /// converted to int before it is applied. Binding a null descriptor at the end detaches the
        /// helicopter's descriptor.
        /// </summary>
        private static void stopEngine(Entity entity)
        {
            MeshAnimator meshAnimator = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            GameContext.jobProcessor.Schedule(0L, () =>
            {
                meshAnimator.setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
                ITween tween = new Tween(myHelicopterStopEngineTime, meshAnimator.getCurrentSequenceFPS(), 0f, EaseLinear.easeNone,
                    (float value) =>
                    {
                        meshAnimator.setCurrentSequenceFPS(TypeConvert.asInt(value));
                    }, true);
                tween.setTweenCompletedDelegate(() =>
                {
                    GameContext.gameObjectDescriptorManager.bindEntity(entity, null);
                });
                TweenEngine.addTween(tween);
            }, "SetHelicopterAnimationJob", false, 0, null);
        }
    }
}
