/*
 * Collects candidate entities by object name, else by role, else by label, using the first of
 * these that is non-empty. It then picks the candidate nearest to the entity and runs the nested
 * actions on it. A distance limit can reject the nearest candidate, and a named feature on the
 * target can replace the current feature. process returns false when the nested actions have
 * started.
 */
using System.Collections.Generic;
using ni.utils.str;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using UnityEngine;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class DoOnNearestAction : ActionBase
    {
        ItemList<ActionBase> myActions = new ItemList<ActionBase>(8);
        Str myRole;
        Str myLabel;
        Str myFeatureName;
        /// <summary>
        /// When true, complete is called before the nested actions start, so the caller does not
        /// wait for them.
        /// </summary>
        bool isForceComplete;
        /// <summary>
        /// True only when the data contained a "distance" key; saveToJson writes it back only in
        /// that case.
        /// </summary>
        bool checkDistanceToTarget;
        float myDistance;

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            saveActionsToJson(json, "actions", myActions);
            json.addNotEmpty("role", myRole);
            json.addNotEmpty("label", myLabel);
            json.addNotEmpty("featureName", myFeatureName);
            json.add("forceComplete", isForceComplete);
            if (checkDistanceToTarget)
                json.add("distance", myDistance);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);

            loadActionsFromJson(json, "actions", myActions);

            myRole = json.getStr("role");
            myLabel = json.getStr("label");
            myFeatureName = json.getStr("featureName");
            isForceComplete = json.getBool("forceComplete", false);
            checkDistanceToTarget = json._getFloat("distance", out myDistance, 0f);
        }

        public override ActionBase createInstance()
        {
            return new DoOnNearestAction();
        }

        protected override bool process (FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process DoOnNearestAction action");

            base.process(feature, entity, complete);
            if(checkAllConditions(entity))
            {
                List<Entity> arr = null;

                if(!Str.isNullOrEmpty(myObjName))
                {
                    // Object name is checked first; role and label are used only when the earlier
                    // keys are empty.
                    arr = BlackboardComponent.GetNamedEntities(myObjName);
                }
                else if(!Str.isNullOrEmpty(myRole))
                {
                    arr = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(myRole);
                }
                else if(!Str.isNullOrEmpty(myLabel))
                {
                    arr = BlackboardComponent.GetLabeledEntities(myLabel);
                }

                if(arr == null || arr.Count == 0)
                {
                    GameContext.GetLogger(LogLevel.debug)?.Log("red", "DoOnNearestAction action, entities not found");
                    complete();
                    return true;
                }

                Vector2 myPosition = entity.requireComponent<EntityTransform>(EntityTransform.index).GetPosition2D();
                Entity target;

                target = getNearestTarget(myPosition, arr);

                if(target == null)
                {
                    complete();
                    return true;
                }

                if (!Str.isNullOrEmpty(myFeatureName))
                {
                    // The nested actions then run under the target's feature with that name
                    // instead of this action's feature.
                    feature = EntityUtils.getFeature(target, myFeatureName);
                }

                if(isForceComplete)
                {
                    complete();
                    processAllActions(feature, myActions, target);
                }
                else
                {
                    // complete is handed to the nested actions, so this action finishes when they
                    // do.
                    processAllActions(feature, myActions, target, complete);
                }

            }
            else
            {
                complete();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares squared distances, so no square root is needed. Example: at (0,0), targets at
        /// (3,4) and (1,1) give 25 and 2, so the second wins. A limit of 1 gives 1 &lt; 2, so the
        /// result is null. Ties keep the earlier target.
        /// </summary>
        Entity getNearestTarget(Vector2 position, List<Entity> targets)
        {
            int targetIndex = 0;
            float minDist = float.MaxValue;
            for (int i = 0; i < targets.Count; i++)
            {
                Vector2 fakeTargetPosition = targets[i].requireComponent<EntityTransform>(EntityTransform.index).GetPosition2D();
                float dist = (position - fakeTargetPosition).sqrMagnitude;
                if (dist < minDist)
                {
                    minDist = dist;
                    targetIndex = i;
                }
            }
            // The limit is squared to match the squared distances. Callers pass a non-empty list,
            // so index 0 is always valid.
            if(checkDistanceToTarget && minDist > myDistance * myDistance)
            {
                return null;
            }
            return targets[targetIndex];
        }
    }
}
