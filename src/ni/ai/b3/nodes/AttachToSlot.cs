using Components;
using ni.game.based;
using ni.utils.str;
using Spots;
using UnityEngine;
using ni.animation.mesh;
using ni.ai.b3;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Re-parents one entity's scene object under a named slot of another entity's mesh animator at
    /// a fixed offset, then succeeds. The master and slave entities and the slot name all come from
    /// AI variables resolved against the running entity.
    /// </summary>
    public class AttachToSlot : Node
    {
        private readonly AIVar myMaster;
        private readonly AIVar mySlave;
        private readonly AIVar mySlotName;
        private readonly Vector3 myPointOffset;
        public AttachToSlot(AIVar master, AIVar slave, AIVar slotName, Vector3 pointOffset = default(Vector3)) : base("AttachToSlot")
        {
            myMaster = master;
            mySlave = slave;
            mySlotName = slotName;
            myPointOffset = pointOffset;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            Core.Entity masterEntity = myMaster.getEntity(entity);
            Core.Entity slaveEntity = mySlave.getEntity(entity);
            // The slot name variable must hold a Str, because the value is cast directly.
            Str slotName = (Str)mySlotName.getValue(entity);

            MeshAnimatorComponent masterRender = masterEntity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            MeshAnimator master = masterRender.GetMeshAnimator();
            BaseObject slot = master.getSlotByName(slotName);
            EntityTransform slaveTransform = slaveEntity.GetComponent<EntityTransform>(EntityTransform.index);
            // The slave's local scale is captured before re-parenting and written back afterwards,
            // so it keeps the same local scale under the slot.
            Vector3 scale = slaveTransform.GetBaseObject().transform.localScale;
            // myPointOffset defaults to the zero vector when the constructor is given no offset.
            slot.addChild(slaveTransform.GetBaseObject(), myPointOffset);
            slaveTransform.GetBaseObject().transform.localScale = scale;
            return NodeResult.Success;
        }
    }
}
