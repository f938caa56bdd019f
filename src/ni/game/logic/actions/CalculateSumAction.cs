/*
 * Sums the integers in a list of name/value entries and stores the total as a level string,
 * prefixed by a result text and an operator. The list comes from the level string named by
 * customVar when that string is non-empty; otherwise it comes from the literal variables text.
 * When no target name is configured, nothing is written and an error is logged.
 */
using System;
using ni.game.based;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class CalculateSumAction : ActionBase
    {
        
        private Str mySaveToVar;
        /// <summary>
        /// Name of a level string whose value, when non-empty, replaces myVariablesString as the
        /// entry list.
        /// </summary>
        private Str myCustomVar;
        private Str myVariablesString;
        private Str myResult;
        
        /// <summary>
        /// Separates name from value in each entry and defaults to "=". Only its first character is
        /// used when splitting.
        /// </summary>
        private string myOpSplitter;
        /// <summary>
        /// Placed between myResult and the sum; defaults to "-".
        /// </summary>
        private string myOp;
      

        public override ActionBase createInstance() {
            return new CalculateSumAction();
        }

        protected override void saveToJson(serialization.JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("saveToVar", mySaveToVar);
            json.addNotEmpty("result", myResult);
            json.addNotEmpty("customVar", myCustomVar);
            json.addNotEmpty("variables", myVariablesString);
            json.addNotEmpty("op", myOpSplitter);
            json.addNotEmpty("opSplitter", myOpSplitter); 
            json.addNotEmpty("op", myOp);
        }

        public override void loadFromJson(serialization.JsonSerializer json)
        {
            base.loadFromJson(json);
            mySaveToVar = json.getStr("saveToVar");
            myResult = json.getStr("result");
            myCustomVar = json.getStr("customVar");
            myVariablesString = json.getStr("variables");
            myOpSplitter = json.getString("opSplitter", "=");
            myOp = json.getString("op", "-");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process CalculateVariableAction, entity: " + EntityUtils.getEntityNameForLog(entity));
         
            base.process(feature, entity, complete);

            LevelObject levelObject = LevelObject.getLevelObject();
            
            if (!Str.isNullOrEmpty(mySaveToVar))
            {
                if (!Str.isNullOrEmpty(myCustomVar))
                {
                    // An empty custom level string falls back to the literal list. If both are
                    // empty, no level string is written.
                    if (!Str.isNullOrEmpty(levelObject.getLevelString(myCustomVar))) {calculateSum(levelObject, levelObject.getLevelString(myCustomVar).ToString());}
                    else if (!Str.isNullOrEmpty(myVariablesString)) { calculateSum(levelObject, myVariablesString.ToString()); }
                }
                else  if (!Str.isNullOrEmpty(myVariablesString)) { calculateSum(levelObject, myVariablesString.ToString()); }
            }
            else
            { GameContext.GetErrorLogger(LogLevel.debug)?.Log("red", "Process CalculateVariableAction, entity: " + EntityUtils.getEntityNameForLog(entity) + " . VarName = null");}

            complete();
            return true;
        }

        
        private void calculateSum(LevelObject levelObject,string variablesString ) 
        {
            int theSum = 0;
            if (!String.IsNullOrEmpty(variablesString))
            {
                // Example: with entries "a=3;b=4;c" and splitter "=", the loop adds 3 and 4 and
                // skips "c", which lacks the splitter. With myResult "x" and myOp "-", the stored
                // value is "x-7".
                string[] variablesId = variablesString.Split(new char[] { ';' });
                for (int i = 0; i < variablesId.Length; i++)
                {
                    if (variablesId[i].Contains(myOpSplitter))
                    {
                        string[] expr = variablesId[i].Split(new char[] { myOpSplitter[0] });
                        // The value is the text between the first and second splitter. Int32.Parse
                        // throws on a non-integer, which ends process before complete is called.
                        theSum += Int32.Parse(expr[1]);
                    }
                }

                // Written even when no entry held the splitter, in which case the sum is 0.
                levelObject.setLevelString(mySaveToVar, Str.create(myResult + myOp + theSum));
            }
            
        }

    }
}
