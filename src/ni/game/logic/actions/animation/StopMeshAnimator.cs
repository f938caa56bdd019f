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
    /// <summary>
    /// The same class handles both stop and start of an entity's mesh animation. The "action"
    /// name decides which one, compared by reference against the interned stop string, as
    /// PauseMeshAnimatorAction does for pause and resume.
    /// </summary>
    public class StopMeshAnimator : ActionBase
    {
        private bool myIsStop;

        public override ActionBase createInstance()
        {
            return new StopMeshAnimator();
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            this.myIsStop = (object) actionJson.getStr("action") ==
                            (object) SystemStrings.str_stopMeshAnimator;
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetErrorLogger(LogLevel.error)?.Log("red",
                    "StopMeshAnimator action error : entity is null or dead or marked as destroyed, entity : " +
                    EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                // Stopping lets the current sequence play out (AnimationComponent.Stop); the
                // action does not wait for that end.
                AnimationComponent animation = entity.GetComponent<AnimationComponent>(AnimationComponent.index);
                if (this.myIsStop)
                    animation.Stop();
                else
                    animation.Play();
            }

            complete();
            return true;
        }
    }
}
