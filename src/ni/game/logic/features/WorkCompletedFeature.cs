/*
 * Appends one shared action to the feature's actions at load. When the action runs on an entity
 * that has a particles component, it plays a work-completed particle effect at the entity's
 * position. In every case it then reports completion.
 */
using App;
using App.Processing;
using Components;
using Core;
using ni.game.based;
using ni.game.logic.actions;
using ni.serialization;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
  public class WorkCompletedFeature : FeatureBase
  {
    /// <summary>
    /// One static instance is shared by every feature of this type, so it keeps no per-entity
    /// state.
    /// </summary>
    private static readonly Action myCompletedAction = new Action();

    public WorkCompletedFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
    {
    }

    public override void loadFromJson(JsonSerializer featureJson)
    {
      base.loadFromJson(featureJson);
      myActions.add(myCompletedAction);
    }

    private class Action : ActionBase
    {
      protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
      {
        base.process(feature, entity, complete);
        EntityTransform posComp = entity.get<EntityTransform>(EntityTransform.index);
        ParticlesComponent particles = entity.get<ParticlesComponent>(ParticlesComponent.index);
        if (particles != null)
        {
          ParticlesObject particlesObj = particles.FindParticles(SystemStrings.str_workCompleted);
          Vector3 posVec = posComp.GetPosition();
          // Without a named effect, a new upward spray is built from the boot manager's particle
          // texture and sequence; an existing one is stopped first so it restarts. Either way it
          // is added to the level at the entity's position and played.
          if (particlesObj == null)
          {
            particlesObj = ParticlesEffects.upwardSpray(GameContext.GetBootManager().particleTexture,
              GameContext.GetBootManager().particleSequence);
          }
          else
          {
            particlesObj.stop();
          }

          LevelObject.getLevelObject().addChild(particlesObj, posVec);
          particlesObj.play();
        }

        // complete is called synchronously, so the action finishes at once and returns true.
        complete();
        return true;
      }
    }
  }
}
