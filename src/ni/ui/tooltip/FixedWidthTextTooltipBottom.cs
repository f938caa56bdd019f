/*
 * A fixed-size text tooltip with a bottom layout. The width stays fixed, while resizeTooltip sets
 * part 2 of the main window to the text's height and moves the position offset by the same height
 * change.
 */
using App;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.tooltip {
  public class FixedWidthTextTooltipBottom : FixedSizeTextTooltip {
    private static readonly Str strTextTooltipFixedSizeBottomPath = Str.create(@"Data/Windows/TextTooltipFixedSizeBottom");

    protected override game.based.BaseObject getContent() {
      UIWindowBaseObject window = GameContext.windowManager.createAsControl<UIWindowBaseObject>(strTextTooltipFixedSizeBottomPath.String);
      window.loadFromFile(strTextTooltipFixedSizeBottomPath);
      return window;
    }

    protected override void resizeTooltip() {
      if(!string.IsNullOrEmpty(myText) && myTextObject != null) {
        Bounds textBounds = myTextObject.getBounds();
        float heightLeftPartDelta = textBounds.size.y - getTooltipMainWindow().getPartHeight(2);
        getTooltipMainWindow().setPartHeight(2,  textBounds.size.y);
        applyModifications();
        // The offset is lowered by the height gained. For example, text 1.5 tall in a part 1.0
        // tall gives a delta of 0.5, so offset y drops by 0.5, and a shrinking part raises it
        // instead.
        myPositionOffset = PositionUtils.withY(myPositionOffset, myPositionOffset.y - heightLeftPartDelta);
      }
    }
  }
}
