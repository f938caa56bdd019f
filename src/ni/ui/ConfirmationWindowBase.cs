/*
 * Base modal confirmation dialog with a description, an optional title, and accept and cancel
 * buttons. On creation it finds its controls, clears the texts, centres itself, registers as a
 * system-modal window, and covers the screen behind it. Accept only calls the action delegate,
 * while Cancel calls the closed delegate and destroys the window. The two button text setters keep
 * both button backgrounds at the same minimum width.
 */
using App;
using App.Processing;
using ni.animation.mesh;
using ni.events;
using ni.game.based.text;
using ni.ui.controls;
using ni.ui.levelui;
using UnityEngine;

namespace ni.ui
{
    public class ConfirmationWindowBase : MeshAnimator
    {
        /// <summary>
        /// Called by closeWindow before the window is destroyed.
        /// </summary>
        protected ActionHandler myClosedDelegate;
        /// <summary>
        /// Called by the accept button; the window does not close by itself, so the delegate must
        /// close or destroy it.
        /// </summary>
        protected ActionHandler myActionDelegate;
        protected ButtonControl myAcceptButton;
        protected ButtonControl myCancelButton;
        protected TextObjectTMP myTitleText;
        protected TextObjectTMP myDescription;
        /// <summary>
        /// Widest button background measured so far by the text setters; it starts at 0.
        /// </summary>
        private float buttonMinWidth = 0f;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            getControls();
            setDescription(string.Empty);
            setTitleText(string.Empty);

            LevelUIBase.placeWindowAtCenter(this, 0f, 0f);
            // Registers the window as SystemModal, then shows it and creates the hide screen
            // behind it.
            GameContext.windowManager.addWindow(this, WindowType.SystemModal);
            
            setActive(true);
            GameContext.windowManager.createHideScreen(this, null, null);
            // Also clears the hide screen when the window is destroyed some other way than
            // closeWindow.
            addDestroyHandler(() => { WindowManager.disableHideScreen(this); });
        }

        /// <summary>
        /// Every control except the description is optional: missing buttons or title leave their
        /// fields null, and the setters check for that.
        /// </summary>
        protected virtual void getControls()
        {
            MeshAnimator buttons = findChildByNameAndTypeDeep<MeshAnimator>("buttons");
            if (buttons != null)
            {
                myAcceptButton = buttons.findChildByNameAndTypeDeep<ButtonControl>("acceptButton");
                if (myAcceptButton != null)
                {
                    myAcceptButton.addListener((btn) => { myActionDelegate?.Invoke(); });
                }

                myCancelButton = buttons.findChildByNameAndTypeDeep<ButtonControl>("cancelButton");
                if(myCancelButton != null)
                {
                    myCancelButton.addListener((btn) => { closeWindow(); });
                }
            }

            var text = findChildByNameAndTypeDeep<MeshAnimator>("titleText");
            if (text != null)
            {
                myTitleText = text.findChildByNameAndTypeDeep<TextObjectTMP>("text");
            }

            // The description is read as a direct child named "text", unlike the title, which is
            // searched deep under titleText.
            myDescription = (TextObjectTMP)getChildByName("text");
        }

        public void setActionDelegate(ActionHandler actionDelegate)
        {
            myActionDelegate = actionDelegate;
        }

        public void setClosedDelegate(ActionHandler closedDelegate)
        {
            myClosedDelegate = closedDelegate;
        }

        /// <summary>
        /// Order: closed delegate, then hide screen removal, then destroy.
        /// </summary>
        protected void closeWindow()
        {
            myClosedDelegate?.Invoke();
            WindowManager.disableHideScreen(this);
            destroy();
        }

        public void setDescription(string text)
        {
            myDescription.setText(text);
            layout();
        }

        public void setTitleText(string text)
        {
            if (myTitleText != null)
            {
                // An empty title hides the title object, and its parent is laid out again so the
                // freed space is used.
                myTitleText.setActive(!string.IsNullOrEmpty(text));
                myTitleText.setText(text);
                myTitleText.Parent.layout();
                layout();
            }
        }

        /// <summary>
        /// Sets the accept label, then syncs widths. For example, with buttonMinWidth 0 and an
        /// accept background 80 wide, 80 is stored and the cancel background gets minimum width 80.
        /// </summary>
        public void setAcceptButtonText(string text)
        {
            if (myAcceptButton != null)
            {
                myAcceptButton.setText("text", text);
            }
            else
            {
                GameContext.GetLogger(LogLevel.error)?.Log("red","setActionButtonText(), button not founded");
                return;
            }
            myAcceptButton.layout();
            var button = myAcceptButton.getChildByName("back");
            float width = button.getWindowWidth();
            if (width > buttonMinWidth)
            {
                buttonMinWidth = width;
                button = myCancelButton.getChildByName("back");
                button.getAlignmentHolder().getWidthCalcVar().setMinValue(width);
                myCancelButton.layout();
            }
            else
            {
                // Not wider than the stored width, so only this button's own minimum is set to its
                // measured width.
                button.getAlignmentHolder().getWidthCalcVar().setMinValue(width);
                myAcceptButton.layout();
            }
            layout();
        }

        /// <summary>
        /// Mirror of setAcceptButtonText with the two buttons swapped.
        /// </summary>
        public void setCancelButtonText(string text)
        {
            if (myCancelButton != null)
            {
                myCancelButton.setText("text", text);
            }
            else
            {
                GameContext.GetLogger(LogLevel.error)?.Log("red","setCancelButtonText(), button not founded");
                return;
            }
            myCancelButton.layout();
            var button = myCancelButton.getChildByName("back");
            var width = button.getWindowWidth();
            if (width > buttonMinWidth)
            {
                buttonMinWidth = width;
                button = myAcceptButton.getChildByName("back");
                button.getAlignmentHolder().getWidthCalcVar().setMinValue(width);
                myAcceptButton.layout();
            }
            else
            {
                button.getAlignmentHolder().getWidthCalcVar().setMinValue(width);
                myCancelButton.layout();
            }
            layout();
        }

        /// <summary>
        /// firstText goes to the description and secondText to the title.
        /// </summary>
        public void setTexts(string firstText, string secondText, string actionButtonText, string cancelButtonText)
        {
            setDescription(firstText);
            setTitleText(secondText);
            setAcceptButtonText(actionButtonText);
            setCancelButtonText(cancelButtonText);
            layout();
        }
    }
}
