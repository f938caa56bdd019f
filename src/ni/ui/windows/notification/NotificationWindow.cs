/*
 * One reusable notification slot with an icon, an indicator, and accept and cancel buttons, filled
 * by initialize from NotificationData each time NotificationManager takes it from the pool. Tips
 * and unblocked tips open their content when the icon is clicked; other types show accept and
 * cancel buttons once activated. Activation hides the buttons of waiting windows through
 * NotificationManager. Closing always goes through NotificationManager.closeNotificationWindow so
 * the pool and the visible counts stay in step.
 */
#region

using App;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.tween;
using ni.ui.controls;
using ni.utils;
using UnityEngine;

#endregion

namespace ni.ui.windows.notification {
    public class NotificationWindow : MeshAnimator {
        private NotificationActionType myActionType = NotificationActionType.CreateMessage;
        public NotificationActionType ActionType => myActionType;
        public NotificationData NotificationData => myNotificationData;

        private ButtonControl myAcceptButton;
        private ButtonControl myCancelButton;
        private BaseObject myIconBackContainer;
        private BaseObject myIconContainer;
        private BaseObject myIndicator;
        private BaseObject myIconBorder;

        private NotificationData myNotificationData;
        
        public override void onObjectCreated() {
            base.onObjectCreated();
            myAcceptButton = findChildByNameAndTypeDeep<ButtonControl>("acceptButton");
            myCancelButton = findChildByNameAndTypeDeep<ButtonControl>("cancelButton");
            myIndicator = findChildByNameAndTypeDeep<BaseObject>("indicator");
            myIconBackContainer = findChildByNameAndTypeDeep<BaseObject>("iconBack");
            myIconContainer = myIconBackContainer.findChildByNameAndTypeDeep<BaseObject>("iconContainer");
            myIconBorder = myIconBackContainer.findChildByNameAndTypeDeep<BaseObject>("border");
            myIconBorder.setActive(false);
        }

        /// <summary>
        /// Tip types never show accept or cancel; other types follow showButtons.
        /// </summary>
        public void enableAllButtons(bool showButtons) {
            if (myActionType == NotificationActionType.CreateTip 
                || myActionType == NotificationActionType.CreateUnblockedTip) {
                myAcceptButton.setActive(false);
                myCancelButton.setActive(false);
            } else {
                myAcceptButton.setActive(showButtons);
                myCancelButton.setActive(showButtons);
            }
        }

        /// <summary>
        /// Clears what the last use left behind, including destroying the previous icon animators,
        /// so a pooled window starts blank.
        /// </summary>
        private void resetWindow() {
            myIconBorder.setActive(false);
            myIndicator.setActive(false);
            myAcceptButton.setActive(false);
            myCancelButton.setActive(false);
            myIconContainer.forEachChildren<BaseObject>(child => {
                child.destroy();
                return true;
            });
        }

        /// <summary>
        /// On completion the tip is marked seen under the current level's window name, which
        /// isNotificationEnabled checks, and the window is closed.
        /// </summary>
        private void openTipMessage() {
            myIconBorder.setActive(true);
            myNotificationData.doAction(this, 
                () => {
                    myIconBorder.setActive(false);
                    GameContext.userProfile.MarkTipSeen(LevelObject.getLevelObject().getWindowName(), myNotificationData.myKey);
                    NotificationManager.closeNotificationWindow(this, false);
                });
        }

        /// <summary>
        /// Every action type gets the icon click listener, which is removed before it is added so a
        /// reused window never carries two copies.
        /// </summary>
        public void initialize(NotificationData notificationData) {
            resetWindow();

            myNotificationData = notificationData;

            MeshAnimator animator = MeshAnimatorClass.build(notificationData.myIconName);
            myIconContainer.addChild(animator);
            myActionType = notificationData.myActionType;
            myIndicator.setActive(true);
            
            //добавление слушателей на кнопки
            switch (myActionType) {
                //Все подсказки и разблокируемы изображения откываются к клику по иконке
                case NotificationActionType.CreateTip:
                    break;

                // Unblocked tips get a pulsing brightness tween, registered on the icon's entity
                // under the highlight key.
                case NotificationActionType.CreateUnblockedTip:
                    ITween tween = TweenEffects.pulseBrightnessForSelectedMAEffect(animator, false, 1f);
                    EntityUtils.addTweenToTweenComponent(animator.getEntity(), SystemStrings.str_highlightByManager, tween, false);
                    TweenEngine.addTween(tween);
                    break;
                
                default: 
                    myAcceptButton.setListener((click) => {
                        notificationData.doAction(this, 
                            () => {
                                NotificationManager.closeNotificationWindow(this, false);
                            });
                    });
                    
                    // Cancel closes the window and enqueues the same data again after a delay of
                    // 20000; no bind map is passed, so the one stored earlier stays in use.
                    myCancelButton.setListener((click) => {
                        NotificationManager.closeNotificationWindow(this, true);
                        GameContext.gameplayProcessor.Schedule(20000, () => {
                            NotificationManager.tryInitializeNotificationWindow(notificationData);
                        }, "showAgain", false);
                    });
                    
                    break;
            }

            myIconBackContainer.removeBubbleListener(EventDispatcher._leftClickEvent, onIconClick);
            myIconBackContainer.addBubbleListener(EventDispatcher._leftClickEvent, onIconClick);
        }

        /// <summary>
        /// Hides whichever window is open, deferring its return to the pool, and then opens this
        /// one.
        /// </summary>
        private void onIconClick(IEvent evt) {
            NotificationManager.hideCurrentWindow();
            activateWindow();
        }
        
        /// <summary>
        /// Turning buttons off here also makes NotificationManager park new windows as waiting
        /// until a close finds the waiting list empty. Removing the icon listener means a second
        /// icon click does nothing.
        /// </summary>
        public void activateWindow(IEvent param = null) {
            NotificationManager.showNotificationWindowsButtons(false);
            myIndicator.setActive(false);
            switch (myActionType) {
                case NotificationActionType.CreateTip:
                case NotificationActionType.CreateUnblockedTip: {
                    openTipMessage();
                    break;
                }
                
                default: {
                    enableAllButtons(true);
                    break;
                }
            }

            // Removes the icon click handler registered in initialize.
            myIconBackContainer.removeBubbleListener(EventDispatcher._leftClickEvent, onIconClick);
        }
    }
}
