/*
 * Drives idle animation from an IdleAnimation record in the game data model, looked up by the
 * animator's name and the JSON animationKey. bind remembers the sequence playing at that moment as
 * the base and stores the repeat count on the blackboard. It then starts a chain of callbacks: an
 * end-of-animation hook or a random timer calls setNewSequence. setNewSequence picks the next
 * sequence from a working list, switches to it and installs the next hook. With a pause
 * configured, each idle first returns to the base sequence and waits. Finite records count repeats
 * down, then continue with the record named by NextAnimation.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
    public class ImportedIdleFeature : FeatureBase
    {
        private static readonly Str cancelIdle = Str.create("cancelIdle");
        private static readonly Str currentRepeatsCount = Str.create("currentRepeatsCount");
        private Str myBaseSequence;
        private Str myAnimationKey;

        public ImportedIdleFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
        {
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            myAnimationKey = json.getStr("animationKey");
        }

        public override void bind(Entity entity)
        {
            base.bind(entity);
            MeshAnimator meshAnimator = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            // The sequence playing when the feature binds becomes the base that setBaseSequence
            // returns to.
            myBaseSequence = meshAnimator.getCurrentSequenceName(true);
            IdleAnimation animation = GameContext.GetBootManager().getGameDataModel().getIdleAnimation(meshAnimator.getName(), myAnimationKey);
            if (animation == null) return;
            LinkedList<Str> sequences = animation.getSequenses();
            if (sequences.Count == 0)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("IdleFeature, sequences.Count == 0");
                return;
            }

            int repeatsCount = animation.RepeatsCount;
            // -1 marks an endless record; only finite counts are written to the blackboard here.
            if (repeatsCount != -1)
            {
                entity.get<BlackboardComponent>(BlackboardComponent.index).SetInt(currentRepeatsCount, repeatsCount);
            }

            // With a pause, the first pick waits for a timer; without one, it waits for the
            // current sequence to end.
            if (needWaitBetweenAnimations(meshAnimator, animation, sequences) == false)
            {
                setEndAnimationHook(meshAnimator, animation, sequences);
            }
        }

        public override void unbind(Entity entity)
        {
            base.unbind(entity);
            GameObjectDescriptorComponent godc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            object objectTm = godc.GetObject(cancelIdle);
            if (objectTm != null)
            {
                var timer = (int) objectTm;
                if (timer > 0)
                {
                    GameContext.gameplayProcessor.Cancel(timer);
                }
            }

            godc.RemoveObject(cancelIdle);
            entity.get<BlackboardComponent>(BlackboardComponent.index).RemoveValue(currentRepeatsCount);
            // Clears the end hooks on every sequence of the animator, not only the ones this
            // feature set.
            ItemList<Sequence> allSequences = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().getAllSequences();
            for (int i = 0; i < allSequences.size(); i++)
            {
                allSequences.get(i).endOfAnimationHook = null;
            }
        }

        private void setNewSequence(MeshAnimator meshAnimator, IdleAnimation animation, LinkedList<Str> currentSequences)
        {
            bool endless = animation.RepeatsCount == -1;
            if (currentSequences.Count == 0)
            {
                if (endless)
                {
                    // An emptied working list is taken again from the record; for a finite record
                    // this also uses up one repeat.
                    currentSequences = animation.getSequenses();
                }
                else
                {
                    BlackboardComponent bbc = meshAnimator.getEntity().get<BlackboardComponent>(BlackboardComponent.index);
                    // Example: a stored count of 2 becomes 1 on the first refill and 0 on the
                    // second, which moves on to NextAnimation.
                    int repeatsLeft = bbc.GetInt(currentRepeatsCount, 0) - 1;
                    bbc.SetInt(currentRepeatsCount, repeatsLeft);
                    currentSequences = animation.getSequenses();
                    if (repeatsLeft == 0)
                    {
                        // A null next record ends the chain: nothing switches, and no hook or
                        // timer is set after this.
                        animation = GameContext.GetBootManager().getGameDataModel().getIdleAnimation(meshAnimator.getName(), animation.NextAnimation);
                        if (animation == null)
                        {
                            GameContext.GetLogger(LogLevel.debug)?.Log("IdleFeature, Конец проигрывания анимаций");
                            return;
                        }

                        currentSequences = animation.getSequenses();
                        endless = animation.RepeatsCount == -1;
                        bbc.SetInt(currentRepeatsCount, animation.RepeatsCount);
                        if (currentSequences.Count == 0)
                        {
                            GameContext.GetLogger(LogLevel.debug)
                                ?.Log("IdleFeature, Ошибка, не указанны сиквенсы для анимации " + animation.NextAnimation);
                            return;
                        }
                    }
                }
            }

            LinkedListNode<Str> firstNode;
            Str newSequence = getNewSequence(animation, currentSequences, out firstNode);
            // The chosen node is removed before it is re-added, because LinkedList.AddLast throws
            // for a node that still belongs to a list. Endless records therefore rotate, while
            // finite ones shrink by one per pick.
            currentSequences.RemoveFirst();
            if (endless)
            {
                currentSequences.AddLast(firstNode);
            }

            // No switch is needed when the picked sequence is already playing; this returns
            // without stopping the component or setting a new hook.
            if (ReferenceEquals(meshAnimator.getCurrentSequenceName(true), newSequence))
            {
                return;
            }

            AnimationComponent d = meshAnimator.DeltaTimeUpdaterComponent;
            d.Stop(new ActionHandler(delegate
            {
                meshAnimator.setSequence(newSequence, SequenceSwitchType.Normal);
                d.Play();
                // The hook is installed only after setSequence, so setEndAnimationHook attaches to
                // the new current sequence.
                setEndAnimationHook(meshAnimator, animation, currentSequences);
            }), SequenceSwitchType.Normal);
        }

        private static Str getNewSequence(IdleAnimation animation, LinkedList<Str> currentSequences,
            out LinkedListNode<Str> first)
        {
            first = currentSequences.First;
            Str newSequence = first.Value;
            if (animation.IsRandom)
            {
                // For a random record the list is rotated a random number of steps taken from
                // randomNormal(0, Count), each step moving the head to the tail; the node left at
                // the head is the pick.
                int count = NIMathUtils.randomNormal(0, currentSequences.Count);
                for (int i = 0; i < count; i++)
                {
                    currentSequences.RemoveFirst();
                    currentSequences.AddLast(first);
                    first = currentSequences.First;
                    newSequence = first.Value;
                }
            }

            return newSequence;
        }

        private void setEndAnimationHook(MeshAnimator meshAnimator, IdleAnimation animation,
            LinkedList<Str> currentSequences)
        {
            // When the current sequence has no mainSequence, the hook goes on the animator itself
            // instead of on a Sequence object.
            Sequence sequence = meshAnimator.getCurrentSequence().mainSequence;
            if (sequence == null)
            {
                meshAnimator.setEndAnimationHook(delegate
                {
                    // A positive pause routes through the base sequence before the next pick; zero
                    // or less switches straight on.
                    if (animation.TimeBetweenAnimations > 0)
                    {
                        setBaseSequence(meshAnimator, animation, currentSequences);
                    }
                    else
                    {
                        setNewSequence(meshAnimator, animation, currentSequences);
                    }
                });
                return;
            }

            sequence.endOfAnimationHook = delegate
            {
                if (animation.TimeBetweenAnimations > 0)
                {
                    setBaseSequence(meshAnimator, animation, currentSequences);
                }
                else
                {
                    setNewSequence(meshAnimator, animation, currentSequences);
                }
            };
        }

        private void setBaseSequence(MeshAnimator meshAnimator, IdleAnimation animation,
            LinkedList<Str> currentSequences)
        {
            AnimationComponent d = meshAnimator.DeltaTimeUpdaterComponent;
            d.Stop(new ActionHandler(delegate
            {
                meshAnimator.setSequence(myBaseSequence, SequenceSwitchType.Normal);
                d.Play();
                needWaitBetweenAnimations(meshAnimator, animation, currentSequences);
            }), SequenceSwitchType.Normal);
        }

        private bool needWaitBetweenAnimations(MeshAnimator meshAnimator, IdleAnimation animation,
            LinkedList<Str> currentSequences)
        {
            int delay = animation.TimeBetweenAnimations;
            bool notZero = delay > 0;
            if (delay > 0)
            {
                // The wait is random between delay - 2000, floored at 0, and delay; for example
                // 5000 gives 3000 to 5000, and 1500 gives 0 to 1500.
                int min = delay - 2000;
                if (min < 0)
                {
                    min = 0;
                }

                int delayIndex = GameContext.gameplayProcessor.ScheduleRandom(min, delay,
                    delegate { setNewSequence(meshAnimator, animation, currentSequences); }, "waitNextAnimation");
                // The timer id goes under cancelIdle so unbind can cancel a wait that is still
                // pending.
                meshAnimator.getEntity().get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).SetObject(cancelIdle, delayIndex);
            }

            // true tells bind that a timer now owns the next step, so bind must not also set a
            // hook.
            return notZero;
        }
    }
}
