/*
 * Applies integer arithmetic to values in the user profile. The "variables" string is parsed once
 * at load into one closure per ';'-separated expression of the form name+N, name-N, name=N or
 * name*N. process runs those closures in order when the conditions pass. Each closure reads and
 * writes GameContext.userProfile by name when it runs, so it works on the profile's current
 * values.
 */
using System;
using System.Collections.Generic;
using ni.events;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;
using App;
using App.Processing;
using Core;
using Str = ni.utils.str.Str;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class ChangeProfileVariablesAction : ActionBase
    {
        /// <summary>
        /// Kept only so saveToJson can write back the text it was loaded from; myDelegates holds
        /// the parsed form.
        /// </summary>
        private Str myVariablesString;
        private readonly List<ActionHandler> myDelegates = new List<ActionHandler>();

        public override ActionBase createInstance()
        {
            return new ChangeProfileVariablesAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("variables", myVariablesString);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myVariablesString = actionJson.getStr("variables");
            // A trailing ';' yields an empty expression. It matches no operator, is logged as an
            // error and adds a no-op delegate.
            var split = myVariablesString.String.Split(';');
            foreach (var expression in split)
            {
                myDelegates.Add(processOperation(expression));
            }
        }

        /// <summary>
        /// Operators are tested in the order +, -, =, *, and the first one found wins, except that
        /// '-' is skipped when '=' or '*' is present, so "a=-1" assigns -1 to "a".
        /// </summary>
        private ActionHandler processOperation(string expression)
        {
            if (expression.Contains("+"))
            {
                // Because '+' is tested first, "a+-1" splits into "a" and "-1" and adds -1.
                // int.Parse throws on a non-integer operand, so a malformed number makes loading
                // throw instead of being logged.
                var split = expression.Split('+');
                var varName = split[0];
                var varValue = int.Parse(split[1]);
                return () =>
                {
                    var name = varName;
                    var value = GameContext.userProfile.GetInt(name) + varValue;
                    GameContext.userProfile.SetInt(name, value);
                };
            }

            if (expression.Contains("-") && !expression.Contains("=") && !expression.Contains("*"))
            {
                // Only the first two pieces are used, so "a-b-2" gives the name "a" and the
                // operand "b", which int.Parse rejects.
                var split = expression.Split('-');
                var varName = split[0];
                var varValue = int.Parse(split[1]);
                return () =>
                {
                    var name = varName;
                    var value = GameContext.userProfile.GetInt(name) - varValue;
                    GameContext.userProfile.SetInt(name, value);
                };
            }

            if (expression.Contains("="))
            {
                var split = expression.Split('=');
                var varName = split[0];
                var varValue = int.Parse(split[1]);
                return () =>
                {
                    var name = varName;
                    var value = varValue;
                    GameContext.userProfile.SetInt(name, value);
                };
            }

            // Reached for forms like "a*-2", where the '-' branch was skipped. The operand parses
            // as -2, so a stored 5 becomes -10.
            if (expression.Contains("*"))
            {
                var split = expression.Split('*');
                var varName = split[0];
                var varValue = int.Parse(split[1]);
                return () =>
                {
                    var name = varName;
                    var value = GameContext.userProfile.GetInt(name) * varValue;
                    GameContext.userProfile.SetInt(name, value);
                };
            }
            
            GameContext.GetErrorLogger(LogLevel.gameLogic)?.Log($"ChangeProfileVariablesAction, wrong expression formet:{expression}");
            return () => {};
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            // The conditions are checked before base.process, so when they fail base.process does
            // not run at all.
            if (checkAllConditions(entity))
            {
                base.process(feature, entity, complete);
                GameContext.GetLogger(LogLevel.gameLogic)?.Log("Process ChangeProfileVariablesAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + ", feature name: " + feature.getName().String);
                for (int i = 0; i < myDelegates.Count; i++)
                {
                    myDelegates[i]();
                }
            }

            // Completion is signalled on both paths, and process always returns true.
            complete();
            return true;
        }
    }
}
