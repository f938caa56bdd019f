/*
 * Provides dialog windows that play a DialogControl's frames. BaseDialogWindowClass<T> builds one
 * window of type T from JSON on the first request, parks it, centers it and leaves it inactive,
 * then returns that same instance on every later call. BaseDialogWindow hooks its buttons to
 * whatever control setCurrentDialog last supplied: skip finishes the dialog and next starts the
 * following frame. Showing registers it as a modal popup, closes the current level window and
 * darkens the rest, and hiding undoes this. Each transition fires a shared DialogOpenedEvent or
 * DialogClosedEvent.
 */
using ni.ui;
using ni.animation;
using ni.animation.mesh;
using ni.serialization;
using ni.utils.str;
using ni.ui.controls;
using ni.events;
using ni.game.based;
using ni.game.briefings;
using ni.ui.levelui;
using UnityEngine;
using ni.utils;
using App;

namespace ni.ui
{
    public abstract class BaseDialogWindowClass<T> where T : BaseDialogWindow
    {
        public static BaseDialogWindow getInstance(Str windowName)
        {
            // The static field exists once per closed generic type, so each T keeps its own
            // instance; windowName only matters on the first call.
            if (windowInstance == null)
            {
                windowInstance = build(windowName);
                WindowManager.park(windowInstance);
                LevelUIBase.placeWindowAtCenter(windowInstance);
                windowInstance.setActive(false);
            }

            return windowInstance;
        }

        private static T build(Str windowName)
        {
            return AnimatorRegistry.createFromJson<T>(windowName);
        }

        private static T windowInstance;
    }

    public class BaseDialogWindow : MeshAnimator
    {
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            isBlockDarken = true;
            initSkipButton();
            initNextButton();
        }
        
        
        public void showButtons(bool enable)
        {
            if (myButtonsContainer != null)
            {
                myButtonsContainer.setActive(enable);  
            }

        }

        protected virtual void initSkipButton()
        {
            mySkipButton = findChildByNameAndTypeDeep<ButtonControl>("SkipButton");
            if (mySkipButton != null)
            {
                mySkipButton.addListener(btn =>
                {
                    // Nothing happens when there is no control or it has already finished.
                    if (currentDialogControl != null && !currentDialogControl.myIsFinished)
                    {
                        currentDialogControl.finish();
                    }
                });
                mySkipButton.updateShader();
            }
        }


        protected virtual void initNextButton()
        {
            myNextButton = findChildByNameAndTypeDeep<ButtonControl>("SkipButton");
            if (myNextButton != null)
            {
                myNextButton.addListener((ButtonBaseControl btn) =>
                                         {
                                             // Advances only when a control is set, it allows the
                                             // next frame and the window is active in the
                                             // hierarchy, so clicks on a hidden window are
                                             // ignored.
                                             if (currentDialogControl != null &&
                                                 currentDialogControl.canStartNextFrame() && isActiveDeeply())
                                             {
                                                 currentDialogControl.startNextFrame();
                                             }
                                         }
                                        );
                myNextButton.updateShader();
            }
        }

        /// <summary>
        /// Hook for subclasses to set the window up for a frame; the base does nothing.
        /// </summary>
        public virtual void initialize(DialogFrame frame)
        {
        }

        public void setCurrentDialog(DialogControl dialogControl)
        {
            currentDialogControl = dialogControl;
        }

        protected override void onHideWindow()
        {
            DialogClosedEvent.fire();
            GameContext.windowManager.removeWindow(this);
            setActive(false);
            WindowManager.setDarkenAllObject(false);
        }

        protected override void onShowWindow()
        {
            DialogOpenedEvent.fire();
            GameContext.windowManager.addWindow(this, WindowType.PopupModal);
            setActive(true);
            LevelUIBase.closeCurrentWindow();
            WindowManager.setDarkenAllObject(true);
        }
        
        
        /// <summary>
        /// The defaults report no running tweens and zero frame time; subclasses with animations
        /// override them.
        /// </summary>
        public virtual bool isAnyTweenWorking() { return false; }
        public virtual float getShowFrameTime() { return 0; }
        public virtual void destroyTweens()
        {

        }

        protected ButtonControl mySkipButton;
        protected ButtonControl myNextButton;
        protected DialogControl currentDialogControl;
        protected BaseObject myButtonsContainer;
    }

    public class DialogOpenedEvent : AbstractEvent
    {
        /// <summary>
        /// One event object is reused for every fire, so handlers should neither keep nor change
        /// it.
        /// </summary>
        private static readonly DialogOpenedEvent _event = new DialogOpenedEvent();

        public static void fire()
        {
            GameContext.eventRouter.fireEvent(_event);
        }
    }


    public class DialogClosedEvent : AbstractEvent
    {
        private static readonly DialogClosedEvent _event = new DialogClosedEvent();

        public static void fire()
        {
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
