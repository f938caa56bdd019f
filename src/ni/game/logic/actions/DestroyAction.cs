/*
 * Destroys the entity it runs on with a configured destroy animation, but only when the entity is
 * still valid and the conditions pass. complete is called on every path and the action returns
 * true.
 */
using System;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.game.spots;
using ni.utils.str;
using ni.game.based;
using ni.animation;
using ni.animation.mesh;
using MeshAnimator = ni.animation.mesh.MeshAnimator;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class DestroyAction : ActionBase
    {
        DestroyAnimation myAnimation;

        public override ActionBase createInstance()
        {
            return new DestroyAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.add("animation", myAnimation);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            // With no "animation" key, the entity is destroyed without an animation.
            myAnimation = actionJson.getEnum("animation", DestroyAnimation.none);
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process DestroyAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) +
                ", feature name: " + feature.getName().String);

            base.process(feature, entity, complete);

            // Invalid entities are skipped before the conditions are checked, so a second destroy
            // is never attempted on them.
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "DestroyAction error : entity is null or dead or marked as destroyed, entity : " + 
                    EntityUtils.getEntityNameForLog(entity, true));
                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                EntityUtils.destroyGameplayEntity(entity, myAnimation);
            }

            complete();

            return true;
        }
    }
}
