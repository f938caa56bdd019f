/*
 * Unlocks level scrolling when the conditions pass and then completes. Base processing is not run.
 */
using App.Processing;
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class UnlockLevelMovingAction : ActionBase {

        public override ActionBase createInstance() {
            return new UnlockLevelMovingAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            if (checkAllConditions(entity)) {
                // Only sets the lock to false, so running the action again changes nothing
                // further.
                LevelObject.getLevelObject().setScrollLocked(false);
            }
            complete.Invoke();
            return true;
        }
    }
}
