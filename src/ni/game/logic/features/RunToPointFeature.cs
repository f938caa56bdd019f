/*
 * Lets a character run to a clicked point when the EnableHeroRun debug setting is on. bind listens
 * for mouse clicks on the character's mesh animator, and any click that is not a left-button click
 * triggers a move. The target is the nearest spot to the cursor. A path is queued only if it
 * exists in both directions from the character's next spot. The route is applied only if the unit
 * has no pending or current work. unbind removes the listener and cancels pathfinding.
 */
using App;
using Components;
using Core;
using ni.algo.graph;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.serialization;
using ni.ui;
using ni.utils;
using ni.utils.debug;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
    public class RunToPointFeature : FeatureBase
    {
        private IListenerHolder RBClickListener;

        public RunToPointFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index,
        chain)
        {
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
        }

        public override void bind(Entity entity)
        {
            // With the setting off at bind time, no listener is registered at all.
            if (!DebugConfig.getBool("EnableHeroRun", false))
            {
                return;
            }
            base.bind(entity);
            MeshAnimator meshAnim = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            RBClickListener = meshAnim.listenEvents<MouseClickEvent>(evt =>
            {
                // The setting is checked again on every click, so turning it off stops the
                // behaviour without unbinding.
                if (!DebugConfig.getBool("EnableHeroRun", false))
                {
                    return;
                }
                if (!evt.isLeftButtonClick)
                {
                    sendCharacterToPoint(entity);
                }
            });

        }

        public override void onStopFollowingAtPlace(Entity entity)
        {
            base.onStopFollowingAtPlace(entity);
            // Switches the animation back to idle once the character stops following its path.
            entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator()
                .setSequence(SystemStrings.str_idle, SequenceSwitchType.Normal);
        }

        public override void unbind(Entity entity)
        {
            base.unbind(entity);
            if (RBClickListener != null)
            {
                RBClickListener.unlisten();
            }
            // Pathfinding is cancelled only when the entity has a path follower.
            PathFollowerComponent pathFollowerComponent = entity.get<PathFollowerComponent>(PathFollowerComponent.index);
            if (pathFollowerComponent != null)
            {
                pathFollowerComponent.CancelPathFinding();
            }
        }
        
        private void sendCharacterToPoint(Entity character)
        {
            GameObjectDescriptor goc = character.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor();
            UnitWorkComponent unitWorkComponent = character.get<UnitWorkComponent>(UnitWorkComponent.index);
            MeshAnimator meshAnimator = character.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();

            Str role = goc.getRole();
            // The cursor's world point is shifted by the level object's local position before the
            // nearest spot is looked up.
            Transform target = LevelObject.getLevelObject().transform;
            SpotNode nearestSpot =
                SpotManager.findNearestSpot(
                    GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint()) - target.localPosition);
            if (nearestSpot == null)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("Не существует такого пути");
                return;
            }

            PathFollowerComponent pathFollowerComponent = character.get<PathFollowerComponent>(PathFollowerComponent.index);
            // Paths start from the spot the follower is heading to next. Clicking near that same
            // spot does nothing, and a path must exist in both directions or the move is logged
            // and dropped.
            SpotNode spotStart = pathFollowerComponent.GetNextSpot();
            if (spotStart == nearestSpot)
            {
                return;
            }
            else if (!SpotManager._sys_isPathExist(spotStart, nearestSpot, pathFollowerComponent.GetThresholdIndex(), null)
                || !SpotManager._sys_isPathExist(nearestSpot, spotStart, pathFollowerComponent.GetThresholdIndex(), null))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("Путь заблокирован или отсутствует");
                return;
            }

            pathFollowerComponent.QueuePathFinding(spotStart, nearestSpot, pathFollowerComponent.GetThresholdIndex(),
                new PathFinderServer.PathFindingResult((path, finishSpotLayer) =>
                {
                    // The route is applied only when there is no queued work for the unit's role
                    // and the unit has no work order. Otherwise the found path is ignored.
                    if (!UnitWorkQueue.isThereWork(role) && unitWorkComponent.GetWorkOrder() == null)
                    {
                        // Если юнит не делает ничего полезного
                        meshAnimator.setSequence(SystemStrings.str_run0, SequenceSwitchType.Force);
                        // Any previous trip is cleared before the new checkpoints are added.
                        pathFollowerComponent.ClearTrip();
                        pathFollowerComponent.SetIsFollowing(true);
                        // Checkpoints start from the second path item, so the first item is never
                        // added.
                        for (int i = 1; i < path.GetCount(); i++)
                        {
                            pathFollowerComponent.AddCheckpoint(path.GetItem(i));
                        }
                    }
                }));
        }
    }
}
