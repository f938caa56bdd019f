/*
 * Adds and removes blackboard labels on an entity based on the variables of this feature's
 * ChangeVariablesAction. bind adds them only when hideInPopup is false, and unbind removes them.
 */
using System.Collections.Generic;
using App;
using Core;
using ni.game.based;
using ni.game.logic.actions;
using ni.serialization;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
    public class ReturnToBaseFeature : FeatureBase
    {
        private bool hideInPopup;

        public ReturnToBaseFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index,
            chain)
        {
        }

        public bool HideInPopup => hideInPopup;

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            hideInPopup = json.getBool("hideInPopup", false);
        }

        public override void bind(Entity entity)
        {
            base.bind(entity);
            // With hideInPopup set, no labels or AddLabelActionEvents are produced at bind.
            if (!hideInPopup)
            {
                changeLabels(entity, true);
            }

        }

        public override void unbind(Entity entity)
        {
            base.unbind(entity);
            // Removal runs on every unbind, whatever hideInPopup was.
            changeLabels(entity, false);
        }

        /// <summary>
        /// Finds the action by type and casts it to ChangeVariablesAction, then walks its variable
        /// list. Variables tagged as resources are skipped in both directions. Only adding fires an
        /// AddLabelActionEvent, once per label.
        /// </summary>
        private void changeLabels(Entity entity, bool addLabel)
        {
            ChangeVariablesAction action =
                (ChangeVariablesAction) getActionByType(SystemStrings.str_changeVariables);
            List<CalcVar> variables = action.myVariables;
            BlackboardComponent goComponent =
                entity.get<BlackboardComponent>(BlackboardComponent.index);
            // Without a blackboard on the entity, no labels are changed.
            if (goComponent != null)
            {
                if (addLabel)
                {
                    for (int i = 0; i < variables.Count; i++)
                    {
                        Str name = variables[i].getName();
                        if (!GameContext.logicManager.isVariableTagged(name,
                            SystemStrings.str_resource))
                        {
                            goComponent.AddLabel(name);
                            GameContext.eventRouter.fireEvent(new AddLabelActionEvent(name, entity));
                        }

                    }
                }
                else
                {
                    for (int i = 0; i < variables.Count; i++)
                    {
                        Str name = variables[i].getName();
                        if (!GameContext.logicManager.isVariableTagged(name,
                            SystemStrings.str_resource))
                        {
                            goComponent.RemoveLabel(variables[i].getName());
                        }
                    }
                }
            }
        }
    }
}
