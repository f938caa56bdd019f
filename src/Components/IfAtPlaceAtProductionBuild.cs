using Core;
using Spots;
using WorkNodes;
using ni.ai.b3;
using UnityEngine;

namespace Components
{
    public class IfAtPlaceAtProductionBuild : IfAtPlaceNode   {
        public IfAtPlaceAtProductionBuild() : base("IfAtPlaceAtProductionBuild") { }

        /// <summary>
        /// Inverts a base-node Failure into Success. When the worker is at its place, its mesh is
        /// hidden if it overlaps the workplace bounds.
        /// </summary>
        public override NodeResult doJob(Entity worker, Thought t, BlackboardComponent d,
                                         NodeResult currentResult = NodeResult.Running) {
            var res = base.doJob(worker, t, d, currentResult);
            if (res == NodeResult.Failure) {
                return NodeResult.Success;
            }

            var wp = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetWorkplaceEntity();
            if (wp != null) {
                var indicator = worker.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                if (indicator != null) {
                    if (wp.getComponent<EntityTransform>(EntityTransform.index)
                          .GetBaseObject()
                          .areBoundsIntersects(indicator.GetMeshAnimator(), out _, out _)) {
                        indicator.GetMeshAnimator().setActive(false);
                    }
                }
            }

            return res;
        }
    }
}
