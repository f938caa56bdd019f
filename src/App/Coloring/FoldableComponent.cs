/*
 * Base panel that can collapse into a smaller folded panel, with the fold state kept in
 * LevelEditorConfig under the panel name plus "_Folded". onObjectCreated wires the folding button,
 * builds the folded panel and adds a clickable label container. Subclasses then call
 * ApplyFoldState to show whichever panel matches the stored state. The folding button only stores
 * the folded state and fires a NameEvent carrying the panel name.
 */
using Animation2;
using App;
using Events;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;
using UnityEngine;
using ni.game.based;
using App.Processing;
using App.Editor.Transform;

namespace App.Coloring
{
  public class FoldableComponent : NIContainer
  {
    /// <summary>
    /// Used as the prefix of the fold key: a panel named Color stores its state under Color_Folded.
    /// </summary>
    protected string myComponentPanelName = string.Empty;
    protected bool myIsFoldable = true;
    /// <summary>
    /// Must be set before onObjectCreated runs, because that method calls clearHoverCollider on it
    /// with no null check.
    /// </summary>
    protected ni.ui.UIWindowBaseObject myPanel;
    protected FoldedComponentPanel myFoldedPanel;
    private LabelContainer myLabelContainer;

    public override void onObjectCreated()
    {
      ButtonControl foldingButton = this.findChildByNameAndTypeDeep<ButtonControl>("FoldingButton");
      if ((UnityEngine.Object) foldingButton != (UnityEngine.Object) null)
        foldingButton.addListener(new ButtonBaseControl.onButtonPressed(this.OnFoldingButtonPressed));
      else
        this.myIsFoldable = false;
      if (this.myIsFoldable)
      {
        // The folded panel gets the same name and the full panel's width, so both line up when
        // swapped.
        this.myFoldedPanel = FoldedComponentPanel.CreateFolded(this.myComponentPanelName, this.GetPanelWidth());
        this.addChild((ni.ui.UIWindowBaseObject) this.myFoldedPanel, new Vector3(), false);
      }
      this.myPanel.clearHoverCollider();
      TextObjectTMP label = this.findChildByNameAndTypeDeep<TextObjectTMP>("ComponentLabel");
      // Panels without a ComponentLabel get no label container, and RegisterShortcuts then has
      // nothing to attach to.
      if (!((UnityEngine.Object) label != (UnityEngine.Object) null))
        return;
      this.myLabelContainer = this.CreateLabelContainer(label);
      // Offsets the container by half the label width to the left and by one label height
      // downward.
      this.addChild(this.myLabelContainer, (Vector3) new Vector2((float) (-(double) label.getWindowWidth() / 2.0), -label.getWindowHeight()), false);
    }

    public LabelContainer CreateLabelContainer(TextObjectTMP label)
    {
      return LabelContainerFactory.CreateLabelFor("labelContainer", label);
    }

    public void RegisterShortcuts(ActionHandler onCopy, ActionHandler onPaste)
    {
      // Expects both the label container and the folded panel to exist. The copy and paste
      // handlers go on both, so they work in either fold state.
      this.myLabelContainer.addShortcutDelegate(Clipboard.CLIPBOARD_COPY, onCopy);
      this.myLabelContainer.addShortcutDelegate(Clipboard.CLIPBOARD_INSERT, onPaste);
      this.myLabelContainer.TextObject.setTextColor(Clipboard.CLIPBOARD_ACTIVE);
      this.myFoldedPanel.SetClipboardHandlers(onCopy, onPaste);
    }

    public float GetPanelWidth()
    {
      return this.myPanel.getWindowSize().x;
    }

    public float GetPanelHeight()
    {
      // Reads the stored fold state, not the active panel, so the height matches what
      // ApplyFoldState will show.
      if (!LevelEditorConfig.GetBool(this.myComponentPanelName + "_Folded", false))
        return this.myPanel.getWindowSize().y;
      return this.myFoldedPanel.GetHeight();
    }

    protected bool ApplyFoldState()
    {
      bool flag = LevelEditorConfig.GetBool(this.myComponentPanelName + "_Folded", false);
      if (this.myIsFoldable)
      {
        // The two panels are always set to opposite states. A panel that cannot fold still reports
        // the stored flag to the caller.
        this.myFoldedPanel.setActive(flag);
        this.myPanel.setActive(!flag);
      }
      return flag;
    }

    public virtual void OnFoldChanged(bool folded)
    {
    }

    public virtual void apply()
    {
    }

    private void OnFoldingButtonPressed(ButtonBaseControl button)
    {
      // This handler only ever writes true. Other code reacts to the NameEvent to rebuild the
      // layout.
      LevelEditorConfig.SetBool(this.myComponentPanelName + "_Folded", true, true);
      GameContext.eventRouter.fireEvent<NameEvent>(new NameEvent(this.myComponentPanelName));
    }
  }
}
