/*
 * Spawns a helicopter just outside the level border and sends it toward a building's
 * "parking.point" dot. The spawn position is chosen from whichever border the dot is nearer to,
 * the side or the top. The new entity gets path-following, orientation, speed and thought
 * components. It is then bound to the "heli" descriptor and started on the "heliInit" thought. The
 * action completes whether or not its conditions held.
 */
using App;
using App.Processing;
using Core;
using Components;
using Spots;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.tween;
using ni.tween.ease;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace rescueteam.logic.actions
{
    public class CreateHelicopterAction : ActionBase
    {
        public override ActionBase createInstance()
        {
            return new CreateHelicopterAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process ThrowObject action, , feature:" + feature.getName().String);
            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                Str parkingPointName = Str.create("parking.point");
                
                Vector3 targetPosition = DotsComponent.GetDotPosition(entity, parkingPointName);
                // The Vector2 cast drops the z returned by getHeliSpawnPosition.
                Vector2 spawnPosition = (Vector2)getHeliSpawnPosition((Vector2)targetPosition);
                Entity heliEntity = createHeliEntity(spawnPosition);
                sendHeli(heliEntity, targetPosition);
            }
            complete();
            return true;
        }

        /// <summary>
        /// Components are added before they are fetched. The role passed to SetupMainThought is
        /// read only after bindEntity has bound the "heli" descriptor.
        /// </summary>
        private void sendHeli (Entity entity, Vector3 targetPosition)
        {
            entity.AddComponent(GameContext.entityEngine.GetComponentKey<PathFollowerComponent>());
            
            entity.AddComponent(GameContext.entityEngine.GetComponentKey<OrientationComponent>());
            entity.AddComponent<SpeedComponent>(GameContext.entityEngine.GetComponentKey<SpeedComponent>()).SetRole(RescueTeamStrings.str_heli);
            entity.AddComponent(GameContext.entityEngine.GetComponentKey<ThoughtComponent>());

            entity.GetComponent<PathFollowerComponent>(PathFollowerComponent.index).ClearPath();
            
            var thought = entity.GetComponent<ThoughtComponent>(ThoughtComponent.index);
            var descriptor = entity.GetComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            
            GameContext.gameObjectDescriptorManager.bindEntity(entity, Str.create("heli"));
            
            var workComponent = entity.GetComponent<UnitWorkComponent>(UnitWorkComponent.index);
            workComponent.ApplyWorkerStatus(ni.ee.components.WorkerStatus.None);
            
            thought.SetupMainThought(descriptor.GetGameObjectDescriptor().getRole(), Str.create("heliInit"));
        }
        
        /// <summary>
        /// Auto positioning is turned off before SetPosition, so the entity is placed at the
        /// explicit spawn point.
        /// </summary>
        public Entity createHeliEntity (Vector2 spawnPosition)
        {
            Entity entity = createNewEntity(RescueTeamStrings.str_heli, SystemStrings.str_run0, 29);

            EntityTransform transform = entity.GetComponent<EntityTransform>(EntityTransform.index);
            transform.SetAutoPosition(false);
            transform.SetPosition(spawnPosition);

            return entity;
        }

        /// <summary>
        /// The side is picked by the sign of x, and x = 0 counts as the left side. If the side edge
        /// is nearer than the top, the spawn is 1 unit beyond that edge and raised by the side
        /// distance plus 1. Otherwise it is 1 unit above the top and shifted outward by the top
        /// distance plus 1. Example with MaxLevelX 10 and MaxLevelY 8: a dot at (7, 2) has side
        /// distance 3 and top distance 6, so the spawn is (11, 6). A dot at (2, 7) gives (4, 9).
        /// </summary>
        private Vector3 getHeliSpawnPosition (Vector2 dotPosition)
        {
            const float worldZ = 20;
            float horizontalDistToBorder = LevelObject.MaxLevelY - dotPosition.y;
            
            float resultX;
            float resultY;
            float vertical;
            if (dotPosition.x > 0)
            {
                vertical = (LevelObject.MaxLevelX - dotPosition.x);
                if (vertical < horizontalDistToBorder)
                {
                    resultX = LevelObject.MaxLevelX + 1;
                    resultY = dotPosition.y + vertical + 1;   
                }
                else
                {
                    resultX = dotPosition.x + horizontalDistToBorder + 1;
                    resultY = LevelObject.MaxLevelY + 1;
                }
            }
            else
            {
                vertical = -1 * (LevelObject.MinLevelX - dotPosition.x);
                if (vertical < horizontalDistToBorder)
                {
                    resultX = LevelObject.MinLevelX - 1;
                    resultY = dotPosition.y + vertical + 1;   
                }
                else
                {
                    resultX = dotPosition.x - horizontalDistToBorder - 1;
                    resultY = LevelObject.MaxLevelY + 1;
                }
            }

            return new UnityEngine.Vector3(resultX, resultY, worldZ);
        }

        /// <summary>
        /// Creates and binds an entity for the role on the given layer. It then switches the mesh
        /// animator straight to the requested sequence.
        /// </summary>
        public Entity createNewEntity(Str role, Str sequence, int layer)
        {
            Entity entity = GameContext.gameObjectDescriptorManager.createAndBindEntity(
                role, 
                layer);

            entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().setSequence(sequence, SequenceSwitchType.New);
            return entity;
        }
    }
}
