using ni.ai.b3;
using App;
using ni.utils.str;
using Spots;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Raises an event through the game's event router, carrying this node's event type, the
    /// running entity and the current value of an AI variable. It succeeds at once.
    /// </summary>
    public class FireEvent : Node
    {
        private readonly Str myEventType;
        private readonly AIVar myVariable;
        public FireEvent(Str eventType, AIVar variable) : base("FireEvent")
        {
            myEventType = eventType;
            myVariable = variable;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            // The object held by AIEngine.EVENT is filled in place, with no new event created, and
            // each call overwrites the type, entity and parameter.
            AIEngine.AIEvent customEvent = AIEngine.EVENT;
            customEvent.EVENT_TYPE = myEventType;
            customEvent.myEntity = entity;
            customEvent.PARAMETER = myVariable.getValue(entity);
            GameContext.eventRouter.fireEvent(customEvent);
            return NodeResult.Success;
        }
    }
}
