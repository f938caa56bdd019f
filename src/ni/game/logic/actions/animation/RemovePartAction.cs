/*
 * Detaches a named part from an entity's mesh animator, destroys that part on a job scheduled with
 * zero delay, and then completes at once.
 */
using App;
using App.Processing;
using Collections;
using Components;
using ni.animation.mesh;
using ni.utils.str;

using Entity = Core.Entity;
using ni.serialization;
using ni.game.logic.features;

namespace ni.game.logic.actions.animation
{
    public class RemovePartAction : ActionBase
    {
        /// <summary>
        /// Name looked up on the animator with getPart.
        /// </summary>
        private Str myPartName;

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("partName", this.myPartName);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            this.myPartName = json.getStr("partName");
        }

        public override ActionBase createInstance()
        {
            return new RemovePartAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red",
                "Process AddPartAction action, partName: " + this.myPartName.String + ", feature:" +
                feature.getName().String);
            base.process(feature, entity, complete);
            if (checkAllConditions(entity))
            {
                // The null-conditional operator yields null when the component is missing, which
                // the check below handles.
                var meshAnimator = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index)?.GetMeshAnimator();
                if (meshAnimator != null && !Str.isNullOrEmpty(this.myPartName) && meshAnimator.getPart(this.myPartName) != null)
                {
                    ni.game.based.BaseObject part = meshAnimator.getPart(this.myPartName);
                    meshAnimator.removePart(part);
                    // Destruction is deferred to a job rather than done here; the isAlive check
                    // skips a part that is no longer alive by then.
                    GameContext.gameplayProcessor.Schedule(0,
                        new JobCallback(delegate
                        {
                            if (part.isAlive())
                            {
                                part.destroy();
                            }
                        }),
                        "destroy part(AddPartAction)");
                }
            }

            // complete runs on every path, including when the part is not found.
            complete();
            return true;
        }
    }
}
