/*
 * Attaches extra mesh-animator parts to an entity's mesh animator when the action's conditions
 * pass. There are two modes. In the first, a level string looked up by key is split on ';', and
 * each piece becomes a part placed at a numbered dot. In the second, a single part built from
 * myPartName is placed at a named dot plus offsets, and it can be tied to the feature's unbind so
 * it is later removed and destroyed. Settings round-trip through saveToJson and loadFromJson, and
 * process calls complete and returns true on every path.
 */
using App;
using App.Processing;
using Components;
using Core;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions.animation
{
	public class AddPartAction : ActionBase
	{
		/// <summary>
		/// A key into LevelObject's level strings, not the part data itself; the looked-up value
		/// holds the ';'-separated part definitions.
		/// </summary>
		private Str myLevelString = null;
		/// <summary>
		/// Serves both as the source handed to AnimatorRegistry.createFromJson and as the name the
		/// part is attached under, which is what the getPart check in process tests.
		/// </summary>
		private Str myPartName = null;
		private Str mySequence = null;
		private Str myDot = null;
		private float myXOffset;
		private float myYOffset;
		private float myZOffset;
		/// <summary>
		/// When true, getPartPosition mirrors the dot offset on each axis where the entity's scale
		/// is negative.
		/// </summary>
		private bool ignoreFlipForDotPosition = false;
		/// <summary>
		/// When true, a part added in single-part mode is detached and destroyed once the feature
		/// unbinds from the entity.
		/// </summary>
		private bool isDestroyed = false;

		protected override void saveToJson(JsonSerializer json)
		{
			base.saveToJson(json);
			json.addNotEmpty("levelString", this.myLevelString);
			json.addNotEmpty("partName", this.myPartName);
			json.addNotEmpty("sequence", this.mySequence);
			json.addNotEmpty("dot", myDot);
			if (NIMathUtils.notZero(myXOffset))
			{
				json.add("xOffset", myXOffset);
			}

			if (NIMathUtils.notZero(myYOffset))
			{
				json.add("yOffset", myYOffset);
			}

			if (NIMathUtils.notZero(myZOffset))
			{
				json.add("zOffset", myZOffset);
			}

			if (ignoreFlipForDotPosition)
			{
				json.add("ignoreFlipForDotPosition", ignoreFlipForDotPosition);
			}

			// isDestroyed is loaded with a default of true, so only the non-default false value
			// needs writing; the offsets and the flip flag are likewise written only when they are
			// non-zero or true.
			if (!isDestroyed)
			{
				json.add("isDestroyed", isDestroyed);
			}
		}

		public override void loadFromJson(JsonSerializer json)
		{
			base.loadFromJson(json);
			this.myLevelString = json.getStr("levelString");
			this.myPartName = json.getStr("partName");
			this.mySequence = json.getStr("sequence");
			this.myDot = json.getStr("dot");
			myXOffset = json.getFloat("xOffset");
			myYOffset = json.getFloat("yOffset");
			myZOffset = json.getFloat("zOffset");
			ignoreFlipForDotPosition = json.getBool("ignoreFlipForDotPosition", false);
			isDestroyed = json.getBool("isDestroyed", true);
		}

		public override ActionBase createInstance()
		{
			return new AddPartAction();
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process AddPartAction action, levelString: " + myLevelString + ", feature:" + feature.getName().String + ", entity:" + EntityUtils.getEntityNameForLog(entity));
			base.process(feature, entity, complete);
			// complete is still called so the action chain continues even when there is nothing to
			// attach parts to.
			if (entity == null || !entity.isAlive())
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("AddPartAction, Ентити=null");
				complete();
				return true;
			}

			if (checkAllConditions(entity))
			{
				var entityMesh = entity.getObject<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
				var descriptorComponent = entity.getObject<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

				var dotsComponent = entity.getObject<DotsComponent>(DotsComponent.index);
				// An empty result falls through to the single-part mode below.
				Str levelString = LevelObject.getLevelObject().getLevelString(myLevelString);
				if (levelString != Str.Empty)
				{
					GameContext.GetLogger(LogLevel.debug)?.Log("red", "AddPartAction action, creatingParts: " + levelString);
					// Each piece is one animator definition; for "a;b", part0 is built from a at
					// the dot whose data is dot0, and part1 from b at dot1.
					var parts = levelString.String.Split(';');
					for (int i = 0; i < parts.Length; i++)
					{
						var partMesh = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create(parts[i]));

						partMesh.setSequence(partMesh.getDefaultSequence(), SequenceSwitchType.Normal);
						// The part takes the owning mesh's camera index.
						partMesh.setCameraIndex(entityMesh.getCameraIndex());

						var dot = dotsComponent.FindDotByData(Str.create("dot" + i));
						Vector3 pos = Vector3.zero;
						// A missing numbered dot leaves the part at the zero offset instead of
						// skipping it.
						if (dot != null)
						{
							pos = dot.myPosition;
						}

						entityMesh.addPart(Str.create("part" + i), partMesh, pos, PartTypeEnum.normal);
						// Pending transform data of the part is applied once it has been attached.
						partMesh.TransformDataComponent.ApplyChanges();
					}
				}
				else if (!Str.isNullOrEmpty(myPartName))
				{
					// If a part with this name is already attached, nothing is added, so repeating
					// the action does not stack copies.
					if (entityMesh.getPart(myPartName) == null)
					{
						var partMesh = AnimatorRegistry.createFromJson<MeshAnimator>(myPartName);
						// An empty mySequence falls back to the animator's default sequence.
						if (!Str.isNullOrEmpty(mySequence))
						{
							partMesh.setSequence(mySequence, SequenceSwitchType.Normal);
						}
						else
						{
							partMesh.setSequence(partMesh.getDefaultSequence(), SequenceSwitchType.Normal);
						}
						entityMesh.addPart(myPartName, partMesh, getPartPosition(entity), PartTypeEnum.normal);
						if (isDestroyed)
						{
							// On unbind the part is detached at once, while its destroy is
							// deferred through the gameplay processor with zero delay and skipped
							// if the part is no longer alive by then.
							descriptorComponent.AddUnbindCallback(feature, () =>
							{
								entityMesh.removePart(partMesh);
								GameContext.gameplayProcessor.Schedule(0, () =>
								{
									if (partMesh.isAlive())
									{
										partMesh.destroy();
									}
								}, "destroy part(AddPartAction)");
							});
						}
					}
				}
			}

			complete();
			return true;
		}

		/// <summary>
		/// Starts from the position of the dot whose data matches myDot, or zero if there is none,
		/// then adds the offsets. Example: dot (2,1,0), scale x -1, ignoreFlipForDotPosition true,
		/// offsets (0.5,0,0) gives x = -2 + 0.5, so the result is (-1.5,1,0).
		/// </summary>
		private Vector3 getPartPosition(Entity entity)
		{
			var characterPosComponent = entity.getObject<EntityTransform>(EntityTransform.index);
			var dotsComponent = entity.getObject<DotsComponent>(DotsComponent.index);
			Vector3 pos = Vector3.zero;
			var dot = dotsComponent.FindDotByData(myDot);
			if (dot != null)
			{
				pos = dot.myPosition;
				if (ignoreFlipForDotPosition)
				{
					if (characterPosComponent.GetScaleX() < 0)
					{
						pos.x = -dot.myPosition.x;
					}

					if (characterPosComponent.GetScaleY() < 0)
					{
						pos.y = -dot.myPosition.y;
					}
				}
			}

			// Offsets are added after mirroring, so they themselves are never flipped.
			pos = new Vector3(pos.x + myXOffset, pos.y + myYOffset, pos.z + myZOffset);
			return pos;
		}
	}
}
