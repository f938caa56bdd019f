/*
 * Starts one of three named tween effects on an entity, chosen by the effect string loaded from
 * JSON. Each tween is stored on the entity's tween component under a fixed key and added to
 * TweenEngine. The two pulse effects are stopped by a job scheduled myDuration later, while
 * clearWater has no scheduled stop. An unknown or empty effect does nothing, and process calls
 * complete on every path.
 */
using App;
using App.Processing;
using Components;
using Core;
using ni.game.logic.features;
using ni.serialization;
using ni.tween;
using ni.utils;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.actions.animation
{
	public class AddTweenEffectAction : ActionBase
	{
		/// <summary>
		/// Keys under which the tweens are stored through EntityUtils.addTweenToTweenComponent.
		/// </summary>
		private static readonly Str str_pulseBrightness = Str.create("pulseBrightness");
		private static readonly Str str_pulseScale = Str.create("pulseScale");
		private static readonly Str str_clearWater = Str.create("clearWater");

		/// <summary>
		/// Delay given to gameplayProcessor.Schedule before a pulse effect is stopped; it defaults
		/// to 1000 when absent from JSON and is not used by clearWater.
		/// </summary>
		private int myDuration;
		private string myEffect;

		public override ActionBase createInstance()
		{
			return new AddTweenEffectAction();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
			base.saveToJson(actionJson);
			actionJson.add("duration", this.myDuration);
			actionJson.addNotEmpty("effect", this.myEffect);
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
			base.loadFromJson(actionJson);
			this.myDuration = actionJson.getInt("duration", 1000);
			this.myEffect = actionJson.getString("effect", string.Empty);
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process AddTweenEffectAction, entity: " + EntityUtils.getEntityNameForLog(entity) + ", tweenEffect = " + myEffect + ", duration = " + myDuration
				+ ", feature:" + feature.getName().String);
			base.process(feature, entity, complete);
			if (!EntityUtils.isEntityValid(entity))
			{
				GameContext.GetLogger(LogLevel.debug)?.Log("red", "AddTweenEffectAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
				complete();
				return true;
			}

			if (checkAllConditions(entity))
			{
				// Matches literal strings, so the effect value must equal one of these names
				// exactly, including case.
				switch (myEffect)
				{
					case "pulseBrightness":
						var entityTransform = entity.getObject<EntityTransform>(EntityTransform.index);
						// Without an EntityTransform, this effect is skipped.
						if (entityTransform != null)
						{
							ITween pulseBrightnessTween = TweenEffects.pulseBrightnessForSelectedMAEffect(entityTransform.GetBaseObject(), false);
							EntityUtils.addTweenToTweenComponent(entity, str_pulseBrightness, pulseBrightnessTween);
							TweenEngine.addTween(pulseBrightnessTween);
							// The job id is kept so the destroy handler below can cancel the
							// pending stop.
							int job = GameContext.gameplayProcessor.Schedule(myDuration, () =>
							{
								if (pulseBrightnessTween != null)
								{
									pulseBrightnessTween.finalise(false);
									pulseBrightnessTween.destroy(false);
								}
							}, "stopPulseBrightnessJob");

							// If the base object is destroyed first, the pending stop is cancelled
							// and the tween is finalised and destroyed here instead, so the stop
							// work runs only once.
							entityTransform.GetBaseObject().addDestroyHandler(()=>
							{
								GameContext.gameplayProcessor.Cancel(job);
								if (pulseBrightnessTween != null)
								{
									pulseBrightnessTween.finalise(false);
									pulseBrightnessTween.destroy(false);
								}
							}, null);
						}

						break;
					case "pulseScale":
						ITween pulseScaleTween = TweenEffects.pulseScaleEffect(entity, true, 1f, 0.8f, 1f);
						EntityUtils.addTweenToTweenComponent(entity, str_pulseScale, pulseScaleTween);
						TweenEngine.addTween(pulseScaleTween);
						GameContext.gameplayProcessor.Schedule(myDuration, ()=>
						{
							if (pulseScaleTween != null)
							{
								pulseScaleTween.finalise(false);
								// Unlike pulseBrightness, this stop also removes the tween from
								// TweenEngine, and no destroy handler is registered for it.
								TweenEngine.removeTween(pulseScaleTween);
								pulseScaleTween.destroy(false);
							}
						}, "stopPulseScaleJob");
						break;
					case "clearWater":
						// No stop is scheduled for this tween, so myDuration has no effect on it.
						ITween hsbaTween = TweenEffects.hsbaShift(entity.getObject<EntityTransform>(EntityTransform.index).GetBaseObject(), true, new UnityEngine.Vector3(0.0f, 0.0f, 0.0f), 0.0f, 1.0f, 3.0f);
						EntityUtils.addTweenToTweenComponent(entity, str_clearWater, hsbaTween);
						TweenEngine.addTween(hsbaTween);
						break;
				}
			}

			complete();
			return true;
		}
	}
}
