using App;
using Components;
using ni.game.based;
using ni.utils.str;
using Spots;
using UnityEngine;
using ni.animation.mesh;
using ni.ai.b3;
using Entity = Core.Entity;

namespace ni.ai.b3.nodes
{
    /// <summary>
    /// Takes a slave entity's scene object out of a named slot on a master's mesh animator and puts
    /// it back under the level object, keeping its world position and local scale. It then queues a
    /// path-finder job that unblocks spots and resets their cost, and succeeds in the same tick.
    /// </summary>
    public class DetachFromSlot : Node
    {
        private readonly AIVar myMaster;
        private readonly AIVar mySlave;
        private readonly AIVar mySlotName;
        public DetachFromSlot(AIVar master, AIVar slave, AIVar slotName) : base("DetachFromSlot")
        {
            myMaster = master;
            mySlave = slave;
            mySlotName = slotName;
        }

        public override NodeResult doJob(Core.Entity entity, Thought thought, BlackboardComponent blackboard, NodeResult childResult = NodeResult.Running)
        {
            Core.Entity masterEntity = myMaster.getEntity(entity);
            Core.Entity slaveEntity = mySlave.getEntity(entity);
            Str slotName = (Str)mySlotName.getValue(entity);

            MeshAnimatorComponent masterRender = masterEntity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            MeshAnimator master = masterRender.GetMeshAnimator();
            BaseObject slot = master.getSlotByName(slotName);

            EntityTransform slaveTransform = slaveEntity.GetComponent<EntityTransform>(EntityTransform.index);
            BaseObject slaveObject = slaveTransform.GetBaseObject();
            Vector3 scale = slaveObject.transform.localScale;
            // The world position is saved before the object leaves the slot, because re-parenting
            // changes the frame its coordinates are measured in.
            var pos = slaveObject.transform.position;
            slot.removeChild(slaveObject);

            LevelObject.getLevelObject().addChild(slaveObject, new Vector3());
            // The world position is written back after the object is added at a zero offset, so it
            // stays where it was on screen.
            slaveObject.transform.position = pos;

            // The local position under the level object is then copied into the entity transform,
            // so the entity's stored x and y match the scene object.
            Vector3 localPos = slaveObject.transform.localPosition;

            slaveTransform.SetPositionXY(localPos.x, localPos.y);
            slaveObject.transform.localScale = scale;
            // The job runs on the path finder's queue. It unblocks the spots of the entity that
            // runs the tree, not the slave, and sets their cost to SpotManager.MINIMAL_COST once
            // unblocking finishes.
            GameContext.pathFinder.queueAsyncJob(() => {
                GameObjectDescriptorComponent descriptorComponent = entity.GetComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                descriptorComponent.UnblockSpots(() => {
                    SpotManager.setSpotsCost(entity, SpotManager.MINIMAL_COST);
                });
            }, null, 0L);

            return NodeResult.Success;
        }
    }
}
