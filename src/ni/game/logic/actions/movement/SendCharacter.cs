/*
 * Sends a character along the path graph to a target entity, found by role, by label or as the
 * character itself, with an optional alternative list and dot. process first sets up the
 * orientation, speed and path-follower components. sendTarget then queues a path-finder job that
 * picks a target: either the one with the shortest path or a random reachable one. That job hands
 * the target back through the gameplay processor to a callback, which picks a dot, starts
 * following and fires SendCharacterActionEvent. complete is called once the job is queued, not
 * when the character has actually been sent. SendIgnoringPath reuses getTargets, the settings and
 * getPathFollowingB3Name.
 */
using System.Collections.Generic;
using System.Text;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.algo.graph;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.spots;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions.movement
{
	public class SendCharacter : ActionBase
	{
		protected Str myCharacterSequence = null; //do sequence after send

		/// <summary>
		/// Role or label name searched for when mySearchBy is role or label; it is ignored for
		/// "yourself".
		/// </summary>
		protected Str myTarget;
		/// <summary>
		/// Searched the same way as myTarget, and used when the primary search finds nothing or
		/// nothing reachable.
		/// </summary>
		private Str myAlternative;

		/// <summary>
		/// Defaults to SystemStrings.str_role; getTargets accepts role, label or "yourself" and
		/// fails on any other value.
		/// </summary>
		protected Str mySearchBy;
		protected Str myTargetDot;
		protected Str myAlternativeDot;
		/// <summary>
		/// When true, the target with the shortest path is chosen; otherwise a random target among
		/// those with an existing path is chosen.
		/// </summary>
		private bool isClosestPath = false;
		/// <summary>
		/// Defaults to true; the first non-busy dot matching the dot data is then reserved for this
		/// character.
		/// </summary>
		private bool sendToFreeDot;

		protected bool blockOrientation = false;
		protected bool myGetPositionFromBlackBoard = false;
		protected bool setTargetLayerAtPlace = false;
		/// <summary>
		/// Passed to SpeedComponent.SetExactSpeed; defaults to 0.045.
		/// </summary>
		protected float mySpeed;
		/// <summary>
		/// Defaults to -1; SendIgnoringPath treats a negative value as "derive the layer from the
		/// target and its dot".
		/// </summary>
		protected int myLayer;

		private static readonly Str searchByYourself = Str.create("yourself");
		/// <summary>
		/// Selects the thought name returned by getPathFollowingB3Name.
		/// </summary>
		private Str myFlag = null;

		public override ActionBase createInstance()
		{
			return new SendCharacter();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.addNotEmpty("characterSequence", this.myCharacterSequence);
			actionJson.addNotEmpty("target", this.myTarget);
			actionJson.addNotEmpty("alternative", this.myAlternative);
			actionJson.addNotEmpty("searchBy", this.mySearchBy);
			actionJson.addNotEmpty("targetDot", this.myTargetDot);
			actionJson.addNotEmpty("alternativeDot", this.myAlternativeDot);
			actionJson.add("sendToFreeDot", this.sendToFreeDot);
			actionJson.add("speed", this.mySpeed);
			actionJson.add("layer", this.myLayer);
			actionJson.add("closestPath", this.isClosestPath);
			actionJson.add("blockOrientation", this.blockOrientation);
			actionJson.add("setTargetLayerAtPlace", this.setTargetLayerAtPlace);
			actionJson.add("getPositionFromBlackBoard", this.myGetPositionFromBlackBoard);
			actionJson.add("flag", this.myFlag);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myFlag = actionJson.getStr("flag");
			this.myCharacterSequence = actionJson.getStr("characterSequence");
			this.myTarget = actionJson.getStr("target");
			this.myAlternative = actionJson.getStr("alternative");
			this.mySearchBy = actionJson.getStr("searchBy", SystemStrings.str_role);
			this.myTargetDot = actionJson.getStr("targetDot");
			this.myAlternativeDot = actionJson.getStr("alternativeDot");
			this.sendToFreeDot = actionJson.getBool("sendToFreeDot", true);
			this.mySpeed = actionJson.getFloat("speed", 0.045f);
			this.myLayer = actionJson.getInt("layer", -1);
			this.isClosestPath = actionJson.getBool("closestPath", true);
			blockOrientation = actionJson.getBool("blockOrientation", false);
			this.setTargetLayerAtPlace = actionJson.getBool("setTargetLayerAtPlace", false);
			this.myGetPositionFromBlackBoard = actionJson.getBool("getPositionFromBlackBoard", false);
		}

		private readonly StringBuilder myBuilder = new StringBuilder();

		private void logCharacterInfo(FeatureBase feature, Entity entity)
		{
			myBuilder.Clear();
			myBuilder.Append("Process SendCharacter action, character ");
			var characterName = entity.getObject<BlackboardComponent>(BlackboardComponent.index);
			if (characterName != null)
			{
				myBuilder.Append("=\"" + characterName.GetName() + "\", ");
			}

			myBuilder.Append(", characterSequence=").Append(myCharacterSequence.String).Append("\", ")
				.Append(mySearchBy).Append(" =\"")
				.Append(myTarget.String).Append("\", targetDot =\"").Append(myTargetDot.String);
			myBuilder.Append("\", speed = ").Append(", feature:").Append(feature.getName().String);
			GameContext.GetLogger(LogLevel.debug)?.Log("red", myBuilder.ToString());
		}

		/// <summary>
		/// "start" and "finish" map to their own path-following names, and any other value gives
		/// the plain one; the result is passed to SetupMainThought together with the character's
		/// role.
		/// </summary>
		protected Str getPathFollowingB3Name()
		{
			if (Str.create("start") == myFlag)
			{
				return SystemStrings.str_pathFollowingStart;
			}

			if (Str.create("finish") == myFlag)
			{
				return SystemStrings.str_pathFollowingFinish;
			}

			return SystemStrings.str_pathFollowing;
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			if (!EntityUtils.isEntityValid(entity))
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("red", "SendCharacter action error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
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

				// Both branches run on every send, so the orientation setting from an earlier send
				// is overwritten.
				if (blockOrientation)
				{
					entity.removeObject(typeof(OrientationComponent));
				}
				else
				{
					entity.getOrAddObject<OrientationComponent>(OrientationComponent.index);
				}

				entity.getOrAddObject<SpeedComponent>(SpeedComponent.index).SetExactSpeed(this.mySpeed);
				var pathFollowerComponent = entity.getOrAddObject<PathFollowerComponent>(PathFollowerComponent.index);
				// Any previous trip is cleared before the new target is chosen.
				pathFollowerComponent.ClearTrip();
				sendTarget(entity, targets, alternativeTargets, target =>
				{
					// A target taken from the alternative list is reached through the alternative dot.
					var targetDot = targets != alternativeTargets && targets.Contains(target) ? myTargetDot : myAlternativeDot;
					// Walks the dots matching targetDot in collection order; the first non-busy
					// one is used and then marked busy, and if every match is busy or none match,
					// the character is sent with a null dot.
					if (sendToFreeDot)
					{
						var visitedDots = new List<Dot>();
						var dotsComponent = target.getObject<DotsComponent>(DotsComponent.index);
						dotsComponent.CollectDotsByDataList(targetDot, visitedDots);
						bool sendingIsDone = false;
						for (int j = 0; j < visitedDots.Count; j++)
						{
							if (!dotsComponent.IsBusy(visitedDots[j].myId))
							{
								UnitsManager.sendCharacterToFollowTarget(entity, target, targetDot, visitedDots[j], () =>
								{
									var descriptorComponent = entity.getOrAddObject<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
									entity.getOrAddObject<ThoughtComponent>(ThoughtComponent.index).SetupMainThought(descriptorComponent.GetGameObjectDescriptor().getRole(), getPathFollowingB3Name());
									var meshAnimatorComponent = entity.getObject<MeshAnimatorComponent>(MeshAnimatorComponent.index);
									if (!Str.isNullOrEmpty(myCharacterSequence))
									{
										meshAnimatorComponent.GetMeshAnimator().setSequence(myCharacterSequence, SequenceSwitchType.Force);
									}
								});
								dotsComponent.MarkBusy(visitedDots[j].myId);

								sendingIsDone = true;
								break;
							}
						}

						if (!sendingIsDone)
						{
							UnitsManager.sendCharacterToFollowTarget(entity, target, targetDot, null, () =>
							{
								var descriptorComponent = entity.getOrAddObject<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
								entity.getOrAddObject<ThoughtComponent>(ThoughtComponent.index).SetupMainThought(descriptorComponent.GetGameObjectDescriptor().getRole(), getPathFollowingB3Name());
								var meshAnimatorComponent = entity.getObject<MeshAnimatorComponent>(MeshAnimatorComponent.index);
								if (!Str.isNullOrEmpty(myCharacterSequence))
								{
									meshAnimatorComponent.GetMeshAnimator().setSequence(myCharacterSequence, SequenceSwitchType.Force);
								}
							});
						}
					}
					else
					{
						UnitsManager.sendCharacterToFollowTarget(entity, target, targetDot, null, () =>
						{
							var descriptorComponent = entity.getOrAddObject<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
							entity.getOrAddObject<ThoughtComponent>(ThoughtComponent.index).SetupMainThought(descriptorComponent.GetGameObjectDescriptor().getRole(), getPathFollowingB3Name());
							var meshAnimatorComponent = entity.getObject<MeshAnimatorComponent>(MeshAnimatorComponent.index);
							if (!Str.isNullOrEmpty(myCharacterSequence))
							{
								meshAnimatorComponent.GetMeshAnimator().setSequence(myCharacterSequence, SequenceSwitchType.Force);
							}
						});
					}

					// Fired for every send, whichever dot branch ran.
					GameContext.eventRouter.fireEvent(new SendCharacterActionEvent(entity, target, this));
				}, thresholdIndex: pathFollowerComponent.GetThresholdIndex());
			}

			complete();
			return true;
		}

		/// <summary>
		/// Fills both lists and returns false when searchBy is unknown or both lists are empty. If
		/// only the primary list is empty, targets becomes the very same list object as
		/// alternativeTargets, and callers detect this by reference equality to pick the
		/// alternative dot. For "yourself", the only target is the character and there are no
		/// alternatives.
		/// </summary>
		protected bool getTargets(
			Entity entity,
			out List<Entity> targets,
			out List<Entity> alternativeTargets)
		{
			if (mySearchBy == SystemStrings.str_role)
			{
				targets = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(myTarget);
				alternativeTargets = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(myAlternative);
			}
			else if (mySearchBy == SystemStrings.str_label)
			{
				targets = BlackboardComponent.GetLabeledEntities(myTarget);
				alternativeTargets = BlackboardComponent.GetLabeledEntities(myAlternative);
			}
			else if (mySearchBy == searchByYourself)
			{
				targets = new List<Entity>() { entity };
				alternativeTargets = null;
			}
			else
			{
				targets = null;
				alternativeTargets = null;
				GameContext.GetLogger(LogLevel.debug)?.Log("red", "SendCharacter action error :incorrect searchBy: " + mySearchBy);
				return false;
			}

			// A non-empty primary list keeps the alternatives only as a fallback for the target
			// choice.
			if (targets == null || targets.Count == 0)
			{
				if (alternativeTargets == null || alternativeTargets.Count == 0)
				{
					GameContext.GetLogger(LogLevel.debug)?.Log("SendCharacter cannot find target object with "  + mySearchBy +": " +myTarget + " or with "  + mySearchBy +": "  + myAlternative);
					return false;
				}

				// Switching to the alternative list; the alternative dot is then chosen per send,
				// without changing this shared action object.
				targets = alternativeTargets;
			}

			return true;
		}

		private delegate void SendDelegate(Entity entity);

		/// <summary>
		/// The target local is written inside the path-finder job and then captured by the
		/// scheduled send, so the send uses the target picked by the job.
		/// </summary>
		private void sendTarget(Entity entity, List<Entity> targets, List<Entity> alternativeTargets, SendDelegate sendDelegate, int thresholdIndex)
		{
			Entity target = null;
			GameContext.pathFinder.queueAsyncJob(
				delegate
				{
					var pathFollowerComponent = entity.getObject<PathFollowerComponent>(PathFollowerComponent.index);
					if (isClosestPath)
					{
						target = PathFinderServer.getEntityWithShortestPath(entity, targets, pathFollowerComponent.GetThresholdIndex());
						if (target == null && alternativeTargets != null && alternativeTargets.Count != 0)
						{
							target = PathFinderServer.getEntityWithShortestPath(entity, alternativeTargets, pathFollowerComponent.GetThresholdIndex());
						}
					}
					else
					{
						// Keeps only targets with an existing path, retrying with the alternatives
						// if none remain.
						var availableTargets = getTargetsWithUnblockedPath(entity, targets, thresholdIndex);
						if (availableTargets.Count == 0 && alternativeTargets != null && alternativeTargets.Count != 0)
						{
							availableTargets = getTargetsWithUnblockedPath(entity, alternativeTargets, thresholdIndex);
						}
						if (availableTargets.Count != 0)
						{
							int targetIndex = NIMathUtils.randomNormal(0, availableTargets.Count);
							target = availableTargets[targetIndex];
						}
					}

					if (targets.Count == 0)
					{
						GameContext.GetLogger(LogLevel.debug)?.Log("Не найдены цели для бега");
						return;
					}

					// When no target has a known path, the first entry of targets is still used,
					// so the character is sent anyway.
					if (target == null)
					{
						target = targets[0];
					}

					// Zero-delay scheduling moves the send from the path-finder job back onto the
					// gameplay processor.
					GameContext.gameplayProcessor.Schedule(0, () => { sendDelegate(target); }, "sendDelegate");
				}, null, 0);
		}

		/// <summary>
		/// Keeps the input order and tests each target with PathFinderServer.isPathExist.
		/// </summary>
		private List<Entity> getTargetsWithUnblockedPath(Entity entity, List<Entity> targets, int thresholdIndex)
		{
			List<Entity> availableTargets = new List<Entity>();
			for (int i = 0; i < targets.Count; i++)
			{
				if (PathFinderServer.isPathExist(entity, targets[i], thresholdIndex))
				{
					availableTargets.Add(targets[i]);
				}
			}

			return availableTargets;
		}
	}

	/// <summary>
	/// Holder pairing a feature with a list of actions; neither value is checked or changed after
	/// construction.
	/// </summary>
	public class ActionsAtPlace
	{
		private FeatureBase myFeature;
		private ItemList<ActionBase> myActions;

		public ActionsAtPlace(FeatureBase myFeature, ItemList<ActionBase> myActions)
		{
			this.myFeature = myFeature;
			this.myActions = myActions;
		}

		public ItemList<ActionBase> Actions => myActions;

		public FeatureBase Feature => myFeature;
	}

	/// <summary>
	/// Carries the moving entity, the chosen target and the action, so listeners can read the
	/// action's settings.
	/// </summary>
	public class SendCharacterActionEvent : AbstractEvent
	{
		public readonly Core.Entity myEntity;
		public readonly Core.Entity myTarget;
		public readonly SendCharacter myAction;

		public SendCharacterActionEvent(Core.Entity entity, Core.Entity target, SendCharacter action)
		{
			this.myEntity = entity;
			this.myTarget = target;
			this.myAction = action;
		}
	}
}
