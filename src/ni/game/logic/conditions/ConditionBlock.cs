/*
 * Evaluates a list of conditions in order and stops at the first one that fails. A failure
 * involving an entity is reported to the level info popup. onTrueDelegate runs only when every
 * condition passes, and an empty list passes.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using ni.game.based;

namespace ni.game.logic.conditions
{
	public class ConditionBlock
	{
		public readonly List<Condition> myConditions = new List<Condition>();

		public bool checkAllConditions(Core.Entity entity, ActionHandler onTrueDelegate = null)
		{
			for (int i = 0; i < myConditions.Count; i++)
			{
				Condition condition = myConditions[i];
				// onTrueDelegate is also passed into each check, as well as being called once
				// after all pass.
				if (!condition.check(entity, onTrueDelegate))
				{
					if (entity != null)
						updatePopupOnConditionFail(entity, condition.type);

					return false;
				}
			}

			if (onTrueDelegate != null) 
				onTrueDelegate();

			return true;
		}

		private void updatePopupOnConditionFail(Core.Entity entity, ConditionType conditionType)
		{
			// The popup is updated only when a level object exists and the main level UI has an
			// info popup.
			if (LevelObject.getLevelObject() != null)
			{
				ni.ui.levelui.LevelUIBase levelMainUIWindow = GameContext.GetBootManager().getLevelMainUIWindow();
				if (levelMainUIWindow != null && levelMainUIWindow.myLevelInfoPopup != null)
				{
					levelMainUIWindow.myLevelInfoPopup.updatePopupInfo(entity, conditionType);
				}
			}
		}
	}
}
