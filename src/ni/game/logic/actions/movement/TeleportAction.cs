/*
 * Moves an entity instantly instead of walking it. With searchBy role or label, it takes the first
 * entity found and places the entity at that target's dot through UnitsManager.placeEntityAtDot.
 * With searchBy position, it sets the position from a Vector3 stored in the entity's own
 * blackboard. Every path, including an unknown searchBy or no targets, ends with complete and
 * returns true.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Components;
using Core;
using ni.game.based;
using ni.game.logic.features;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions.movement
{
	public class TeleportAction : ActionBase
	{
		private Str myTarget;
		private Str mySearchBy;
		private Str myTargetDot;
		/// <summary>
		/// Used only in position mode, as a key into the moving entity's own blackboard, not the
		/// target's.
		/// </summary>
		private Str myBlackboardKey;

		public override ActionBase createInstance()
		{
			return new TeleportAction();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.addNotEmpty("target", this.myTarget);
			actionJson.addNotEmpty("targetDot", this.myTargetDot);
			actionJson.addNotEmpty("searchBy", this.mySearchBy);
			actionJson.addNotEmpty("blackboardKey", this.myBlackboardKey);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			this.myTarget = actionJson.getStr("target");
			this.myTargetDot = actionJson.getStr("targetDot");
			// Defaults to role; the accepted values are role, label and position.
			this.mySearchBy = actionJson.getStr("searchBy", SystemStrings.str_role);
			this.myBlackboardKey = actionJson.getStr("blackboardKey");
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process TeleportAction action, " + mySearchBy + " =\"" + this.myTarget.String + "\", targetDot =\"" + this.myTargetDot.String +
							", feature:" + feature.getName().String);
			base.process(feature, entity, complete);
			if (!EntityUtils.isEntityValid(entity))
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("red", "TeleportAction action error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
				complete();
				return true;
			}

			if (checkAllConditions(entity))
			{
				List<Entity> targets;
				if (mySearchBy == SystemStrings.str_role)
				{
					targets = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(myTarget);
				}
				else if (mySearchBy == SystemStrings.str_label)
				{
					targets = BlackboardComponent.GetLabeledEntities(myTarget);
				}
				else if (mySearchBy == SystemStrings.str_position)
				{
					var characterBlackboardComponent = entity.getObject<BlackboardComponent>(BlackboardComponent.index);
					Vector3 vec = characterBlackboardComponent.GetVector3(this.myBlackboardKey);
					entity.getObject<EntityTransform>(EntityTransform.index).SetPosition(vec);
					complete();
					return true;
				}
				else
				{
					GameContext.GetLogger(LogLevel.debug)?.Log("red", "TeleportAction error :incorrect searchBy: " + mySearchBy);
					complete();
					return true;
				}

				if (targets == null || targets.Count == 0)
				{
					GameContext.GetLogger(LogLevel.debug)?.Log("TeleportAction cannot find target object with "  + mySearchBy +": "  + myTarget);
					complete();
					return true;
				}

				// With several matches only the first is used, with no distance or path check.
				var target = targets[0];
				UnitsManager.placeEntityAtDot(entity, myTargetDot, target);
			}

			complete();

			return true;
		}
	}
}
