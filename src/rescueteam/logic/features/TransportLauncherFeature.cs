/*
 * Runs a repeating transport timer whose durations come from level strings named in JSON. bind
 * reads arrival, escape and delay times, reuses or adds the entity's timer record under
 * BindingKey, and starts a tween that marks the first train done when it finishes.
 * createTimerTween runs only the arrival time the first time, then the whole cycle, and later adds
 * a launch checkpoint. An unbind callback cancels the tween.
 */
using ni.game.based;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.logic.Indicators;
using ni.serialization;
using ni.utils.str;
using ni.utils.math;
using App;
using App.Processing;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace rescueteam.logic.features
{
	public class TransportLauncherFeature: FeatureBase
	{
		private float myTransportArrivalTime = 0.0f;
		private float myTransportEscapeTime = 0.0f;
		private float myTransportDelayTime = 0.0f;


		/// <summary>
		/// Keys for level strings: three name the durations, and launchString is sent with
		/// TriggerCompletedEvent.
		/// </summary>
		private Str myTransportArrivalString = Str.Empty;
		private Str myTransportEscapeString = Str.Empty;
		private Str myTransportDelayString = Str.Empty;
		private Str myLaunchString = Str.Empty;

		/// <summary>
		/// isFirstTrain is set by the first createTimerTween call, and isFirstTrainDone by the
		/// first tween's completion.
		/// </summary>
		public static readonly Str str_isFirstTrain = Str.create("isFirstTrain");
        public static readonly Str str_isFirstTrainDone = Str.create("isFirstTrainDone");

		public TransportLauncherFeature (Str bindingKey, int index, FeatureBindKeyChain chain) : base (bindingKey, index, chain)
		{}

		public override void loadFromJson (JsonSerializer json)
		{
			base.loadFromJson (json);

			myTransportArrivalString = json.getStr("arrivalString");
			myTransportEscapeString = json.getStr("escapeString");
			myTransportDelayString = json.getStr("delayString");

			myLaunchString = json.getStr("launchString");
		}

		public override void bind (Entity entity)
		{
			base.bind (entity);

			LevelObject lvl = LevelObject.getLevelObject();
			Str temp = lvl.getLevelString(myTransportArrivalString);			
			// An empty level string falls back to the default: 15000 for arrival and escape, 5000
			// for delay.
			if (temp != Str.Empty)
			{
				myTransportArrivalTime = NIMathUtils.ParseToFloat(temp.ToString ());				
			}
			else
			{
				myTransportArrivalTime = 15000f;
			}

			temp = lvl.getLevelString(myTransportEscapeString);			
			if (temp != Str.Empty)
			{
				myTransportEscapeTime = NIMathUtils.ParseToFloat(temp.ToString ());				
			}
			else
			{
				myTransportEscapeTime = 15000f;
			}

			temp = lvl.getLevelString(myTransportDelayString);			
			if (temp != Str.Empty)
			{
				myTransportDelayTime = NIMathUtils.ParseToFloat(temp.ToString ());				
			}
			else
			{
				myTransportDelayTime = 5000f;
			}
			
			GameObjectDescriptorComponent godc = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			var timerInfo = godc.FindTimerInfo(BindingKey);
			// With BlockAutoRun set, a finished record ends bind here, so no tween and no unbind
			// callback are added.
			if (BlockAutoRun && timerInfo != null && timerInfo.myDone)
			{
				return;
			}
			
			if (timerInfo == null)
			{
				timerInfo = godc.AddTimerInfo(BindingKey);
			}
			
			// An existing record is reused, so its stored myCurrentTime carries progress over when
			// the entity is bound again.
			timerInfo.myDone = false;
			// On completion the tween sets isFirstTrainDone, clears the description, marks the
			// record done, and removes the timer and bar added under myId.
			createTimerTween(entity, false, timerInfo, new ActionHandler(delegate() {
				BlackboardComponent pd = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
				pd.SetBool(str_isFirstTrainDone, true);
				pd.SetStr(SystemStrings.str_descriptionText, Str.Empty);
				timerInfo.myDone = true;

				godc.RemoveTimerAndHideBar(myId, myStrWorkProgressBar);
			}));

			godc.AddUnbindCallback(this, new ActionHandler(delegate() {
				cancelTimerTween(entity);
			}));
		}
		
		protected override TimerTween createTimerTween (Entity entity, bool isRepeatable, BindingProgress timerInfo, ActionHandler tweenCompletedDelegate)
		{
			GameObjectDescriptorComponent godc = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
			BlackboardComponent pd = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);

			// isFirstTrain is true while the flag is absent. Setting the flag below makes every
			// later call use arrival plus escape plus delay.
			bool isFirstTrain = !pd.HasValue(str_isFirstTrain);
            bool isFirstTrainDone = pd.HasValue(str_isFirstTrainDone);

			float totalTime;
			if (isFirstTrain)
			{
				totalTime = myTransportArrivalTime;
				pd.SetBool(str_isFirstTrain, true);
			}
			else
			{
				totalTime = myTransportArrivalTime + myTransportEscapeTime + myTransportDelayTime;
			}
			
			// The tween is declared before it is built so the update delegate can read its current
			// time and save it in the record.
			TimerTween timerTween = null;
			timerTween = new TimerTween(totalTime, new TimerTween.ExternalDelegate(delegate (float value) {
				timerInfo.myCurrentTime = timerTween.getCurrentTime();
				godc.updateProgressBar(value, myStrWorkProgressBar);
			}), tweenCompletedDelegate, isRepeatable, myTimerCoeff);
			
			// Starting from the stored time resumes a partly run timer instead of restarting it.
			timerTween.setCurrentTime(timerInfo.myCurrentTime);
			timerTween.start();
			godc.AddTimer(myId, timerTween);

			setupTimerProgressBar(entity, SystemStrings.str_timerProgressBarHover);

			// Once the first train is done, a checkpoint fires the launch trigger at a fraction of
			// the cycle; with the defaults that is (15000 + 5000) / 35000 ≈ 0.571.
			if (!isFirstTrain && isFirstTrainDone)
			{
				float checkpoint = (myTransportEscapeTime + myTransportDelayTime) / (myTransportArrivalTime + myTransportEscapeTime + myTransportDelayTime);
				timerTween.addCheckPoint(checkpoint, new ActionHandler(delegate() {
					GameContext.eventRouter.fireEvent(new TriggerCompletedEvent(myLaunchString, null));
				}));
			}

			return timerTween;
		}
		
		public override void unbind (Entity entity)
		{
			base.unbind (entity);
		}
	}
}
