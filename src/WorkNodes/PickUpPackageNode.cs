/*
 * Behaviour-tree node that takes a worker through one work session on the item it created. It is
 * called again on each tick until it returns Success. The first call, when the current node's Int
 * is 0, sets up the session: it picks actor data by role, marks the item under construction, fires
 * events, and starts the animation and sound. Later calls follow uwc.myWorkingProcess: None
 * advances progress until done, then sets Stopping and stops the animation. Stopping waits for the
 * Stop callback to set Stopped. Stopped frees dots, runs completion actions, clears blackboard
 * values and returns Success.
 */
using System;
using App;
using Collections;
using Components;
using Core;
using ni.ai.b3;
using ni.animation.mesh;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.utils;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes
{
    public class PickUpPackageNode : Node
    {
        #region Private Fields
        /// <summary>
        /// Buffer reused across calls for the dots found by CollectDotsByData; it is cleared before
        /// each role's query.
        /// </summary>
        private readonly ItemList<ni.game.spots.Dot> myDotsResult = new ItemList<ni.game.spots.Dot>(8);
        #endregion
        #region Public Methods

        public PickUpPackageNode() : base("PickUpPackage") {}

        public override NodeResult doJob(Core.Entity source, Thought thought, BlackboardComponent originalBlackBoard, NodeResult lastResult = NodeResult.Running)
        {
            BlackboardComponent wbbc = source.getComponent<BlackboardComponent>(BlackboardComponent.index);
            GameObjectDescriptorComponent itemGC = source.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            UnitWorkComponent uwc = source.getComponent<UnitWorkComponent>(UnitWorkComponent.index);

            var itemWorkOn = itemGC.GetItemCreated();
            // A dead item ends the node with Success rather than leaving it Running.
            if (!itemWorkOn.isAlive())
            {
                UnityEngine.Debug.LogError("itemWorkOn not alive");
                return NodeResult.Success;
            }

            GameObjectDescriptorComponent actorGC = itemWorkOn.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            ActorWorkFeature actorWorkFeature = (ActorWorkFeature)actorGC.GetGameObjectDescriptor().getFeature(SystemStrings.str_actorWork);

            var actorRoles = actorWorkFeature.getActorRoles();
            BlackboardComponent itemBlackboard = itemWorkOn.getComponent<BlackboardComponent>(BlackboardComponent.index);
            MeshAnimatorComponent workerBC = source.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            MeshAnimator workerMA = workerBC.GetMeshAnimator();

            // The role comes from the worker's own descriptor and keys the per-role counter on the
            // item's blackboard.
            var workerRole = itemGC.GetGameObjectDescriptor().getRole();
            // Same component as actorGC, fetched from the item again.
            GameObjectDescriptorComponent itemActor = itemWorkOn.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

            // Recomputed on every call and passed to updateWorkProgressPercentage below.
            var workTotalTimeMs = EntityUtils.getWorkTotalTimeWithFpsChanges(source, itemWorkOn, actorWorkFeature);

            // Int 0 marks the first call for this node; it is set to 1 below, so the setup runs
            // once.
            if (thought.getCurrentNode().Int == 0)
            {

                if (!itemBlackboard.HasValue(workerRole))
                {
                    itemBlackboard.SetInt(workerRole, 0);
                }

                // Each worker of the same role takes the next counter value as its actor data
                // index. The first worker gets index 0 and leaves the counter at 1, and the next
                // gets index 1.
                int workCount = itemBlackboard.GetInt(workerRole, 0);
                ActorData actorData = actorWorkFeature.getActorData(workerRole, workCount);
                itemBlackboard.SetInt(workerRole, workCount + 1);

                thought.getCurrentNode().Int = 1;

                EntityUtils.setUnderConstruction(itemWorkOn, true);

                itemActor.StartWorkProgress(itemWorkOn, null, false, false);

                GameContext.eventRouter.fireEvent(new BeforeWorkOnItemEvent(itemWorkOn));

                // Worker-side actions always use the first role in actorRoles, whatever workerRole
                // is.
                actorWorkFeature.doActionsBeforeWorkWorker(source, actorRoles[0]);

                // The item is unbound from its descriptor unless the feature blocks unbinding.
                if (!actorWorkFeature.isUnbindBlocked())
                {
                    itemActor.GetGameObjectDescriptor().unbind(itemWorkOn);
                }

                actorWorkFeature.doActionsBeforeWorkTarget(itemWorkOn, null);

                GameContext.GetLogger(LogLevel.debug)?.Log("red", $"StartWorkOnItem: {EntityUtils.getEntityNameForLog(itemWorkOn, true)} , expected workTime: {workTotalTimeMs}, currentTime: {TimeManager.RealtimeSinceStartup}");
                GameContext.eventRouter.fireEvent(new StartWorkOnItemEvent(itemWorkOn, source));

                workerMA.setSequence(actorData.myActorSequence);

                // The work sequence stored here is compared with the animator's current sequence
                // in the Stopping branch.
                wbbc.SetStr(SystemStrings.str_actorSequenceOnWork, actorData.myActorSequence);
                wbbc.SetStr(SystemStrings.str_actorSequenceOnFinish, actorData.myActorSequenceOnFinish);

                // None keeps the call out of the Stopping and Stopped branches, so it reaches the
                // progress update.
                uwc.myWorkingProcess = ni.ee.components.WorkingProcess.None;

                EntityUtils.processRotation(source, itemWorkOn, actorData.myOrientationCamera, actorData.myRotateTargetToActor,
                    actorData.myRotateActorToTargetDot, actorData.myRotateTargetToActorDot, false);
        
                originalBlackBoard.SetString(SystemStrings.str_actorSequenceOnFinish, actorData.myActorSequenceOnFinish.String);
                // True only when the actor data's result equals the bag result string.
                originalBlackBoard.SetBool(SystemStrings.str_actorBagOnFinish, actorData.myResult == SystemStrings.str_bagResult);

                if (!Str.isNullOrEmpty(actorWorkFeature.soundPath))
                {
                    // Sound during the action passes 0 where the other case passes mySoundCount,
                    // and it is stopped by label once progress completes.
                    if (actorWorkFeature.mySoundDuringAction)
                    {
                        ni.game.logic.actions.PlaySoundAction.processAudioSource(source, actorWorkFeature.soundPath, 0, actorWorkFeature.mySoundDelayBetweenSounds, actorWorkFeature.mySoundLabel, -1);
                    }
                    else
                    {
                        ni.game.logic.actions.PlaySoundAction.processAudioSource(source, actorWorkFeature.soundPath, actorWorkFeature.mySoundCount, actorWorkFeature.mySoundDelayBetweenSounds, actorWorkFeature.mySoundLabel, -1);
                    }
                }
            }

            var curProcess = uwc.myWorkingProcess;
            if (curProcess == ni.ee.components.WorkingProcess.Stopping)
            {
                var sequenceOnWork = wbbc.GetStr(SystemStrings.str_actorSequenceOnWork);

                // If the animator has left the work sequence, the node restores the pre-work FPS,
                // drops the timing values and moves to Stopped without waiting for the Stop
                // callback.
                if (workerMA.getCurrentSequenceName(true) != sequenceOnWork)
                {
                    GameContext.GetWarningLogger(null)?.Log($"worker {workerMA.getName()} was working in sequence {workerMA.getCurrentSequenceName(true)} expected sequence: {sequenceOnWork}");

                    if (wbbc.HasValue(SystemStrings.str_preWorkFps))
                    {
                        workerMA.setSequenceFPS(actorWorkFeature.getActorData(workerRole, 0).myActorSequence, wbbc.GetFloat(SystemStrings.str_preWorkFps, 0f));
                        wbbc.RemoveValue(SystemStrings.str_preWorkFps);
                    }

                    wbbc.RemoveValue(SystemStrings.str_workTimeSpeedMultiplier);
                    wbbc.RemoveValue(SystemStrings.str_calculatedWorkTime);

                    uwc.myWorkingProcess = ni.ee.components.WorkingProcess.Stopped;
                }

                // Stays Running, so the next call reaches the Stopped branch or keeps waiting.
                return NodeResult.Running;
            }
            else if (curProcess == ni.ee.components.WorkingProcess.Stopped)
            {
                itemBlackboard.RemoveValue(SystemStrings.str_acceptedForWork);
                // Drops the role counter once the work is done, so the next job on this item
                // reads count 0 again.
                itemBlackboard.RemoveValue(workerRole);

                var workCompletedFeature = actorWorkFeature.getWorkCompletedFeature();

                // The interaction dots of every role on the item are unmarked busy, not just those
                // of this worker's role.
                for (int i = 0; i < actorRoles.Count; i++)
                {
                    myDotsResult.clear();
                    itemWorkOn.getComponent<DotsComponent>(DotsComponent.index).CollectDotsByData(actorWorkFeature.getActorData(actorRoles[i], 0).myInteractionDot, myDotsResult);

                    for (int j = 0; j < myDotsResult.GetCount(); ++j) 
                    {
                        itemWorkOn.getComponent<DotsComponent>(DotsComponent.index).UnmarkBusy(myDotsResult.get(j).myId);
                    }
                }

                EntityUtils.setUnderConstruction(itemWorkOn, false);

                if (workCompletedFeature != null)
                {
                    workCompletedFeature.doActions(itemWorkOn);
                }

                // actorWorkFeature is replaced by the feature its BindingKey points to, looked up
                // by descriptor key and feature index; the lines below use this feature.
                var workKey = actorWorkFeature.BindingKey.get();
                var go = GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(workKey.BindKey);
                actorWorkFeature = (ActorWorkFeature)go.getAllFeatures()[workKey.Index];

                // The binding key is kept on the worker's blackboard only when that feature has a
                // returned-to-base feature.
                if (actorWorkFeature.getReturnedToBaseFeature() != null)
                {
                    wbbc.SetBindKeyChain(SystemStrings.str_actorWorkFeatureKey, actorWorkFeature.BindingKey);
                }

                GameContext.GetLogger(LogLevel.debug)?.Log("red", $"FinishWorkOnItem: {EntityUtils.getEntityNameForLog(itemWorkOn, true)}, currentTime: {TimeManager.RealtimeSinceStartup}");

                itemActor.StopWorkProgress();

                wbbc.RemoveValue(SystemStrings.str_workTimeSpeedMultiplier);
                wbbc.RemoveValue(SystemStrings.str_calculatedWorkTime);

                // Restores the stored pre-work FPS on the role's index-0 sequence, if the value is
                // still present, and then removes it.
                if (wbbc.HasValue(SystemStrings.str_preWorkFps))
                {
                    workerMA.setSequenceFPS(actorWorkFeature.getActorData(workerRole, 0).myActorSequence, wbbc.GetFloat(SystemStrings.str_preWorkFps, 0f));
                    wbbc.RemoveValue(SystemStrings.str_preWorkFps);
                }

                GameContext.eventRouter.fireEvent(new FinishWorkOnItemEvent(source, itemWorkOn));
                // The worker's created item is cleared last, after the finish event has been fired
                // with it.
                itemGC.SetItemCreated(null);
                return NodeResult.Success;
            }

            // Progress that is not yet complete keeps the node Running; a true result starts the
            // stop sequence.
            if (!itemActor.updateWorkProgressPercentage(workTotalTimeMs, true))
            {
                return NodeResult.Running;
            }
            uwc.myWorkingProcess = ni.ee.components.WorkingProcess.Stopping;

            if (actorWorkFeature.mySoundDuringAction)
            {
                ni.game.logic.actions.PlaySoundAction.stopAudioSource(source, actorWorkFeature.mySoundLabel);
            }

            var sequence = source.getComponent<AnimationComponent>(AnimationComponent.index);
            // The callback given to Stop captures this call's locals. It restores the pre-work
            // FPS, plays the sequence again and sets Stopped, which the next call's Stopped branch
            // acts on.
            sequence.Stop(() =>
            {
                if (wbbc.HasValue(SystemStrings.str_preWorkFps))
                {
                    workerMA.setSequenceFPS(actorWorkFeature.getActorData(workerRole, 0).myActorSequence, wbbc.GetFloat(SystemStrings.str_preWorkFps, 0f));
                    wbbc.RemoveValue(SystemStrings.str_preWorkFps);
                }

                sequence.Play();
                uwc.myWorkingProcess = ni.ee.components.WorkingProcess.Stopped;
            });

            // The node stays Running until the callback or the Stopping check sets Stopped.
            return NodeResult.Running;
        }
        #endregion
    }
}
