/*
 * Writes the level string named by resultVar, taking its value from a chain of fallbacks. When
 * customVar is set and the level string it names is non-empty, that value is copied. Otherwise the
 * literal variables text is used, and when that is empty as well nothing is written. An empty
 * resultVar only produces a log line. Conditions are not checked, and completion is immediate.
 */
using App;
using App.Processing;
using ni.game.based;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;
using ni.serialization;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class SetCustomVarAction : ActionBase {
        private Str myResultLevelStringName;
        private Str myCustomVar;
        private Str myVariablesString;

        public override ActionBase createInstance() {
            return new SetCustomVarAction();
        }

        protected override void saveToJson(JsonSerializer json) {
            base.saveToJson(json);
            json.addNotEmpty("resultVar", myResultLevelStringName);
            json.addNotEmpty("customVar", myCustomVar);
            json.addNotEmpty("variables", myVariablesString);
        }

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            myResultLevelStringName = json.getStr("resultVar");
            myCustomVar = json.getStr("customVar");
            myVariablesString = json.getStr("variables");
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process SetCustomVar, entity: " + EntityUtils.getEntityNameForLog(entity));

            base.process(feature, entity, complete);

            // Example: with resultVar "r", customVar "c" holding "x+2" and variables "y+1", r
            // becomes "x+2". If c is empty, r becomes "y+1". If variables is empty too, r keeps
            // its previous value.
            if (!Str.isNullOrEmpty(myResultLevelStringName)) {
                LevelObject levelObject = LevelObject.getLevelObject();
                if (!Str.isNullOrEmpty(myCustomVar)) {
                    Str customVarsStr = levelObject.getLevelString(myCustomVar);
                    if (!Str.isNullOrEmpty(customVarsStr)) {
                        // Copies the value read from the level, not the name held in customVar.
                        levelObject.setLevelString(myResultLevelStringName, customVarsStr);
                    }
                    else if (!Str.isNullOrEmpty(myVariablesString)) {
                        levelObject.setLevelString(myResultLevelStringName, myVariablesString);
                    }
                }
                else if (!Str.isNullOrEmpty(myVariablesString)) {
                    levelObject.setLevelString(myResultLevelStringName, myVariablesString);
                }
            }
            else {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process SetCustomVar, entity: " + EntityUtils.getEntityNameForLog(entity) + " . ResultVar = null");
            }

            complete.Invoke();
            return true;
        }
    }
}
