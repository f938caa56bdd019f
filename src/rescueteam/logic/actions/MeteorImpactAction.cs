/*
 * Resolves a meteor hit when the action's conditions hold. It spawns a demolition effect entity at
 * the meteor entity's position, then applies the target building's own impact setting: destroy,
 * set on fire, or break. The target comes from the meteor's blackboard, and the impact kind from
 * the target's blackboard. The action always completes synchronously and returns true.
 */
using App;
using App.Processing;
using Components;
using Core;
using Spots;
using ni.core;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;


namespace rescueteam.logic.actions 
{
	public class MeteorImpactAction : ActionBase
	{
	    /// <summary>
	    /// Sequence set on the target's animator when it catches fire.
	    /// </summary>
	    public static readonly Str str_work0fire = Str.create("work0Fire");
	    /// <summary>
	    /// Name-component value that the fire and break impacts clear to Str.Empty.
	    /// </summary>
	    public static readonly Str str_pending = Str.create("pending");
	
	    public override ActionBase createInstance ()
		{
			return new MeteorImpactAction();
		}
		
		protected override bool process (FeatureBase feature, Entity entity, ActionHandler complete)
		{
            base.process(feature, entity, complete);
            if ( checkAllConditions(entity) )
            {
                // cretae meteor boom
                Entity boomEntity = GameContext.gameObjectDescriptorManager.createAndBindEntity(Str.create("rtcdemolish1"), -1, false);
                boomEntity.GetComponent<BlackboardComponent>( BlackboardComponent.index ).SetNameComponentData( Str.create("boom1") );
                EntityTransform targetApp = entity.GetComponent<EntityTransform>( EntityTransform.index );
                EntityTransform boomApp = boomEntity.GetComponent<EntityTransform>( EntityTransform.index );
                boomApp.SetX(targetApp.GetX());
                boomApp.SetY(targetApp.GetY());
                boomApp.SetZ(-100);
                boomApp.ApplyChanges();
                GameContext.gameObjectDescriptorManager.bindEntity(boomEntity, null);

                // destroy / fire / break buildings
                Entity targetEntity = entity.GetComponent<BlackboardComponent>( BlackboardComponent.index ).GetEntity(RescueTeamStrings.str_meteorTarget);
                Str impactAction = targetEntity.GetComponent<BlackboardComponent>( BlackboardComponent.index ).GetStr(RescueTeamStrings.str_actionOnImpact);

                // Any other value of actionOnImpact, including an empty one, leaves the target
                // unchanged; only the effect entity is spawned.
                if (impactAction == RescueTeamStrings.str_destroy)
                {
                    destroyOnImpact(targetEntity);
                }
                else if (impactAction == RescueTeamStrings.str_fire)
                {
                    fireOnImpact(targetEntity);
                }
                else if (impactAction == RescueTeamStrings.str_break)
                {
                    breakOnImpact(targetEntity);
                }
            }
            complete();
            return true;
		}

	    /// <summary>
	    /// The target is removed at once, with DestroyAnimation.none.
	    /// </summary>
	    private void destroyOnImpact (Entity target)
	    {
	        EntityUtils.destroyGameplayEntity( target, DestroyAnimation.none );
	    }

	    /// <summary>
	    /// Forces the fire sequence even when another sequence is playing. It clears a pending
	    /// name, then rebinds the target unless its transform is marked as decor.
	    /// </summary>
	    private void fireOnImpact (Entity target)
	    {
	        target.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index ).GetMeshAnimator().setSequence(str_work0fire, SequenceSwitchType.Force);
	        BlackboardComponent state = target.GetComponent<BlackboardComponent>( BlackboardComponent.index );
	        if( state.GetNameComponentData() == str_pending )
	            state.SetNameComponentData( Str.Empty );
	        
	        if( !target.GetComponent<EntityTransform>( EntityTransform.index ).IsDecor() )
                GameContext.gameObjectDescriptorManager.bindEntity(target, null);
	    }

        /// <summary>
        /// Same steps as fireOnImpact, except that the sequence forced on the target is
        /// SystemStrings.str_work0.
        /// </summary>
        private void breakOnImpact (Entity target)
        {
            target.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index ).GetMeshAnimator().setSequence(SystemStrings.str_work0, SequenceSwitchType.Force);
            BlackboardComponent state = target.GetComponent<BlackboardComponent>( BlackboardComponent.index );
            if( state.GetNameComponentData() == str_pending )
                state.SetNameComponentData( Str.Empty );

            if( !target.GetComponent<EntityTransform>( EntityTransform.index ).IsDecor() )
                GameContext.gameObjectDescriptorManager.bindEntity(target, null);
        }
	}
}
