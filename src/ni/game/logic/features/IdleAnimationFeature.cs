/*
 * Plays extra idle animations on a parked entity at random intervals, then returns it to a base
 * sequence. Settings come from JSON, one Animation record per entry. bind marks the entity parked
 * and starts a self-rescheduling random timer per record through the gameplay processor. Each tick
 * switches to the idle sequence only if the base sequence is playing and the entity is still
 * parked. The idle then ends either after a fixed time or after a count of end-of-animation hook
 * calls. Timer ids are kept on the descriptor component so unbind can cancel them and clear the
 * hooks.
 */
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
    /// <summary>
    /// One idle entry from JSON; idleCurrentCount is runtime state advanced by the end-of-animation
    /// hook, and it lives on this record rather than on the entity.
    /// </summary>
    public class Animation
    {
        public Str name;
        public int idleTime;
        public int idleCount;
        public int idleCurrentCount;
        public Str animId;
        public int rMin;
        public int rMax;

        public Animation()
        {
        }

        public Animation(Str name, int idleCount)
        {
            this.name = name;
            this.idleCount = idleCount;
        }
    }

    /// <summary>
    /// запускает анимацию через рандомный интервал
    /// </summary>
    public class IdleAnimationFeature : FeatureBase
    {
        private static readonly Str cancelIdle = Str.create("cancelIdle");
        private Str myBaseAnimation;
        private readonly ItemList<Animation> myAnimations = new ItemList<Animation>(8);
        /// <summary>
        /// Switch type used when going back to base; it is Force only when JSON sets skipBaseIn,
        /// and the enum's default value otherwise.
        /// </summary>
        private SequenceSwitchType mySkipBaseIn;

        public IdleAnimationFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
        {
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            myBaseAnimation = json.getStr("base");
            if (json.getBool("skipBaseIn", false))
            {
                mySkipBaseIn = SequenceSwitchType.Force;
            }

            JsonSerializer.Array animationsSerializer = json.getJsonSerializerArray("animations");
            if (animationsSerializer != null)
            {
                for (int i = 0; i < animationsSerializer.size(); i++)
                {
                    JsonSerializer serializer = animationsSerializer.getItem(i);
                    var animation = new Animation();
                    // animId is "idleAnim." plus the entry's position, used both as the timer name
                    // and as the descriptor key for that entry's timer id.
                    animation.animId = Str.create("idleAnim." + i.ToString());
                    animation.name = serializer.getStr("name");
                    animation.idleTime = serializer.getInt("idleTime", 0);
                    animation.idleCount = serializer.getInt("idleCount", 0);
                    animation.rMin = serializer.getInt("randMin", 0);
                    animation.rMax = serializer.getInt("randMax", 0);
                    myAnimations.add(animation);
                }
            }
        }

        private void queue(Entity entity, MeshAnimatorComponent mac, Animation animation, BlackboardComponent bbc)
        {
            var godc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            // Waits a random time between rMin and rMax before the tick. The tick requeues itself
            // at its end, so the cycle runs until unbind cancels it. The exception is a missing
            // idle sequence, whose early return skips the requeue.
            int r = GameContext.gameplayProcessor.ScheduleRandom(animation.rMin, animation.rMax, delegate
            {
                // Idle only starts from the base sequence while the worker_parked flag is on the
                // blackboard; otherwise the tick does nothing but requeue.
                if (ReferenceEquals(mac.GetMeshAnimator().getCurrentSequenceName(false), myBaseAnimation)
                    && entity.get<BlackboardComponent>(BlackboardComponent.index).HasValue(SystemStrings.str_worker_parked))
                {
                    var d = entity.get<AnimationComponent>(AnimationComponent.index);
                    // The sequence switch happens inside the Stop callback, once the animation
                    // component has stopped, and playback resumes right after.
                    d.Stop(new ActionHandler(delegate
                    {
                        mac.GetMeshAnimator().setSequence(animation.name, SequenceSwitchType.Normal);
                        d.Play();
                    }), SequenceSwitchType.Normal);
                    if (animation.idleTime > 0)
                    {
                        var delayId = GameContext.gameplayProcessor.Schedule(animation.idleTime, delegate
                        {
                            // Returns to base only if the idle sequence is still current, so a
                            // sequence changed meanwhile by other code is left alone.
                            if (ReferenceEquals(mac.GetMeshAnimator().getCurrentSequenceName(false), animation.name))
                            {
                                d.Stop(new ActionHandler(delegate
                                {
                                    mac.GetMeshAnimator().setSequence(myBaseAnimation, mySkipBaseIn);
                                    d.Play();
                                }), SequenceSwitchType.Normal);
                            }
                        }, "cancelIdleAnimation");
                        // Kept under the cancelIdle key on the descriptor so unbind can cancel a
                        // pending return to base.
                        godc.SetObject(cancelIdle, delayId);
                    }
                    else
                    {
                        Sequence targetSequence = mac.GetMeshAnimator().getSequence(animation.name);
                        if (targetSequence == null)
                        {
                            GameContext.GetLogger(LogLevel.error)
                                ?.Log("red", "Ошибка! У объекта: " + mac.GetMeshAnimator().getName() + " не существует сиквенса-анимации:" + animation.name);
                            return;
                        }

                        targetSequence.endOfAnimationHook = new ActionHandler(delegate
                        {
                            animation.idleCurrentCount++;
                            // The hook counts every end of the idle sequence and switches back
                            // after idleCount * 2 calls. With idleCount 3 that is the sixth call,
                            // after which the counter resets and the hook is removed inside the
                            // Stop callback.
                            if (animation.idleCurrentCount >= animation.idleCount * 2)
                            {
                                animation.idleCurrentCount = 0;
                                d.Stop(new ActionHandler(delegate
                                {
                                    targetSequence.endOfAnimationHook = null;
                                    mac.GetMeshAnimator().setSequence(myBaseAnimation, mySkipBaseIn);
                                    d.Play();
                                }), SequenceSwitchType.Normal);
                            }
                        });
                    }
                }

                queue(entity, mac, animation, bbc);
            }, animation.animId.String);
            // Any id held in the blackboard under the same animId is cancelled before the new
            // timer id is recorded on the descriptor.
            int id = bbc.GetInt(animation.animId, 0);
            if (id > 0)
            {
                GameContext.gameplayProcessor.Cancel(id);
            }

            godc.SetObject(animation.animId, r);
        }

        public override void bind(Entity entity)
        {
            base.bind(entity);

            // The entity is marked parked before any timer starts, since every tick checks this
            // flag.
            entity.get<BlackboardComponent>(BlackboardComponent.index).SetBool(SystemStrings.str_worker_parked, true);
            MeshAnimatorComponent mcc = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            BlackboardComponent bbc = entity.get<BlackboardComponent>(BlackboardComponent.index);
            for (int i = 0; i < myAnimations.size(); i++)
            {
                Animation animation = myAnimations.get(i);
                queue(entity, mcc, animation, bbc);
            }
        }

        public override void unbind(Entity entity)
        {
            var godc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            var component = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            for (int i = 0; i < myAnimations.size(); i++)
            {
                var animation = myAnimations.get(i);
                int id = (int) godc.GetObject(animation.animId);
                if (id > 0)
                {
                    GameContext.gameplayProcessor.Cancel(id);
                    godc.RemoveObject(animation.animId);
                }

                Sequence sequence = component.GetMeshAnimator().getSequence(animation.name);
                if (sequence != null)
                {
                    // Clearing the hook stops a counting idle from switching back to base after
                    // unbind.
                    sequence.endOfAnimationHook = null;
                }
            }

            object cancelTimer = godc.GetObject(cancelIdle);
            var timerId = cancelTimer != null ? (int) cancelTimer : 0;
            if (timerId > 0)
            {
                GameContext.gameplayProcessor.Cancel(timerId);
                godc.RemoveObject(cancelIdle);
            }

            // base.unbind runs last, after the timers and hooks tied to this feature are gone.
            base.unbind(entity);
        }
    }
}
