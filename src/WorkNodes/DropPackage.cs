/*
 * Finishes a worker's trip back to base. It takes the work feature stored on the blackboard under
 * the work-feature key, runs that feature's returned-to-base actions on the worker, and announces
 * the resources those actions changed at the target base's position. It then clears the bag flag
 * and the stored feature key, so a later run finds no feature and does nothing.
 */
using ni.ai.b3;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using App;
using Components;
using Core;
using Spots;
using Entity = Core.Entity;

namespace WorkNodes
{
    public class DropPackage : Node
    {
        public DropPackage() : base("DropPackage")
        {
        }

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult previousResult = NodeResult.Running) 
        {
            UnitWorkComponent uwc = entity.getComponent<UnitWorkComponent>(UnitWorkComponent.index);
            FeatureBase returnedToBaseFeature = ((ActorWorkFeature)blackboard.GetFeature(SystemStrings.str_actorWorkFeatureKey))
                .getReturnedToBaseFeature();
            if (returnedToBaseFeature != null)
            {
                returnedToBaseFeature.doActions(entity);
                ChangeVariablesAction actionByType = returnedToBaseFeature.getActionByType(SystemStrings.str_changeVariables) as ChangeVariablesAction;
                if (actionByType != null)
                {
                    System.Collections.Generic.List<ni.utils.calc.CalcVar> myVariables = actionByType.myVariables;
                    // An empty variable list fires no event. Otherwise the event carries the
                    // action's own list together with the position of the base's transform.
                    if (myVariables.Count > 0)
                    {
                        GameContext.eventRouter.fireEvent(new ResourcesAddedAtPositionEvent(myVariables,
                            uwc.TargetBase.getComponent<EntityTransform>(EntityTransform.index).GetPosition()));
                    }
                }

                // Both keys are cleared only when a returned-to-base feature existed. The node
                // reports Success either way.
                blackboard.SetBool(SystemStrings.str_actorBagOnFinish, false);
                blackboard.RemoveValue(SystemStrings.str_actorWorkFeatureKey);
            }
            return NodeResult.Success;
        }
    }
}
