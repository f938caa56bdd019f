/*
 * A text tooltip built from a fixed-size window layout. Before the shared TextTooltip setup runs,
 * onSetup pins the text's fit width to the width of part 2 of the main window, and resizing is
 * turned off.
 */
using App;
using ni.utils.str;

namespace ni.ui.tooltip {
  public class FixedSizeTextTooltip : TextTooltip {
    private static readonly Str strTextTooltipFixedSizePath = Str.create(@"Data/Windows/TextTooltipFixedSize");

    protected override game.based.BaseObject getContent() {
      UIWindowBaseObject window = GameContext.windowManager.createAsControl<UIWindowBaseObject>(strTextTooltipFixedSizePath.String);
      window.loadFromFile(strTextTooltipFixedSizePath);
      return window;
    }

    protected override void onSetup(game.based.BaseObject tooltipOwner) {
      // The part width is scaled by 100 and truncated. For example, a width of 3.456 gives a fit
      // width of 345.
      getTooltipMainWindow().findChildByNameAndTypeDeep<game.based.text.TextObjectTMP>("TooltipText").myFitToWidth = (int) (getTooltipMainWindow().myWidths[2] * 100f);
      base.onSetup(tooltipOwner);
    }

    protected override void resizeTooltip() {
      // Should do nothing for this class
    }
  }
}
