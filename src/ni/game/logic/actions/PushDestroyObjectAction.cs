/*
 * Reverses PopCreateObjectAction for a valid entity whose conditions hold. It unbinds the entity
 * from its descriptor, removes the blackboard and descriptor components, and pushes the mesh
 * animator back into the pool under the animator's own name.
 */
using ni.game.based;
using ni.game.logic.features;
using ni.utils;

using App;
using App.Processing;
using Components;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class PushDestroyObjectAction : ActionBase
	{
		public override ActionBase createInstance()
		{
			return new PushDestroyObjectAction();
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)
				?.Log("red", "Process PushDestroyObjectAction, entity: " + EntityUtils.getEntityNameForLog(entity));
			base.process(feature, entity, complete);
			if (EntityUtils.isEntityValid(entity) == false)
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("red",
					"PushDestroyObjectAction error : entity is null or dead or marked as destroyed, " +
					"entity : " + EntityUtils.getEntityNameForLog(entity));
				complete();
				return true;
			}

			if (checkAllConditions(entity))
			{
				var gameObjDescr = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
				// Unbinding is skipped when the descriptor component or its descriptor is missing.
				if (gameObjDescr != null && gameObjDescr.GetGameObjectDescriptor() != null)
				{
					gameObjDescr.GetGameObjectDescriptor().unbind(entity);
				}

				// The animator reference is taken before the components are removed. This step
				// needs a MeshAnimatorComponent on the entity.
				var skinParts = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
				entity.removeComponent(typeof(BlackboardComponent));
				entity.removeComponent(typeof(GameObjectDescriptorComponent));
				MeshAnimatorPool.pushMeshAnimator(skinParts.GetMeshAnimator().getName(), skinParts.GetMeshAnimator());
			}

			complete();
			return true;
		}
	}
}
