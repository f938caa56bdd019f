/*
 * One inventory slot: an animated mesh holding a count label and an icon container, both looked up
 * by name when the object is created. initialize replaces the icon with a newly built mesh
 * animator scaled to the container, stops its animation and hides its shadow, then writes the
 * count.
 */
using Components;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;

namespace ni.ui.windows.inventory {
  public class InventoryComponent : MeshAnimator {
    private TextObjectTMP myCountText;
    private NIContainer myIconContainer;

    public override void onObjectCreated() {
      myCountText = findChildByNameAndTypeDeep<TextObjectTMP>("countText");
      myIconContainer = findChildByNameAndTypeDeep<NIContainer>("iconContainer");
    }

    public void initialize(Str iconName, int value) {
      setIcon(iconName);
      setValue(value);
    }

    private void setIcon(Str iconName) {
      // Existing icons are destroyed first, so a pooled slot that is initialized again does not
      // stack icons.
      myIconContainer.forEachChildren<BaseObject>(child => {
        child.destroy();
        return true;
      }, false);
      MeshAnimator meshAnimator = MeshAnimatorClass.build(iconName, false);
      // The new icon is given the container's x and y scale.
      Vector2 containerSize = (Vector2) myIconContainer.TransformDataComponent.GetScaleVector2();
      EntityTransform meshAnimatorTD = meshAnimator.TransformDataComponent;
      meshAnimatorTD.SetScale(containerSize.x, containerSize.y);
      meshAnimatorTD.ApplyChanges();
      myIconContainer.addChild(meshAnimator, defaultChildPosition, true);
      // The icon's animation is stopped so the slot shows a still icon.
      meshAnimator.getEntity().getComponent<AnimationComponent>(AnimationComponent.index).Stop(null, SequenceSwitchType.Normal);
      BaseObject animatorShadow = meshAnimator.getShadow();
      if (animatorShadow != null) {
        animatorShadow.setActive(false);
      }
    }

    public void setValue(int value) {
      myCountText.setText(value.ToString());
    }
  }
}
