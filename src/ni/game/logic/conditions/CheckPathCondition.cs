/*
 * Makes a condition true once a path exists from the entity to the first entity carrying a
 * configured role. CheckPathCondition only reads the role and hands it to a CheckPath. CheckPath
 * listens for action and entity-bind events, and on each relevant event defers a path search to
 * the gameplay processor until the level has loaded. check returns the cached result without
 * searching, and after the first success the listeners are dropped. Listeners are also dropped
 * when the feature unbinds from the entity's descriptor.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Components;
using Core;
using ni.algo.graph;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.conditions
{
  
  public class CheckPathCondition : FeatureCondition
  {
    private Str myTargetRole;

    public override void loadFromJson(JsonSerializer conditionJson)
    {
      base.loadFromJson(conditionJson);
      myTargetRole = conditionJson.getStr("targetRole");
    }

    public override void createCondition(Entity entity, ConditionBlock conditionBlock, FeatureBase feature)
    {
      CheckPath condition = new CheckPath(conditionBlock) {type = ConditionType.checkPath};
      condition.initialize(entity, feature, myTargetRole);
    }
  }

  class CheckPath : Condition
  {
    /// <summary>
    /// Only ever set to true in this class, so once a path is found the condition stays true.
    /// </summary>
    public bool myResult;
    /// <summary>
    /// Set after the first deferred search has run with the level loaded; until then check keeps
    /// the latest caller's callback.
    /// </summary>
    public bool myInitCompleted;
    private Str myTargetRole;
    private Entity myEntity;
    private ActionHandler myCurrentTrueDelegate;
    
    private IListenerHolder myHolderActionEvent;
    private IListenerHolder myHolderBindEvent;
    /// <summary>
    /// Keeps a burst of events from scheduling several deferred searches at once.
    /// </summary>
    private bool myCheckQueued;
    public CheckPath(ConditionBlock conditionBlock, ConditionCheck checkDelegate = null) : base(conditionBlock, checkDelegate)
    {
      
    }

    /// <summary>
    /// Before the first search completes, the callback is stored so it fires as soon as a path is
    /// found; a later caller's callback replaces an earlier one.
    /// </summary>
    public override bool check(Entity entity, ActionHandler onTrueDelegate = null)
    {
      if (!myInitCompleted)
      {
        myCurrentTrueDelegate = onTrueDelegate;
      }

      return myResult;
    }

    public void initialize(Entity entity, FeatureBase feature, Str targetRole)
    {
      myTargetRole = targetRole;
      myEntity = entity;
      
      var descriptorComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
      myHolderActionEvent = GameContext.eventRouter.registerListener<ActionEvent>(onActionEvent);
      myHolderBindEvent = GameContext.eventRouter.registerListener<EntityBindEvent>(onBindEvent);
      // Ties listener removal to the feature being unbound from the entity.
      descriptorComponent.AddUnbindCallback(feature, unlistenEvents);
      queueCheck();
    }

    void unlistenEvents()
    {
      if (myHolderActionEvent != null)
      {
        myHolderActionEvent.unlisten();
        myHolderActionEvent = null;
      }
      if (myHolderBindEvent != null)
      {
        myHolderBindEvent.unlisten();
        myHolderBindEvent = null;
      }
    }

    private void onActionEvent(ActionEvent evt)
    {
      // Only a spot being unblocked or gameplay starting triggers a new search; other actions are
      // ignored.
      if (evt.ACTION == "SpotUnblocked" || evt.ACTION == "gameplay" + SystemStrings.str_colon + FeatureBase.str_started)
      {
        queueCheck();
      }
    }

    private void onBindEvent(EntityBindEvent evt)
    {
      queueCheck();
    }

    void queueCheck()
    {
      if (!myCheckQueued)
      {
        myCheckQueued = true;
        // defer to wait for all entities being created
        GameContext.gameplayProcessor.Schedule(0, () =>
        {
          // If the entity has died nothing runs and myCheckQueued stays true, so later events
          // schedule nothing more.
          if (myEntity.isAlive())
          {
            LevelObject levelObject = LevelObject.getLevelObject();
            // queue check until level load completed
            if (levelObject != null && levelObject.isLevelLoaded)
            {
              executeCheckPath();
              myInitCompleted = true;
            }
            else
            {
              // Clearing the flag first lets queueCheck schedule again, so the search is
              // rescheduled with zero delay until the level is loaded.
              myCheckQueued = false;
              queueCheck();
            }
          }}, "checkPath");
      }
    }

    void executeCheckPath()
    {
      myCheckQueued = false;
      // Only the first entity with the role is tried; no targets or a dead first target leaves the
      // result false.
      List<Entity> targetEntities = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(myTargetRole);
      if (targetEntities != null && targetEntities.Count > 0)
      {
        Entity targetEntity = targetEntities[0];
        if (targetEntity.isAlive())
        {
          MeshAnimatorComponent meshAnimatorComponent = myEntity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
          // The threshold stays 0 unless the entity has a mesh animator, in which case SpotManager
          // supplies one by the animator's name.
          int blockedThreshold = 0;
          if (meshAnimatorComponent != null && meshAnimatorComponent.GetMeshAnimator() != null)
          {
            blockedThreshold = SpotManager.getUnitThreshold(meshAnimatorComponent.GetMeshAnimator().getName());
          }

          if (PathFinderServer.isPathExist(myEntity, targetEntity, blockedThreshold))
          {
            myResult = true;
            unlistenEvents();
          }
        }
      }

      // After a failed first search the stored callback is dropped, and because myInitCompleted is
      // then true check stores no new one, so a later success is seen only by polling check.
      if (myResult)
      {
        if (myCurrentTrueDelegate != null)
        {
          myCurrentTrueDelegate();
          myCurrentTrueDelegate = null;
        }
      }
      else
      {
        myCurrentTrueDelegate = null;
      }
    }
  }
}
