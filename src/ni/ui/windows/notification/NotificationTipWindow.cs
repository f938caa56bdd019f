/*
 * Shows a notification's description as a sequence of text pages in a tutorial-style window,
 * optionally highlighting bound entities and moving the camera to the first one. initialize sets
 * the title, the first page and the listeners. A left click, or a job scheduled with a delay of
 * 10000, moves to the next page, and passing the last page hides the window. Hiding removes
 * highlights and pins, cancels the auto-advance job and then calls the completion callback given
 * to initialize.
 */
#region

using System;
using App;
using App.Processing;
using Collections;
using Components;
using Core;
using Events;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.tutorial;
using ni.tween;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

#endregion

namespace ni.ui.windows.notification {
    public class NotificationTipWindow : MeshAnimator, INotificationMessageWindow {
        private static readonly Str attentionStr = Str.create("%attention%");
        private static readonly Str tipsStr = Str.create("%tips%");

        private TextObjectTMP myDescriptionText;
        private CheckboxControl myHideTipsCheckBox;
        private ActionHandler myCompleteDelegate;
        private BaseObject myHideCheckboxContainer;

        private NotificationData myNotificationData;
        /// <summary>
        /// True while the camera move runs; page changes are ignored during that time.
        /// </summary>
        private bool blockClick = false;

        private BaseTutorialWindow myTutorialWindow;

        private IIndexedMap<Str, Entity> myHighlightedEntities; //сущности для отображения стрелок подсказки

        private int myCurrentTextIndex;

        /// <summary>
        /// Id of the pending auto-advance job; 0 means none is pending.
        /// </summary>
        private int mySelfClickJobId = 0;
        
        /// <summary>
        /// Looks up the child parts once; the icon is hidden and the click-to-close text is set
        /// here.
        /// </summary>
        public override void onObjectCreated() {
            base.onObjectCreated();
            findChildByHierarchyPath("icon").setActive(false);
            myTutorialWindow = findChildByNameAndTypeDeep<BaseTutorialWindow>("tutorialWindow");
            myTutorialWindow.Arrow.setActive(true);
            myTutorialWindow.findChildByNameAndTypeDeep<TextObjectTMP>("clickToContinueText").setText("%clickToClose%");
            myHideCheckboxContainer = myTutorialWindow.HideCheckboxContainer;
            myHideTipsCheckBox = myTutorialWindow.HideTipsCheckBox;
            myDescriptionText = myTutorialWindow.TutorialText;
        }

        public void initialize(NotificationData notificationData, ActionHandler completeDelegate) {
            myNotificationData = notificationData;
            // Only CreateTip shows the hide-tips checkbox container and the tips title; every
            // other type gets the attention title.
            if (myNotificationData.myActionType == NotificationActionType.CreateTip) {
                myTutorialWindow.TitleText.setText(tipsStr.String);
                if (myHideCheckboxContainer != null) {
                    myHideCheckboxContainer.setActive(true);
                }
            } else {
                myTutorialWindow.TitleText.setText(attentionStr.String);
                if (myHideCheckboxContainer != null) {
                    myHideCheckboxContainer.setActive(false);
                }
            }

            myCompleteDelegate = completeDelegate;
            myCurrentTextIndex = 0;
            // The first page shows immediately; a null or empty entry leaves the previous text in
            // place, because setDescriptionText ignores it.
            setDescriptionText(myNotificationData.myDescription[myCurrentTextIndex].String);
            GameContext.eventRouter.fireEvent(new NotificationSwitchSoundEvent());
            addSelfClickJob();

            setBubbleListener(EventDispatcher._leftClickEvent, (click) => {
                tryNextText();
            });

            // Null means no entities were bound, so nothing is highlighted; an empty map means
            // every bound entity was pruned, and the window hides at once.
            myHighlightedEntities = NotificationManager.getAvailableEntities(myNotificationData);
            if (myHighlightedEntities != null) {
                if (myHighlightedEntities.GetCount() == 0) {
                    hideWindow();
                    return;
                }

                for (int i = myHighlightedEntities.GetCount() - 1; i >= 0; i--) {
                    MeshAnimatorComponent animatorComponent = myHighlightedEntities.GetItem(i).Get<MeshAnimatorComponent>(MeshAnimatorComponent.index);
                    if (animatorComponent != null) {
                        MeshAnimator meshAnimator = animatorComponent.GetMeshAnimator();
                        ValueCallback<IEvent> hideWindowDelegate = null;
                        // Clicking a highlighted entity hides the window only if it still shows
                        // the same data, since myNotificationData is cleared on hide or replaced
                        // by a later initialize; the listener removes itself after its first call
                        // either way.
                        hideWindowDelegate = (evt) => {
                            if (notificationData == myNotificationData) {
                                hideWindow();
                            }
                            meshAnimator.removeBubbleListener(EventDispatcher._leftClickEvent, hideWindowDelegate);
                        };
                        meshAnimator.addBubbleListener(EventDispatcher._leftClickEvent, hideWindowDelegate);
                    }
                }

                // Moves toward the first entity's position; page clicks are blocked until the
                // move's completion callback runs.
                if (myNotificationData.isMoveCamera) {
                    blockClick = true;
                    TweenEffects.moveLevelWithCinemaEffect(myHighlightedEntities.GetItem(0).Get<EntityTransform>(EntityTransform.index).GetPosition2D(), () => {
                        blockClick = false;
                    }, true, false);
                }

                HighlightEntitiesForTipsEvent.fire(myHighlightedEntities, myNotificationData.addArrowsToObject);
            }
        }

        /// <summary>
        /// Clicks while the hide-tips checkbox is hovered do not advance, so toggling the checkbox
        /// keeps the page. Example with two pages: the index goes from 0 to 1, page two shows and
        /// the timer restarts; the next call makes it 2, equal to the length, and the window hides.
        /// </summary>
        private void tryNextText() {
            if (myHideTipsCheckBox != null && myHideTipsCheckBox.isHovered()) {
                return;
            }

            if (blockClick) {
                return;
            }

            myCurrentTextIndex++;
            if (myCurrentTextIndex < myNotificationData.myDescription.Length) {
                GameContext.eventRouter.fireEvent(new NotificationSwitchSoundEvent());
                addSelfClickJob();
                setDescriptionText(myNotificationData.myDescription[myCurrentTextIndex].String);
            } else {
                cancelSelfClickJob();

                hideWindow();
            }
        }

        /// <summary>
        /// Cancelling first keeps only one pending job, so each page gets the full delay from the
        /// moment it appears.
        /// </summary>
        private void addSelfClickJob() {
            cancelSelfClickJob();

            mySelfClickJobId = GameContext.gameplayProcessor.Schedule(10000, () => {
                    tryNextText();
                }, "NotificationClick", false);
        }

        private void cancelSelfClickJob() {
            if (mySelfClickJobId > 0) {
                GameContext.gameplayProcessor.Cancel(mySelfClickJobId);
                mySelfClickJobId = 0;
            }
        }

        private void setDescriptionText(string text) {
            if (!string.IsNullOrEmpty(text)) {
                myDescriptionText.setText(text);
                layout();
            }
        }

        protected override void onShowWindow() {
            layoutPreservingPosition();
            setActive(true);
            myTutorialWindow.setActive(true);
        }

        /// <summary>
        /// Clears highlights and, when arrows were added, sends a pin removal for each entity that
        /// is still alive before dropping the map. The completion callback runs last, after this
        /// window has left the window manager and been deactivated.
        /// </summary>
        protected override void onHideWindow() {
            if (myHighlightedEntities != null) {
                UnHighlightEntitiesForTipsEvent.fire(myHighlightedEntities);

                if (myNotificationData.addArrowsToObject) {
                    for (int i = myHighlightedEntities.GetCount() - 1; i >= 0; i--) {
                        if (myHighlightedEntities.GetItem(i) != null && myHighlightedEntities.GetItem(i).isAlive()) {
                            RemovePinEvent.fire(myHighlightedEntities.GetItem(i));
                        }
                    }
                }
                myHighlightedEntities = null;
            }

            cancelSelfClickJob();
            myNotificationData = null;
            GameContext.windowManager.removeWindow(this);
            setActive(false);
            myCompleteDelegate();
        }
    }
}
