/*
 * Pauses or unpauses an entity's animation component, depending on the action name it was loaded
 * with.
 */
using App;
using App.Processing;
using Spots;
using ni.utils;
using ni.utils.str;

using Entity = Core.Entity;
using ni.serialization;
using ni.game.logic.features;

namespace ni.game.logic.actions.animation
{
    public class PauseMeshAnimatorAction : ActionBase
    {
        /// <summary>
        /// True when the action name equals str_pauseMeshAnimator; any other name leaves it false,
        /// so processing unpauses.
        /// </summary>
        private bool myIsPause;

        public override ActionBase createInstance()
        {
            return new PauseMeshAnimatorAction();
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            // The object casts compare by reference against the shared constant string.
            this.myIsPause = (object) actionJson.getStr("action") ==
                             (object) SystemStrings.str_pauseMeshAnimator;
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red",
                "Process PauseMeshAnimatorAction action, entity: " + ni.utils.EntityUtils.getEntityNameForLog(entity) +
                ", myIsPause = " + this.myIsPause + ", feature:" +
                feature.getName().String);
            base.process(feature, entity, complete);
            // Unlike the other actions here, an invalid entity is reported through the error
            // logger; complete still runs.
            if (!ni.utils.EntityUtils.isEntityValid(entity))
            {
                GameContext.GetErrorLogger(LogLevel.error)?.Log("red",
                    "PauseMeshAnimatorAction action error : entity is null or dead or marked as destroyed, entity : " +
                    EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                entity.GetComponent<AnimationComponent>(AnimationComponent.index).SetPaused(this.myIsPause);
            }

            // complete runs whether or not the conditions passed.
            complete();
            return true;
        }
    }
}
