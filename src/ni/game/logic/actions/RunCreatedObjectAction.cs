/*
 * Spawns a helper entity of a configured role next to a working unit and sends it running toward a
 * dot on the unit's work target. RunCreatedObjectAction builds the helper and stores the start
 * position, finish position and target on the helper's blackboard under public keys. It then sends
 * the helper straight to the finish dot, or, when findPath is set, computes a path on the path
 * finder's async queue and shows the animator once the path is done. DeprecatedOnFinishAction1 and
 * DeprecatedOnFinishAction2 read those same keys. The first turns the entity toward the finish
 * point, and the second destroys the target and sends the helper back along its checkpoints in
 * reverse order, or to the start position.
 */
using App;
using App.Processing;
using Components;
using Events;
using Spots;
using ni.ai.steering;
using ni.algo.graph;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using ni.serialization;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class DeprecatedOnFinishAction1 : ActionBase {
        public override ActionBase createInstance() {
            return new DeprecatedOnFinishAction1();
        }

        /// <summary>
        /// No base processing or condition check runs here. The method relies only on the finish
        /// position that RunCreatedObjectAction wrote to the blackboard.
        /// </summary>
        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            BlackboardComponent bbc = entity.get<BlackboardComponent>(BlackboardComponent.index);
            Vector3 finishPosition = bbc.GetVector3(RunCreatedObjectAction.str_finishPosition);
            EntityUtils.rotateEntityToPoint(entity, finishPosition);

            complete.Invoke();
            return true;
        }
    }

    public class DeprecatedOnFinishAction2 : ActionBase {
        public override ActionBase createInstance() {
            return new DeprecatedOnFinishAction2();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            BlackboardComponent bbc = entity.get<BlackboardComponent>(BlackboardComponent.index);
            Vector3 startPosition = bbc.GetVector3(RunCreatedObjectAction.str_startPosition);
            Core.Entity workEntity = bbc.GetEntity(RunCreatedObjectAction.str_targetEntity);
            // Destroys the stored work target, not the helper, using the immediate destroy
            // animation.
            EntityUtils.destroyGameplayEntity(workEntity, DestroyAnimation.immediately);

            MeshAnimator ma = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            // Switches to run1 with Force, whereas the helper's first run sequence uses run0.
            ma.setSequence(Str.create("run1"), SequenceSwitchType.Force);

            // A path-following brain is inserted only when the entity has no ThoughtComponent, and
            // the animator's name is passed with it.
            if (entity.get<ThoughtComponent>(ThoughtComponent.index) == null) {
                UnitsManager.insertBrain(entity, SystemStrings.str_pathFollowing, ma.getName());
            }
            // getOrAdd makes sure a follower exists even if the entity never had one.
            PathFollowerComponent pfc = entity.getOrAdd<PathFollowerComponent>(PathFollowerComponent.index);
            IIndexedCollection<SpotNode> checkPoints = pfc.GetCheckpoints();
            // With no checkpoints left, the return route becomes a single checkpoint at the
            // recorded start position on the entity's current layer.
            if (checkPoints.GetCount() == 0) {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "no checkpoints to revert for DeprecatedOnFinishAction2");
                pfc.ClearTrip();
                pfc.SetIsFollowing(true);
                EntityTransform transformComponent = entity.get<EntityTransform>(EntityTransform.index);
                pfc.AddCheckpoint(new SpotNode(-1, startPosition.x, startPosition.y, 0.1f, transformComponent.GetLayer()));
            } else {
                // The checkpoints are copied into a separate list before ClearTrip and then added
                // back last-to-first. For example, checkpoints A, B, C become C, B, A, so the
                // entity retraces its route.
                System.Collections.Generic.List<SpotNode> list = new System.Collections.Generic.List<SpotNode>();
                for (int i = 0; i < checkPoints.GetCount(); i++) {
                    list.Add(checkPoints.GetItem(i));
                }
                pfc.ClearTrip();
                pfc.SetIsFollowing(true);
                for (int i = list.Count - 1; i >= 0; i--) {
                    pfc.AddCheckpoint(list[i]);
                }
            }

            complete.Invoke();

            return true;
        }
    }

    public class RunCreatedObjectAction : ActionBase {
        /// <summary>
        /// Blackboard keys written on the spawned helper and read back by the two deprecated
        /// on-finish actions above.
        /// </summary>
        public static readonly Str str_startPosition = Str.create("startPosition");
        public static readonly Str str_finishPosition = Str.create("finishPosition");
        public static readonly Str str_targetEntity = Str.create("targetEntity");
        private Str myTargetDot, myRole;
        /// <summary>
        /// Chooses between an async path search and a single direct checkpoint; it defaults to
        /// false when absent.
        /// </summary>
        private bool isFindPath;

        public override ActionBase createInstance() {
            return new RunCreatedObjectAction();
        }

        protected override void saveToJson(JsonSerializer json) {
            base.saveToJson(json);
            json.add("findPath", isFindPath);
            json.addNotEmpty("targetDot", myTargetDot);
            json.addNotEmpty("role", myRole);
        }

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            isFindPath = json.getBool("findPath", false);
            myTargetDot = json.getStr("targetDot");
            myRole = json.getStr("role");
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity)) {
                // The acting entity must have a UnitWorkComponent. A null order only produces a
                // log line, and complete still runs.
                WorkOrder workRequest = entity.get<UnitWorkComponent>(UnitWorkComponent.index).GetWorkOrder();
                if (workRequest != null) {
                    EntityTransform myTransformComponent = entity.get<EntityTransform>(EntityTransform.index);
                    // The helper is created from myRole on the acting entity's layer.
                    Core.Entity newEntity = GameContext.gameObjectDescriptorManager.createAndBindEntity(myRole, myTransformComponent.GetLayer(), true);
                    // BlackboardComponent, MeshAnimatorComponent and EntityTransform must come
                    // with the role's entity. Speed, orientation and path follower components are
                    // added if they are missing.
                    BlackboardComponent blackBoardComponent = newEntity.get<BlackboardComponent>(BlackboardComponent.index);
                    MeshAnimator maNew = newEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                    EntityTransform newTransformComponent = newEntity.get<EntityTransform>(EntityTransform.index);
                    SpeedComponent speed = newEntity.getOrAdd<SpeedComponent>(SpeedComponent.index);
                    OrientationComponent newOrientationComponent = newEntity.getOrAdd<OrientationComponent>(OrientationComponent.index);
                    UnitsManager.insertBrain(newEntity, SystemStrings.str_pathFollowing, myRole);
                    PathFollowerComponent pfc = newEntity.getOrAdd<PathFollowerComponent>(PathFollowerComponent.index);

                    Core.Entity targetEntity = workRequest.TargetEntity;
                    // Worked example: a unit at (10, 5) facing (1, 0) gives a start of (10 + 1·-1,
                    // 5 + 0·-0.5) = (9, 5), while facing (0, 1) gives (10, 4.5). The x and y
                    // offsets use different factors.
                    Vector2 originOffsetFinish = new Vector2(-1f, -0.5f);
                    Vector3 orientation = SteeringUtils.orientationToVector(entity.get<OrientationComponent>(OrientationComponent.index).GetOrientation());
                    Vector3 startPos = new Vector3(orientation.x * originOffsetFinish.x + myTransformComponent.GetX(),
                        orientation.y * originOffsetFinish.y + myTransformComponent.GetY(), myTransformComponent.GetZ());
                    newTransformComponent.SetPosition(startPos);
                    newTransformComponent.ApplyChanges();
                    Vector3 finishPosition = DotsComponent.GetDotPosition(targetEntity, myTargetDot);
                    // A fixed speed applies to every spawned helper; it is not read from JSON.
                    speed.SetExactSpeed(0.045f);

                    // Stored so that the deprecated on-finish actions can later find the target,
                    // the start and the finish.
                    blackBoardComponent.SetEntity(str_targetEntity, targetEntity);
                    pfc.SetTarget(targetEntity);
                    blackBoardComponent.SetVector3(str_startPosition, startPos);
                    blackBoardComponent.SetVector3(str_finishPosition, finishPosition);

                    if (isFindPath) {
                        // The helper stays hidden until its path is ready, and the job processor
                        // callback below shows it again.
                        maNew.setActive(false);
                        GameContext.pathFinder.queueAsyncJob(() => {
                            // This lambda runs on the path finder's async queue. The animator is
                            // restored later through jobProcessor.Schedule, not from within this
                            // lambda.
                            int palLayerMask = pfc.GetThresholdIndex();
                            SpotNode startSpot = SpotManager.findNearestSpot(startPos);
                            SpotNode targetSpot = SpotManager.findNearestSpot(finishPosition);
                            // The spot returned for reaching the target entity is preferred. When
                            // that spot is null, the goal is the spot nearest the finish dot.
                            SpotNode cornerSpot =
                                SpotManager.getTargetSpotIfPathExist(startSpot, targetEntity, palLayerMask, out bool validatedTargetEntity);
                            if (cornerSpot == null) {
                                cornerSpot = targetSpot;
                            }
                            IIndexedCollection<SpotNode> info = null;
                            // The target's busy spots are passed to path finding when the target
                            // has a descriptor component; otherwise null is passed.
                            GameObjectDescriptorComponent component = targetEntity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                            if (component != null) {
                                info = component.GetBusySpots();
                            }

                            // The follower's existing found-path list is passed into
                            // runPathFinding, and the resulting list is stored back on the
                            // follower.
                            PooledList<SpotNode> _path = pfc.GetFoundPath();

                            PooledList<SpotNode> list = PathFinderServer.runPathFinding(newEntity, startSpot, cornerSpot, palLayerMask, _path, false, info, null, null);
                            pfc.SetFoundPath(list);
                            pfc.SetFindingProcess(PathFindingProcess.Found);
                            pfc.SetIsFollowing(true);
                            // Every path node is also added as a checkpoint, in path order.
                            for (var i = 0; i < list.GetCount(); i++) {
                                pfc.AddCheckpoint(list.GetItem(i));
                            }
                            pfc.SetTempTargetSpot(cornerSpot);

                            GameContext.jobProcessor.Schedule(0L, () => {
                                // The helper may have died while its path was computed, so the run
                                // sequence and visibility are restored only for a live entity.
                                if (newEntity != null && newEntity.isAlive()) {
                                    maNew.setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
                                    maNew.setActive(true);
                                }
                            }, "run delegate", false);
                        });
                    } else {
                        // In direct mode, the run sequence starts with Force and a single
                        // checkpoint leads to the finish dot without any path search.
                        maNew.setSequence(SystemStrings.str_run0, SequenceSwitchType.Force);
                        pfc.SetIsFollowing(true);
                        pfc.AddCheckpoint(new SpotNode(-1, finishPosition.x, finishPosition.y, 0.1f, newTransformComponent.GetLayer()));
                    }
                }
                else {
                    GameContext.GetLogger(LogLevel.debug)?.Log("workRequest = null, RunCreatedObjectAction");
                }
            }
            complete.Invoke();
            return true;
        }
    }
}
