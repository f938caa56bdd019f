/*
 * Gives a building a production area when the action's conditions hold. The area is added as a
 * part of the building's mesh and registered as terrain, and a duplicate terrain polygon is placed
 * on the level. An unbind callback removes the area when the building's entity is unbound. After
 * that, production is activated, and the level copy is hidden when BuildingCreationManager has no
 * created entity. The action always completes synchronously.
 */
using rescueteam.ui;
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
using ni.utils;
using ni.utils.str;
using ni.ui.controls;
using UnityEngine;
using Entity = Core.Entity;


namespace rescueteam.logic.features 
{
	public class AddProductionAreaAction : ActionBase
	{
		public override ActionBase createInstance ()
		{
			return new AddProductionAreaAction();
		}
		
		protected override bool process (FeatureBase feature, Entity entity, ActionHandler complete)
		{
            base.process(feature, entity, complete);
		    if (checkAllConditions(entity) )
		    {
		        // Add Production Area
		        MeshAnimator buildingMeshAnimator = entity.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index ).GetMeshAnimator();
		        EntityTransform entityAppearanceComponent = entity.GetComponent<EntityTransform>( EntityTransform.index );
		        BuildingCreationManager.addProductionPart(buildingMeshAnimator, RescueTeamStrings.str_productionAreaPartName);
		        // The part is fetched after addProductionPart has run, so it is the polygon that
		        // call added to the animator.
		        MeshPolygon productionPolygon = (MeshPolygon)buildingMeshAnimator.getPart(RescueTeamStrings.str_productionAreaPartName);
		        RescueTeamBuildingCreationManager.addProductionAreaPartTerrain(productionPolygon);

                // The level copy is positioned using the building's entity transform and is the
                // polygon whose alpha may be lowered below.
                TerrainPolygon terrainPolygon = RescueTeamBuildingCreationManager.addDuplicateProductionTerrainOnLevel(productionPolygon, entityAppearanceComponent);
                // The callback is registered under this feature. It passes productionPolygon, the
                // mesh part, to removeProductionPolygon.
                entity.GetComponent<GameObjectDescriptorComponent>( GameObjectDescriptorComponent.index ).AddUnbindCallback( feature, delegate
		                                                                                                                {
		                                                                                                                    RescueTeamBuildingCreationManager.removeProductionPolygon(productionPolygon);
		                                                                                                                } );

		        RescueTeamBuildingCreationManager.activateProduction();

		        // When BuildingCreationManager reports no created entity, both the fill and the
		        // border of the level copy are set to HIDE_ALPHA. Otherwise they keep the values
		        // they were created with.
		        if (BuildingCreationManager.getCreatedEntity() == null)
		        {
		            terrainPolygon.setAlpha(BuildingCreationManager.HIDE_ALPHA);
		            terrainPolygon.setBorderAlpha(BuildingCreationManager.HIDE_ALPHA);
		        }
            }
            complete();
            return true;
		}
	}
}
