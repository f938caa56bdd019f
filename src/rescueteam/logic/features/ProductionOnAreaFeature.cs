/*
 * Ties a production entity's running state to whether its 2D position is connected to a named
 * production area. checkConnectionToProductionArea resumes or pauses production from that check.
 * onProductionStart and onProductionStop set the animation sequence and the blackboard description
 * to match. The blackboard flag electricindicatorShown links the two hooks: a disconnected stop
 * sets it and creates the indicator, and the next start clears it and fires ElectricityAddedEvent.
 */
using ni.game.logic;
using ni.game.logic.features;
using ni.game.based;
using ni.game.logic.Indicators;
using ni.serialization;
using ni.utils.str;
using ni.utils.math;
using rescueteam.ui;
using App;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace rescueteam.logic.features
{
	public class ProductionOnAreaFeature :  ProductionFeature
	{
		/// <summary>
		/// Name of the area checked against the entity's position; loadFromJson fills it and
		/// defaults it to "productionArea".
		/// </summary>
		private Str productionAreaName = null;
		
		/// <summary>
		/// Sequence names for the disconnected, producing and idle states, read from JSON by
		/// loadFromJson.
		/// </summary>
		private Str noConnectionSequence = Str.Empty;
		private Str productionActiveSequence = Str.Empty;
		private Str productionIdleSequence = Str.Empty;
		
		/// <summary>
		/// Blackboard key set when a disconnected stop has created the electricity indicator.
		/// </summary>
		public static readonly Str str_electricindicatorShown = Str.create("electricindicatorShown");
		private static readonly Str notConnectedDesc = Str.create("%needEnergy_desc%");
		
		public ProductionOnAreaFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
		{
		}
		
		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			
			productionAreaName = json.getStr("productionArea", Str.create("productionArea"));
			
			noConnectionSequence = json.getStr("noConnectionSequence");
			productionActiveSequence = json.getStr("productionActiveSequence");
			productionIdleSequence = json.getStr("productionIdleSequence");
		}

		/// <summary>
		/// When connected, clears the description text and resumes production. When not connected,
		/// forces the no-connection sequence if one is set, shows the need-energy description and
		/// pauses production.
		/// </summary>
		protected override void checkConnectionToProductionArea(Entity entity)
		{
			EntityTransform pos = entity.getComponent<EntityTransform>(EntityTransform.index);
			BlackboardComponent pd = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
			
			if (RescueTeamBuildingCreationManager.isConnectedToProductionArea(pos.GetPosition2D(), productionAreaName.String))
			{
				pd.RemoveValue(SystemStrings.str_descriptionText);
				resumeProduction(entity);
			}
			else
			{
				if (!Str.isNullOrEmpty(noConnectionSequence))
				{
					MeshAnimatorComponent sanim = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
					sanim.GetMeshAnimator().setSequence(noConnectionSequence, ni.animation.mesh.SequenceSwitchType.Force);
				}
				
				pd.SetStr(SystemStrings.str_descriptionText, notConnectedDesc);
				pauseProduction(entity);
			}
		}

		protected override void onProductionStart(Entity entity)
		{
			BlackboardComponent pd = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
			
			MeshAnimatorComponent sanim = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
			sanim.GetMeshAnimator().setSequence(productionActiveSequence, ni.animation.mesh.SequenceSwitchType.Normal);
			
			pd.RemoveValue(SystemStrings.str_descriptionText);
			
			// Only a disconnected stop sets this flag, so ElectricityAddedEvent fires once per
			// such loss rather than on every start.
			if (pd.HasValue(str_electricindicatorShown))
			{
				pd.RemoveValue(str_electricindicatorShown);
				
				GameContext.eventRouter.fireEvent(new ElectricityAddedEvent(entity));
			}
		}

		protected override void onProductionStop(Entity entity)
		{
			EntityTransform pos = entity.getComponent<EntityTransform>(EntityTransform.index);
			
			MeshAnimatorComponent sanim = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
			
			BlackboardComponent pd = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
			
			// A stop while still connected only switches to the idle sequence; otherwise the
			// entity is shown as unpowered and ElectricityLostEvent is fired.
			if (RescueTeamBuildingCreationManager.isConnectedToProductionArea(pos.GetPosition2D(), productionAreaName.String))
			{
				sanim.GetMeshAnimator().setSequence(productionIdleSequence, ni.animation.mesh.SequenceSwitchType.Normal);
				pd.RemoveValue(SystemStrings.str_descriptionText);
			}
			else
			{
				GameContext.eventRouter.fireEvent(new ElectricityLostEvent(entity));
				
				sanim.GetMeshAnimator().setSequence(noConnectionSequence, ni.animation.mesh.SequenceSwitchType.Force);
				
				pd.SetStr(SystemStrings.str_descriptionText, notConnectedDesc);
				
				// The flag keeps repeated disconnected stops from creating a second indicator,
				// although ElectricityLostEvent above still fires on each one.
				if (!pd.HasValue(str_electricindicatorShown))
				{
					pd.SetBool(str_electricindicatorShown, true);
					
					addElectricityIndicator(entity);
				}
			}
		}

		private void addElectricityIndicator(Entity entity)
		{
			// Without a level object no indicator is created, but the caller has already set the
			// flag, so later stops do not retry.
			LevelObject lo = LevelObject.getLevelObject();
			
			if (lo != null)
			{
				// The indicator is created between a temporary reset of the level scale and its
				// restore; keep the restore after the create call.
				lo.temporaryResetLevelScale();
				IndicatorFabric.createIndicator(RescueTeamStrings.str_electricindicator, entity, this, RescueTeamStrings.str_electricindicator, SystemStrings.str_indicator, null);
				lo.restoreLevelScaleAfterTemporaryReset();
			}
		}
	}
}
