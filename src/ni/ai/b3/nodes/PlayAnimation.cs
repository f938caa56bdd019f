/*
 * Plays a random idle animation for a worker and then switches to a finishing sequence once a path
 * has been found. Idle sets per role live in two static maps, one for the bag variant. A role with
 * no registered set falls back to a single entry built from the animator's default sequence, and
 * that entry is cached. doJob drives the UnitWorkComponent's WorkingProcess from ActionsComplete
 * through AnimationRunning to AnimationComplete. An end-of-animation hook completes the last step
 * from the animator's side, outside the tree tick. The node keeps returning Running until the
 * process is None or AnimationComplete, or until a path is already found.
 */
using App;
using Collections;
using Components;
using Core;
using ni.algo.graph;
using ni.animation.mesh;
using ni.ee.components;
using ni.game.logic;
using ni.game.logic.features;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.ai.b3.nodes {
    public class PlayAnimation : Node {
        /// <summary>
        /// These maps are static, so registrations and cached fallbacks are shared by every
        /// PlayAnimation instance and by SetAnyIdleAnimation.
        /// </summary>
        private static readonly HashMap<Str, Animation[]> idleAnimations = new HashMap<Str, Animation[]>(false, "");
        private static readonly HashMap<Str, Animation[]> idleAnimationsWithBag = new HashMap<Str, Animation[]>(false, "");

        public PlayAnimation() : base("PlayAnimation") {
        }

        /// <summary>
        /// isBagSequence picks the map. On a miss, a one-element array is built from the default
        /// sequence name and stored under the role, so later calls for that role return the same
        /// array whatever animator they pass.
        /// </summary>
        public static Animation[] getIdleAnimations(MeshAnimator meshAnimator, Str role, bool isBagSequence) {
            var animations = isBagSequence ? idleAnimationsWithBag : idleAnimations;
            var res = animations[role];
            if (res == null) {
                res = new[]
                {
                        new Animation(meshAnimator.getSequenceName(meshAnimator.getDefaultSequence()),1)
                };
                animations.Put(role, res);
            }

            return res;
        }

        /// <summary>
        /// This replaces any earlier set for the character, including a cached fallback.
        /// </summary>
        public static void registerIdleAnimations(Str character, params Animation[] animations) {
            idleAnimations.Put(character, animations);
        }

        public static void registerIdleAnimationsWithBag(Str character, params Animation[] animations) {
            idleAnimationsWithBag.Put(character, animations);
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running) {
            var uwc = entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            var pathFollowerComponent = entity.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
            // A found path takes priority. The node switches straight to the finish sequence from
            // the blackboard and clears the path state so it is not handled again.
            if (pathFollowerComponent.GetFindingProcess() == PathFindingProcess.Found) {
                entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().setSequence(blackboard.GetStr(SystemStrings.str_actorSequenceOnFinish), SequenceSwitchType.Normal);
                pathFollowerComponent.SetFindingProcess(PathFindingProcess.None);
                uwc.myWorkingProcess = WorkingProcess.AnimationComplete;
                return NodeResult.Success;
            }

            GameContext.GetLogger(LogLevel.debug)?.Log("uwc.myWorkingProcess=." + uwc.myWorkingProcess + " .Версия рабочего = ver." + entity.getLifeProcessVersion());
            // Only ActionsComplete starts an idle. Setting AnimationRunning first stops later
            // ticks from starting another one while this one plays.
            if (uwc.myWorkingProcess == WorkingProcess.ActionsComplete) {
                uwc.myWorkingProcess = WorkingProcess.AnimationRunning;

                var role = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getRole();

                var meshAnimator = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                var idleAnimations = getIdleAnimations(meshAnimator, role, blackboard.GetBool(SystemStrings.str_actorBagOnFinish));
                // The random result is used directly as an index into the idle set.
                var idleNumber = NIMathUtils.randomNormal(0, idleAnimations.Length);
                var idleAnimation = idleAnimations[idleNumber];
                meshAnimator.setSequence(idleAnimation.name, 
                        SequenceSwitchType.Normal);
                EntityUtils.setCamera(entity, 6);
                var deltaTimeUpdaterComponent = entity.getComponent<AnimationComponent>(AnimationComponent.index);
                deltaTimeUpdaterComponent.Play();

                GameContext.GetLogger(LogLevel.debug)?.Log("Хук анимации установлен. Версия рабочего = ver." + entity.getLifeProcessVersion());
                // Arms an end-of-animation hook. Each time an animation ends, the hook checks for
                // a found path. If one exists, it removes itself and stops the AnimationComponent.
                // In the stop callback it sets the finish sequence, resumes playback, clears the
                // path state and marks the work AnimationComplete.
                void endAnimationHook() {
                    meshAnimator.setEndAnimationHook(() => {
                        GameContext.GetLogger(LogLevel.debug)?.Log("Анимация завершилась состояние поиска пути="+pathFollowerComponent.GetFindingProcess());
                        if (pathFollowerComponent.GetFindingProcess() == PathFindingProcess.Found) {
                            meshAnimator.setEndAnimationHook(null);
                            deltaTimeUpdaterComponent.Stop(() => {
                                // Inside the callback, the animator is read again from the
                                // component's target object and replaces the captured local.
                                meshAnimator = (MeshAnimator)deltaTimeUpdaterComponent.TargetObject();
                                meshAnimator.setSequence(
                                    blackboard.GetStr(SystemStrings.str_actorSequenceOnFinish),
                                    SequenceSwitchType.Normal);
                                deltaTimeUpdaterComponent.Play();
                                pathFollowerComponent.SetFindingProcess(PathFindingProcess.None);
                                uwc.myWorkingProcess = WorkingProcess.AnimationComplete;
                                GameContext.GetLogger(LogLevel.debug)?.Log("Анимация для рабочего закончена. Версия рабочего" + entity.getLifeProcessVersion());

                            }, SequenceSwitchType.Normal);
                        }
                    });
                }
                // With no main sequence, the hook is armed at once. Otherwise arming waits until
                // the current main sequence reaches its own end, through its endOfAnimationHook.
                if (meshAnimator.getCurrentSequence().mainSequence == null) {
                    endAnimationHook();
                }
                else {
                    meshAnimator.getCurrentSequence().mainSequence.endOfAnimationHook = endAnimationHook;
                }
            }

            // Both None and AnimationComplete end the node and reset the process to None, so the
            // next run starts clean. AnimationRunning keeps the node Running while the hook waits.
            if (uwc.myWorkingProcess == WorkingProcess.None || uwc.myWorkingProcess == WorkingProcess.AnimationComplete) {
                uwc.myWorkingProcess = WorkingProcess.None;
                return NodeResult.Success;
            }
            return NodeResult.Running;
        }
    }
}
