/*
 * A behaviour-tree check that builds on IfAtPlaceNode. A base Failure is turned into Success, so
 * the tree never stops here. When the base result is Success or Running and the worker's mesh
 * animator overlaps the bounds of its workplace's base object, the worker mesh is hidden. The base
 * result is then passed on unchanged.
 */
using Core;
using Spots;
using WorkNodes;
using ni.ai.b3;
using UnityEngine;

namespace Components
{
    public class IfAtPlaceAtProductionBuild : IfAtPlaceNode   {
        public IfAtPlaceAtProductionBuild() : base("IfAtPlaceAtProductionBuild") { }

        public override NodeResult doJob(Entity worker, Thought thought, BlackboardComponent blackboard,
                                         NodeResult currentResult = NodeResult.Running) {
            var res = base.doJob(worker, thought, blackboard, currentResult);
            // A worker that is not at the place still succeeds; the mesh check below runs only for
            // Success or Running.
            if (res == NodeResult.Failure) {
                return NodeResult.Success;
            }

            var wp = worker.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).GetWorkplaceEntity();
            if (wp != null) {
                var meshAnimator = worker.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                if (meshAnimator != null) {
                    // The mesh is hidden only while its bounds intersect the workplace's, so a
                    // worker standing next to the building stays visible.
                    if (wp.getComponent<EntityTransform>(EntityTransform.index)
                          .GetBaseObject()
                          .areBoundsIntersects(meshAnimator.GetMeshAnimator(), out _, out _)) {
                        meshAnimator.GetMeshAnimator().setActive(false);
                    }
                }
            }

            return res;
        }
    }
}
