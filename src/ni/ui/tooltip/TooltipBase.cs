/*
 * The base for tooltips that wrap a Multiline window. setup asks the subclass for the content
 * object, finds that object's child named TooltipMainWindow, parents the content under the
 * tooltip, and then calls onSetup. Window position, size and modifications are forwarded to that
 * main window. Until one is stored, they read as 0 or do nothing.
 */
using System;
using UnityEngine;

namespace ni.ui.tooltip {
  public class TooltipBase : game.based.BaseObject {
    /// <summary>
    /// Subclasses add this offset to the position they compute, and the base getTooltipPosition
    /// returns it unchanged.
    /// </summary>
    public Vector3 myPositionOffset = Vector3.zero;
    private Multiline myTooltipMainWindow;

    protected override void onApplyModifications() {
      if(myTooltipMainWindow != null) {
        myTooltipMainWindow.applyModifications();
      }
    }

    public override float getWindowX() {
      if(myTooltipMainWindow != null) {
        return myTooltipMainWindow.getWindowX();
      }
      return 0;
    }

    public override float getWindowY() {
      if(myTooltipMainWindow != null) {
        return myTooltipMainWindow.getWindowY();
      }
      return 0;
    }


    public override void setWindowX(float x) {
      if(myTooltipMainWindow != null) {
        myTooltipMainWindow.setWindowX(x);
      }
    }

    public override void setWindowY(float y) {
      if(myTooltipMainWindow != null) {
        myTooltipMainWindow.setWindowY(y);
      }
    }

    public override float getWindowWidth() {
      if(myTooltipMainWindow != null) {
        return myTooltipMainWindow.getWindowWidth();
      }
      return 0;
    }

    public override float getWindowHeight() {
      if(myTooltipMainWindow != null) {
        return myTooltipMainWindow.getWindowHeight();
      }
      return 0;
    }

    protected virtual game.based.BaseObject getContent() {
      // Every subclass must override this, because setup calls it first.
      throw new NotImplementedException(@"Please, override method and provide created object for tooltip content");
    }

    protected virtual void onSetup(game.based.BaseObject tooltipOwner) {}

    protected virtual Vector3 getTooltipPosition() {
      return myPositionOffset;
    }

    protected Multiline getTooltipMainWindow() {
      return myTooltipMainWindow;
    }

    public virtual void setup(game.based.BaseObject tooltipOwner) {
      game.based.BaseObject windowAnimator = getContent();
      // The null checks in the forwarding methods cover the time before this assignment and any
      // case where no main window is stored.
      myTooltipMainWindow = windowAnimator.findChildByNameAndTypeDeep<Multiline>("TooltipMainWindow");
      addChild(windowAnimator, new Vector3());
      // onSetup runs last, so subclasses can use both the main window and the attached content.
      onSetup(tooltipOwner);
    }
  }
}
