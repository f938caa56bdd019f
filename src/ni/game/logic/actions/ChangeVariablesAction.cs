/*
 * Commits a list of calculator variable operations, and can first rebuild that list from a
 * per-entity or per-level string. SerializerHelper turns a variables string into CalcVarOperation
 * expressions plus the CalcVar list they touch. loadFromJson builds them from the stored string;
 * when updateData is set, process rebuilds them on each run from the blackboard or level source
 * before committing. After a commit it can fire a ResourcesAddedAtPositionEvent carrying the
 * variables and the entity's world position. ChangeVariablesActionEvent pairs an entity with one
 * of these actions.
 */
using System;
using System.Collections.Generic;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using UnityEngine;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using Spots;
using Str = ni.utils.str.Str;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class ChangeVariablesAction : ActionBase
    {
        private string myVariablesString;
        private bool myFireResourceAddedEvent;
        private bool myUpdateData;
        private Str myVarSource;
        /// <summary>
        /// The key looked up on the blackboard or in the level strings to find the replacement
        /// variables text.
        /// </summary>
        private Str myCustomVar;

        /// <summary>
        /// Both collections are cleared and rebuilt together from one string, so their contents
        /// always correspond.
        /// </summary>
        private readonly ItemList<CalcVarOperation> myExpressions = new ItemList<CalcVarOperation>(8);
        /// <summary>
        /// Also returned by getVariables. It is the same list instance passed to
        /// ResourcesAddedAtPositionEvent, so a later rebuild changes what holders of that list see.
        /// </summary>
        public readonly List<CalcVar> myVariables = new List<CalcVar>();

        public override ActionBase createInstance()
        {
            return new ChangeVariablesAction();
        }

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("customVar", myCustomVar);
            json.addNotEmpty("varSource", myVarSource);
            json.addNotEmpty("variables", myVariablesString);
            json.add("fireResourceAddedEvent", myFireResourceAddedEvent);
            json.add("updateData", myUpdateData);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            myCustomVar = json.getStr("customVar");
            myVarSource = json.getStr("varSource");
            myVariablesString = json.getString("variables", "");
            myFireResourceAddedEvent = json.getBool("fireResourceAddedEvent", false);
            myUpdateData = json.getBool("updateData", false);
            // An empty string leaves both collections unchanged.
            if (!string.IsNullOrEmpty(myVariablesString))
            {
                myExpressions.clean();
                myVariables.Clear();
                SerializerHelper.createExpressionsAndVariablesFromString(myVariablesString, myExpressions, myVariables);
            }
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process ChangeVariablesAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + ", variables=\"" + myVariablesString + "\", feature:" + feature.getName().String);

            base.process(feature, entity, complete);
            // Runs before the condition check, so the expressions are rebuilt even when the
            // conditions then fail.
            if (myUpdateData)
            {
                setCustomVariables(entity);
            }
            
            if (checkAllConditions(entity))
            {
                for (int i = 0; i < myExpressions.count(); i++)
                {
                    myExpressions.get(i).commit();
                }

                if (myFireResourceAddedEvent)
                {
                    // Requires an EntityTransform on the entity to read its position.
                    GameContext.eventRouter.fireEvent(new ResourcesAddedAtPositionEvent(myVariables, entity.GetComponent<EntityTransform>(EntityTransform.index).GetBaseObject().transform.position));
                }
            }

            complete();

            return true;
        }

        public List<CalcVar> getVariables()
        {
            return myVariables;
        }

        public bool hasCustomVariable()
        {
            return !Str.isNullOrEmpty(myCustomVar);
        }
        
        /// <summary>
        /// A varSource equal to the blackboard constant reads from the entity's blackboard. Any
        /// other non-empty source changes nothing, and an empty source reads the level string named
        /// by myCustomVar.
        /// </summary>
        public void setCustomVariables(Entity entity)
        {
            if (!Str.isNullOrEmpty(myVarSource))
            {
                if (myVarSource == SystemStrings.str_blackboard)
                {
                    setCustomVariablesFromBlackboard(entity);
                }
            }
            else
            {
                setCustomVariablesFromLevelObject();
            }
        }

        private void setCustomVariablesFromBlackboard(Entity entity)
        {
            // The entity must have a BlackboardComponent on this path.
            var blackboard = entity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
            var blackboardValue = blackboard.GetString(myCustomVar);
            setCustomVariables(blackboardValue);
        }

        public void setCustomVariablesFromLevelObject()
        {
            var value = LevelObject.getLevelObject().getLevelString(myCustomVar).ToString();
            setCustomVariables(value);
        }

        private void setCustomVariables(string variablesString)
        {
            // An empty custom value falls back to the loaded variables string, so the action
            // returns to its default operations instead of committing none.
            if (string.IsNullOrEmpty(variablesString))
            {
                variablesString = myVariablesString;
            }
            myExpressions.clean();
            myVariables.Clear();
            SerializerHelper.createExpressionsAndVariablesFromString(variablesString, myExpressions, myVariables);
        }
    }

    public class ChangeVariablesActionEvent : AbstractEvent
    {
        public readonly ChangeVariablesAction action;
        public readonly Entity entity;

        public ChangeVariablesActionEvent(Entity entity, ChangeVariablesAction action)
        {
            this.entity = entity;
            this.action = action;
        }
    }
}
