/*
 * A tooltip that shows one string. getContent opens the text tooltip window, and the base setup
 * finds that window's main part. onSetup then writes the text into the TooltipText object, resizes
 * the window to fit, centres the text, and places the tooltip beside its owner. Finally it clamps
 * the tooltip horizontally to the screen and starts a popup tween. Subclasses change the window
 * layout, the resize rule or the position.
 */
using App;
using ni.camera;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.tooltip {
  public class TextTooltip : TooltipBase {
    private static readonly Str str_DataWindows_TextTooltip = Str.create(@"Data/Windows/TextTooltip");
    /// <summary>
    /// This must be set before setup runs. When it is empty, no text is written and no resize
    /// happens, but the tooltip is still positioned.
    /// </summary>
    public string myText = string.Empty;
    protected game.based.BaseObject myTooltipOwner;
    protected game.based.text.TextObjectTMP myTextObject;

    protected override game.based.BaseObject getContent() {
      return GameContext.windowManager.openWindow<UIWindowBaseObject>(str_DataWindows_TextTooltip, WindowType.Tooltip);
    }

    protected override void onSetup(game.based.BaseObject tooltipOwner) {
      myTextObject = getTooltipMainWindow().findChildByNameAndTypeDeep<game.based.text.TextObjectTMP>("TooltipText");
      myTooltipOwner = tooltipOwner;
      if(!string.IsNullOrEmpty(myText) && myTextObject != null) {
        myTextObject.setText(myText);
        resizeTooltip();
        // The text is centred using the window size measured after the resize, so it sits in the
        // middle of the resized window.
        myTextObject.transform.localPosition = new Vector3(getWindowWidth() / 2, -getWindowHeight() / 2, myTextObject.transform.localPosition.z);
      }

      transform.localPosition = getTooltipPosition();
      Vector3 position = transform.position;
      // The position is clamped in world space after being placed in local space, so it can be
      // compared directly with the camera's screen edges.
      transform.position = new Vector3(clampX(position.x), position.y, position.z);
      ni.tween.TweenFactory.standardPopupJump(this, transform.localPosition);
    }

    /// <summary>
    /// Проверка, чтобы подсказка не уехала слева или за границы экрана.
    /// </summary>
    private float clampX(float x) {
      // x is held between the left screen edge and the right edge minus the window width. For
      // example, a right edge of 10 and a width of 3 cap x at 7. When the window is wider than the
      // screen, the left bound wins.
      return Mathf.Max(Mathf.Min(x, CameraUtils.getRightTopPoint().x - getWindowWidth()), CameraUtils.getLeftTopPoint().x);
    }

    protected virtual void resizeTooltip() {
      if(!string.IsNullOrEmpty(myText) && myTextObject != null) {
        Bounds textBounds = myTextObject.getBounds();
        // Part 2 is made 20% wider than the text bounds, so text 2.5 wide gives a part 3.0 wide.
        getTooltipMainWindow().setPartWidth(2, textBounds.size.x * 1.2f);
        getTooltipMainWindow().setPartHeight(2, textBounds.size.y);
        applyModifications();
      }
    }

    protected override Vector3 getTooltipPosition() {
      if(myTooltipOwner != null) {
        // The tooltip is offset in negative x by half its own width plus half the owner's width,
        // and raised by its own height plus 0.1. myPositionOffset is then added, and z is set one
        // below the current local z.
        return new Vector3(-getWindowWidth() / 2 - myTooltipOwner.calculateMaxAABB().size.x / 2 + myPositionOffset.x,
                           getWindowHeight() + .1f + myPositionOffset.y, transform.localPosition.z - 1);
      }
      return base.getTooltipPosition();
    }
  }
}
