/*
 * Writes to a blackboard, then runs nested actions on the entity that owns that blackboard. The
 * write can clear a key, store the acting entity's position, or store a raw JSON value. The target
 * is either the acting entity or an entity referenced by name from the acting entity's blackboard.
 * Settings come from the JSON keys var, clear, actionTarget, varName, varValue and actions. When a
 * target entity is found, the completion handler is passed on to the nested actions. Every other
 * path calls complete itself and returns true.
 */
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.json;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class WriteBlackboardAction : ActionBase
    {
        /// <summary>
        /// Nested actions that run on the target entity after the write, with an initial capacity
        /// of 8.
        /// </summary>
        private readonly ItemList<ActionBase> myActions = new(8);

        /// <summary>
        /// Blackboard key on the acting entity that holds the target entity; it is read only in the
        /// byVar mode.
        /// </summary>
        private Str myVar;
        private Str myActionTarget;
        private Str myVarName;
        
        /// <summary>
        /// Kept as a raw JSON node. Its raw data is what gets written, and the exact text
        /// "position" is treated as a marker rather than as a value.
        /// </summary>
        private JSONNode myVarValue;
        /// <summary>
        /// When true, varName is removed from the blackboard and varValue is ignored.
        /// </summary>
        private bool myIsClear;

        public override ActionBase createInstance()
        {
            return new WriteBlackboardAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("var", myVar);
            actionJson.add("clear", myIsClear);
            actionJson.addNotEmpty("actionTarget", myActionTarget);
            actionJson.addNotEmpty("varName", myVarName);
            // The node writes itself into the serializer under "varValue", mirroring getRawValue
            // in loadFromJson.
            myVarValue.add("varValue", actionJson);
            saveActionsToJson(actionJson, "actions", myActions);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myVar = actionJson.getStr("var");
            myIsClear = actionJson.getBool("clear");
            myActionTarget = actionJson.getStr("actionTarget");
            myVarName = actionJson.getStr("varName");
            myVarValue = actionJson.getRawValue("varValue");
            loadActionsFromJson(actionJson, "actions", myActions);
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)
                ?.Log("red",
                    "Process WriteBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                    $", actionTarget=\"{myActionTarget.String}\", var =\"" + myVar?.String + "\", varName =\"" +
                    myVarName.String + "\", varValue =\"" + myVarValue.getRawData() + "; isClear: " + myIsClear +
                    "\", feature:" + feature.getName().String,
                    ArrayExt.emptyObjectArray);

            base.process(feature, entity, complete);

            // An invalid entity finishes at once: nothing is written and no nested actions run.
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)
                    ?.Log("red",
                        "WriteBlackboardAction error : entity is null or dead or marked as destroyed, entity : " +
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
                    Entity targetEntity;
                    // In byVar mode, the acting entity's blackboard holds the target under myVar.
                    // Any other actionTarget value writes to the acting entity itself.
                    if (myActionTarget == SystemStrings.str_byVar)
                    {
                        targetEntity = blackboardComponent.GetEntity(myVar);
                    }
                    else
                    {
                        targetEntity = entity;
                    }
                    GameContext.GetLogger(LogLevel.debug)
                        ?.Log("red",
                            "WriteBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                            $"; targetEntity: " + EntityUtils.getEntityNameForLog(targetEntity),
                            ArrayExt.emptyObjectArray);

                    if (targetEntity != null)
                    {
                        BlackboardComponent targetBBC;

                        // The target's own blackboard is fetched only in byVar mode; otherwise the
                        // already fetched source blackboard is reused.
                        if (myActionTarget == SystemStrings.str_byVar)
                        {
                            targetBBC = targetEntity.get<BlackboardComponent>(BlackboardComponent.index); 
                        }
                        else
                        {
                            targetBBC = blackboardComponent;
                        }

                        if (targetBBC != null)
                        {
                            if (myIsClear)
                            {
                                targetBBC.RemoveValue(myVarName);
                                GameContext.GetLogger(LogLevel.debug)
                                    ?.Log("red",
                                        "WriteBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                                        $"; targetEntity: " + EntityUtils.getEntityNameForLog(targetEntity) + "; value removed, key: " +
                                        myVarName, ArrayExt.emptyObjectArray);
                            }
                            else if ("position".Equals(myVarValue.getRawData()))
                            {
                                // The position comes from the acting entity, not from the target.
                                // For example, in byVar mode with var "partner", the actor's
                                // position is stored in the partner's blackboard under varName.
                                UnityEngine.Vector3 pos = entity.get<EntityTransform>(EntityTransform.index).GetPosition();
                                targetBBC.SetVector3(myVarName, pos);
                                GameContext.GetLogger(LogLevel.debug)
                                    ?.Log("red",
                                        "WriteBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                                        $"; targetEntity: " + EntityUtils.getEntityNameForLog(targetEntity) + "; value set, key: " +
                                        myVarName + "; value : " + pos, ArrayExt.emptyObjectArray);
                            }
                            else
                            {
                                // Any other value is stored as its raw JSON text.
                                targetBBC.SetValue(myVarName, myVarValue.getRawData());
                                GameContext.GetLogger(LogLevel.debug)
                                    ?.Log("red",
                                        "WriteBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                                        $"; targetEntity: " + EntityUtils.getEntityNameForLog(targetEntity) + "; value set, key: " +
                                        myVarName + "; value : " + (string)myVarValue, ArrayExt.emptyObjectArray);
                            }
                        }
                        else
                        {
                            GameContext.GetLogger(LogLevel.debug)
                                ?.Log("red",
                                    "WriteBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                                    $"; targetBBC is null", ArrayExt.emptyObjectArray);
                        }

                        // The nested actions still run when targetBBC is null. They receive
                        // complete, which is why this path returns false and skips the final
                        // complete below.
                        processAllActions(feature, myActions, targetEntity, complete);
                        return false;
                    }
                    else
                    {
                        // A missing target falls through to the shared complete at the end, so the
                        // nested actions are skipped.
                        string logString =
                            "WriteBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                            $"; targetEntity is null";

                        GameContext.GetLogger(LogLevel.debug)
                            ?.Log("red", logString, ArrayExt.emptyObjectArray);
                    }
                }
                else
                {
                    GameContext.GetLogger(LogLevel.debug)
                        ?.Log("red", "WriteBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                                     $"; blackboardComponent is null", ArrayExt.emptyObjectArray);
                }
            }
            else
            {
                GameContext.GetLogger(LogLevel.debug)
                    ?.Log("red", "WriteBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity) +
                                 $"; Conditions were false", ArrayExt.emptyObjectArray);
            }

            // Reached when conditions fail, the source blackboard is missing, or the target entity
            // is null; in all these cases the nested actions do not run.
            complete();
            return true;
        }
    }
}
