/*
 * Performs a crafting exchange on global logic variables. If every cost is affordable, it
 * subtracts all costs, adds all results and fires CheckCraftActionEvent. Cost and result are
 * parsed at load from "name=amount;..." strings; a '#' prefix means the string is looked up as a
 * boot-manager constant. Apart from the entity validity test there is no condition check, and the
 * affordability check and the exchange run in the same process call.
 */
using System.Collections.Generic;
using ni.events;
using ni.game.logic.features;
using ni.serialization;
using ni.tween;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using App;
using App.Processing;
using Collections;
using Core;
using Str = ni.utils.str.Str;
using ni.utils.math;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    /// <summary>
    /// Carries the action's own cost and result lists rather than copies, so a listener that
    /// changes them changes the action.
    /// </summary>
    public class CheckCraftActionEvent : AbstractEvent
    {
        public readonly List<ChildAlphaPair<Str, int>> cost;
        public readonly List<ChildAlphaPair<Str, int>> result;

        public CheckCraftActionEvent(List<ChildAlphaPair<Str, int>> cost, List<ChildAlphaPair<Str, int>> result)
        {
            this.cost = cost;
            this.result = result;
        }
    }
    
    public class CheckCraftAction : ActionBase
    {
        #region Serialization Fields

        private string costString;
        private string resultString;

        /// <summary>
        /// Each pair holds a variable name and an integer amount, in the order the fragments
        /// appear.
        /// </summary>
        private readonly List<ChildAlphaPair<Str, int>> myCost = new List<ChildAlphaPair<Str, int>>();
        private readonly List<ChildAlphaPair<Str, int>> myResult = new List<ChildAlphaPair<Str, int>>();
        
        #endregion

        #region Serialization

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            // After loading, costString holds the resolved text, so a '#' reference is saved as
            // its expanded value.
            json.add("cost", costString);
            json.add("result", resultString);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            
            costString = json.getString("cost", "");
            // For example, "#wood" is replaced by the constant named "wood" before parsing.
            if (costString.StartsWith("#"))
            {
                costString = GameContext.GetBootManager().getStrSourceConstant(costString.Substring(1)).String;
            }
            if (!string.IsNullOrEmpty(costString))
            {
                string[] fragments = costString.Split(';');
                foreach (var fragment in fragments)
                {
                    string[] pair = fragment.Split('=');
                    // Fragments without exactly one '=' or with an empty name are skipped, so
                    // "wood=3;;stone" yields only wood=3.
                    if (pair.Length == 2 && !string.IsNullOrEmpty(pair[0]))
                    {
                        myCost.Add(new ChildAlphaPair<Str, int>(Str.create(pair[0]), NIMathUtils.ParseToInt(pair[1])));
                    }
                }
            }

            resultString = json.getString("result", "");
            if (resultString.StartsWith("#"))
            {
                resultString = GameContext.GetBootManager().getStrSourceConstant(resultString.Substring(1)).String;
            }
            if (!string.IsNullOrEmpty(resultString))
            {
                string[] fragments = resultString.Split(';');
                foreach (var fragment in fragments)
                {
                    string[] pair = fragment.Split('=');
                    if (pair.Length == 2 && !string.IsNullOrEmpty(pair[0]))
                    {
                        myResult.Add(new ChildAlphaPair<Str, int>(Str.create(pair[0]), NIMathUtils.ParseToInt(pair[1])));
                    }
                }
            }
        }

        public override ActionBase createInstance()
        {
            return new CheckCraftAction();
        }

        #endregion

        #region Process

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            base.process(feature, entity, complete);

            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetErrorLogger(LogLevel.error)?.Log("red", "CheckCraftAction action error : invalid entity : " + EntityUtils.getEntityNameForLog(entity, true));
                complete();
                return true;
            }

            // With no costs, checkCost returns true and the results are granted for free.
            if (checkCost())
            {
                // All costs are checked before any is subtracted, so a failed check changes
                // nothing. For example, a cost of wood=3 with wood at 5 passes and leaves 2.
                for (int i = 0; i < myCost.Count; i++)
                {
                    var cost = myCost[i];
                    GameContext.logicManager.getVariable(cost.getFirst(), 0f).dec(cost.getSecond());
                }
                for (int i = 0; i < myResult.Count; i++)
                {
                    var result = myResult[i];
                    GameContext.logicManager.getVariable(result.getFirst(), 0f).inc(result.getSecond());
                }
                
                GameContext.eventRouter.fireEvent(new CheckCraftActionEvent(myCost, myResult));
            }
            
            complete();

            return true;
        }

        /// <summary>
        /// Fails on the first cost whose variable, read as an int with default 0, is below the
        /// amount, so an unknown variable fails any positive cost.
        /// </summary>
        private bool checkCost()
        {
            for (int i = 0; i < myCost.Count; i++)
            {
                var cost = myCost[i];
                int value = GameContext.logicManager.getVariableValueAsInt(cost.getFirst(), 0);
                if (value < cost.getSecond())
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
