/*
 * Checks the ground types around the snapped path follower of the entity held in a variable. A
 * follower that is not snapped fails, and a type left at its default is not checked.
 */
using ni.ai.b3;
using ni.terrain;
using Components;
using Core;
using Spots;

namespace WorkNodes {
public class IfTerrainTypeChangedNode: Node {
    private readonly AIVar myEntityVariable;
    private readonly TerrainType myCurrentTerrainType;
    private readonly TerrainType myPreviousTerrainType;

    public IfTerrainTypeChangedNode(AIVar entityVariable, TerrainType currentTerrainType, TerrainType previousTerrainType) : base("IfTerrainTypeChanged") {
        this.myEntityVariable = entityVariable;
        this.myCurrentTerrainType = currentTerrainType;
        this.myPreviousTerrainType = previousTerrainType;
    }
    
    public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard, NodeResult result = NodeResult.Running) {
        PathFollowerComponent pfc = myEntityVariable.getEntity(worker).getComponent<PathFollowerComponent>(PathFollowerComponent.index);
        if (pfc.GetIsSnapped()) {
            // The current type is matched against the next ground type, and the previous type
            // against the current ground type. For example, with current set to some type T and
            // previous left at its default, the node succeeds exactly when the next ground type is
            // T.
            if (myCurrentTerrainType != default(TerrainType) && myCurrentTerrainType != pfc.GetNextGroundType()) {
                return NodeResult.Failure;
            }
            if (myPreviousTerrainType != default(TerrainType) && myPreviousTerrainType != pfc.GetCurrentGroundType()) {
                return NodeResult.Failure;
            }
            return NodeResult.Success;
        }
        return NodeResult.Failure;
    }
}
}
