/*
 * Moves the labeled worker base to the acting entity's position behind a fade-out and fade-in,
 * while level-logic time is paused. The first entity labeled myWorkerBaseLabel is the base. The
 * park position for the main-role worker is computed from the base dot whose data matches that
 * role. The acting entity's animator is hidden and the base fades out. The base is then moved, its
 * parked workers follow, and the other workers are detached. After the base fades back in,
 * main-role workers are parked and time is resumed. Finally "canMoveBase" is incremented, the
 * acting entity's animator is destroyed, and complete is called. process returns false while the
 * tweens run.
 */
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.animation.mesh;
using ni.ee.components;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.serialization;
using ni.tween;
using ni.utils;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions.movement
{
    public class MoveWorkerBaseAction : ActionBase
    {
        /// <summary>
        /// Logic variable raised by 1 each time a move finishes.
        /// </summary>
        private static readonly Str str_variableForMoving = Str.create("canMoveBase");
        private Str myWorkerBaseLabel;
        private Str myMainWorkerRole;

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("workerBaseLabel", myWorkerBaseLabel);
            json.addNotEmpty("mainWorkerRole", myMainWorkerRole);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            // Falls back to SystemStrings.str_workerBase when no label is configured.
            myWorkerBaseLabel = json.getStr("workerBaseLabel", SystemStrings.str_workerBase);
            myMainWorkerRole = json.getStr("mainWorkerRole");
        }


        public override ActionBase createInstance()
        {
            return new MoveWorkerBaseAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)
                ?.Log("red", "Process MoveWorkerBaseAction action, feature:" + feature.getName().String,
                    ArrayExt.emptyObjectArray);

            Entity workerBase = BlackboardComponent.GetFirstLabeledEntity(myWorkerBaseLabel);

            if (workerBase != null)
            {
                MeshAnimator entityMA = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                // Captured before the animator is deactivated; it becomes the base's new position.
                Vector3 newPosition = entityMA.TransformDataComponent.GetPosition();

                Dot mainWorkerDotData = workerBase.get<DotsComponent>(DotsComponent.index).FindDotByData(myMainWorkerRole);

                // Example: entity at (10,0,5) plus dot offset (1,0,-2) gives (11,0,3).
                Vector3 mainWorkerNewPosition = newPosition + mainWorkerDotData.myPosition;

                entityMA.setActive(false);

                // The pause is lifted only in the innermost delegate, after the show tween
                // completes.
                TimeManager.SetPauseByLevelLogic(true);

                MeshAnimator workerBaseMA = workerBase.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();

                // The fade tweens are cached on the base's tween component under shared names,
                // created on first use, and reused afterwards.
                ITween workerBaseHideTween = EntityUtils.getTweenFromTweenComponent(workerBase, SystemStrings.str_alphaTweenHide);
                if (workerBaseHideTween == null)
                {
                    workerBaseHideTween = TweenEffects.alphaEffect(workerBaseMA,
                        false, 1, 0, 1);
                    EntityUtils.addTweenToTweenComponent(workerBase, SystemStrings.str_alphaTweenHide,
                        workerBaseHideTween);
                }

                // Rewinding makes a reused cached tween play again from its start.
                workerBaseHideTween.rewind();
                TweenEngine.addTween(workerBaseHideTween);

                workerBaseHideTween.setTweenCompletedDelegate(() =>
                {
                    // The base is moved while it is fully faded out.
                    setPositionToWorkerBase(workerBase, newPosition);

                    ITween workerBaseShowTween =
                        EntityUtils.getTweenFromTweenComponent(workerBase, SystemStrings.str_alphaTweenShow);
                    if (workerBaseShowTween == null)
                    {
                        workerBaseShowTween =
                            TweenEffects.alphaEffect(workerBaseMA, false, 0, 1, 1);
                        EntityUtils.addTweenToTweenComponent(workerBase, SystemStrings.str_alphaTweenShow,
                            workerBaseShowTween);
                    }

                    workerBaseShowTween.rewind();
                    TweenEngine.addTween(workerBaseShowTween);
                    workerBaseShowTween.setTweenCompletedDelegate(() =>
                    {
                        UnitWorkComponent.ParkWorkersAtPosition(myMainWorkerRole, mainWorkerNewPosition);

                        TimeManager.SetPauseByLevelLogic(false);

                        GameContext.logicManager.getVariable(str_variableForMoving, 0).inc(1);

                        entityMA.destroy();
                        complete();
                    });
                });
            }
            else
            {
                // Without a base, only a warning is logged and the action completes at once; the
                // entity stays active.
                GameContext.GetWarningLogger(LogLevel.debug)
                    ?.Log("red", "MoveWorkerBaseAction. База рабочих не найдена, label для поиска = " +
                                 myWorkerBaseLabel, ArrayExt.emptyObjectArray);
                complete();
                return true;
            }


            return false;
        }

        /// <summary>
        /// Handles each WorkerBaseFeature on the base. For each one, it sets and applies the base
        /// transform. Parked workers are moved to the spawn dot. Every other worker has its base
        /// links cleared and is removed from the base.
        /// </summary>
        private static void setPositionToWorkerBase(Entity workerBaseEntity, Vector3 newPosition)
        {
            GameObjectDescriptor godWorkerBase = workerBaseEntity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor();

            EntityTransform tcWorkerBase = workerBaseEntity.get<EntityTransform>(EntityTransform.index);
            System.Collections.Generic.IReadOnlyList<FeatureBase>
                features = godWorkerBase.getAllFeatures();
            for (int i = 0; i < features.Count; i++)
            {
                if (features[i] is WorkerBaseFeature wbf)
                {
                    WorkerBase workerBase = wbf.WorkerBase;

                    //change position of worker base
                    tcWorkerBase.SetPosition(newPosition);
                    tcWorkerBase.ApplyChanges();

                    //change position of all workers in base
                    Vector3 workersSpawnPosition =
                        DotsComponent.GetDotPosition(workerBaseEntity, wbf.getSpawnDotRaw());
                    EntityList<Entity> workers = workerBase.Workers;
                    // Walks backwards because removeWorker shrinks the list during the loop.
                    for (int j = workers.count() - 1; j >= 0; j--)
                    {
                        if (workers.getAt(j).get<BlackboardComponent>(BlackboardComponent.index).HasValue(SystemStrings.str_worker_parked))
                        {
                            //change position of parked worker
                            EntityTransform tcWorker = workers.getAt(j).get<EntityTransform>(EntityTransform.index);
                            tcWorker.SetPosition(workersSpawnPosition);
                            tcWorker.ApplyChanges();
                        }
                        else
                        {
                            //remove simple worker
                            UnitWorkComponent workerJC = workers.getAt(j).get<UnitWorkComponent>(UnitWorkComponent.index);
                            // TargetBase is cleared only when it is the same base as CurrentBase;
                            // a different target base is kept.
                            if (workerJC.CurrentBase.Equals(workerJC.TargetBase))
                            {
                                workerJC.TargetBase = null;
                            }

                            workerJC.CurrentBase = null;
                            workerBase.removeWorker(workers.getAt(j));
                        }
                    }
                }
            }
        }
    }
}
