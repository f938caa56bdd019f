/*
 * Builds a mesh animator from the registry entry named by ItemName, places it as a child pinned to
 * this container's left-top corner, and resizes the container to fit it when asked.
 * onObjectCreated must run first to create the child and store it in myItem. callLayout is the
 * step that copies the child's size onto the container. Subclasses choose which animator is loaded
 * by overriding ItemName.
 */
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.serialization;
using ni.ui.alignment;
using ni.utils.material;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.controls {
    public class MultilineItemControl : NIContainer {
        /// <summary>
        /// Read through virtual dispatch inside onObjectCreated, so an override changes which
        /// animator the base class creates.
        /// </summary>
        protected virtual Str ItemName { get; } = Str.create("craft.component.multiline");
        protected MeshAnimator myItem;

        public MeshAnimator getItem() {
            return myItem;
        }

        public override void onObjectCreated() {
            base.onObjectCreated();
            IgnoredChildForResize = true;
            myItem = AnimatorRegistry.createFromJson<MeshAnimator>(ItemName, false, false, null, null, null, false, false);
            addChild(myItem, new Vector3(0, 0, -0.001f), false);
            myItem.setCalcVars(this);
            addLayout(new LeftTopLayout(myItem, this, Anchor.LEFT_TOP, 0.1f));
            layout();
            myItem.IgnoredChildForResize = true;
            NeedRepack = false;
        }

        /// <summary>
        /// Clears both IgnoredChildForResize flags so the item and then the container lay out,
        /// copying the item's height and width in between. Afterwards it sets both flags back to
        /// true, the state onObjectCreated leaves them in.
        /// </summary>
        public void callLayout() {
            myItem.IgnoredChildForResize = false;
            myItem.layout();
            setWindowHeight(myItem.getWindowHeight());
            setWindowWidth(myItem.getWindowWidth());
            IgnoredChildForResize = false;
            layout();
            IgnoredChildForResize = true;
            myItem.IgnoredChildForResize = true;
        }

        public static void correctStencilMask(BaseObject meshAnimator) {
            meshAnimator.stencilMask = 255;
            meshAnimator.stencilComp = 3;
            meshAnimator.updateShader();
        }

        public override void layout() {
            base.layout();
        }
    }
}
