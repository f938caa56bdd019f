/*
 * Static helpers that give entities behaviour and move them. insertBrain turns an entity into a
 * unit. It creates or reuses the thought component, sets its role and starting task, and adds
 * transform, orientation, path-follower, work and speed components tuned by role. setTaskToBrain
 * restarts an existing brain on a task, and placeEntityAtDot snaps an entity to a dot on another
 * entity. sendCharacterToFollowTarget queues path finding toward a dot and fills the path
 * follower's checkpoints from the result. SendCharacterToBaseEvent only carries an entity and its
 * target.
 */
using ni.game.based;
using ni.game.spots;
using ni.utils.str;
using UnityEngine;
using ni.events;
using ni.animation.mesh;
using Entity = Core.Entity;

namespace ni.game.units
{
	public static class UnitsManager
	{
		public static void insertBrain(Core.Entity character, Str startBrainTask, Str role)
		{
			var brainComponent = character.GetComponent<Spots.ThoughtComponent>(Spots.ThoughtComponent.index);
			if (brainComponent == null)
			{
				brainComponent = character.AddComponent<Spots.ThoughtComponent>(App.GameContext.entityEngine.CreateComponent<Spots.ThoughtComponent>());
			}
			brainComponent.SetupMainThought(role, startBrainTask);

			// DebugName
			Str brainDebugName = brainComponent.Name();
			// A debug name is generated only when the brain has none, and it is copied to the base
			// object's myDebugName.
			if (Str.isNullOrEmpty(brainDebugName))
			{
				brainDebugName = Str.create(App.NameGenerator.Generate());
				brainComponent.SetName(brainDebugName);
			}
			var positionLogic = character.GetOrAddComponent<Components.EntityTransform>(Components.EntityTransform.index);
			positionLogic.GetBaseObject().myDebugName = brainDebugName.String;

			character.GetOrAddComponent<Components.OrientationComponent>(Components.OrientationComponent.index);

			// BaseSpot radius
			var pathFollowerComponent = character.GetOrAddComponent<Components.PathFollowerComponent>(Components.PathFollowerComponent.index);
			var animatorComponent = character.GetComponent<Components.MeshAnimatorComponent>(Components.MeshAnimatorComponent.index);
			// The path-follower threshold is looked up by the animator's name when there is one,
			// else by the role.
			if (animatorComponent != null && animatorComponent.GetMeshAnimator() != null)
			{
				pathFollowerComponent.SetThresholdIndex(SpotManager.getUnitThreshold(animatorComponent.GetMeshAnimator().getName()));
			}
			else
			{
				pathFollowerComponent.SetThresholdIndex(SpotManager.getUnitThreshold(role));
			}

			// Speed Coefficients
			var speedComponent = character.GetOrAddComponent<Components.UnitWorkComponent>(Components.UnitWorkComponent.index);
			// The job speed coefficient is looked up per role in the boot manager.
			speedComponent.myJobSpeedCoeff = App.GameContext.GetBootManager().myJobSpeedCoeff(role);
			speedComponent.myRole = role;

			var shaderComponent = character.GetOrAddComponent<Components.SpeedComponent>(Components.SpeedComponent.index);
			shaderComponent.SetRole(role);
		}

		public static void setTaskToBrain(Core.Entity entity, Str startBrainTask)
		{
			// Expects a thought component already added by insertBrain; it unpauses the brain
			// after setting the root task.
			var myBrainComponent = entity.GetComponent<Spots.ThoughtComponent>(Spots.ThoughtComponent.index);
			var myBrainLogicEngine = myBrainComponent.GetMainThought();
			myBrainLogicEngine.setRootTaskByName(startBrainTask);
			myBrainComponent.SetPaused(false);
		}

		public static void placeEntityAtDot(Core.Entity entity, Str dotName, Core.Entity baseEntity, bool superposePivots = false, float offsetX = 0, float offsetY = 0, float offsetZ = 0)
		{
			// Does nothing for a dead entity or one without a transform.
			if (!entity.isAlive())
			{
				return;
			}
			var positionLogicComponent = entity.GetComponent<Components.EntityTransform>(Components.EntityTransform.index);
			if (positionLogicComponent == null)
			{
				return;
			}
			Vector3 newPosition = Spots.DotsComponent.GetDotPosition(baseEntity, dotName);
			positionLogicComponent.SetX(newPosition.x + offsetX);
			positionLogicComponent.SetY(newPosition.y + offsetY);
			// Without superposePivots, z sits 0.005 below the dot's z. Example: dot z 2 with
			// offset 0 gives 1.995, or 2 with superposePivots.
			if (superposePivots)
			{
				positionLogicComponent.SetZ(newPosition.z + offsetZ);
			}
			else
			{
				positionLogicComponent.SetZ(newPosition.z - 0.005f + offsetZ);
			}
		}

		public static void sendCharacterToFollowTarget(Core.Entity character, Core.Entity target, Str dotName, Dot dot = null, App.Processing.ActionHandler afterPathFinding = null)
		{
			Vector3 pos;
			// An explicit dot takes precedence over dotName.
			if (dot != null)
			{
				pos = Spots.DotsComponent.ComputeWorldPosition(target, dot, null, false);
			}
			else
			{
				pos = Spots.DotsComponent.GetDotPosition(target, dotName);
			}

			SpotNode finishSpot = SpotManager.findNearestSpot(pos);
			var pathFollowerComponent = character.GetComponent<Components.PathFollowerComponent>(Components.PathFollowerComponent.index);
			// The path runs from the follower's next spot to the spot nearest the dot position.
			var currentSpot = pathFollowerComponent.GetNextSpot();

			var tempPath = new ni.algo.graph.PathFinderServer.PathFindingResult((Events.PooledList<SpotNode> path, int finishSpotLayer) =>
			{
				pathFollowerComponent.ClearCheckpoints();
				pathFollowerComponent.SetIsFollowing(true);
				// On an empty path only a debug line is logged. finishSpot is still added, so the
				// checkpoints hold just the destination.
				if(path.Count() == 0)
				{
					App.GameContext.GetLogger(App.LogLevel.debug)?.Log("red", "sendCharacterToFollowTarget path.Count = 0");
				}
				for (int i = 0; i < path.Count(); i++)
				{
					var spot = path.Get(i);
					pathFollowerComponent.AddCheckpoint(spot);
				}
				pathFollowerComponent.AddCheckpoint(finishSpot);
				// afterPathFinding runs once the checkpoints are filled.
				afterPathFinding?.Invoke();
			});
			pathFollowerComponent.QueuePathFinding(currentSpot, finishSpot, pathFollowerComponent.GetThresholdIndex(), tempPath);
		}
	}

	public class SendCharacterToBaseEvent : AbstractEvent
	{
		public readonly Core.Entity myEntity;
		public readonly Core.Entity myTarget;

		public SendCharacterToBaseEvent(Core.Entity entity, Core.Entity target)
		{
			myEntity = entity;
			myTarget = target;
		}
	}
}
