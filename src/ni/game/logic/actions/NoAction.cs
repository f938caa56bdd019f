/*
 * Does nothing and reports completion at once. Its save and load also skip the base calls, so no
 * field is written or read.
 */
using ni.game.logic.features;

using ni.serialization;
using App.Processing;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
	public class NoAction : ActionBase
	{
		public override ActionBase createInstance()
		{
			return new NoAction();
		}

		protected override void saveToJson(JsonSerializer actionJson)
		{
		}

		public override void loadFromJson(JsonSerializer actionJson)
		{
		}

		protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
		{
			complete();
			return true;
		}
	}
}
