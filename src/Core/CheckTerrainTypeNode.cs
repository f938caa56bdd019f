/*
 * Succeeds when the ground type that the path follower of a chosen entity will step on next
 * matches the terrain type given at construction, and fails otherwise. The entity is resolved
 * through an AIVar from the entity running the node.
 */
using Components;
using Spots;
using ni.ai.b3;
using ni.terrain;

namespace Core
{
    public class CheckTerrainTypeNode : Node   {
        public CheckTerrainTypeNode(AIVar entityVariable, TerrainType terrainType) : base("CheckTerrainType") {
            myEntityVariable   = entityVariable;
            myTerrainType = terrainType;
        }

        readonly AIVar        myEntityVariable;
        readonly TerrainType myTerrainType;

        public override NodeResult doJob(Entity entity, Thought thought, BlackboardComponent blackboard,
                                         NodeResult currentResult = NodeResult.Running) {
            // The resolved entity must have a PathFollowerComponent.
            var pathFollower = myEntityVariable.getEntity(entity).getComponent<PathFollowerComponent>(PathFollowerComponent.index);

            if (myTerrainType == pathFollower.GetNextGroundType()) {
                return NodeResult.Success;
            }

            return NodeResult.Failure;
        }
    }
}
