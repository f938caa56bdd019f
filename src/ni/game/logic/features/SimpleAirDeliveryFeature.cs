/*
 * Runs a two-stage delivery by a flying agent, tracked by a stage value on the agent's blackboard.
 * Binding resets the stage to 0 unless a delivery is already at stage 1. When the agent stops at
 * stage 0, the stage moves to 1. The agent then flies off the bottom of the level along the line
 * from spawn to target, and a box entity flies to the building's item spawn dot. Stopping again at
 * stage 1 destroys the agent. The movement and entity-creation helpers are public static, so other
 * code can reuse them.
 */
using App;
using Components;
using Core;
using ni.animation.mesh;
using ni.game.based;
using ni.game.spots;
using ni.utils;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
  public class SimpleAirDeliveryFeature : FeatureBase
  {
    private static readonly Str str_path_stage = Str.create("simpleDelivery.stage");

    /// <summary>
    /// These blackboard keys are public; this class only reads them from the agent's blackboard.
    /// </summary>
    public static readonly Str str_path_spawnPosition =
      Str.create("simpleDelivery.spawnPosition");

    public static readonly Str str_path_targetPosition =
      Str.create("simpleDelivery.targetPosition");

    public static readonly Str str_path_customVars =
      Str.create("simpleDelivery.customVars");

    public static readonly Str str_path_variablesString =
      Str.create("simpleDelivery.variablesString");
    
    public static readonly Str str_path_building =
      Str.create("simpleDelivery.building");

    public static readonly Str str_birdRole = Str.create("bird");
    public static readonly Str str_boxRole = Str.create("birdbox");
    private static readonly Str str_boxVarName = Str.create("boxResource");

    public SimpleAirDeliveryFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : 
      base(bindingKey, index, chain)
    {
    }

    public override void bind(Entity entity)
    {
      base.bind(entity);
      BlackboardComponent blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);
      object Object = blackboard.GetObject(str_path_stage);
      // The stored object is unboxed as int; stage 1 means the agent is already delivering, so
      // rebinding keeps it.
      if (Object != null && (int)Object == 1)
      {
        // already in progress
        return;
      }
      blackboard.SetInt(str_path_stage, 0);
    }

    public override void unbind(Entity entity)
    {
      base.unbind(entity);
      // Removing the key on unbind means a later bind starts again from stage 0.
      entity.get<BlackboardComponent>(BlackboardComponent.index).RemoveValue(str_path_stage);
    }

    public override void onStopFollowingAtPlace(Entity entity)
    {
      base.onStopFollowingAtPlace(entity);
      BlackboardComponent blackboard = entity.get<BlackboardComponent>(BlackboardComponent.index);
      // A missing stage also reads as 0 through the default.
      if (blackboard.GetInt(str_path_stage, 0) == 0)
      {
        blackboard.SetInt(str_path_stage, 1);
        Vector3 spawnPosition = blackboard.GetVector3(str_path_spawnPosition);
        Vector3 targetPosition = blackboard.GetVector3(str_path_targetPosition);
        // The agent flies at the configured bird speed on layer 29, while the box, created at the
        // agent's position, flies at 0.03 on layer 28.
        sendObject(entity, getExitPosition(spawnPosition, targetPosition), ConfigConstants.BirdSpeed(), 29);
        Entity building = blackboard.GetEntity(str_path_building);
        Entity box = createBoxEntity(entity, building);
        sendObject(box, DotsComponent.GetDotPosition(building, SystemStrings.str_spawn_item), 
          0.03f, 28);
        return;
      }
      // Any stage other than 0, which is reached only after the exit flight, ends with the agent
      // destroyed.
      EntityUtils.destroyGameplayEntity(entity);
    }

    /// <summary>
    /// Adds or reuses path follower, orientation, speed, descriptor and thought components, queues
    /// one checkpoint at the target on the given layer, and sets the main thought to path following
    /// for the entity's role.
    /// </summary>
    public static void sendObject(Entity entity, Vector2 targetPosition, float speed, int layer)
    {
      PathFollowerComponent pathFollower = entity.getOrAdd<PathFollowerComponent>(PathFollowerComponent.index);
      entity.getOrAdd<OrientationComponent>(OrientationComponent.index);
      SpeedComponent speedComponent = entity.getOrAdd<SpeedComponent>(SpeedComponent.index);
      speedComponent.SetExactSpeed(speed);
      pathFollower.AddCheckpoint(new SpotNode(-1, targetPosition.x, targetPosition.y, 0.1f, layer, null, true));
      
      var gameObjectDescriptorComponent =
        entity.getOrAdd<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
      var thought = entity.getOrAdd<ThoughtComponent>(ThoughtComponent.index);
      thought.SetupMainThought(gameObjectDescriptorComponent.GetGameObjectDescriptor().getRole(),
        SystemStrings.str_pathFollowing);
    }

    /// <summary>
    /// Extends the line through posA and posB down to one unit below the level's minimum Y and
    /// returns the point where it crosses. With posA (0,10), posB (2,6) and MinLevelY 0: k = -2,
    /// bottomY = -1, and x = (-1-10)/-2 + 0 = 5.5, giving (5.5, -1).
    /// </summary>
    Vector2 getExitPosition(Vector2 posA, Vector2 posB)
    {
      float k = (posB.y - posA.y) / (posB.x - posA.x);
      float bottomY = LevelObject.MinLevelY - 1f;
      return new Vector2((bottomY - posA.y) / k + posA.x, bottomY);
    }

    /// <summary>
    /// The box takes the agent's current 2D position and a reference to the building. Its
    /// boxResource string comes from the level string named by the agent's customVars key; if that
    /// string is empty, the agent's variablesString is copied instead.
    /// </summary>
    Entity createBoxEntity(Entity agent, Entity buildingEntity)
    {
      Entity toyBoxEntity = createNewEntity(str_boxRole, SystemStrings.str_work1, 28);
      EntityTransform toyBoxPositionComponent = toyBoxEntity.get<EntityTransform>(EntityTransform.index);
      EntityTransform agentPositionComponent = agent.get<EntityTransform>(EntityTransform.index);
      toyBoxPositionComponent.SetPosition(agentPositionComponent.GetPosition2D());
      var levelObject = LevelObject.getLevelObject();
      var blackboardComponent = agent.get<BlackboardComponent>(BlackboardComponent.index);
      string customVariablesAsString =
        levelObject.getLevelString(blackboardComponent.GetStr(str_path_customVars)).ToString();
      var boxBlackboardComponent = toyBoxEntity.get<BlackboardComponent>(BlackboardComponent.index);
      if (string.IsNullOrEmpty(customVariablesAsString))
      {
        boxBlackboardComponent.SetString(str_boxVarName,
          blackboardComponent.GetString(str_path_variablesString));
      }
      else
      {
        boxBlackboardComponent.SetString(str_boxVarName, customVariablesAsString);
      }

      boxBlackboardComponent.SetEntity(SystemStrings.str_building, buildingEntity);
      return toyBoxEntity;
    }

    /// <summary>
    /// Creates and binds an entity of the given role on the layer, then starts the given sequence
    /// as new on its mesh animator, which the entity must have.
    /// </summary>
    public static Entity createNewEntity(Str role, Str sequence, int layer)
    {
      Entity entity = GameContext.gameObjectDescriptorManager.createAndBindEntity(role, layer, true);
      MeshAnimatorComponent anim = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
      anim.GetMeshAnimator().setSequence(sequence, SequenceSwitchType.New);
      return entity;
    }
  }
}
