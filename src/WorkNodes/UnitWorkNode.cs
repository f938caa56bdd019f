/*
 * Drives one worker's part of a work order from working to completion, as a state machine on the
 * unit work component's working process. In None, the target's progress is advanced on each tick
 * using the total work time. When that progress reports done, the state becomes Stopping, any
 * during-action sound is stopped and the animation is asked to stop. Stopping returns Running
 * until the stop callback, or a changed sequence, sets Stopped. In Stopped, only the worker
 * flagged with str_Brigadir finishes the target: it releases interaction dots, runs the completion
 * feature, restores animation speed and fires the finish event.
 */
using System;
using ni.ai.b3;
using UnityEngine;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.utils;
using ni.utils.str;
using App;
using Collections;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes
{
    public class UnitWorkNode : Node
    {
        /// <summary>
        /// Blackboard key on the worker. A true value marks the single crew member that finishes
        /// the shared target, so completion runs once per order.
        /// </summary>
        public static readonly Str str_Brigadir = Str.create("товарищ майор");

        /// <summary>
        /// Buffer reused by ReleaseInteractionDots. It is cleared before each role's collection so
        /// that dots collected for a previous role are not unmarked again.
        /// </summary>
        private readonly ItemList<Dot> myDotsResult = new ItemList<Dot>(8);

        public UnitWorkNode() : base(nameof(UnitWorkNode))
        {
        }

        /// <summary>
        /// For every actor role of the feature, collects the target's dots that match that role's
        /// interaction dot and unmarks each one as busy. The interaction dot is always taken from
        /// actor data index 0.
        /// </summary>
        private void ReleaseInteractionDots(ActorWorkFeature feature, Entity target) 
        {
            for (var index = 0; index < feature.getActorRoles().Count; ++index)
            {
                myDotsResult.clear();
                DotsComponent scanner = target.getComponent<DotsComponent>(DotsComponent.index);
                scanner.CollectDotsByData(feature.getActorData(feature.getActorRoles()[index], 0).myInteractionDot, myDotsResult);
                for (var index1 = 0; index1 < myDotsResult.GetCount(); index1++)
                {
                    scanner.UnmarkBusy(myDotsResult.get(index1).myId);
                }
            }
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult previousResult = NodeResult.Running) 
        {
            // The worker's own blackboard component, which can differ from the blackboard passed
            // in. The work sequence and the str_Brigadir flag are read from it.
            var bb = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            UnitWorkComponent uwc = entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            WorkOrder currentWork = uwc.GetWorkOrder();
            // With no order, or with a dead target, there is nothing to work on, so the node
            // succeeds. A dead target is also logged as an error.
            if (currentWork == null)
            {
                return NodeResult.Success;
            }

            Entity targetEntity = currentWork.TargetEntity;
            if (!targetEntity.isAlive())
            {
                Debug.LogError((object)"itemWorkOn not alive");
                return NodeResult.Success;
            }

            ActorWorkFeature actorWorkFeature = currentWork.ActorWorkFeature;
            var vc = targetEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            ni.animation.mesh.MeshAnimator meshAnimator = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            GameObjectDescriptorComponent workerDescriptor = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            GameObjectDescriptorComponent targetDescriptor = targetEntity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

            if (uwc.myWorkingProcess == ni.ee.components.WorkingProcess.Stopping)
            {
                // The descriptor flag set by BeginStopping limits the stop request to one per
                // worker, even though this branch runs on every tick.
                if (workerDescriptor.GetObject(Str.create("WorkingProcess.Stopping")) == null)
                {
                    BeginStopping(entity, uwc, workerDescriptor);
                }

                Str currentSequenceOnWorkstr = bb.GetStr(SystemStrings.str_actorSequenceOnWork);
                // The Str instances are compared by reference. If the animator has already moved
                // to another sequence, the stop callback is not waited for: fps is restored, the
                // target's speed multiplier and calculated work time are removed, and the state
                // goes straight to Stopped.
                if ((object) meshAnimator.getCurrentSequenceName(true) != (object) currentSequenceOnWorkstr)
                {
                    GameContext.GetLogger()?.Log(
                        "worker" + meshAnimator.getName() + " was working in sequence " + meshAnimator.getCurrentSequenceName(true) + " expected sequence: " + currentSequenceOnWorkstr);

                    RestorePreWorkFps(entity);
                    vc.RemoveValue(SystemStrings.str_workTimeSpeedMultiplier);
                    vc.RemoveValue(SystemStrings.str_calculatedWorkTime);
                    uwc.myWorkingProcess = ni.ee.components.WorkingProcess.Stopped;
                }

                // Returns Running even when Stopped was just set. The Stopped branch runs on the
                // next tick.
                return NodeResult.Running;
            }

            if (uwc.myWorkingProcess == ni.ee.components.WorkingProcess.Stopped)
            {
                // Crew members without the flag end here with no cleanup; the flagged worker does
                // all the target-side work below.
                if (!bb.GetBool(str_Brigadir)) return NodeResult.Success;

                vc.RemoveValue(SystemStrings.str_acceptedForWork);
                targetDescriptor.StopWorkProgress();

                // The counter name is the target's binding key followed by the work-completed
                // postfix. It is incremented by 1 for each finished order.
                Str str1 = Str.create(targetDescriptor.GetGameObjectDescriptor().getBindingKey().String + SystemStrings.str_WorkCompletedPostfix.String);
                GameContext.logicManager.getVariable(str1, 0.0f).inc(1);

                FeatureBase workCompletedFeature = actorWorkFeature.getWorkCompletedFeature();
                ReleaseInteractionDots(actorWorkFeature, targetEntity);

                
                // Clears the under-construction flag that WorkerArrivedToWork set when the first
                // crew member arrived.
                EntityUtils.setUnderConstruction(targetEntity, false);

                if (workCompletedFeature != null)
                {
                    workCompletedFeature.doActions(targetEntity);
                }

                // Stores the feature's binding key on the worker's blackboard under the
                // work-feature key, which DropPackage later reads and removes.
                bb.SetBindKeyChain(SystemStrings.str_actorWorkFeatureKey, actorWorkFeature.BindingKey);
                GameContext.GetLogger(LogLevel.debug)?.Log("red",
                    "FinishWorkOnItem: " + EntityUtils.getEntityNameForLog(targetEntity, true) + ", currentTime: " + TimeManager.RealtimeSinceStartup,
                    Array.Empty<object>());

                vc.RemoveValue(SystemStrings.str_workTimeSpeedMultiplier);
                vc.RemoveValue(SystemStrings.str_calculatedWorkTime);
                // RestorePreWorkFps removes its key when it applies it, so this call does nothing
                // if the stop callback or the Stopping branch already restored fps.
                RestorePreWorkFps(entity);

                GameContext.eventRouter.fireEvent<FinishWorkOnItemEvent>(new FinishWorkOnItemEvent(entity, targetEntity));

                // When the feature creates references, the target and the worker record each other
                // as worker and workplace.
                if (actorWorkFeature.isCreateReferencesWithActors())
                {
                    targetDescriptor.SetWorkerEntity(entity);
                    workerDescriptor.SetWorkplaceEntity(targetEntity);
                }


                return NodeResult.Success;
            }
            
            // Total time is recomputed on every tick and passed, with the str_Brigadir flag, to
            // the target's progress update. While that update returns false the worker keeps
            // working.
            var workTotalTime = EntityUtils.getWorkTotalTimeWithFpsChanges(entity, targetEntity, actorWorkFeature);
            if (!targetDescriptor.updateWorkProgressPercentage(workTotalTime, bb.GetBool(str_Brigadir)))
            {
                return NodeResult.Running;
            }

            // Set before BeginStopping, whose callback sets Stopped. Setting it afterwards would
            // overwrite a Stopped written by a callback that fires during Stop.
            uwc.myWorkingProcess = ni.ee.components.WorkingProcess.Stopping;

            // Only sounds started as during-action sounds are stopped here, using the label
            // WorkerArrivedToWork gave them.
            if (actorWorkFeature.mySoundDuringAction)
            {
                ni.game.logic.actions.PlaySoundAction.stopAudioSource(entity, actorWorkFeature.mySoundLabel);
            }

            BeginStopping(entity, uwc, workerDescriptor);
            return NodeResult.Running;
        }

        /// <summary>
        /// Asks the animation component to stop with a Normal switch. When the stop completes, the
        /// callback restores the work sequence fps, resumes playback and sets Stopped, which the
        /// Stopping branch waits for. The descriptor flag is set right away, before the callback
        /// runs.
        /// </summary>
        private void BeginStopping(Entity worker, UnitWorkComponent unitWorkComponent, GameObjectDescriptorComponent descriptor) 
        {
            AnimationComponent sequenceSwitcher = worker.getComponent<AnimationComponent>(AnimationComponent.index);
            sequenceSwitcher.Stop(() =>
            {
                RestorePreWorkFps(worker);
                sequenceSwitcher.Play();
                unitWorkComponent.myWorkingProcess = ni.ee.components.WorkingProcess.Stopped;
            }, ni.animation.mesh.SequenceSwitchType.Normal);

            descriptor.SetObject(Str.create("WorkingProcess.Stopping"), true);
        }

        /// <summary>
        /// Sets the work sequence's frame rate back to the value saved under the pre-work fps key
        /// and removes that key, so later calls do nothing. If no work sequence is recorded, it
        /// logs the fact and drops the saved value without applying it.
        /// </summary>
        private void RestorePreWorkFps(Entity worker) 
        {
            var workerBlackboard = worker.getComponent<BlackboardComponent>(BlackboardComponent.index);
            if (workerBlackboard.HasValue(SystemStrings.str_preWorkFps))
            {
                if (!workerBlackboard.HasValue(SystemStrings.str_actorSequenceOnWork))
                {
                    GameContext.GetLogger()?.Log(
                        "worker: " + EntityUtils.getEntityNameForLog(worker, false) +
                        " has no actorSequenceOnWork in his BB for PreworkFPS restoration.");
                    workerBlackboard.RemoveValue(SystemStrings.str_preWorkFps);
                    return;
                }

                worker.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().setSequenceFPS(workerBlackboard.GetStr(SystemStrings.str_actorSequenceOnWork),
                    workerBlackboard.GetFloat(SystemStrings.str_preWorkFps, 0f));
                workerBlackboard.RemoveValue(SystemStrings.str_preWorkFps);
            }
        }
    }
}
