/*
 * Sends a bird from just outside the level's edge to the "bird.dot" position of the entity when
 * the action's conditions hold. The dot position gives the spawn point, and the entity's
 * blackboard gets a bird flag. A bird entity is created, and the route, the variables and the
 * building entity are written to its blackboard under SimpleAirDeliveryFeature keys.
 * SimpleAirDeliveryFeature.sendObject then starts it at ConfigConstants.BirdSpeed on layer 29. The
 * action always completes synchronously.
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
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Entity = Core.Entity;

namespace rescueteam.logic.actions 
{
	public class RequestBirdAction : ActionBase
	{
	    private static readonly Str str_birdRole = Str.create("bird");
	    private static readonly Str str_birdObjName = Str.create("auto");

	    /// <summary>
	    /// myVariablesString and myCustomVar come from the JSON keys "variables" and "customVar".
	    /// They are copied unchanged onto the bird's blackboard for the delivery feature.
	    /// </summary>
	    private string myVariablesString;
	    public Str myCustomVar;

	    
        protected override void saveToJson (JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("customVar", myCustomVar);
            json.addNotEmpty("variables", myVariablesString);
        }

        public override void loadFromJson (JsonSerializer json)
        {
            base.loadFromJson(json);

            myCustomVar = json.getStr("customVar");
            myVariablesString = json.getString("variables", "");
        }


        public override ActionBase createInstance ()
		{
			return new RequestBirdAction();
		}
		
		protected override bool process (FeatureBase feature, Entity entity, ActionHandler complete)
		{
            GameContext.GetLogger(LogLevel.debug)?.Log( "red", "Process RequestBirdAction action, , feature:" + feature.getName().String );

            base.process(feature, entity, complete);
		    if (checkAllConditions(entity))
		    {
		        Str dotName = Str.create("bird.dot");
		        Vector2 dotPosition = (Vector2)DotsComponent.GetDotPosition(entity, dotName);
		        // The spawn position is cast to Vector2 here, which drops the z of 20 set in
		        // getBirdSpawnPosition. When it is later cast back to Vector3, z is 0.
		        Vector2 spawnPosition = (Vector2)getBirdSpawnPosition(dotPosition);

		        // The flag is stored under the same Str that serves as the bird's role.
		        entity.GetComponent<BlackboardComponent>( BlackboardComponent.index ).SetBool(str_birdRole, true);
		        Entity birdEntity = createBirdEntity((Vector3)dotPosition, spawnPosition);

		        BlackboardComponent stateComponent = birdEntity.GetComponent<BlackboardComponent>( BlackboardComponent.index );
		        stateComponent.SetVector3(SimpleAirDeliveryFeature.str_path_spawnPosition, (Vector3)spawnPosition);
		        stateComponent.SetVector3(SimpleAirDeliveryFeature.str_path_targetPosition, (Vector3)dotPosition);
		        stateComponent.SetStr(SimpleAirDeliveryFeature.str_path_customVars, myCustomVar);
		        stateComponent.SetString(SimpleAirDeliveryFeature.str_path_variablesString, myVariablesString);
		        stateComponent.SetEntity(SimpleAirDeliveryFeature.str_path_building, entity.getEntity());
		        SimpleAirDeliveryFeature.sendObject(birdEntity, dotPosition, ConfigConstants.BirdSpeed(), 29);
            }
            complete();
		    return true;
		}

	    /// <summary>
	    /// Creates the bird with the run sequence on layer 29 and places it at the spawn point. It
	    /// uses camera index 5 when the dot's x is positive, and 7 otherwise, including at x = 0.
	    /// </summary>
	    public Entity createBirdEntity (Vector3 dotPosition, Vector2 spawnPosition)
		{
			Entity createdEntity = createNewEntity(str_birdRole, SystemStrings.str_run0, 29);
			EntityTransform appearanceComponent = createdEntity.GetComponent<EntityTransform>( EntityTransform.index );
            createdEntity.GetComponent<BlackboardComponent>( BlackboardComponent.index ).SetNameComponentData( str_birdObjName );
            MeshAnimatorComponent meshComponent = createdEntity.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index );
            appearanceComponent.SetPosition((Vector3) spawnPosition);

            if (dotPosition.x > 0)
            {
                meshComponent.GetMeshAnimator().setCameraIndex(5);
                return createdEntity;
            }

            meshComponent.GetMeshAnimator().setCameraIndex(7);
            return createdEntity;
        }

	    /// <summary>
	    /// Places the bird beyond the nearer of two edges, the side edge on the dot's side or the
	    /// top edge, so its flight runs diagonally with equal x and y travel. Example: with
	    /// MaxLevelX 100, MaxLevelY 80 and a dot at (90, 20), the side distance 10 is less than the
	    /// top distance 60, giving (101, 31). A dot at (20, 70) gives (31, 81). Equal distances
	    /// take the top edge.
	    /// </summary>
	    private Vector3 getBirdSpawnPosition (Vector2 dotPosition)
	    {
	        float minDist = LevelObject.MaxLevelY - dotPosition.y;

	        float dotDistX;
	        float spawnX;
	        float spawnY;
	        if (dotPosition.x > 0)
	        {
	            dotDistX = LevelObject.MaxLevelX - dotPosition.x;

	            if (dotDistX < minDist)
	            {
	                spawnX = LevelObject.MaxLevelX + 1;
	                spawnY = dotPosition.y + dotDistX + 1;
	            }
	            else
	            {
	                spawnX = dotPosition.x + minDist + 1;
	                spawnY = LevelObject.MaxLevelY + 1;
	            }
	        }
	        else
	        {
	            // On the left side, this is the distance from the dot to MinLevelX. Example: with
	            // MinLevelX -100 and a dot at (-95, 0), the distance is 5, and the spawn point is
	            // (-101, 6) when that beats the top distance.
	            dotDistX = -1 * (LevelObject.MinLevelX - dotPosition.x);

	            if (dotDistX < minDist)
	            {
	                spawnX = LevelObject.MinLevelX - 1;
	                spawnY = dotPosition.y + dotDistX + 1;
	            }
	            else
	            {
	                spawnX = dotPosition.x - minDist - 1;
	                spawnY = LevelObject.MaxLevelY + 1;
	            }
	        }

	        return new Vector3(spawnX, spawnY, 20);
	    }

	    /// <summary>
	    /// Creates the entity through the descriptor manager with the given role and layer, passing
	    /// true, and starts the given sequence with SequenceSwitchType.New.
	    /// </summary>
	    public Entity createNewEntity (Str role, Str sequence, int layer)
	    {
	        Entity createdEntity = GameContext.gameObjectDescriptorManager.createAndBindEntity(role, layer, true);
	        createdEntity.GetComponent<MeshAnimatorComponent>( MeshAnimatorComponent.index ).GetMeshAnimator().setSequence(sequence, SequenceSwitchType.New);

	        return createdEntity;
	    }
	}
}
