/*
 * Removes a label from an entity's BlackboardComponent when the acting entity is valid and the
 * conditions hold. If actionTarget equals the byVar string, the target is the entity stored in the
 * acting entity's blackboard under myVar; otherwise the target is the acting entity itself. A
 * missing blackboard or target makes it skip the removal, and completion is reported either way.
 */
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;

using ni.serialization;
using App;
using App.Processing;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	/// <summary>
	/// Удаляет у entity лейбл
	/// </summary>
	public class RemoveLabelAction : ActionBase
	{
		private Str myVar;
		private Str myActionTarget;
		private Str myLabel;

		public override ActionBase createInstance()
		{
			return new RemoveLabelAction();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.addNotEmpty("var", myVar);
			actionJson.addNotEmpty("actionTarget", myActionTarget);
			actionJson.addNotEmpty("label", myLabel);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			myVar = actionJson.getStr("var");
			myActionTarget = actionJson.getStr("actionTarget");
			myLabel = actionJson.getStr("label");
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			// The log reads .String on all three Str fields.
			GameContext.GetLogger(LogLevel.debug)?.Log("red",
				"Process RemoveLabelAction, entity: " + EntityUtils.getEntityNameForLog(entity) + ", actionTarget=\"" + myActionTarget.String + "\", var =\"" + myVar.String + "\", label =\"" +
				myLabel.String + "\", feature:" + feature.getName());
			base.process(feature, entity, complete);
			if (EntityUtils.isEntityValid(entity) == false)
			{
				GameContext.GetLogger(LogLevel.debug)
					?.Log("red", "RemoveLabelAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
				complete();
				return true;
			}

			if (checkAllConditions(entity))
			{
				Entity removeEntity = null;
				// Any actionTarget other than byVar, including none, targets the acting entity.
				if (myActionTarget == SystemStrings.str_byVar)
				{
					var variable = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
					if (variable != null)
					{
						// If the acting entity has no blackboard, removeEntity stays null and no
						// label is removed.
						removeEntity = variable.GetEntity(myVar);
					}
				}
				else
				{
					removeEntity = entity;
				}

				if (removeEntity != null)
				{
					// The target's own blackboard holds the label. That blackboard can differ from
					// the one that held the variable.
					var tags = removeEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
					if (tags != null)
					{
						tags.RemoveLabel(myLabel);
					}
				}
			}

			complete();
			return true;
		}
	}
}
