/*
 * Applies a ';'-separated list of integer edits, such as "hp+3" or "score=10", to the entity's
 * blackboard when its conditions hold. processAllOperations picks one operator per entry.
 * processOperation then reads the current value, applies the operator and writes the result back.
 */
using System;
using Spots;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;
using App;
using App.Processing;
using Core;
using ni.utils.math;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class ChangeBlackboardVariables : ActionBase {

        /// <summary>
        /// Raw edit list, empty by default. An empty list splits into one empty entry, which
        /// matches no operator and changes nothing.
        /// </summary>
        private string myVariablesString;

        public override ActionBase createInstance() {
            return new ChangeBlackboardVariables();
        }

        protected override void saveToJson(serialization.JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("variables", myVariablesString);
        }

        public override void loadFromJson(serialization.JsonSerializer json) {
            base.loadFromJson(json);
            myVariablesString = json.getString("variables", "");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process ChangeBlackboardVariable, entity: " +
                                        EntityUtils.getEntityNameForLog(entity) + ", variables=\"" + myVariablesString + "\", feature:"+feature.getName());

            base.process(feature, entity, complete);
            
            if (checkAllConditions(entity)) {
                var blackboardComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
                processAllOperations(blackboardComponent, myVariablesString);
            }
            complete();
            return true;
        }

        private void processAllOperations(BlackboardComponent blackboardComponent, string variablesString) {
            // Operators are tested in the order +, -, =, *. An entry holding several is split on
            // the first one in that order, not the first one by position. Entries containing none
            // of them are ignored.
            var variablesId = variablesString.Split(';');
            foreach (var str in variablesId) {
                if (str.Contains("+")) {
                    processOperation(str, '+', blackboardComponent);
                } else if (str.Contains("-")) {
                    processOperation(str, '-', blackboardComponent);
                } else if (str.Contains("=")) {
                    processOperation(str, '=', blackboardComponent);
                } else if (str.Contains("*")) {
                    processOperation(str, '*', blackboardComponent);
                }
            }
        }

        private void processOperation(string expression, char op, BlackboardComponent blackboard) {
            string[] splitted = expression.Split(op);
            // The key is the text before the operator. The operand is the text after it, up to any
            // second occurrence of the operator.
            Str key = Str.create(splitted[0]);
            int result;
            // A bad operand skips only this entry; the remaining entries are still applied.
            if (!NIMathUtils.TryParse(splitted[1], out result)) {
                GameContext.GetErrorLogger(LogLevel.debug)?.Log("red", "value is invalid in expression: " + expression);
                return;
            }
            // A key the blackboard lacks starts from 0. So on a fresh blackboard, "gold+5" stores
            // 5 and "gold*5" stores 0.
            int value = 0;
            if (blackboard.HasValue(key)) {
                value = blackboard.GetInt(key, 0);
            }
            switch (op) {
                case '+':
                    blackboard.SetInt(key, value + result);
                    break;
                case '*':
                    blackboard.SetInt(key, value * result);
                    break;
                case '-':
                    blackboard.SetInt(key, value - result);
                    break;
                // Assignment ignores the old value.
                case '=':
                    blackboard.SetInt(key, result);
                    break;
            }
        }
    }
}
