/*
 * A text tooltip whose middle part is sized to the text with small trims. initialize attaches it
 * to an owner, stores the text and then runs onSetup directly.
 */
using App;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.tooltip {
  public class InfoTooltip : TextTooltip {
    private static readonly Str strInfoTooltipPath = Str.create(@"Data/Windows/InfoTooltip");

    protected override game.based.BaseObject getContent() {
      UIWindowBaseObject window = GameContext.windowManager.createAsControl<UIWindowBaseObject>(strInfoTooltipPath.String);
      window.loadFromFile(strInfoTooltipPath);
      return window;
    }

    protected override void resizeTooltip() {
      if(!string.IsNullOrEmpty(myText) && myTextObject != null) {
        // Part 2 takes the text's width less 0.68 and its height less 0.2, each floored at 0. For
        // example, text 2.0 wide gives a part 1.32 wide, and text 0.5 wide gives 0.
        getTooltipMainWindow().setPartWidth(2, Mathf.Max(0f, myTextObject.getTextWidth() - 0.68f));
        getTooltipMainWindow().setPartHeight(2, Mathf.Max(0f, myTextObject.getTextHeight() - 0.2f));
        applyModifications();
      }
    }

    public void initialize(string text, game.based.BaseObject owner) {
      if(owner != null) {
        // The tooltip is attached at the owner's origin before onSetup, which then positions it
        // relative to that owner.
        owner.addChild(this, new Vector3());
      }
      myText = text;
      onSetup(owner);
    }
  }
}
