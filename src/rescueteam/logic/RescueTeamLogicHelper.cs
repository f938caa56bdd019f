/*
 * Static helpers that read game state for rescue team logic. They pull values from feature
 * actions, the entity blackboard and the user profile, and derive star ratings and upgrade levels.
 * The methods keep no state. Each lookup falls back to 0 or null when its source is absent.
 */
using System;
using App;
using Core;
using ni.game.based;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using Components;
using Spots;
using ni.ee;
using ni.ee.components;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using Enumerable = System.Linq.Enumerable;
using Entity = Core.Entity;

namespace rescueteam.logic
{
    public static class RescueTeamLogicHelper
    {
        /// <summary>
        /// Looks up the named feature on the descriptor and hands its change-variables actions to
        /// the list overload. Returns null when the descriptor has no such feature.
        /// </summary>
        public static CalcVar getFirstChangedVariable(GameObjectDescriptor gameObjectDescriptor, Str feature, Str varName = null)
        {
            FeatureBase describingFeature = gameObjectDescriptor.getFeature(feature);
            if (describingFeature != null)
            {
                return getFirstChangedVariable(describingFeature.getActionsByType(SystemStrings.str_changeVariables), varName);
            }
            return null;
        }

        /// <summary>
        /// Thresholds are checked in the order 3, 2, 1, and each check is strictly less-than. With
        /// thresholds of 60, 90 and 120, a time of 75 gives 2 stars. A time of exactly 60 fails the
        /// 3-star check and gives 2. Any time at or above the 1-star threshold gives 0.
        /// </summary>
        public static int getLevelStarsAmount(int levelTime, LevelObject levelObject)
        {
            int stars = 0;

            if (levelTime < levelObject.getLevel3StarsTime())
            {
                stars = 3;
            }
            else if (levelTime < levelObject.getLevel2StarsTime())
            {
                stars = 2;
            }
            else if (levelTime < levelObject.getLevel1StarsTime())
            {
                stars = 1;
            }

            return stars;
        }

        /// <summary>
        /// Walks the actions in order and skips any that are not change-variables actions. It
        /// returns the first variable whose name matches, or the very first variable when varName
        /// is null. An action with an empty variable list adds nothing, so the search moves on to
        /// the next action.
        /// </summary>
        public static CalcVar getFirstChangedVariable(System.Collections.Generic.IReadOnlyList<ActionBase> actions, Str varName = null)
        {
            if (actions == null) 
                return null;

            for (var i = 0; i < actions.Count; ++i)
            {
                if (actions[i].getType() != SystemStrings.str_changeVariables)
                    continue;
                if (!(actions[i] is ChangeVariablesAction action)) 
                    continue;
                System.Collections.Generic.List<CalcVar> vars = action.getVariables();
                for (var j = 0; j < vars.Count; ++j)
                {
                    CalcVar var = vars[j];
                    if (varName != null && var.getName() != varName) 
                        continue;
                    return var;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the first variable changed by the returned-to-base feature and casts its value to
        /// int. Returns 0 if the feature, its action or its variable is absent.
        /// </summary>
        public static int getPurchasedGoodsQuantity(ActorWorkFeature actorWorkFeature)
        {
            if (actorWorkFeature != null)
            {
                FeatureBase returnedToBaseFeature = actorWorkFeature.getReturnedToBaseFeature();
                if (returnedToBaseFeature != null)
                {
                    CalcVar calcVar = getFirstChangedVariable(returnedToBaseFeature.getActionsByType(SystemStrings.str_changeVariables), null);
                    if (calcVar != null)
                    {
                        return (int)calcVar.getValue();
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads the arrived-actors counter from the blackboard. The counter defaults to 0 when it
        /// has not been set.
        /// </summary>
        public static int getWorkersAmountInBuilding(Entity entity)
        {
            BlackboardComponent blackboard = entity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
            
            int count = blackboard.GetInt(RescueTeamStrings.str_arrivedActorsCount, 0);

            return count;
        }

        /// <summary>
        /// Only descriptors whose role type is building get a level. Anything else, including a
        /// missing descriptor, yields 0.
        /// </summary>
        public static int getUpgradeLevel(Entity entity)
        {
            GameObjectDescriptor gameObjectDescriptor = EntityUtils.getGameObjectDescriptor(entity);
            if (gameObjectDescriptor == null || gameObjectDescriptor.getRoleType() != RescueTeamStrings.str_building)
            {
                return 0;
            }
            
            return getUpgradeLevel(gameObjectDescriptor.getRole());
        }

        /// <summary>
        /// The level is taken from a "_N" suffix or a "_N_" infix, checked in the order 1, 2, 3.
        /// For example, "post_2" gives 2 and "post_3_big" gives 3. "post_10" gives 0, because it
        /// neither ends with "_1" nor contains "_1_".
        /// </summary>
        public static int getUpgradeLevel (Str role)
        {
            if (role.String.EndsWith("_1") || role.String.Contains("_1_"))
            {
                return 1;
            }

            if (role.String.EndsWith("_2") || role.String.Contains("_2_"))
            {
                return 2;
            }

            if (role.String.EndsWith("_3") || role.String.Contains("_3_"))
            {
                return 3;
            }

            return 0;
        }

        /// <summary>
        /// Reads the completed-automissions counter from the user profile.
        /// </summary>
        public static int getAutomissionsCompletedCount ()
        {
            return GameContext.userProfile.GetInt(RescueTeamStrings.str_automissionsCompleted.String);
        }
    }
}
