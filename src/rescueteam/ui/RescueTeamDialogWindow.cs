/*
 * Shows one dialog frame at a time: a speaker name, text and up to two character icons, with Next
 * and Skip buttons. The layout runs the base layout, and when the right speaker talks, the back
 * panel is mirrored and narrowed. Skip finishes the current dialog control, and Next advances it
 * with a sound event.
 */
using ni.utils.ui;
using ni.utils.str;
using ni.game.briefings;

using App;
using Components;
using Events;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;


namespace rescueteam.ui
{
    public class RescueTeamDialogWindow : BaseDialogWindow
    {
        private BaseObject myBack;

        private BaseObject myLeftIconContainer;
        private BaseObject myRightIconContainer;

        private BaseObject myLeftBorder;
        private BaseObject myRightBorder;

        private TextObjectTMP myCharacterName;
        private TextObjectTMP myDialogText;

        /// <summary>
        /// Width that the mirrored back panel is reduced to.
        /// </summary>
        private const float minWidthForBack = 2.81f;

        /// <summary>
        /// Set by setSpeaker and read by layout, so it reflects the last speaking side.
        /// </summary>
        private bool needflipForBack = false;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            myBack = findChildByHierarchyPath("confirmationWindow/back");
            myLeftBorder = findChildByHierarchyPath("confirmationWindow/icon/border");
            myRightBorder = findChildByHierarchyPath("rightIcon/border");
            myLeftIconContainer = findChildByHierarchyPath("confirmationWindow/icon/iconContainer");
            myRightIconContainer = findChildByHierarchyPath("rightIcon/iconContainer");
            myCharacterName = (TextObjectTMP)findChildByHierarchyPath("confirmationWindow/titleBack/title");
            myDialogText = (TextObjectTMP)findChildByHierarchyPath("confirmationWindow/text");
            myButtonsContainer = findChildByHierarchyPath("confirmationWindow/buttons");
            myNextButton = (ButtonControl)findChildByHierarchyPath("confirmationWindow/buttons/acceptButton/button");
            myNextButton.setText("text", "%nextDialog%");
            layout();

            // Relies on mySkipButton being assigned already, which initSkipButton does; the two
            // backs get equal width, followed by another layout.
            UIUtils.setSameWidth(myNextButton.getChildByName("back"), mySkipButton.getChildByName("back"));
            layout();
        }

        protected override void initSkipButton()
        {
            mySkipButton = (ButtonControl)findChildByHierarchyPath("confirmationWindow/buttons/cancelButton/button");
            if (mySkipButton != null)
            {
                mySkipButton.setText("text", "%skipDialog%");
                mySkipButton.addListener(delegate (ButtonBaseControl btn)
                {
                    // Skip does nothing once the dialog is finished; otherwise it kills running
                    // tweens before finishing.
                    if (currentDialogControl != null && !currentDialogControl.myIsFinished)
                    {
                        destroyTweens();
                        currentDialogControl.finish();
                    }
                });

                mySkipButton.updateShader();
            }
        }

        protected override void initNextButton()
        {
            myNextButton = (ButtonControl)findChildByHierarchyPath("confirmationWindow/buttons/acceptButton/button");
            if (myNextButton != null)
            {
                myNextButton.addListener(delegate (ButtonBaseControl btn)
                {
                    // Next plays the switch sound and advances only while the dialog is
                    // unfinished.
                    if (currentDialogControl != null && !currentDialogControl.myIsFinished)
                    {
                        GameContext.eventRouter.fireEvent(new ni.events.DialogSwitchSoundEvent());
                        currentDialogControl.startNextFrame();
                    }
                });

                myNextButton.updateShader();
            }
        }

        public override void initialize(DialogFrame frame)
        {
            // The left icon is mirrored and the right one is not; text is set before layout
            // because it decides the panel flip.
            setIcon(myLeftIconContainer, frame.myLeftRes, true);
            setIcon(myRightIconContainer, frame.myRightRes, false);

            setDialogText(frame);

            layout();
        }

        public override void layout()
        {
            // По-умолчанию подложка отрисована слева направо, поэтому для установки размера нужно сначала верунть ее в дефолтную позицию.
            if (myBack != null)
            {
                myBack.TransformDataComponent.SetScaleX(1);
                myBack.TransformDataComponent.ApplyChanges();
            }

            base.layout();

            // После установки всех компонентов нужно перевернуть подложку в ей размеры уменьшить, т.к. там как правило находится только иконка,
            // и не нужно предоставлять место под надпись, которой не будет.
            if (myBack != null && needflipForBack)
            {
                myBack.TransformDataComponent.SetScaleX(-1);
                myBack.TransformDataComponent.ApplyChanges();
                // With a back width of 4.0 the decrease is 4.0 - 2.81 = 1.19, and the control X
                // moves by +1.19.
                float decreaseWidth = myBack.getWindowWidth() - minWidthForBack;
                float myBackControlX = myBack.getControlX();
                myBack.setControlX(myBackControlX + decreaseWidth);
            }
        }

        private void setDialogText(DialogFrame frame)
        {
            // Left text wins when both sides have text; if both are empty the text is hidden and
            // the speaker side and borders keep their previous state.
            if (!string.IsNullOrEmpty(frame.myLeftText))
            {
                myDialogText.setText(frame.myLeftText, "");
                myDialogText.setActive(true);
                setSpeaker(true, frame.myLeftRes);
            }
            else if (!string.IsNullOrEmpty(frame.myRightText))
            {
                myDialogText.setText(frame.myRightText, "");
                myDialogText.setActive(true);
                setSpeaker(false, frame.myRightRes);
            }
            else
            {
                myDialogText.setActive(false);
            }
        }

        private void setCharacterName(Str iconName)
        {
            // With no speaker name, logs and keeps the previously shown name.
            if (Str.isNullOrEmpty(iconName))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "Не указана иконка для говорящего человека  в диалоге");
                return;
            }
            myCharacterName.setText(StringUtils.createLocalizedIconName(iconName), "");
        }

        private void setSpeaker(bool isLeftSpeaker, Str speaker)
        {
            // The active border and the back flip follow the speaking side.
            setCharacterName(speaker);
            if (isLeftSpeaker)
            {
                needflipForBack = false;
                myLeftBorder.setActive(true);
                myRightBorder.setActive(false);
            }
            else
            {
                needflipForBack = true;
                myLeftBorder.setActive(false);
                myRightBorder.setActive(true);
            }
        }

        /// <summary>
        /// An empty icon name hides the container's parent; otherwise the first child is reused
        /// when its name matches, and is replaced by a newly built icon when it does not.
        /// </summary>
        private void setIcon(BaseObject iconContainer, Str iconName, bool isFlip)
        {
            if (Str.isNullOrEmpty(iconName))
            {
                iconContainer.Parent.setActive(false);
                return;
            }
            IIndexedCollection<BaseObject> children = iconContainer.getChildren();
            if (children.GetCount() == 0)
            {
                MeshAnimator actualIcon = MeshAnimatorClass.build(iconName);
                actualIcon.isBlockDarken = true;
                if (isFlip)
                {
                    EntityTransform iconTransform = actualIcon.TransformDataComponent;
                    iconTransform.SetScaleX(-1);
                    iconTransform.ApplyChanges();
                }
                iconContainer.addChild(actualIcon);
            } else if (children.GetItem(0).getName()!= iconName) //Проверка не на размер, а на саму иконку.
            {
                // Only the first child is compared and destroyed; any later children stay.
                children.GetItem(0).destroy();
                MeshAnimator actualIcon = MeshAnimatorClass.build(iconName);
                actualIcon.isBlockDarken = true;
                if (isFlip)
                {
                    EntityTransform iconTransform = actualIcon.TransformDataComponent;
                    iconTransform.SetScaleX(-1);
                    iconTransform.ApplyChanges();
                }
                iconContainer.addChild(actualIcon);
            }
            iconContainer.Parent.setActive(true);
        }
    }
}
