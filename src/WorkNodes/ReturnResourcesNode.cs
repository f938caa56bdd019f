/*
 * Completes a return to base. It runs the returned-to-base actions of the work feature stored on
 * the blackboard, announces any changed variables at the target base, clears the stored feature
 * and the bag flag, and resets the work component's state.
 */
using Node = ni.ai.b3.Node;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.ai.b3;
using ni.utils.calc;
using App;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes {
    public class ReturnResourcesNode : Node {
        
        public ReturnResourcesNode() : base("ReturnResources") {
        }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
            UnitWorkComponent uwc = worker.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            // The entry under the feature key must be an ActorWorkFeature, because it is cast and
            // used directly.
            var feature = ((ActorWorkFeature) blackboard.GetFeature(SystemStrings.str_actorWorkFeatureKey))
                .getReturnedToBaseFeature();
            if (feature != null) {
                feature.doActions(worker);
                var changeVariablesAction = feature.getActionByType(SystemStrings.str_changeVariables) as ni.game.logic.actions.ChangeVariablesAction;
                if (changeVariablesAction != null) {
                    var variables = changeVariablesAction.myVariables;
                    // An event fires only for a change-variables action with at least one
                    // variable. It is placed at the target base, which must therefore be set.
                    if (variables.Count > 0) {
                        GameContext.eventRouter.fireEvent(new ResourcesAddedAtPositionEvent(variables, uwc.TargetBase.getComponent<EntityTransform>(EntityTransform.index).GetPosition()));
                    }
                }
                
                blackboard.RemoveValue(SystemStrings.str_actorWorkFeatureKey);
                blackboard.SetBool(SystemStrings.str_actorBagOnFinish, false);
            }
            // State is reset even when there is no returned-to-base feature; the blackboard
            // entries are then left as they were.
            uwc.ClearState();
            return NodeResult.Success;
        }
    }
}
