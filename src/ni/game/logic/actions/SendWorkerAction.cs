/*
 * Sends a working unit to follow a target entity, optionally toward a named dot on that target.
 * The target is the work order's target unless blackboardEntity names a blackboard key, in which
 * case the entity stored under that key is used. UnitsManager.sendCharacterToFollowTarget receives
 * a callback that switches the animator to the run sequence and points the path follower at the
 * target. The action itself completes immediately.
 */
using App;
using App.Processing;
using Components;
using Spots;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.utils;
using ni.utils.str;
using ni.serialization;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class SendWorkerAction : ActionBase {
        private Str entityDot, blackboardEntityName;

        protected override void saveToJson(JsonSerializer json) {
            base.saveToJson(json);
            json.addNotEmpty("blackboardEntity", blackboardEntityName);
            json.addNotEmpty("dot", entityDot);
        }

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            blackboardEntityName = json.getStr("blackboardEntity");
            entityDot = json.getStr("dot");
        }

        public override ActionBase createInstance() {
            return new SendWorkerAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process SendWorker action, , feature:" + feature.getName().String);
            base.process(feature, entity, complete);

            if (checkAllConditions(entity)) {
                // UnitWorkComponent and MeshAnimatorComponent must exist on the entity; only the
                // work order is allowed to be null.
                UnitWorkComponent myWork = entity.get<UnitWorkComponent>(UnitWorkComponent.index);
                MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                WorkOrder workRequest = myWork.GetWorkOrder();
                if (workRequest != null) {
                    BlackboardComponent bbc = entity.get<BlackboardComponent>(BlackboardComponent.index);
                    // Example: an empty blackboardEntity uses workRequest.TargetEntity. A
                    // non-empty blackboardEntity uses the blackboard lookup, even when that lookup
                    // returns null.
                    Core.Entity targetEntity = Str.isNullOrEmpty(blackboardEntityName) ? workRequest.TargetEntity : bbc.GetEntity(blackboardEntityName);

                    // The callback captures the animator component and the target, and it runs
                    // whenever UnitsManager invokes it, which may be after complete below.
                    UnitsManager.sendCharacterToFollowTarget(entity, targetEntity, entityDot, null, () => {
                        meshAnimatorComponent.GetMeshAnimator().setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
                        entity.get<PathFollowerComponent>(PathFollowerComponent.index).SetTarget(targetEntity);
                    });
                }
            }
            // Not deferred to the callback, so the action reports completion as soon as the follow
            // request is issued.
            complete.Invoke();
            return true;
        }
    }
}
