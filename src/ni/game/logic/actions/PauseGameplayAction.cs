/*
 * Sets or clears the level-logic pause on TimeManager, using a flag fixed in the constructor. It
 * checks no conditions and completes at once.
 */
using ni.game.logic.features;

using App;
using App.Processing;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class PauseGameplayAction : ActionBase
	{
		private readonly bool pauseGameplay;

		public PauseGameplayAction(bool pauseGameplay)
		{
			this.pauseGameplay = pauseGameplay;
		}

		public override ActionBase createInstance()
		{
			// The flag is readonly and has no JSON form here, so a copy gets it only through this
			// constructor.
			return new PauseGameplayAction(pauseGameplay);
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			GameContext.GetLogger(LogLevel.debug)?.Log("red",
				"Process PauseGameplayAction action, pauseGameplay = " + pauseGameplay + ", feature:" + feature.getName());
			TimeManager.SetPauseByLevelLogic(pauseGameplay);
			complete();
			return true;
		}
	}
}
