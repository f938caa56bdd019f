/*
 * Creates a container that holds one buy-container component built from JSON. The component shares
 * this container's calc vars, sits slightly offset along z, and is anchored left-top with a 0.1
 * horizontal offset. Its resize and repack flags are turned off after layout.
 */
using UnityEngine;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.ui;
using ni.ui.alignment;
using ni.utils.json;
using ni.utils.str;
using ni.utils.ui;

namespace rescueteam.ui
{
    public class RescueTeamScrollingItem : NIContainer
    {
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            IgnoredChildForResize = true;

            MeshAnimator item = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("generic.component.buycontainer"));
            addChild(item, new Vector3(0, 0, -0.001f));
            item.setCalcVars(this);
            addLayout(new LeftTopLayout(item, this, Anchor.LEFT_TOP, 0.1f, 0f));
            layout();
            item.IgnoredChildForResize = true;
            NeedRepack = false;
        }
    }
}
