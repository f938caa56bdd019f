using System.Collections.Generic;
using App;
using App.Processing;
using Components;
using Core;
using ni.animation.mesh;
using ni.game.logic.features;
using ni.game.spots;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions.movement
{
	public class SendIgnoringPath : SendCharacter
	{
		/// <summary>
		/// When true, the character's shadow alpha is set to zero at send time.
		/// </summary>
		private bool isShowShadowAtDistance = false;

		private const float distanceForShowingShadow = 1.0f;

		public override ActionBase createInstance()
		{
			return new SendIgnoringPath();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.add("showShadowAtDistance", this.isShowShadowAtDistance);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			this.isShowShadowAtDistance = actionJson.getBool("showShadowAtDistance", false);
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			// This log runs before the validity check below, so it uses the log-safe entity name.
			GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process SendIgnoringPath action, character =\"" + EntityUtils.getEntityNameForLog(entity) + "\", ,characterSequence=" + myCharacterSequence.String +
				"\", " + mySearchBy + " =\"" + this.myTarget.String + "\", targetDot =\"" + this.myTargetDot.String + "\", speed = " + this.mySpeed + ", feature:" + feature.getName().String);
			if (!EntityUtils.isEntityValid(entity))
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("red", "SendIgnoringPath action error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
				complete();
				return true;
			}

			if (checkAllConditions(entity))
			{
				if (!getTargets(entity, out var targets, out var alternativeTargets))
				{
					complete();
					return true;
				}

				var target = getEntityWithShortestDistance(entity, targets);
				if (target == null && alternativeTargets != null && alternativeTargets.Count != 0)
				{
					target = getEntityWithShortestDistance(entity, alternativeTargets);
				}

				if (target == null)
				{
					target = targets[0];
				}

				if (blockOrientation)
				{
					entity.removeObject(typeof(OrientationComponent));
				}
				else
				{
					entity.getOrAddObject<OrientationComponent>(OrientationComponent.index);
				}

				entity.getOrAddObject<PathFollowerComponent>(PathFollowerComponent.index);

				entity.getOrAddObject<SpeedComponent>(SpeedComponent.index).SetExactSpeed(this.mySpeed);

				// getEntityWithShortestDistance returns an entry for any non-empty list, so the
				// alternative list is used only when getTargets has already swapped it in, which
				// this reference test detects.
				sendIgnoringSpots(entity, target, targets == alternativeTargets ? myAlternativeDot : myTargetDot);
				var descriptorComponent = entity.getObject<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
				entity.getOrAddObject<ThoughtComponent>(ThoughtComponent.index).SetupMainThought(descriptorComponent.GetGameObjectDescriptor().getRole(), getPathFollowingB3Name());
				var meshAnimatorComponent = entity.getObject<MeshAnimatorComponent>(MeshAnimatorComponent.index);
				if (!Str.isNullOrEmpty(myCharacterSequence))
				{
					meshAnimatorComponent.GetMeshAnimator().setSequence(myCharacterSequence, SequenceSwitchType.Force);
				}
			}

			complete();
			return true;
		}

		/// <summary>
		/// Compares squared 2D distances, so no square root is needed, and on a tie the earlier
		/// entry wins. Example: from (0,0), targets at (3,4) and (1,1) give 25 and 2, so the second
		/// is chosen. The list must not be empty.
		/// </summary>
		private static Entity getEntityWithShortestDistance(Entity entity, List<Entity> targets)
		{
			int targetIndex = 0;
			float minDistance = float.MaxValue;
			Vector2 entityPosition = entity.getObject<EntityTransform>(EntityTransform.index).GetPosition2D();
			for (var index = 0; index < targets.Count; index++)
			{
				var targetEntity = targets[index];
				Vector2 targetPosition = targetEntity.getObject<EntityTransform>(EntityTransform.index).GetPosition2D();
				float squareDistance = (entityPosition - targetPosition).sqrMagnitude;
				if (squareDistance < minDistance)
				{
					minDistance = squareDistance;
					targetIndex = index;
				}
			}

			return targets[targetIndex];
		}

		/// <summary>
		/// Resolves the destination point and layer, then replaces the path follower's trip with
		/// one checkpoint, so no path search is made.
		/// </summary>
		private void sendIgnoringSpots(Core.Entity character, Core.Entity target, Str dotName, Dot dot = null)
		{
			Vector2 pos;
			int layer = 0;
			if (this.myGetPositionFromBlackBoard)
			{
				var characterBlackboardComponent = character.getObject<BlackboardComponent>(BlackboardComponent.index);
				// The key is the dotName text followed by SystemStrings.str_position's text; if
				// the key is missing, the character is sent to the origin.
				Str myDotBlackboardPositionKey = Str.create(dotName.String + SystemStrings.str_position.String);
				if (characterBlackboardComponent.HasValue(myDotBlackboardPositionKey))
				{
					pos = (Vector2) characterBlackboardComponent.GetVector3(myDotBlackboardPositionKey);
				}
				else
				{
					pos = Vector3.zero;
				}
			}
			else if (dot != null)
			{
				pos = DotsComponent.ComputeWorldPosition(target, dot, null, false);
				// The dot's z value serves as a layer offset from the target's layer.
				layer = (int) dot.myPosition.z;
			}
			else
			{
				pos = DotsComponent.GetDotPosition(target, dotName);
				var positionAtPlace = DotsComponent.FindDot(target, dotName);
				if (positionAtPlace != null)
				{
					layer = (int) positionAtPlace.myPosition.z;
				}
			}

			int targetLayer = target.getObject<EntityTransform>(EntityTransform.index).GetLayer();

			// Example: myLayer -1, target layer 3, dot z 2 gives 5, which is then clamped into
			// 0..LayersNumber()-1; a non-negative myLayer overrides this sum.
			int layerOut = myLayer < 0 ? targetLayer + layer : myLayer;
			layerOut = Mathf.Clamp(layerOut, 0, ConfigConstants.LayersNumber() - 1);

			var pathFollower = character.getObject<PathFollowerComponent>(PathFollowerComponent.index);
			pathFollower.ClearTrip();
			pathFollower.SetIsFollowing(true);
			// Checkpoint id -1 with radius 0.1 at the computed point and layer.
			pathFollower.AddCheckpoint(new SpotNode(-1, pos.x, pos.y, 0.1f, layerOut, null));
			var positionComponent = character.getObject<EntityTransform>(EntityTransform.index);
			if (isShowShadowAtDistance)
			{
				var meshAnimatorComponent = character.getObject<MeshAnimatorComponent>(MeshAnimatorComponent.index);
				// The alpha is set once here, with no distance test.
				meshAnimatorComponent.GetMeshAnimator().getShadow().setAlpha(0.0f);
			}
		}
	}
}
