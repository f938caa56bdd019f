/*
 * Wraps the shared BuildingCreationManager so that placing a building also handles production
 * areas. When the placed building's mesh name equals RescueTeamStrings.str_electrohouse, a preview
 * perimeter is attached during placement and removed at setup. Three static collections hold the
 * module's state and persist until sys_reset. productionAreaPartTerrain holds the polygons that
 * isConnectedToProductionArea tests against. showingProductionArea holds the terrain polygons
 * shown or hidden as a group, and electroHouseArea links each source mesh polygon to its terrain
 * copy. activateProduction uses the containment test to resume or pause every production-labelled
 * building.
 */
using ni.animation.mesh;
using ni.game.based;
using ni.utils.colliders;
using ni.terrain;
using ni.ui.controls;
using ni.utils.calc;
using ni.utils.str;
using System.Collections.Generic;
using ni.game.logic.features;
using UnityEngine;
using ni.serialization;
using ni.game.logic;
using ni.ui;
using ni.utils;

using App;
using Collections;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;


namespace rescueteam.ui
{
	public static class RescueTeamBuildingCreationManager
	{
		/// <summary>
		/// Key under which showProductionArea attaches the preview perimeter, and under which
		/// _setupNewEntity looks it up to remove it.
		/// </summary>
		private static readonly Str str_productionPerimeter = Str.create("productionPerimeter");

		/// <summary>
		/// Mesh polygons registered by addProductionAreaPartTerrain; isConnectedToProductionArea
		/// walks this list in order.
		/// </summary>
		private static readonly List<MeshPolygon> productionAreaPartTerrain = new List<MeshPolygon>();
		/// <summary>
		/// Terrain polygons toggled together by showAllProductionArea and hideProductionPolygons;
		/// dead entries are pruned lazily, and the list is emptied when the level object changes.
		/// </summary>
		private static readonly List<TerrainPolygon> showingProductionArea  = new List<TerrainPolygon>();

		/// <summary>
		/// Source mesh polygon to the terrain copy made by addDuplicateProductionTerrainOnLevel;
		/// removeProductionPolygon and the single show/hide methods look polygons up here by the
		/// mesh key.
		/// </summary>
		public static readonly HashMap<MeshPolygon, TerrainPolygon> electroHouseArea = new HashMap<MeshPolygon, TerrainPolygon>(true, "");
		/// <summary>
		/// Set true by showAllProductionArea and false by hideProductionPolygons, which
		/// resetReferences calls.
		/// </summary>
		public static bool isAllProductionShowing = false;


        /**
         * Реальное размещение здания на карте.
         */
        public static bool createBuilding(BuildingData buildingData)
        {
            // If the base manager refuses the building, no production area is shown and nothing
            // else changes.
            if(BuildingCreationManager.createBuilding(buildingData)==false){
                return false;
            }

            // Read only after base creation succeeded, so getCreatedEntity refers to the entity
            // just made.
            MeshAnimator entity = BuildingCreationManager.getCreatedEntity().getComponentByIndex<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            // Only this building kind gets the production part and a preview perimeter; every
            // building still shows the existing areas below.
            if (entity.getName()== RescueTeamStrings.str_electrohouse){
                BuildingCreationManager.addProductionPart(entity, RescueTeamStrings.str_productionAreaPartName);
                showProductionArea();
            }
            showAllProductionArea();
            
            return true;
        }
        

        /// <summary>
        /// Names the physic collider with the production part name and enables it, then registers
        /// the polygon for the containment checks in isConnectedToProductionArea.
        /// </summary>
        public static void addProductionAreaPartTerrain(MeshPolygon productionPolygon)
		{
			BaseCollider collider = productionPolygon.getCollider();
			collider.getPhysicCollider().name = RescueTeamStrings.str_productionAreaPartName.String;
			collider.Enabled = true;

			productionAreaPartTerrain.Add(productionPolygon);
		}

		/**
         * После установки здания на карте исполняется данный код.
         */
        public static bool setupNewEntity()
        {
            bool isOnTerrain;
            int terrainLayer;

            // Placement is accepted only while building is enabled and the terrain check passes at
            // lastCorrectPosition; the out values are not used here.
            if (BuildingCreationManager.isBuildEnable && GameContext.terrainManager.checkBuildingOnTerrain(BuildingCreationManager.getCreatedEntity(), BuildingCreationManager.lastCorrectPosition, out isOnTerrain, out terrainLayer))
            {
                // _setupNewEntity reads the created entity through BuildingCreationManager, so it
                // runs before resetReferences.
                _setupNewEntity();
                BuildingData currentBuildingData = BuildingCreationManager.getCurrentBuildingData();
                if (currentBuildingData != null)
                {
                    currentBuildingData.increaseBuiltCount();
                }
                resetReferences();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when no building is being placed; otherwise refunds according to the flag,
        /// forgets the block area, deactivates the entity and hides the shown areas.
        /// </summary>
        public static void cancelCreating(bool isRefundCostInProfile = false)
        {
            Entity newEntity = BuildingCreationManager.getCreatedEntity();
            if (newEntity != null)
            {
                BuildingCreationManager.refundRes(isRefundCostInProfile);
                BuildingCreationManager.forgetBuildingBlockArea(newEntity);
                GameContext.entityEngine.deactivateEntity(newEntity);
                resetReferences();
            }
        }

        /**
         * После установки.
         */
        private static void _setupNewEntity()
        {
            // Finalizes the placed entity: full opacity, position and layer taken from the last
            // valid placement, descriptor binding and spot costs.
            Entity newEntity = BuildingCreationManager.getCreatedEntity();
            MeshAnimator entity = newEntity.getComponentByIndex<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            entity.setAlpha(1);
            entity.updateShader();
            EntityTransform transformDataComponent = newEntity.getComponentByIndex<EntityTransform>(EntityTransform.index);
            transformDataComponent.SetPosition(BuildingCreationManager.lastCorrectPosition);
            transformDataComponent.SetLayer(BuildingCreationManager.lastCorrectLayer);
            transformDataComponent.ApplyChanges();

            GameContext.GetLogger(LogLevel.debug)?.Log("Установка стоимости для домика с именем=" + EntityUtils.getEntityNameForLog(newEntity, true));

            GameContext.gameObjectDescriptorManager.bindEntity(newEntity);
            SpotManager.setProductionSpotsCost(newEntity);
            
            // Forces the work1In sequence, then stops the animation component.
            entity.setSequence(Str.create("work1In"), SequenceSwitchType.Force);
            newEntity.getComponentByIndex<AnimationComponent>(AnimationComponent.index).Stop(null, SequenceSwitchType.Normal);
            // Removes the preview perimeter attached by showProductionArea and the production part
            // added in createBuilding.
            if (entity.getName() == RescueTeamStrings.str_electrohouse)
            {
                BaseObject productionPerimeter = entity.getPart(str_productionPerimeter);
                if (productionPerimeter != null)
                {
                    entity.removePart(productionPerimeter);
                    productionPerimeter.destroy();
                }
                BuildingCreationManager.removeProductionPart(entity, RescueTeamStrings.str_productionAreaPartName);
            }

            // The event flag is whether the entity's blackboard carries the isDecorBuilding value.
            BuildingCreationManager.fireBuildingPlacedEvent(newEntity.getComponentByIndex<BlackboardComponent>(BlackboardComponent.index).HasValue(SystemStrings.str_isDecorBuilding));
        }

        public static void removeProductionPolygon(MeshPolygon productionPolygon)
        {
            // The terrain copy is looked up before the key is removed from the map.
            TerrainPolygon terrainPolygon = electroHouseArea[productionPolygon];

            productionAreaPartTerrain.Remove(productionPolygon);
            showingProductionArea.Remove(terrainPolygon);
            electroHouseArea.Remove(productionPolygon);

            // The polygon is removed from every collection before it is destroyed.
            if (terrainPolygon != null)
            {
                terrainPolygon.destroy();
            }

            // After a polygon is removed, buildings that were inside it may now be outside every
            // area, so production is re-evaluated for all of them.
            activateProduction();
        }

        public static void activateProduction()
        {
            // For each production-labelled entity that has the production-on-area feature,
            // production resumes if its 2D position lies in any registered polygon and pauses
            // otherwise.
            List<Entity> buildingList = BlackboardComponent.GetLabeledEntities(SystemStrings.str_itemProduction);
            for (int i = 0; i < buildingList.Count; i++)
            {
                EntityTransform transform = buildingList[i].getComponentByIndex<EntityTransform>(EntityTransform.index);
                rescueteam.logic.features.ProductionOnAreaFeature productionOnAreaFeature = (rescueteam.logic.features.ProductionOnAreaFeature)buildingList[i].getComponentByIndex<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetGameObjectDescriptor().getFeature(SystemStrings.str_productionOnAreaFeature);
                if (productionOnAreaFeature != null)
                {
                    if (isConnectedToProductionArea(transform.GetPosition2D(), RescueTeamStrings.str_productionAreaPartName.String))
                    {
                        productionOnAreaFeature.resumeProduction(buildingList[i]);
                    } else
                    {
                        productionOnAreaFeature.pauseProduction(buildingList[i]);
                    }
                }
            }
        }

		/**
         * Что бы не осталось никаких ссылок на объекты удаленных из игрового мира.
         * Вызываем при выходе в меню.
         */
        public static void sys_reset()
		{
			// Also empties all three static collections so nothing from the left level stays
			// referenced.
			BuildingCreationManager.sys_reset();
			productionAreaPartTerrain.Clear();
			showingProductionArea.Clear();
			electroHouseArea.Clear();
		}

		/// <summary>
		/// Besides the base references, hides every shown production area and clears
		/// isAllProductionShowing.
		/// </summary>
		public static void resetReferences()
		{
			BuildingCreationManager.resetReferences();
			hideProductionPolygons();
		}
        public static void showSingleProductionArea(MeshPolygon productionPolygon)
		{
            showSingleTerrainPolygon(electroHouseArea[productionPolygon]);
        }

		public static void hideSingleProductionArea(MeshPolygon productionPolygon)
		{
            hideSingleTerrainPolygon(electroHouseArea[productionPolygon]);
        }

		private static void showSingleTerrainPolygon(TerrainPolygon polygon)
		{
			BuildingCreationManager.executeShowTerrain(polygon);
        }


        private static void hideSingleTerrainPolygon(TerrainPolygon polygon)
		{
			BuildingCreationManager.executeHideTerrain(polygon);
		}

		/// <summary>
		/// Shows every live area; entries from a previous level are dropped by clearing the list
		/// when the level object differs from the remembered one.
		/// </summary>
		private static void showAllProductionArea()
		{
			isAllProductionShowing = true;

			LevelObject levelObject = LevelObject.getLevelObject();
			if (BuildingCreationManager.myLastLevelObject != levelObject)
			{
				BuildingCreationManager.myLastLevelObject = levelObject;
				showingProductionArea.Clear();
			}

			// Iterates backwards so RemoveAt does not shift unvisited items: with 3 entries, i
			// goes 2, 1, 0, and removing index 1 leaves index 0 in place.
			for (int i = showingProductionArea.Count - 1; i >= 0; i--)
			{
				TerrainPolygon terrainPolygon = showingProductionArea[i];

				if (!terrainPolygon.isAlive())
				{
					showingProductionArea.RemoveAt(i);
					continue;
				}

				showSingleTerrainPolygon(terrainPolygon);
			}
		}

		private static void hideProductionPolygons()
		{
			isAllProductionShowing = false;
			for (int i = 0; i < showingProductionArea.Count; i++)
			{
				hideSingleTerrainPolygon(showingProductionArea[i]);
			}
		}

		/// <summary>
		/// Copies the points of the created building's productionArea part into a new terrain
		/// polygon and attaches it as a part under str_productionPerimeter; if there is no such
		/// part, nothing is attached.
		/// </summary>
		private static void showProductionArea()
		{
			MeshAnimator createdBuilding = BuildingCreationManager.getCreatedEntity().getComponentByIndex<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
			MeshPolygon partPolygon = createdBuilding.getPart(PartTypeEnum.productionArea) as MeshPolygon;

			if (partPolygon != null)
			{
				int countOfPoints = partPolygon.getPointsCount();
				List<PolyPoint> points = new List<PolyPoint>(countOfPoints);
				for (int i = 0; i < countOfPoints; i++)
				{
					points.Add(partPolygon.getPoint(i));
				}

				TerrainPolygon buildingProductionTerrainPolygon = TerrainPolygonClass.createByPoints(points, TerrainType.ProductionArea, true, 0.32f, false);
				buildingProductionTerrainPolygon.getEntity().getComponentByIndex<BlackboardComponent>(BlackboardComponent.index).SetBool(SystemStrings.str_isDecorBuilding, true);
				buildingProductionTerrainPolygon.setupAppearance(partPolygon.TransformDataComponent.GetLayer(), TerrainManager.myProductionBorderColor, TerrainManager.myProductionAreaColor);
				// The part sits at a tiny z offset of 0.0001 from the building.
				createdBuilding.addPart(str_productionPerimeter, buildingProductionTerrainPolygon, new Vector3(0, 0, 0.0001f), PartTypeEnum.normal, false, false);
			}
		}


		/// <summary>
		/// Builds a terrain copy of the mesh polygon's points, adds it to the current level at the
		/// given transform's 2D position and layer, marks it ground, and records it in both
		/// showingProductionArea and electroHouseArea.
		/// </summary>
		public static TerrainPolygon addDuplicateProductionTerrainOnLevel(MeshPolygon partPolygon, EntityTransform transformDataComponent)
		{
			LevelObject levelObject = LevelObject.getLevelObject();

			int countOfPoints = partPolygon.getPointsCount();
			List<PolyPoint> points = new List<PolyPoint>(countOfPoints);
			for (int i = 0; i < countOfPoints; i++)
			{
				points.Add(partPolygon.getPoint(i));
			}

			TerrainPolygon duplicateProductionTerrain = TerrainPolygonClass.createByPoints(points, TerrainType.ProductionArea, true, 0.16f, true);

			duplicateProductionTerrain.getEntity().getComponentByIndex<BlackboardComponent>(BlackboardComponent.index).SetBool(SystemStrings.str_isDecorBuilding, true);
			duplicateProductionTerrain.setupAppearance(transformDataComponent.GetLayer(), TerrainManager.myProductionBorderColor, TerrainManager.myProductionAreaColor);
			levelObject.addChild(duplicateProductionTerrain);
			duplicateProductionTerrain.TransformDataComponent.SetPosition(transformDataComponent.GetPosition2D());
			duplicateProductionTerrain.TransformDataComponent.SetGround(true);
			showingProductionArea.Add(duplicateProductionTerrain);

			electroHouseArea.Put(partPolygon, duplicateProductionTerrain);

			return duplicateProductionTerrain;
		}


		/// <summary>
		/// Returns true on the first registered polygon containing the point and false when none
		/// does or the list is empty.
		/// </summary>
		public static bool isConnectedToProductionArea(Vector2 position, string polygonName)
		{
			for (int i = 0; i < productionAreaPartTerrain.Count; i++)
			{
				// containsPoint works in the polygon's local space, so the parent's position is
				// subtracted: position (10,5) with parent at (8,3) tests (2,2).
				if (productionAreaPartTerrain[i].containsPoint(position - productionAreaPartTerrain[i].Parent.TransformDataComponent.GetPosition2D()))
				{
					return true;
				}
			}
			return false;
		}

		}
}
