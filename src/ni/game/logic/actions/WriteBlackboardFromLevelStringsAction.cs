/*
 * Sets boolean flags on the entity's blackboard from strings stored on the current level. Each
 * blackboard label is used as a key into the level's strings. A non-empty string is split on ';'
 * and every piece is set to true on the same blackboard. Each path calls complete and returns
 * true, whether the entity is invalid, the conditions fail, or the work succeeds.
 */
using App;
using App.Processing;
using Core;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class WriteBlackboardFromLevelStringsAction : ActionBase
    {
        public override ActionBase createInstance()
        {
            return new WriteBlackboardFromLevelStringsAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)
                ?.Log("red",
                    "Process WriteBlackboardFromLevelStringsAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                    $"\", feature:" + feature.getName().String,
                    ArrayExt.emptyObjectArray);

            base.process(feature, entity, complete);

            // An invalid entity completes at once without touching any blackboard.
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)
                    ?.Log("red",
                        "WriteBlackboardFromLevelStringsAction action error : entity is null or dead or marked as destroyed, entity : " +
                        EntityUtils.getEntityNameForLog(entity),
                        ArrayExt.emptyObjectArray);

                complete();
                return true;
            }

            if (checkAllConditions(entity))
            {
                BlackboardComponent blackboardComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
                if (blackboardComponent != null)
                {
                    // The blackboard's labels double as the names of the level strings to look up.
                    System.Collections.Generic.IReadOnlyList<Str> varsNames = blackboardComponent.GetLabels();
                    for (int i = 0; i < varsNames.Count; i++)
                    {
                        Str levelString = LevelObject.getLevelObject().getLevelString(varsNames[i]);

                        // Labels with no level string, or an empty one, set nothing.
                        if (!Str.isNullOrEmpty(levelString))
                        {
                            // For example, a level string "doorOpen;lampOn" sets both doorOpen and
                            // lampOn to true.
                            Str[] variables = levelString.split(new[] { ';' });
                            for (int v = 0; v < variables.Length; v++)
                            {
                                blackboardComponent.SetBool(variables[v], true);
                            }
                        }
                    }
                }
            }

            complete();
            return true;
        }
    }
}
