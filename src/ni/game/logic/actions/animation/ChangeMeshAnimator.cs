/*
 * Switches an entity's mesh animation to a configured sequence. It can stretch that sequence's
 * "in" part to a length in milliseconds, and it can let the current sequence play its "out" part
 * first. loadFromJson and saveToJson round-trip the settings; inLength is either a literal number
 * or a "$"-prefixed logic variable that getInLength reads at run time. process checks the entity
 * and the conditions, adjusts the lengths, and switches the sequence either directly or from an
 * AnimationComponent.Stop callback. It then sets the camera when one is configured and calls
 * complete at once.
 */
using System;
using App;
using App.Processing;
using Components;
using Spots;
using ni.game.based;
using Entity = Core.Entity;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using ni.utils.color;
using ni.tween;
using ni.events;
using ni.serialization;
using ni.game.logic.features;
using ni.animation.mesh;

namespace ni.game.logic.actions.animation
{
    public class ChangeMeshAnimator : ActionBase
    {
        /// <summary>
        /// Name of the sequence to switch to; it is also the sequence whose in-length gets set.
        /// </summary>
        private Str mySequence;
        /// <summary>
        /// Literal in-length in milliseconds, used only while myInLengthVarName is empty.
        /// </summary>
        private int myInLength;
        /// <summary>
        /// Logic variable name taken from an inLength value written as "$" plus a name, with the
        /// "$" removed; when set it takes priority over myInLength.
        /// </summary>
        private Str myInLengthVarName;
        /// <summary>
        /// Camera index; -1, the load default, means no camera change and keeps the key out of
        /// saved JSON.
        /// </summary>
        private int myIndexCamera;
        /// <summary>
        /// When true, the sequence is switched with Force, skipping all length handling and the out
        /// animation.
        /// </summary>
        private bool myForceSwitchSequence;
        private bool myPlayOutAnimation;
        /// <summary>
        /// Holds one of the str_none, str_worker, str_character or str_timer constants, which
        /// chooses the multiplier that scales the in-length; loads as str_none when absent.
        /// </summary>
        private Str mySpeedCoeff;
        /// <summary>
        /// Switch type passed to setSequence on the non-forced paths; loads as Normal when absent.
        /// </summary>
        private SequenceSwitchType mySequenceSwitchType;

        public Str getSequence()
        {
            return this.mySequence;
        }

        public override ActionBase createInstance()
        {
            return new ChangeMeshAnimator();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("sequence", this.mySequence);
            // Stored by enum name so that loadFromJson's getEnum can parse it back.
            actionJson.addNotEmpty("sequenceSwitch", this.mySequenceSwitchType.ToString());
            if (this.myIndexCamera != -1)
            {
                actionJson.add("camera", this.myIndexCamera);
            }

            // The "$" prefix written here is what loadFromJson checks to tell a variable reference
            // from a number.
            if (!Str.isNullOrEmpty(this.myInLengthVarName))
            {
                actionJson.add("inLength", "$" + this.myInLengthVarName.String);
            }
            else
            {
                actionJson.add("inLength", this.myInLength);
            }

            actionJson.add("forceSwitchSequence", this.myForceSwitchSequence);
            actionJson.add("playOutAnimation", this.myPlayOutAnimation);
            actionJson.add("speedCoeff", this.mySpeedCoeff);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            this.mySequence = json.getStr("sequence");
            this.mySequenceSwitchType = json.getEnum("sequenceSwitch", SequenceSwitchType.Normal);
            this.myIndexCamera = json.getInt("camera", -1);
            // Read as a string first so that a "$" reference and a plain number can share one key;
            // a missing key gives "" and falls through to getInt.
            String str = json.getString("inLength", "");
            if (str.StartsWith("$"))
            {
                this.myInLengthVarName = Str.create(str.Substring(1));
            }
            else
            {
                // myInLengthVarName is left as it was here, so a number only takes effect while no
                // variable name is set.
                this.myInLength = json.getInt("inLength");
            }

            this.myForceSwitchSequence = json.getBool("forceSwitchSequence");
            this.myPlayOutAnimation = json.getBool("playOutAnimation");
            this.mySpeedCoeff = json.getStr("speedCoeff", SystemStrings.str_none);
        }

        /// <summary>
        /// Resolved each time process runs, so a variable-backed length follows the variable's
        /// current value.
        /// </summary>
        private int getInLength()
        {
            if (!Str.isNullOrEmpty(this.myInLengthVarName))
            {
                return GameContext.logicManager.getVariableValueAsInt(this.myInLengthVarName);
            }

            return this.myInLength;
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red",
                "Process ChangeMeshAnimator action, entity: " + ni.utils.EntityUtils.getEntityNameForLog(entity) +
                ", feature:" + feature.getName().String);
            base.process(feature, entity, complete);
            // An invalid entity still gets complete, so the caller's chain continues.
            if (!ni.utils.EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red",
                    "ChangeMeshAnimator action error : entity is null or dead or marked as destroyed, entity : " +
                    EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                MeshAnimatorComponent meshAnimatorComponent =
                    entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                if (meshAnimatorComponent != null)
                {
                    MeshAnimator meshAnimator = meshAnimatorComponent.GetMeshAnimator();
                    // Non-forced path: lengths may be adjusted before the switch.
                    if (!this.myForceSwitchSequence)
                    {
                        int inLength = this.getInLength();
                        // Work features override the configured length when the entity's
                        // blackboard holds calculatedWorkTime, scaled by 1000; for example, 2.5
                        // becomes 2500.
                        if (feature is ActorWorkFeature || feature is BeforeWorkFeature)
                        {
                            BlackboardComponent stringVariableComponent =
                                entity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
                            if (stringVariableComponent.HasValue(SystemStrings.str_calculatedWorkTime))
                            {
                                inLength = (int) (stringVariableComponent.GetFloat(SystemStrings.str_calculatedWorkTime, 0f) *
                                                  1000f);
                            }
                        }

                        // A length of 0 leaves the sequence's in-length untouched and, when the
                        // out animation plays, makes the later switch use Force.
                        if (inLength != 0)
                        {
                            int inSequenceLength = inLength;
                            // The object casts make these reference comparisons against the shared
                            // constants; a value matching none of them keeps the unscaled length.
                            // For example, inLength 2000 with str_worker and a worker coefficient
                            // of 1.5 gives 3000.
                            if ((object) this.mySpeedCoeff == (object) SystemStrings.str_none)
                            {
                                inSequenceLength = inLength;
                            }
                            else if ((object) this.mySpeedCoeff == (object) SystemStrings.str_worker)
                            {
                                inSequenceLength = (int) (inLength * EELevelObject.myWorkerJobSpeedCoeff);
                            }
                            else if ((object) this.mySpeedCoeff == (object) SystemStrings.str_character)
                            {
                                inSequenceLength = (int) (inLength * EELevelObject.myCharacterJobSpeedCoeff);
                            }
                            else if ((object) this.mySpeedCoeff == (object) SystemStrings.str_timer)
                            {
                                inSequenceLength = (int) (inLength * feature.timerCoeff);
                            }

                            // The out part of the current sequence plays before the new one, so
                            // its duration (in seconds, times 1000) is taken off the in-length;
                            // for example, 3000 minus a 0.4 s out part gives 2600.
                            if (this.myPlayOutAnimation)
                            {
                                inSequenceLength = (int) (inSequenceLength -
                                                          meshAnimator.getOutSequenceDuration(
                                                              meshAnimator.getCurrentSequenceName()) * 1000f);
                            }

                            meshAnimator.setInSequenceLength(this.mySequence, inSequenceLength);
                        }

                        if (this.myPlayOutAnimation)
                        {
                            // With no in-length, a BeforeWorkFeature instead stretches the current
                            // sequence's out part to the calculated work time times the worker
                            // coefficient.
                            if (inLength == 0 && feature is BeforeWorkFeature)
                            {
                                BlackboardComponent stringVariableComponent =
                                    entity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
                                if (stringVariableComponent.HasValue(SystemStrings.str_calculatedWorkTime))
                                {
                                    int outLength =
                                        (int) (stringVariableComponent.GetFloat(SystemStrings.str_calculatedWorkTime, 0f) *
                                               1000f);
                                    meshAnimator.setOutSequenceLength(meshAnimator.getCurrentSequenceName(),
                                        (int) (outLength * EELevelObject.myWorkerJobSpeedCoeff));
                                }
                            }

                            // The switch and the following Play run only from the Stop callback,
                            // not immediately.
                            AnimationComponent deltaTimeUpdaterComponent =
                                entity.GetComponent<AnimationComponent>(AnimationComponent.index);
                            deltaTimeUpdaterComponent.Stop(() =>
                                {
                                    // inLength is captured from the enclosing scope, so this
                                    // choice uses the value computed above, including any
                                    // work-time override.
                                    if (inLength != 0)
                                    {
                                        meshAnimatorComponent.GetMeshAnimator().setSequence(this.mySequence,
                                            this.mySequenceSwitchType);
                                    }
                                    else
                                    {
                                        meshAnimatorComponent.GetMeshAnimator().setSequence(this.mySequence,
                                            SequenceSwitchType.Force);
                                    }


                                    deltaTimeUpdaterComponent.Play();
                                },
                                SequenceSwitchType.Normal);
                        }
                        else
                        {
                            // Without an out animation, the switch happens immediately and Play
                            // keeps the animation updating.
                            meshAnimator.setSequence(this.mySequence, this.mySequenceSwitchType);
                            entity.GetComponent<AnimationComponent>(AnimationComponent.index).Play();
                        }
                    }
                    else
                    {
                        meshAnimator.setSequence(this.mySequence, SequenceSwitchType.Force);
                        entity.GetComponent<AnimationComponent>(AnimationComponent.index).Play();
                        // Replaces any end-of-animation hook left on the animator with one that
                        // does nothing.
                        meshAnimator.setEndAnimationHook(delegate { });
                    }
                }

                // The camera change happens whenever the conditions pass, whether or not the
                // entity has a MeshAnimatorComponent.
                if (this.myIndexCamera >= 0)
                {
                    EntityUtils.setCamera(entity, this.myIndexCamera);
                }
            }

            // complete runs synchronously on every path, even when the sequence switch is deferred
            // to the Stop callback.
            complete();
            return true;
        }
    }
}
