/*
 * Changes the animation state of named parts on an entity's mesh animator. For each matching part
 * it can set a random sequence FPS, switch the sequence, and show or hide the part. The part name,
 * sequence and flags are saved to and loaded from JSON. process applies them only when the entity
 * is valid, has a MeshAnimatorComponent and passes the action's conditions, and it always signals
 * completion before returning.
 */
using ni.animation.mesh;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using App;
using App.Processing;
using Components;
using Core;
using Str = ni.utils.str.Str;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class ChangePartAction : ActionBase
    {
        /// <summary>
        /// Matched against each part's mySequenceName: exactly when searchFoolName is true, and as
        /// a substring otherwise.
        /// </summary>
        private string myPartName;
        private bool searchFoolName = true;
        private bool isRandomFPS;
        /// <summary>
        /// Passed to setActive on every matched part; it defaults to true on load, so a missing
        /// "show" key makes the parts visible.
        /// </summary>
        private bool isShow;
        private Str mySequence;

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("partName", myPartName);
            json.addNotEmpty("sequence", mySequence);
            json.add("searchFoolName", searchFoolName);
            json.add("randomFPS", isRandomFPS);
            json.add("show", isShow);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            myPartName = json.getString("partName", "");
            mySequence = json.getStr("sequence");
            searchFoolName = json.getBool("searchFoolName", true);
            isRandomFPS = json.getBool("randomFPS", false);
            isShow = json.getBool("show", true);
        }

        public override ActionBase createInstance()
        {
            return new ChangePartAction();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process ChangePartAction action, partName: " + myPartName + ", feature:" + feature.getName().String);
            
            base.process(feature, entity, complete);
            if (EntityUtils.isEntityValid(entity) && entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index) != null && checkAllConditions(entity))
            {
                var seqParts = entity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().getParts();
                // Both loops act on every matching part, not just the first. In substring mode an
                // empty myPartName matches all parts, because any string contains the empty
                // string.
                if (searchFoolName)
                {
                    for (var i = 0; i < seqParts.Count; i++)
                    {
                        if (seqParts[i].mySequenceName == Str.create(myPartName))
                        {
                            var myShape = (MeshAnimator)seqParts[i].mySequencePart;
                            // Runs before setSequence, so the FPS is set on mySequence before the
                            // animator switches to that sequence.
                            if (isRandomFPS)
                            {
                                myShape.setSequenceFPS(mySequence, NIMathUtils.randomNormal(10, 20));
                            }

                            // An empty sequence leaves the current animation running, so only the
                            // FPS and visibility change.
                            if (!Str.isNullOrEmpty(mySequence))
                            {
                                myShape.setSequence(mySequence, SequenceSwitchType.Normal);
                            }

                            myShape.setActive(isShow);
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < seqParts.Count; i++)
                    {
                        if (seqParts[i].mySequenceName.ToString().Contains(myPartName))
                        {
                            var myShape = (MeshAnimator)seqParts[i].mySequencePart;
                            if (isRandomFPS)
                            {
                                myShape.setSequenceFPS(mySequence, NIMathUtils.randomNormal(10, 20));
                            }
                            
                            if (!Str.isNullOrEmpty(mySequence))
                            {
                                myShape.setSequence(mySequence, SequenceSwitchType.Normal);
                            }

                            myShape.setActive(isShow);
                        }
                    }
                }
            }

            // Called on every path, including an invalid entity or failed conditions, and process
            // always returns true.
            complete();

            return true;
        }
    }
}
