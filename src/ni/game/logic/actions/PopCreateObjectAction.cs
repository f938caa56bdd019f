/*
 * Takes a mesh animator from the pool by resource name, resets it to its default sequence, and
 * sets up the entity behind it as a named level object. That entity is added to the level, placed
 * at a dot of the acting entity, given a BlackboardComponent named myObjName and a descriptor
 * component, and bound through the descriptor manager. PushDestroyObjectAction undoes these steps
 * and returns the animator to the pool.
 */
using ni.game.based;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;

using UnityEngine;
using ni.serialization;
using App;
using App.Processing;
using Components;
using Spots;
using ComponentKey = Core.ComponentKey;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class PopCreateObjectAction : ActionBase
	{
		private Str myResName;
		private Str myDot;

		public override ActionBase createInstance()
		{
			return new PopCreateObjectAction();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			// The resource name is stored under the meshName key.
			actionJson.addNotEmpty("meshName", myResName);
			actionJson.addNotEmpty("dot", myDot);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myResName = actionJson.getStr("meshName");
			myDot = actionJson.getStr("dot");
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)
				?.Log("red", "Process PopCreateObjectAction, entity: " + EntityUtils.getEntityNameForLog(entity));
			base.process(feature, entity, complete);
			if (EntityUtils.isEntityValid(entity) == false)
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("red", "PopCreateObjectAction error : entity is null or dead or marked as destroyed, " +
																"entity : " + EntityUtils.getEntityNameForLog(entity));
				complete();
				return true;
			}

			if (checkAllConditions(entity))
			{
				// The animator is popped before the component check below. If that check fails,
				// nothing else is set up.
				var meshAnimator = MeshAnimatorPool.popMeshAnimator(myResName);
				meshAnimator.setSequence(meshAnimator.getDefaultSequence());
				var popEntity = meshAnimator.getEntity();
				var meshComponent = popEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
				if (meshComponent != null)
				{
					var gameMesh = meshComponent.GetMeshAnimator();
					gameMesh.drawGizmos(Color.red);
					((EELevelObject)LevelObject.getLevelObject()).addChild(gameMesh);
					var transform = popEntity.getComponent<EntityTransform>(EntityTransform.index);
					// The position comes from the named dot on the acting entity, not from the new
					// entity.
					transform.SetPosition(DotsComponent.GetDotPosition(entity, myDot));
					// The z value moves by -0.005 from the dot's depth, for example 1.0 becomes
					// 0.995. ApplyChanges is called after both writes.
					transform.SetZ(transform.GetZ() - 0.005f);
					transform.ApplyChanges();
					// The BlackboardComponent must be added here, because the next lines fetch it
					// to set the name.
					popEntity.addComponent((ComponentKey)GameContext.entityEngine.createComponent<BlackboardComponent>());
					popEntity.getOrAdd<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
					popEntity.getComponent<BlackboardComponent>(BlackboardComponent.index).SetNameComponentData(myObjName);
					// Binding comes last, after the descriptor component and the name exist on the
					// entity.
					GameContext.gameObjectDescriptorManager.bindEntity(popEntity);
				}
			}

			complete();
			return true;
		}
	}
}
