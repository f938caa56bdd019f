/*
 * Base HUD window for a level. It keeps at most one modal child window open and offers static
 * helpers that anchor windows to the screen edges. setCurrentWindow closes any previous modal,
 * pauses time and attaches a fog overlay that closes the modal on click. closeCurrentWindow undoes
 * all of that, and it runs on the close shortcut, on level unload and when the UI is hidden. The
 * edge helpers anchor a window to whichever of MainAppWindow and MainVisibleAppWindow has the edge
 * further inward. A ruler watches both windows and rebuilds that layout, and a destroy handler
 * clears the ruler when the window goes.
 */
using System;
using App;
using Events;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.game.tutorial;
using ni.ui.alignment;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ni.ui.levelui
{
	public class LevelUIBase : UIWindowBase
  {
    /// <summary>
    /// Last visibility requested through showUI. It starts true, so the first toggleShowUI hides
    /// the HUD.
    /// </summary>
    private bool myShowUI = true;

    public LevelInfoPopup myLevelInfoPopup;

    /// <summary>
    /// Static, so every LevelUIBase instance shares one modal slot; null means no modal is open.
    /// </summary>
    private static BaseObject currentOpenedWindow;
    /// <summary>
    /// Fog overlay belonging to the current modal. It is destroyed and nulled whenever that modal
    /// closes.
    /// </summary>
    private static BaseObject fogScreen;

    public override void onObjectCreated()
    {
      base.onObjectCreated();
      // The close shortcut closes an open modal first. Only when no modal is open does it open the
      // pause menu.
      addShortcutDelegate(WindowManager.str_window_close, delegate
      {
        if (currentOpenedWindow != null)
        {
          closeCurrentWindow();
        }
        else
        {
          GameContext.GetBootManager().openPauseMenu();
        }
      });
      // On level unload the modal is closed before every subscription of this window is dropped,
      // this one included, so the window gets no events after the level is gone.
      listenEvents<LevelUnLoadedEvent>(delegate
      {
        closeCurrentWindow();
        listenLevelUnLoadedEvent();
      });
      listenEvents<SerializerEventOne>(onChangeScreenSize);
      ProgressBarWindowControl.growPool(10, SystemStrings.str_unitWorkProgressBarControl);
    }
    
    public static void setCurrentWindow(BaseObject window)		
    {
      // Closing first hides the previous modal and destroys its fog before both static references
      // are overwritten. It also lifts the pause, which the next step sets again.
      closeCurrentWindow();
      currentOpenedWindow = window;
      
      TimeManager.SetPauseBySystemTopWindow(true);
      
      // The fog comes from the tutorial manager. It is then removed from the window manager and
      // parented to the modal at z offset 1.
      fogScreen = TutorialManager.createFogScreen();
      fogScreen.name = "fog: uiWindow";
      GameContext.windowManager.removeWindow(fogScreen);
      window.addChild(fogScreen, new Vector3(0, 0, 1));
      // The fog is flagged as ignored for resize and centred on CenterPlaceHolder, not on the
      // modal window.
      fogScreen.IgnoredChildForResize = true;
      Anchor.AlignCenter(fogScreen.getAlignmentHolder(), GameContext.windowManager.CenterPlaceHolder.getAlignmentHolder(), 0f, 0f, Anchor.CENTER);
      // A left click on the fog is captured and its propagation stopped, so it goes no further.
      // The click fires WindowSoundEvent and closes the modal.
      fogScreen.addCaptureListener(EventDispatcher._leftClickEvent, (evt) =>
      {
        evt.setStopPropagation(true);
        GameContext.eventRouter.fireEvent(new WindowSoundEvent());
        closeCurrentWindow();
      });
      // The modal is shown and focused only after its fog is fully set up.
      currentOpenedWindow.showWindow();
      GameContext.windowManager.setFocus(currentOpenedWindow);
    } 

    /// <summary>
    /// Works with no modal open: in that case only the pause and focus are reset.
    /// </summary>
    public static void closeCurrentWindow()
    {
      if (currentOpenedWindow != null)
      {
        currentOpenedWindow.hideWindow();
      }
      if (fogScreen != null)
      {
        fogScreen.destroy();
        // Nulling the field stops a later call from destroying the same fog a second time.
        fogScreen = null;
      }
      currentOpenedWindow = null;
      // The pause and focus are reset on every call, whether or not a modal was open.
      TimeManager.SetPauseBySystemTopWindow(false);
      GameContext.windowManager.setFocus(null);
    }


    //==========================================================================
    //==== INITIALIZE==========================================================
    //==========================================================================
    public virtual void initialize()
    {
    }

    //==========================================================================
    //==== MEMORY MANAGEMENT===================================================
    //==========================================================================
    private void listenLevelUnLoadedEvent()
    {
      // Removes all event subscriptions of this window, so it receives nothing after the level
      // unloads.
      unlistenAllEvents();
    }


    //==========================================================================
    //==== Общие настройки какие нужны для каждого окна========================
    //==========================================================================

    public void toggleShowUI()
    {
      // Passes the inverse of the stored flag, so successive calls alternate between shown and
      // hidden.
      showUI(!myShowUI);
    }

    public virtual void showUI(bool isShow = true)
    {
      myShowUI = isShow;
      if (isShow)
      {
        // When shown, the window is registered with the window manager as a HUD window.
        GameContext.windowManager.addWindow(this, WindowType.HUD);
      }
      else
      {
        // Hiding first closes any open modal, which also lifts its pause. Only then is this window
        // taken out of the window manager.
        closeCurrentWindow();
        GameContext.windowManager.removeWindow(this);
      }
      // setActive runs in both branches, after the registration change.
      setActive(isShow);
    }

    //==========================================
    // Общие методы для установки позиции окон==
    //==========================================

    //============
    // Левая сторона
    //============
    public static void placeWindowAtLeftSide(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      // A missing parent is only logged, and placement goes ahead anyway.
      if (window.Parent == null)
      {
        GameContext.GetLogger(null)?.Log("red", "У окна должен быть парент, перед вызовом layout. WindowName:" + window.getName()?.ToString());
      }
      // The ruler watches the left X of both app windows. Its delegate removes the current tail
      // layout and adds a new one chosen by the edges at that moment.
      MaxRuler rulerX = new MaxRuler();
      // addCorrectLeftLayout already attaches the layout to the window, so there is no separate
      // addTailLayout here.
      Layout layout = addCorrectLeftLayout(window, xOffset, yOffset);
      rulerX.watchLeftX(GameContext.windowManager.MainAppWindow);
      rulerX.watchLeftX(GameContext.windowManager.MainVisibleAppWindow);
      rulerX.addDelegate(delegate
      {
        window.removeTailLayout(layout);
        // layout is reassigned so that the next ruler callback removes the newest layout.
        layout = addCorrectLeftLayout(window, xOffset, yOffset);
        window.layout();
      });
      // Clearing the ruler on destroy stops its callbacks once the window is gone.
      window.addDestroyHandler(new HookHandler(() => { rulerX.clear(); }));
      // The window is laid out once right away, and then the ruler is applied.
      window.layout();
      rulerX.applyRuler();
    }

    /// <summary>
    /// Picks the app window with the larger left X, meaning the inner left edge, and adds a
    /// LeftTopLayout against it to the window before returning it. Example: MainAppWindow at 40 and
    /// MainVisibleAppWindow at 0 gives 40 &gt; 0, so MainAppWindow is used. On a tie,
    /// MainVisibleAppWindow is chosen.
    /// </summary>
    public static Layout addCorrectLeftLayout(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      Layout layout = null;
      CalcVar mainAppWindowX = GameContext.windowManager.MainAppWindow.getAlignmentHolder().getAbsoluteX();
      CalcVar mainVisibleAppWindowX = GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder().getAbsoluteX();
      if (mainAppWindowX.getValue() > mainVisibleAppWindowX.getValue())
      {
        layout = new LeftTopLayout(window, GameContext.windowManager.MainAppWindow, Anchor.LEFT_TOP, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      else
      {
        layout = new LeftTopLayout(window, GameContext.windowManager.MainVisibleAppWindow, Anchor.LEFT_TOP, xOffset, yOffset);
        window.addTailLayout(layout);

      }
      return layout;
    }

    //============
    // Правая сторона
    //============
    public static void placeWindowAtRightSide(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      if (window.Parent == null)
      {
        GameContext.GetLogger(null)?.Log("red", "У окна должен быть парент, перед вызовом layout. WindowName:" + window.getName()?.ToString());
      }
      // Same setup as the left side, mirrored. MinRuler watches the right X of both app windows
      // and rebuilds through addCorrectRightLayout.
      MinRuler rulerX = new MinRuler();
      Layout layout = addCorrectRightLayout(window, xOffset, yOffset);
      window.addTailLayout(layout);
      rulerX.watchRightX(GameContext.windowManager.MainAppWindow);
      rulerX.watchRightX(GameContext.windowManager.MainVisibleAppWindow);
      rulerX.addDelegate(delegate
      {
        window.removeTailLayout(layout);
        addCorrectRightLayout(window, xOffset, yOffset);
        window.layout();
      });
      window.addDestroyHandler(new HookHandler(() => { rulerX.clear(); }));
      window.layout();
      rulerX.applyRuler();
    }


    //============
    // Right side
    //============
    public static void placeWindowAtRight(BaseObject window, float xOffset, float yOffset, bool toMainVisibleWindow = false)
    {
      if (window.Parent == null)
      {
        GameContext.GetLogger(null)?.Log("red", "У окна должен быть парент, перед вызовом layout. WindowName:" + window.getName()?.ToString());
      }
      // Like placeWindowAtRightSide, but builds through addCorrectRight, and toMainVisibleWindow
      // is passed on to every rebuild.
      MinRuler rulerX = new MinRuler();
      Layout layout = addCorrectRight(window, xOffset, yOffset, toMainVisibleWindow);
      window.addTailLayout(layout);
      rulerX.watchRightX(GameContext.windowManager.MainAppWindow);
      rulerX.watchRightX(GameContext.windowManager.MainVisibleAppWindow);
      rulerX.addDelegate(delegate
      {
        window.removeTailLayout(layout);
        addCorrectRight(window, xOffset, yOffset, toMainVisibleWindow);
        window.layout();
      });
      window.addDestroyHandler(new HookHandler(() => { rulerX.clear(); }));
      window.layout();
      rulerX.applyRuler();
    }
    /// <summary>
    /// A right edge is absolute X plus width. Example: MainAppWindow at 0 with width 1000 ends at
    /// 1000, and MainVisibleAppWindow at 20 with width 1200 ends at 1220. Since 1000 &lt; 1220,
    /// MainAppWindow, the inner edge, is chosen. On a tie the visible window is used. Both cases
    /// use RightCenterLayout with Anchor.RIGHT.
    /// </summary>
    private static Layout addCorrectRight(BaseObject window, float xOffset = 0, float yOffset = 0, bool toMainVisibleWindow = false)
    {
      Layout layout;
      AlignmentHolder mainAppWindowHolder = GameContext.windowManager.MainAppWindow.getAlignmentHolder();
      AlignmentHolder mainVisibleAppWindowHolder = GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder();
      float mainAppWindowX = mainAppWindowHolder.getAbsoluteX().getValue() + mainAppWindowHolder.getWidthCalcVar().getValue();
      float mainVisibleAppWindowX = mainVisibleAppWindowHolder.getAbsoluteX().getValue() + mainVisibleAppWindowHolder.getWidthCalcVar().getValue();
      // toMainVisibleWindow skips the comparison and always anchors to MainVisibleAppWindow.
      if (toMainVisibleWindow)
      {
        layout = new RightCenterLayout(window, GameContext.windowManager.MainVisibleAppWindow, Anchor.RIGHT, xOffset, yOffset);
        window.addTailLayout(layout);
        return layout;
      }

      if (mainAppWindowX < mainVisibleAppWindowX)
      {
        layout = new RightCenterLayout(window, GameContext.windowManager.MainAppWindow, Anchor.RIGHT, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      else
      {
        layout = new RightCenterLayout(window, GameContext.windowManager.MainVisibleAppWindow, Anchor.RIGHT, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      return layout;
    }

    /// <summary>
    /// Applies the same inner-right-edge rule as addCorrectRight, without the override, and anchors
    /// a RightTopLayout at RIGHT_TOP. The layout is added to the window and also returned.
    /// </summary>
    public static Layout addCorrectRightLayout(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      Layout layout = null;
      AlignmentHolder mainAppWindowHolder = GameContext.windowManager.MainAppWindow.getAlignmentHolder();
      AlignmentHolder mainVisibleAppWindowHolder = GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder();
      float mainAppWindowX = mainAppWindowHolder.getAbsoluteX().getValue() + mainAppWindowHolder.getWidthCalcVar().getValue();
      float mainVisibleAppWindowX = mainVisibleAppWindowHolder.getAbsoluteX().getValue() + mainVisibleAppWindowHolder.getWidthCalcVar().getValue();
      if (mainAppWindowX < mainVisibleAppWindowX)
      {
        layout = new RightTopLayout(window, GameContext.windowManager.MainAppWindow, Anchor.RIGHT_TOP, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      else
      {
        layout = new RightTopLayout(window, GameContext.windowManager.MainVisibleAppWindow, Anchor.RIGHT_TOP, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      return layout;
    }

    //============
    // Center
    //============
    public static void placeWindowAtCenter(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      if (window.Parent == null)
      {
        GameContext.GetLogger(null)?.Log("red", "У окна должен быть парент, перед вызовом layout. WindowName:" + window.getName()?.ToString());
      }
      // The layout never changes here: it is a CenterLayout against MainMinimalAppWindow. The
      // ruler over both left edges only calls window.layout to recompute positions.
      MaxRuler rulerCenter = new MaxRuler();
      rulerCenter.watchLeftX(GameContext.windowManager.MainAppWindow);
      rulerCenter.watchLeftX(GameContext.windowManager.MainVisibleAppWindow);
      Layout layout = new CenterLayout(window, GameContext.windowManager.MainMinimalAppWindow, Anchor.CENTER, xOffset, yOffset);
      window.addTailLayout(layout);
      rulerCenter.addDelegate(window.layout);
      window.addDestroyHandler(new HookHandler(() => { rulerCenter.clear(); }));
      window.layout();
      rulerCenter.applyRuler();
    }

    //============
    // Top
    //============
    public static void placeWindowAtTop(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      if (window.Parent == null)
      {
        GameContext.GetLogger(null)?.Log("red", "У окна должен быть парент, перед вызовом layout. WindowName:" + window.getName()?.ToString());
      }
      MaxRuler rulerTop = new MaxRuler();
      rulerTop.watchLeftX(GameContext.windowManager.MainAppWindow);
      rulerTop.watchLeftX(GameContext.windowManager.MainVisibleAppWindow);
      // Same scheme as placeWindowAtCenter, but uses CenterTopLayout, which is passed
      // Anchor.BOTTOM.
      Layout layout = new CenterTopLayout(window, GameContext.windowManager.MainMinimalAppWindow, Anchor.BOTTOM, xOffset, yOffset);
      window.addTailLayout(layout);
      rulerTop.addDelegate(window.layout);
      window.addDestroyHandler(new HookHandler(() => { rulerTop.clear(); }));
      window.layout();
      rulerTop.applyRuler();
    }

    //============
    // Right top
    //============
    public static void placeWindowAtRightTop(BaseObject window, float xOffset, float yOffset)
    {
      if (window.Parent == null)
      {
        GameContext.GetLogger(null)?.Log("red", "У окна должен быть парент, перед вызовом layout. WindowName:" + window.getName()?.ToString());
      }
      // Mirrors placeWindowAtRightSide, building through addCorrectRightTop for both the first
      // layout and the rebuilds.
      MinRuler rulerX = new MinRuler();
      Layout layout = addCorrectRightTop(window, xOffset, yOffset);
      window.addTailLayout(layout);
      rulerX.watchRightX(GameContext.windowManager.MainAppWindow);
      rulerX.watchRightX(GameContext.windowManager.MainVisibleAppWindow);
      rulerX.addDelegate(delegate
      {
        window.removeTailLayout(layout);
        addCorrectRightTop(window, xOffset, yOffset);
        window.layout();
      });
      window.addDestroyHandler(new HookHandler(() => { rulerX.clear(); }));
      window.layout();
      rulerX.applyRuler();
    }

    /// <summary>
    /// Same right-edge choice and RightTopLayout as addCorrectRightLayout. On a tie it uses
    /// MainVisibleAppWindow.
    /// </summary>
    private static Layout addCorrectRightTop(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      Layout layout;
      AlignmentHolder mainAppWindowHolder = GameContext.windowManager.MainAppWindow.getAlignmentHolder();
      AlignmentHolder mainVisibleAppWindowHolder = GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder();
      float mainAppWindowX = mainAppWindowHolder.getAbsoluteX().getValue() + mainAppWindowHolder.getWidthCalcVar().getValue();
      float mainVisibleAppWindowX = mainVisibleAppWindowHolder.getAbsoluteX().getValue() + mainVisibleAppWindowHolder.getWidthCalcVar().getValue();
      if (mainAppWindowX < mainVisibleAppWindowX)
      {
        layout = new RightTopLayout(window, GameContext.windowManager.MainAppWindow, Anchor.RIGHT_TOP, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      else
      {
        layout = new RightTopLayout(window, GameContext.windowManager.MainVisibleAppWindow, Anchor.RIGHT_TOP, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      return layout;
    }

    //============
    // Right bot
    //============
    public static void placeWindowAtRightBot(BaseObject window, float xOffset, float yOffset)
    {
      if (window.Parent == null)
      {
        GameContext.GetLogger(null)?.Log("red", "У окна должен быть парент, перед вызовом layout. WindowName:" + window.getName()?.ToString());
      }
      // Mirrors placeWindowAtRightTop, building through addCorrectRightBot.
      MinRuler rulerX = new MinRuler();
      Layout layout = addCorrectRightBot(window, xOffset, yOffset);
      window.addTailLayout(layout);
      rulerX.watchRightX(GameContext.windowManager.MainAppWindow);
      rulerX.watchRightX(GameContext.windowManager.MainVisibleAppWindow);
      rulerX.addDelegate(delegate
      {
        window.removeTailLayout(layout);
        addCorrectRightBot(window, xOffset, yOffset);
        window.layout();
      });
      window.addDestroyHandler(new HookHandler(() => { rulerX.clear(); }));
      window.layout();
      rulerX.applyRuler();
    }

    /// <summary>
    /// Applies the inner-right-edge rule and anchors a RightBottomLayout at RIGHT_BOTTOM. For
    /// example, right edges of 1000 and 1220 select MainAppWindow.
    /// </summary>
    private static Layout addCorrectRightBot(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      Layout layout;
      AlignmentHolder mainAppWindowHolder = GameContext.windowManager.MainAppWindow.getAlignmentHolder();
      AlignmentHolder mainVisibleAppWindowHolder = GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder();
      float mainAppWindowX = mainAppWindowHolder.getAbsoluteX().getValue() + mainAppWindowHolder.getWidthCalcVar().getValue();
      float mainVisibleAppWindowX = mainVisibleAppWindowHolder.getAbsoluteX().getValue() + mainVisibleAppWindowHolder.getWidthCalcVar().getValue();
      if (mainAppWindowX < mainVisibleAppWindowX)
      {
        layout = new RightBottomLayout(window, GameContext.windowManager.MainAppWindow, Anchor.RIGHT_BOTTOM, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      else
      {
        layout = new RightBottomLayout(window, GameContext.windowManager.MainVisibleAppWindow, Anchor.RIGHT_BOTTOM, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      return layout;
    }

    //============
    // Left top
    //============
    public static void placeWindowAtLeftTop(BaseObject window, float xOffset, float yOffset)
    {
      if (window.Parent == null)
      {
        GameContext.GetLogger(null)?.Log("red", "У окна должен быть парент, перед вызовом layout. WindowName:" + window.getName()?.ToString());
      }
      // addCorrectLeftTop attaches the layout itself. The delegate stores each new layout so the
      // next rebuild removes the right one.
      MaxRuler rulerX = new MaxRuler();
      Layout layout = addCorrectLeftTop(window, xOffset, yOffset);

      rulerX.watchLeftX(GameContext.windowManager.MainAppWindow);
      rulerX.watchLeftX(GameContext.windowManager.MainVisibleAppWindow);
      rulerX.addDelegate(delegate
      {
        window.removeTailLayout(layout);
        layout = addCorrectLeftTop(window, xOffset, yOffset);
        window.layout();
      });
      window.addDestroyHandler(new HookHandler(() => { rulerX.clear(); }));
      window.layout();
      rulerX.applyRuler();
    }

    /// <summary>
    /// Same larger-left-X rule as addCorrectLeftLayout, with LeftTopLayout at LEFT_TOP. On a tie it
    /// uses MainVisibleAppWindow.
    /// </summary>
    private static Layout addCorrectLeftTop(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      Layout layout = null;
      CalcVar mainAppWindowX = GameContext.windowManager.MainAppWindow.getAlignmentHolder().getAbsoluteX();
      CalcVar mainVisibleAppWindowX = GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder().getAbsoluteX();
      if (mainAppWindowX.getValue() > mainVisibleAppWindowX.getValue())
      {
        layout = new LeftTopLayout(window, GameContext.windowManager.MainAppWindow, Anchor.LEFT_TOP, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      else
      {
        layout = new LeftTopLayout(window, GameContext.windowManager.MainVisibleAppWindow, Anchor.LEFT_TOP, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      return layout;
    }

    //============
    // Left bot
    //============
    public static void placeWindowAtLeftBot(BaseObject window, float xOffset, float yOffset)
    {
      if (window.Parent == null)
      {
        GameContext.GetLogger(null)?.Log("red", "У окна должен быть парент, перед вызовом layout. WindowName:" + window.getName()?.ToString());
      }
      // Same pattern as placeWindowAtLeftTop, but builds through addCorrectLeftBot.
      MaxRuler rulerX = new MaxRuler();
      Layout layout = addCorrectLeftBot(window, xOffset, yOffset);

      rulerX.watchLeftX(GameContext.windowManager.MainAppWindow);
      rulerX.watchLeftX(GameContext.windowManager.MainVisibleAppWindow);
      rulerX.addDelegate(delegate
      {
        window.removeTailLayout(layout);
        layout = addCorrectLeftBot(window, xOffset, yOffset);
        window.layout();
      });
      window.addDestroyHandler(new HookHandler(() => { rulerX.clear(); }));
      window.layout();
      rulerX.applyRuler();
    }

    /// <summary>
    /// Chooses the window with the larger left X and anchors a LeftBottomLayout at LEFT_BOTTOM. For
    /// example, 40 against 0 picks MainAppWindow.
    /// </summary>
    private static Layout addCorrectLeftBot(BaseObject window, float xOffset = 0, float yOffset = 0)
    {
      CalcVar mainAppWindowX = GameContext.windowManager.MainAppWindow.getAlignmentHolder().getAbsoluteX();
      Layout layout;
      CalcVar mainVisibleAppWindowX = GameContext.windowManager.MainVisibleAppWindow.getAlignmentHolder().getAbsoluteX();
      if (mainAppWindowX.getValue() > mainVisibleAppWindowX.getValue())
      {
        layout = new LeftBottomLayout(window, GameContext.windowManager.MainAppWindow, Anchor.LEFT_BOTTOM, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      else
      {
        layout = new LeftBottomLayout(window, GameContext.windowManager.MainVisibleAppWindow, Anchor.LEFT_BOTTOM, xOffset, yOffset);
        window.addTailLayout(layout);
      }
      return layout;
    }
  }
}
