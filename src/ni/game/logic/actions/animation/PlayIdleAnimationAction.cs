/*
 * Plays a sequence on an entity's mesh animator for a while, then returns to a previous sequence.
 * With idleTime above zero, the return is scheduled on the gameplay processor after idleTime and
 * carried out from an AnimationComponent.Stop callback. Otherwise an end-of-animation hook counts
 * playTimes completed plays before forcing the old sequence back. complete is called when the
 * return happens, or immediately when isForceComplete is set.
 */
using App;
using App.Processing;
using Collections;
using Components;
using Spots;
using ni.animation.mesh;
using ni.game.based;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using ni.serialization;

using ni.game.logic.features;
using Entity = Core.Entity;

namespace ni.game.logic.actions.animation
{
    public class PlayIdleAnimationAction : ActionBase
    {
        private Str mySequence;
        /// <summary>
        /// Sequence to return to; when empty, it is filled from the animator's current sequence on
        /// the first run and kept in the field.
        /// </summary>
        private Str myOldSequence;
        /// <summary>
        /// Delay before returning, passed straight to Schedule; 0 or less selects the play-count
        /// path.
        /// </summary>
        private int idleTime;
        /// <summary>
        /// Number of completed plays before returning; loads as 1 when absent.
        /// </summary>
        private int playTimes;
        /// <summary>
        /// When true, complete is called at once instead of after the return.
        /// </summary>
        private bool isForceComplete = false;

        public override ActionBase createInstance()
        {
            return new PlayIdleAnimationAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("sequence", this.mySequence);
            actionJson.addNotEmpty("oldSequence", this.myOldSequence);
            actionJson.add("idleTime", this.idleTime);
            actionJson.add("playTimes", this.playTimes);
            actionJson.add("isForceComplete", this.isForceComplete);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            this.mySequence = actionJson.getStr("sequence");
            this.myOldSequence = actionJson.getStr("oldSequence");
            this.idleTime = actionJson.getInt("idleTime");
            this.playTimes = actionJson.getInt("playTimes", 1);
            this.isForceComplete = actionJson.getBool("isForceComplete");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red",
                "Process PlayIdleAnimationAction, entity: " + ni.utils.EntityUtils.getEntityNameForLog(entity) +
                ", sequence = \"" + this.mySequence.String + "\", oldSequence = \"" +
                this.myOldSequence + "\", feature:" + feature.getName().String);
            base.process(feature, entity, complete);
            if (!ni.utils.EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red",
                    "PlayIdleAnimationAction error : entity is null or dead or marked as destroyed, entity : " +
                    EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                MeshAnimatorComponent mac = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                if (mac != null && mac.GetMeshAnimator() != null)
                {
                    // Writes the instance field, so once filled, the captured name persists across
                    // later runs of the same action.
                    if (Str.isNullOrEmpty(this.myOldSequence))
                    {
                        this.myOldSequence = mac.GetMeshAnimator().getCurrentSequenceName();
                    }

                    mac.GetMeshAnimator().setSequence(this.mySequence, SequenceSwitchType.Normal);
                    if (idleTime > 0)
                    {
                        AnimationComponent deltaTimeUpdaterComponent =
                            entity.GetComponent<AnimationComponent>(AnimationComponent.index);
                        // The job is registered under the name "cancelIdleAnimation".
                        GameContext.gameplayProcessor.Schedule(this.idleTime,
                            new JobCallback(delegate
                                {
                                    // The old sequence is set only when Stop invokes this
                                    // callback; Play then restarts updates.
                                    deltaTimeUpdaterComponent.Stop(delegate
                                        {
                                            mac.GetMeshAnimator().setSequence(this.myOldSequence, SequenceSwitchType.Normal);
                                            deltaTimeUpdaterComponent.Play();
                                            if (!this.isForceComplete)
                                            {
                                                complete();
                                            }
                                        },
                                        SequenceSwitchType.Normal);
                                }
                            ), "cancelIdleAnimation");
                    }
                    else
                    {
                        // Counter captured by the hook's closure; for example, playTimes 3
                        // restores after the third end, and 0 or 1 restores after the first.
                        int playsLeft = this.playTimes;
                        mac.GetMeshAnimator().setEndAnimationHook(delegate
                        {
                            playsLeft--;
                            if (playsLeft <= 0)
                            {
                                // The hook is cleared before switching back, so the restored
                                // sequence's own endings are no longer counted.
                                mac.GetMeshAnimator().setEndAnimationHook(null);
                                mac.GetMeshAnimator().setSequence(this.myOldSequence, SequenceSwitchType.Force);
                                if (!this.isForceComplete)
                                {
                                    complete();
                                }
                            }
                        });
                    }

                    // With isForceComplete the restore still happens later, but the delegates
                    // above skip complete, so it is called only once.
                    if (isForceComplete)
                    {
                        complete();
                        return true;
                    }
                }
                else
                {
                    // No animator: nothing plays and the action completes at once.
                    complete();
                    return true;
                }
            }
            else
            {
                complete();
                return true;
            }

            // Reached only when completion is left to the scheduled job or the end hook.
            return false;
        }
    }
}
