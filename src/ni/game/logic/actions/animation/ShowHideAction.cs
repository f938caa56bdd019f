/*
 * Shows or hides an entity, optionally after a removal tween, and defines an event type that
 * carries an entity and a show flag. When animation is "destroyTween", the effect tween from
 * TweenEffects.removeEntityEffect is started and registered under "hideTween" in the entity's
 * TweenRegistry, and it applies the show or hide when it ends. Otherwise the change is immediate.
 * The action completes at once in every case.
 */
using App;
using App.Processing;
using Components;
using ni.events;
using ni.utils;
using ni.utils.str;

using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;
using ni.serialization;
using ni.tween;
using ni.game.logic.features;

namespace ni.game.logic.actions.animation
{
    public class ShowHideAction : ActionBase
    {
        /// <summary>
        /// Fixed at construction; createInstance passes it on, so copies keep the same show or hide
        /// behaviour.
        /// </summary>
        private readonly bool myShow;
        private static readonly Str str_hideTween = Str.create("hideTween");
        /// <summary>
        /// Only the value "destroyTween" is checked; any other value, including none, gives an
        /// immediate change.
        /// </summary>
        private string myAnimation;

        public ShowHideAction(bool show)
        {
            this.myShow = show;
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("animation", this.myAnimation);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            this.myAnimation = actionJson.getString("animation");
        }

        public override ActionBase createInstance()
        {
            return new ShowHideAction(this.myShow);
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red",
                "Process ShowHideAction, entity: " + ni.utils.EntityUtils.getEntityNameForLog(entity) +
                ", myShow = " + this.myShow + ", feature:" +
                feature.getName().String);
            base.process(feature, entity, complete);
            if (!ni.utils.EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red",
                    "ShowHideAction error : entity is null or dead or marked as destroyed, entity : " +
                    EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                if (this.myAnimation == "destroyTween")
                {
                    ITween tween = TweenEffects.removeEntityEffect(entity, true);
                    if (tween != null)
                    {
                        // The entity may have been destroyed while the tween ran, so the change is
                        // applied only if it is still alive.
                        tween.setTweenCompletedDelegate(delegate
                        {
                            if (entity.isAlive())
                            {
                                EntityUtils.showEntity(this.myShow, entity);
                            }
                        });
                        tween.rewind();
                        TweenEngine.addTween(tween);

                        entity.GetComponent<TweenRegistry>(TweenRegistry.index).AddTween(ShowHideAction.str_hideTween, tween);
                    }
                    else
                    {
                        // No tween was returned, so the change is applied immediately.
                        EntityUtils.showEntity(this.myShow, entity);
                    }
                }
                else
                {
                    EntityUtils.showEntity(this.myShow, entity);
                }
            }

            // complete does not wait for the tween started above.
            complete();
            return true;
        }
    }


    /// <summary>
    /// Event carrying an entity and whether it is being shown.
    /// </summary>
    public class EntityShowHideEvent : AbstractEvent
    {
        public Core.Entity myEntity;
        public bool myIsShow;

        public EntityShowHideEvent(Core.Entity entity, bool isShow)
        {
            this.myEntity = entity;
            this.myIsShow = isShow;
        }
    }
}
