/*
 * Scrolls the level to an entity's position with a cinematic tween. If the base field myObjName is
 * set, the first entity registered under that name is the target and the conditions are not
 * checked. Otherwise the acting entity is the target, as long as it is valid and the conditions
 * hold. When the tween receives complete, process returns false; every path that calls complete
 * itself returns true.
 */
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;

using ni.serialization;
using ni.tween;
using App;
using App.Processing;
using Components;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class MoveLevelAction : ActionBase
	{
		private bool unlockScrollAtPlace;
		private bool useGameplayTime;

		public override ActionBase createInstance()
		{
			return new MoveLevelAction();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.add("unlockScrollAtPlace", unlockScrollAtPlace);
			actionJson.add("useGameplayTime", useGameplayTime);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			// Both flags default to true when their keys are missing.
			unlockScrollAtPlace = actionJson.getBool("unlockScrollAtPlace", true);
			useGameplayTime = actionJson.getBool("useGameplayTime", true);
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process MoveLevelAction");
			base.process(feature, entity, complete);
			if (!Str.isNullOrEmpty(myObjName))
			{
				var entitiesByObjName = BlackboardComponent.GetNamedEntities(myObjName);
				if (entitiesByObjName.Count > 0)
				{
					// Only the first named match is used. unlockScrollAtPlace is inverted before
					// it is passed, so the default true passes false.
					TweenEffects.moveLevelWithCinemaEffect(entitiesByObjName[0].getComponent<EntityTransform>(EntityTransform.index).GetPosition2D(), complete,
						useGameplayTime, !unlockScrollAtPlace);
					return false;
				}
				else
				{
					GameContext.GetLogger(LogLevel.debug)
						?.Log("red", "Process MoveLevelAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
							" . Can't found entities with objName=" + myObjName);
					complete();
					return true;
				}
			}

			// This point is reached only when no object name is set.
			if (EntityUtils.isEntityValid(entity) == false)
			{
				GameContext.GetLogger(LogLevel.debug)
					?.Log("red", "MoveLevelAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
				complete();
				return true;
			}

			if (checkAllConditions(entity))
			{
				base.process(feature, entity, complete);
				TweenEffects.moveLevelWithCinemaEffect(entity.getComponent<EntityTransform>(EntityTransform.index).GetPosition2D(), complete,
					useGameplayTime, !unlockScrollAtPlace);
			}
			else
			{
				complete();
				return true;
			}

			// False here means complete went to the tween rather than being called directly.
			return false;
		}
	}
}
