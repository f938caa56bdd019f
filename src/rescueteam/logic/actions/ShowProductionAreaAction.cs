/*
 * Shows or hides the production-area polygon of a single building, depending on a direction fixed
 * when the action is constructed. Nothing changes while RescueTeamBuildingCreationManager is
 * showing all production areas, when the conditions fail, or when the building has no
 * production-area part. The action always completes synchronously.
 */
using App.Processing;
using Components;
using Core;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.ui.controls;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using rescueteam.ui;
using Entity = Core.Entity;

namespace rescueteam.logic.actions 
{
	public class ShowProductionAreaAction : ActionBase
	{
		/// <summary>
		/// Set in the constructor. createInstance passes it on, so every instance made from this
		/// one keeps the same direction.
		/// </summary>
		private readonly bool myShow;

		public ShowProductionAreaAction (bool show)
		{
			myShow = show;
		}

		public override ActionBase createInstance ()
		{
			return new ShowProductionAreaAction(myShow);
		}
		
		protected override bool process (FeatureBase feature, Entity entity, ActionHandler complete)
		{
            base.process(feature, entity, complete);
            if ( checkAllConditions(entity) && !RescueTeamBuildingCreationManager.isAllProductionShowing )
            {
                MeshPolygon productionPolygon = (MeshPolygon)entity.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index ).GetMeshAnimator().getPart(RescueTeamStrings.str_productionAreaPartName);

                if (productionPolygon != null)
                {
	                if (myShow)
	                {
						RescueTeamBuildingCreationManager.showSingleProductionArea(productionPolygon);
                    }
					else
					{
						RescueTeamBuildingCreationManager.hideSingleProductionArea(productionPolygon);
					}
                }
            }
            complete();
            return true;
		}
	}
}
