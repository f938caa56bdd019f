/*
 * Holds a SplineAnimator built from a named animation resource as a child object. Only the
 * resource name is serialized. onObjectCreated rebuilds the animator from it when the name is not
 * empty, so reading data and then creating the object restores it. initialize destroys any earlier
 * animator before building the new one.
 */
using App;
using Components;
using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;
using Spots;
using UnityEngine;

namespace ni.game.based
{
    public class SplineAnimatorObject : BaseObject
    {
        private Str myResName = Str.Empty;
        public SplineAnimator mySplineAnimator;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            if (!Str.isNullOrEmpty(myResName)) {
                initialize(myResName);
            }
        }

        public void initialize(Str resName)
        {
            if (mySplineAnimator != null)
            {
                mySplineAnimator.destroy();
            }

            myResName = resName;
            var res = AnimatorRegistry.createFromJson<BaseObject>(myResName);
            // The as cast leaves the field null when the created object is not a SplineAnimator.
            // The child setup is then skipped, though myResName already holds the new name.
            mySplineAnimator = res as SplineAnimator;

            if (mySplineAnimator != null)
            {
                // Attached at the local origin, with its scale reset to one and its frame AABB
                // computed before the entity is set up.
                addChild(mySplineAnimator, Vector3.zero, false);
                mySplineAnimator.transform.localScale = Vector3.one;
                mySplineAnimator.calculateFrameAABB();
                var entity = mySplineAnimator.getEntity();
                // Turns on animation updates, adds a MeshAnimatorComponent from the entity engine
                // and points the renderer component at the animator.
                entity.getComponent<AnimationComponent>(AnimationComponent.index).SetUpdateEnabled(true);
                entity.add(GameContext.entityEngine.getComponent<MeshAnimatorComponent>());
                entity.getComponent<RendererComponent>(RendererComponent.index).baseObject = mySplineAnimator;
            }
        }

        public override void serialize(JsonSerializer serializer)
        {
            base.serialize(serializer);

            serializer.add("resName", myResName);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer)
        {
            base._unSerializeImpl(serializer);

            myResName = serializer.getStr("resName");
        }
    }
}
