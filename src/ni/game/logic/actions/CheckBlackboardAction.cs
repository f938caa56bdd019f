/*
 * Runs a nested list of actions on a target entity chosen through the blackboard. The target is
 * either the processed entity or, when actionTarget is byVar, the entity stored in its blackboard
 * under var. In normal mode the nested actions run on a live target, optionally after removing var
 * from the blackboards. In revert mode they run on the original entity, and only when the target
 * is missing or dead. When nested actions start they receive the completion callback and process
 * returns false; every other path calls complete itself and returns true.
 */
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using UnityEngine;
using App;
using App.Processing;
using Collections;
using Core;
using Spots;
using Str = ni.utils.str.Str;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class CheckBlackboardAction : ActionBase
    {
        private Str myVar;
        private Str myActionTarget;
        /// <summary>
        /// When set, var is removed from the target's blackboard, and from the current entity's
        /// blackboard if that is a different one, before the nested actions run.
        /// </summary>
        private bool myIsClear;
        /// <summary>
        /// Inverts the test: the nested actions run when the target is absent or dead, and they run
        /// on the processed entity instead of the target.
        /// </summary>
        private bool myRevert;

        private readonly ItemList<ActionBase> myActions = new ItemList<ActionBase>(8);

        public override ActionBase createInstance()
        {
            return new CheckBlackboardAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("var", myVar);
            actionJson.add("clear", myIsClear);
            actionJson.add("revert", myRevert);
            actionJson.addNotEmpty("actionTarget", myActionTarget);
            saveActionsToJson(actionJson, "actions", myActions);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myVar = actionJson.getStr("var");
            myIsClear = actionJson.getBool("clear", false);
            myRevert = actionJson.getBool("revert", false);
            myActionTarget = actionJson.getStr("actionTarget");
            loadActionsFromJson(actionJson, "actions", myActions);
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red",
                "Process CheckBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + ", actionTarget=\"" + myActionTarget.String
                + "\", var =\"" + myVar.String + "\", feature:" + feature.getName().String
                + "; isClear: " + myIsClear + "; revert:" + myRevert);
            
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", $"CheckBlackboardAction error : entity is null or dead or marked as destroyed, entity : {EntityUtils.getEntityNameForLog(entity, true)}");
                complete();
                return true;
            }
            if (checkAllConditions(entity))
            {
                Entity target = null;
                BlackboardComponent targetBlackboardComponent = null;
                var currentBlackboardComponent = entity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
                // With byVar and no blackboard on the entity, target stays null. That sends revert
                // mode into the nested actions and normal mode to the final complete.
                if (myActionTarget == SystemStrings.str_byVar)
                {
                    if (currentBlackboardComponent != null)
                    {
                        target = currentBlackboardComponent.GetEntity(myVar);
                        if (target != null)
                        {
                            targetBlackboardComponent = target.GetComponent<BlackboardComponent>(BlackboardComponent.index);
                        }
                        else
                        {
                            var logString = "CheckBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + "; targetEntity is null";
                            GameContext.GetLogger(LogLevel.debug)?.Log("red", logString);
                        }
                    }
                    else
                    {
                        GameContext.GetLogger(LogLevel.debug)?.Log("red", "CheckBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + "; blackboardComponent is null");
                    }
                }
                else
                {
                    // Without byVar, the entity and its own blackboard serve as the target.
                    target = entity;
                    targetBlackboardComponent = currentBlackboardComponent;
                }

                GameContext.GetLogger(LogLevel.debug)?.Log("red", "CheckBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + "; targetEntity: " + EntityUtils.getEntityNameForLog(target, true));
                if (myRevert)
                {
                    if (target == null || !target.isAlive())
                    {
                        // The nested actions receive complete, which is why this path returns
                        // without calling it.
                        syncIterateActions(feature, myActions, entity, complete);
                        return false;
                    }
                    else
                    {
                        GameContext.GetLogger(LogLevel.debug)?.Log("red", "CheckBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + "; targetEntity is null");
                    }
                }
                else
                {
                    if (target != null && target.isAlive())
                    {
                        if (myIsClear && targetBlackboardComponent != null)
                        {
                            targetBlackboardComponent.RemoveValue(myVar);
                        }
                        // The reference check stops the same blackboard from being cleared twice
                        // when the target is the entity itself.
                        if (myIsClear && currentBlackboardComponent != null && currentBlackboardComponent != targetBlackboardComponent)
                        {
                            currentBlackboardComponent.RemoveValue(myVar);
                        }
                        syncIterateActions(feature, myActions, target, complete);
                        return false;
                    }
                    else
                    {
                        GameContext.GetLogger(LogLevel.debug)?.Log("red", "CheckBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + "; targetEntity is null");
                    }
                }
            }
            else
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "CheckBlackboardAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + "; Conditions were false");
            }

            // Reached when the conditions fail, or when the chosen target fails the alive test for
            // the current mode.
            complete();

            return true;
        }
    }
}
