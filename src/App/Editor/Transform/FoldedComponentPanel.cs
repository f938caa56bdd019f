/*
 * Collapsed header for an editor component panel. CreateFolded builds it from a layout file, sets
 * its title and stretches its unfold button to the given width. The title also serves as the key:
 * pressing the unfold button stores false under the title plus "_Folded" in LevelEditorConfig and
 * fires PanelFoldedEvent with the title.
 */
using ni.ui;

namespace App.Editor.Transform
{
  using UnityEngine;
  using ni.ui.controls;
  using App.Processing;
  using App;
  using Animation2;
  using Core;
  using Events;
  using ni.game.based;
  using ni.game.based.text;
  using ni.utils.str;

  public class FoldedComponentPanel : UIWindowBaseObject
  {
    private ButtonControl myUnfoldingButton;

    private ButtonControl myUnfoldingButtonSmall;

    private TextObjectTMP myLabel;

    private string myPanelName;
    private static readonly Str strEditorFoldedPanel = Str.create("Data/Windows/EditorFoldedComponentPanel");

    public static FoldedComponentPanel CreateFolded(string panelName, float width)
    {
      var panel = GameContext.windowManager.createAsControl<FoldedComponentPanel>(panelName + "_Folded");

      panel.loadFromFile(strEditorFoldedPanel);
      panel.SetPanelTitle(panelName);
      panel.SetWidth(width);

      return panel;
    }

    /// <summary>
    /// The copy and insert shortcuts are attached to the large button, so onObjectCreated must have
    /// found it first.
    /// </summary>
    public void SetClipboardHandlers(ActionHandler copyHandler, ActionHandler insertHandler)
    {
      myUnfoldingButton.addShortcutDelegate(Clipboard.CLIPBOARD_COPY, copyHandler);
      myUnfoldingButton.addShortcutDelegate(Clipboard.CLIPBOARD_INSERT, insertHandler);
    }

    public override void onObjectCreated()
    {
      base.onObjectCreated();

      myLabel = findChildByNameAndTypeDeep<TextObjectTMP>("ComponentLabel");
      myUnfoldingButton = findChildByNameAndTypeDeep<ButtonControl>("UnfoldingButton");
      myUnfoldingButtonSmall = findChildByNameAndTypeDeep<ButtonControl>("UnfoldingButtonSmall");
      myUnfoldingButtonSmall.clearHoverCollider();
      myUnfoldingButton.addListener(OnUnfoldPressed);
    }

    public float GetHeight()
    {
      return myUnfoldingButton.calculateFrameAABB().size.y;
    }

    /// <summary>
    /// Sets the large button's x scale to width divided by its frame width. The small button is
    /// placed at x = width/2 minus half its own width, so width 4 with a 0.5-wide small button puts
    /// it at x 1.75.
    /// </summary>
    public void SetWidth(float width)
    {
      myUnfoldingButton.transform.localScale = PositionUtils.WithX(myUnfoldingButton.transform.localScale, width / myUnfoldingButton.calculateFrameAABB().size.x);
      myUnfoldingButtonSmall.transform.localPosition = PositionUtils.WithX(myUnfoldingButtonSmall.transform.localPosition, width / 2f - myUnfoldingButtonSmall.calculateFrameAABB().size.x / 2);
    }

    /// <summary>
    /// The title is also kept as myPanelName, the key used when unfolding.
    /// </summary>
    public void SetPanelTitle(string title)
    {
      myLabel.setTextAsIs(title);
      myPanelName = title;
    }
    
    private void OnUnfoldPressed(ButtonBaseControl button)
    {
      LevelEditorConfig.SetBool(myPanelName + "_Folded", false, true);
      GameContext.eventRouter.fireEvent(new PanelFoldedEvent(myPanelName));
    }

  }
}
