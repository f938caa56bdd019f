/*
 * Registers one worker's arrival at the work order's target and, once the whole crew is there,
 * starts the work. Each arrival picks its actor data from a per-role counter on the target's
 * blackboard, stores its work and finish sequences, and raises the order's count of workers at the
 * workplace. The arrival that makes that count equal the feature's total actors count gets the
 * str_Brigadir flag that UnitWorkNode checks. That arrival alone runs the crew's before-work
 * actions, starts the progress bar and fires the start events. Every arrival then plays its work
 * sequence and sets the working process to None, the state in which UnitWorkNode advances
 * progress.
 */
using System;
using System.Collections.Generic;
using ni.ai.b3;
using UnityEngine;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.utils;
using ni.utils.str;
using App;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes
{
    public class WorkerArrivedToWork : Node
    {
        public WorkerArrivedToWork() : base("WorkerArrivedToWork")
        {
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult previousResult = NodeResult.Running) 
        {
            UnitWorkComponent uwc = entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            WorkOrder currentWork = uwc.GetWorkOrder();
            // With no order, or with a dead target, the node ends with Success. A dead target is
            // also logged as an error.
            if (currentWork == null)
            {
                return NodeResult.Success;
            }

            Entity workerCurrentInteraction = currentWork.TargetEntity;
            if (!workerCurrentInteraction.isAlive())
            {
                Debug.LogError((object)"itemWorkOn not alive");
                return NodeResult.Success;
            }

            BlackboardComponent bb = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            
            ActorWorkFeature actorWorkFeature = currentWork.ActorWorkFeature;
            IReadOnlyList<Str> actorRoles = actorWorkFeature.getActorRoles();

            BlackboardComponent bbForTarget = workerCurrentInteraction.getComponent<BlackboardComponent>(BlackboardComponent.index);
            ni.animation.mesh.MeshAnimator meshAnimator = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            Str role = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();
            GameObjectDescriptorComponent entityreferenceholder = workerCurrentInteraction.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

            // Clears a flag left over from an earlier order, so only this order's last arrival
            // holds it.
            bb.RemoveValue(UnitWorkNode.str_Brigadir);
            // A target blackboard key named after the worker's role counts arrivals of that role,
            // starting at 0.
            if (!bbForTarget.HasValue(role))
            {
                bbForTarget.SetInt(role, 0);
            }
            
            // The counter value is this worker's actor index. With two workers of one role, the
            // first gets actor data 0 and leaves the counter at 1; the second gets index 1 and
            // leaves it at 2.
            int currentActorId = bbForTarget.GetInt(role, 0);
            ActorData actorData = actorWorkFeature.getActorData(role, currentActorId);
            bbForTarget.SetInt(role, currentActorId + 1);

            bb.SetStr(SystemStrings.str_actorSequenceOnWork, actorData.myActorSequence);
            bb.SetStr(SystemStrings.str_actorSequenceOnFinish, actorData.myActorSequenceOnFinish);
            // Pre-increment, so the value includes this worker. The first arrival (value 1) marks
            // the target under construction, and UnitWorkNode clears that mark on completion.
            int workersAtWorkPlace = ++currentWork.myWorkersAtWorkPlace;
            if (workersAtWorkPlace == 1)
            {
                EntityUtils.setUnderConstruction(workerCurrentInteraction, true);
            }

            // The exact equality makes the crew setup below run for one arrival only. For example,
            // with a total of 3, arrivals 1 and 2 skip it and the third runs it.
            if (workersAtWorkPlace == actorWorkFeature.getTotalActorsCount())
            {
                bb.SetBool(UnitWorkNode.str_Brigadir, true);
                bb.RemoveValue(SystemStrings.str_internalJobRequest);
                // Resets the arrival counters for this role and every other role of the crew on
                // the target.
                bbForTarget.RemoveValue(role);
                for (int roleIndex = 0; roleIndex < actorRoles.Count; roleIndex++)
                {
                    bbForTarget.RemoveValue(actorRoles[roleIndex]);
                }
                GameContext.eventRouter.fireEvent(new BeforeWorkOnItemEvent(workerCurrentInteraction));

                // Runs the per-worker before-work actions for every worker registered on the order
                // under each role. Roles with no worker list are skipped.
                for (int i = 0; i < actorRoles.Count; i++)
                {
                    IReadOnlyList<Entity> readOnlyList = currentWork.getWorkers(actorRoles[i]);
                    if (readOnlyList != null)
                    {
                        for (int workerIndex = 0; workerIndex < readOnlyList.Count; workerIndex++)
                        {
                            actorWorkFeature.doActionsBeforeWorkWorker(readOnlyList[workerIndex], actorRoles[i]);
                        }
                    }
                }


                // The target's descriptor is not unbound when the feature blocks unbinding.
                if (!actorWorkFeature.isUnbindBlocked())
                {
                    entityreferenceholder.GetGameObjectDescriptor().unbind(workerCurrentInteraction);
                }

                float workTotalTime = EntityUtils.getWorkTotalTimeWithFpsChanges(entity, workerCurrentInteraction, actorWorkFeature);
                actorWorkFeature.doActionsBeforeWorkTarget(workerCurrentInteraction);

                GameObjectDescriptorComponent targetDescriptor = workerCurrentInteraction.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                // The bar is shown only when the work time is positive and the feature's bar is
                // visible. A time of 0 starts progress without a bar.
                bool showProgressBar = workTotalTime > 0 && actorWorkFeature.isProgressBarVisible();
                // The third argument is false when the bar is anchored on the target and true when
                // it is anchored on this worker.
                if (actorWorkFeature.isProgressBarOverTarget())
                {
                    targetDescriptor.StartWorkProgress(workerCurrentInteraction,
                        actorWorkFeature.getProgressBarResourceName(), false, showProgressBar);
                }
                else
                {
                    targetDescriptor.StartWorkProgress(entity,
                        actorWorkFeature.getProgressBarResourceName(), true, showProgressBar);
                }

                GameContext.GetLogger(LogLevel.debug)?.Log("red",
                    "StartWorkOnItem: " + EntityUtils.getEntityNameForLog(workerCurrentInteraction, true) +
                    ", worker: " + EntityUtils.getEntityNameForLog(entity, true) +
                    ", expected workTime: " + workTotalTime +
                    ", currentTime: " + TimeManager.RealtimeSinceStartup,
                    Array.Empty<object>());
                GameContext.eventRouter.fireEvent(new StartWorkOnItemEvent(workerCurrentInteraction, entity));

                // The started counter name is the target's binding key plus the work-started
                // postfix, the counterpart of the completed counter in UnitWorkNode.
                Str str1 = Str.create(entityreferenceholder.GetGameObjectDescriptor().getBindingKey().String + SystemStrings.str_WorkStartedPostfix.String);
                GameContext.logicManager.getVariable(str1, 0.0f).inc(1);
            }

            meshAnimator.setSequence(actorData.myActorSequence);
            // Set on every arrival, not only the last.
            uwc.myWorkingProcess = ni.ee.components.WorkingProcess.None;

            // The node blackboard receives three values: the finish sequence as a string, the bag
            // flag that DropPackage later clears, and whether references will be created. The bag
            // flag compares the result Str by reference with the bag result.
            blackboard.SetString(SystemStrings.str_actorSequenceOnFinish, actorData.myActorSequenceOnFinish.String);
            blackboard.SetBool(SystemStrings.str_actorBagOnFinish, (object) actorData.myResult == (object) SystemStrings.str_bagResult);
            blackboard.SetBool(SystemStrings.str_requiredByBuilding, actorWorkFeature.isCreateReferencesWithActors());

            if (!Str.isNullOrEmpty(actorWorkFeature.soundPath))
            {
                // During-action sounds start with a count of 0 and are stopped by label when
                // UnitWorkNode moves to Stopping. Other sounds use the feature's own count.
                if (actorWorkFeature.mySoundDuringAction)
                {
                    ni.game.logic.actions.PlaySoundAction.processAudioSource(entity, actorWorkFeature.soundPath, 0,
                        actorWorkFeature.mySoundDelayBetweenSounds, actorWorkFeature.mySoundLabel);
                }
                else
                {
                    ni.game.logic.actions.PlaySoundAction.processAudioSource(entity, actorWorkFeature.soundPath,
                        actorWorkFeature.mySoundCount, actorWorkFeature.mySoundDelayBetweenSounds,
                        actorWorkFeature.mySoundLabel);
                }
            }

            return NodeResult.Success;
        }
    }
}
