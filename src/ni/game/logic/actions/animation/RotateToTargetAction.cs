/*
 * Turns an entity toward a named dot on the first entity found with a given role, then completes
 * at once.
 */
using App;
using App.Processing;
using Spots;
using UnityEngine;
using ni.utils;
using ni.utils.str;

using Entity = Core.Entity;
using ni.serialization;
using ni.game.logic.features;

namespace ni.game.logic.actions.animation
{
    public class RotateToTargetAction : ActionBase
    {
        /// <summary>
        /// Role passed to getEntitiesWithRole to find the target.
        /// </summary>
        private Str myTargetRole;
        /// <summary>
        /// Dot name looked up on the target through DotsComponent.GetDotPosition.
        /// </summary>
        private Str myTargetDot;

        public override ActionBase createInstance()
        {
            return new RotateToTargetAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("targetRole", this.myTargetRole);
            actionJson.addNotEmpty("targetDot", this.myTargetDot);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            this.myTargetRole = actionJson.getStr("targetRole");
            this.myTargetDot = actionJson.getStr("targetDot");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red",
                "Process RotateToTargetAction, entity: " + ni.utils.EntityUtils.getEntityNameForLog(entity) +
                ", var=\"" + this.myTargetRole.String + "\", dot =\"" + this.myTargetDot.String +
                "\", feature:" + feature.getName().String);
            base.process(feature, entity, complete);
            if (!ni.utils.EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red",
                    "RotateBlackboardObjectToTargetDotAction error : entity is null or dead or marked as destroyed, entity : " +
                    EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                // Only the first entity with the role is used; a null or empty list leaves the
                // entity unturned.
                System.Collections.Generic.List<Entity> entities =
                    GameContext.gameObjectDescriptorManager.getEntitiesWithRole(this.myTargetRole);
                if (entities != null && entities.Count != 0)
                {
                    // The dot position is cast to Vector2, so only its X and Y reach
                    // rotateEntityToPoint.
                    EntityUtils.rotateEntityToPoint(entity,
                        (Vector2) DotsComponent.GetDotPosition(entities[0], this.myTargetDot), false);
                }
            }

            // complete runs on every path.
            complete();
            return true;
        }
    }
}
