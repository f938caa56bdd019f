/*
 * Shows one comics sequence frame by frame and drives it from three buttons. Next and Back disable
 * themselves and ask the current Comics object to change frame. They stay disabled until
 * initialize runs again, which loads the frame's background and text and resets their enabled
 * state. Skip completes the comics at once on the last frame; on any earlier frame it first asks
 * for confirmation.
 */
using System;
using App;
using ni.animation.mesh;
using ni.game.based.text;
using ni.game.briefings;
using ni.ui.controls;
using ni.utils.str;
using ni.animation;

namespace ni.ui
{
    public class ComicsWindow:UIWindowBaseObject
    {
        private MeshAnimator myBackScreen;
        private TextObjectTMP myComicsText;
        private ButtonControl myNextButton;
        private ButtonControl myBackButton;
        private ButtonControl mySkipButton;
        /// <summary>
        /// The comics being displayed; it must be set before initialize or the buttons do anything.
        /// </summary>
        public Comics currentComics;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            myBackScreen = findChildByNameAndTypeDeep<MeshAnimator>("BackScreen");
            myComicsText = findChildByNameAndTypeDeep<TextObjectTMP>("ComicsText");
            myNextButton = findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton");
            // Disabling first stops repeated clicks while the frame changes. On the last frame,
            // for example index 2 of 3 frames (2 >= 3 - 1), the comics is completed instead of
            // advanced.
            myNextButton.addListener((btn) =>
            {
                if (currentComics != null)
                {
                    btn.setButtonEnabled(false);
                    if (currentComics.getCurrentFrameIndex() >= currentComics.getFramesCount() - 1)
                    {
                        currentComics.complete();
                    }
                    else
                    {
                        currentComics.startNextFrame();
                    }
                }
            });
            myBackButton = findChildByNameAndTypeDeep<ButtonControl>("BackComicsButton");
            myBackButton.addListener((btn) =>
            {
                if (currentComics != null)
                {
                    btn.setButtonEnabled(false);
                    currentComics.startPreviousFrame();
                }
            });
            mySkipButton = findChildByNameAndTypeDeep<ButtonControl>("SkipComicsButton");
            mySkipButton.addListener((btn) =>
            {
                // Skipping from the last frame needs no confirmation because it ends the comics
                // just as Next would.
                if (currentComics.getCurrentFrameIndex() >= currentComics.getFramesCount() - 1)
                {
                    currentComics.complete();
                }
                else
                {
                    ConfirmationWindowBase confirmationWindow = GameContext.GetBootManager().createConfirmationWindow();
                    confirmationWindow.setDescription("%EXIT_COMICS?%");
                    confirmationWindow.setAcceptButtonText("%YES_BTN%");
                    confirmationWindow.setCancelButtonText("%NO_BTN%");
                    // On accept the confirmation window is destroyed first. The comics is then
                    // completed, or, when no comics is set, this window closes itself.
                    confirmationWindow.setActionDelegate(() =>
                    {
                        confirmationWindow.destroy();
                        if (currentComics != null)
                        {
                            currentComics.complete();
                        }
                        else
                        {
                            destroy();
                        }

                    });
                }


            });
        }

        /// <summary>
        /// Updates the view for the comics' current frame; it does nothing when currentComics is
        /// null.
        /// </summary>
        public void initialize()
        {
            if (currentComics != null)
            {
                Str resName = currentComics.getCurrentFrameBackgroundRes();
                if (!Str.isNullOrEmpty(resName))
                {    
                    // An empty background resource name keeps the previous background.
                    AnimatorRegistry.reloadFromResource(myBackScreen, resName);
                }

                string text = currentComics.getCurrentFrameText();
                myComicsText.setText(!String.IsNullOrEmpty(text) ? text: String.Empty);
                // Back is enabled only from the second frame on; Next is always re-enabled because
                // on the last frame it completes the comics.
                myBackButton.setButtonEnabled(currentComics.getCurrentFrameIndex() > 0);
                myNextButton.setButtonEnabled(true);
            }
        }
    }
}
