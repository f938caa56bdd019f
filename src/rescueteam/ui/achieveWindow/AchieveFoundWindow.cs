/*
 * Shows a sliding popup for each completed achievement, drawn from AchieveManager's show queue. It
 * uses one lazily built window. On creation the window hooks action events. Gameplay start and
 * "showAchieveWindow" schedule a queue job on the gameplay processor. When that job runs, it pops
 * one achievement, but only if no popup is up, the game isn't paused and no tutorial is active.
 * showAchieve fills the window, slides it down and schedules a hide job. cancelShow slides it back
 * up and hides it. The static fields isWindowShown, myShowQueueJob and myHideJob carry this state
 * between calls.
 */
using UnityEngine;
using ni.ui.windows.notification;

using ni.ui.controls;
using ni.tween;
using ni.ui;
using ni.events;
using ni.game.based.text;
using ni.game.based;
using ni.serialization;
using ni.game.gameresources.events;
using ni.ui.levelui;
using ni.animation;
using ni.animation.mesh;
using ni.utils.str;
using ni.game.tutorial;
using ni.game.achievements;
using ni.utils;

using App;
using Collections;

namespace rescueteam.ui.achieveWindow
{
        public abstract class AchieveFoundWindowClass {

        /// <summary>
        /// Builds the window on the first call. It parks it at the origin, moves it to the top of
        /// the level UI and leaves it inactive until showWindow. Every later call returns the same
        /// cached instance.
        /// </summary>
        public static AchieveFoundWindow getInstance(){
            if(windowInstance == null){
                windowInstance = build();
                WindowManager.park(windowInstance, Vector3.zero);
                LevelUIBase.placeWindowAtTop(windowInstance);
                windowInstance.setActive(false);
            }
            return windowInstance;
        }

        private static AchieveFoundWindow build() {
            return AnimatorRegistry.createFromJson<AchieveFoundWindow>(Str.create("achieve.infopopup"));
        }

        /// <summary>
        /// Null until the first getInstance call, then holds the one window that every caller
        /// shares.
        /// </summary>
        private static AchieveFoundWindow windowInstance = null;
    }

    public class AchieveFoundWindow : MeshAnimator {

        private NIContainer myIconContainer;
        private TextObjectTMP myAchieveName;
        private TextObjectTMP myAchieveDesc;

        private IconTextControl myStatusIconText;

        /// <summary>
        /// Both tweens are built on first use and reused afterwards. Their start and end Y values
        /// are captured from the position at that first build.
        /// </summary>
        private ITween myHideTween = null;
        private ITween myShowTween = null;
        private IListenerHolder myActionEventListenerHolder;

        /// <summary>
        /// Extra distance, beyond the window height, that the show and hide tweens move the window.
        /// </summary>
        private const float deltaYMove = 1.6f;

        public override void onObjectCreated() {
            base.onObjectCreated();

            // The title is fixed to the completed-achievement key. Only the name, description,
            // status and icon change per achievement.
            TextObjectTMP title = (TextObjectTMP) findChildByHierarchyPath("titleBack/title");
            title.setText("%achieveCompleted%");
            
            var content = findChildByNameAndTypeDeep<BaseObject>("content");
            // The lock icon is always hidden in this popup.
            var lockIcon = content.findChildByNameAndTypeDeep<MeshAnimator>("lockIcon");
            lockIcon.setActive(false);

            myIconContainer = content.findChildByNameAndTypeDeep<NIContainer>("iconContainer");
            myAchieveName = content.findChildByHierarchyPath("description/title") as TextObjectTMP;
            myAchieveDesc = content.findChildByHierarchyPath("description/desc") as TextObjectTMP;

            myStatusIconText = findChildByNameAndTypeDeep<IconTextControl>("status");
            
            // The holder is kept so the destroy handler can unlisten. Otherwise the lambda would
            // keep firing on a destroyed window.
            myActionEventListenerHolder = GameContext.eventRouter.registerListener<ActionEvent>((evt) =>
            {
                var action = evt.ACTION;
                if (action == "gameplay:started")
                {
                    // Destroying first resets myShowQueueJob to 0. Without this, createShowJob's
                    // nonzero guard would skip scheduling a fresh job.
                    destroyShowJob();
                    createShowJob();
                }
                else if (action == "showAchieveWindow")
                {
                    // Only schedules when no queue job is pending, so repeated actions don't stack
                    // jobs.
                    createShowJob();
                }
                else if (action == "levelCompleted")
                {
                    // cancelShow is deferred through the job processor with a zero delay instead
                    // of being called inline from the event handler.
                    GameContext.jobProcessor.Schedule(0L, new JobCallback(() =>
                    {
                        cancelShow();
                    }), "CancelShowAchieveFoundWindowJob", false);
                }
            });

            // Tears down both tweens, the event listener and the queue job, so nothing calls back
            // into the destroyed window.
            addDestroyHandler(() => {
                if(myHideTween != null)
                {
                    myHideTween.destroy();
                }
                
                if(myShowTween != null)
                {
                    myShowTween.destroy();
                }

                myActionEventListenerHolder.unlisten();

                destroyShowJob();
            });
        }

        /// <summary>
        /// Job id of the queue job, 0 when none is scheduled. It is static, so it is shared with
        /// the single instance from getInstance.
        /// </summary>
        private static int myShowQueueJob = 0;
        private void createShowJob()
        {
            if(myShowQueueJob == 0)
            {
                // The delay is 2500 and the final flag is true. The callback returns early,
                // without cancelling, so a later run can retry.
                myShowQueueJob = GameContext.gameplayProcessor.Schedule(2500L, new JobCallback(() =>
                {
                    // Do not show while a window is shown, the game is paused or a tutorial is active
                    if (isWindowShown || TimeManager.IsPaused || TutorialManager.isTutorialActive())
                    {
                        return;
                    }

                    if (AchieveManager.isShowQueueEmpty())
                    {
                        // An empty queue cancels the job and clears its id. A later
                        // "showAchieveWindow" or gameplay start can then schedule a new one.
                        destroyShowJob();
                        return;
                    }

                    var achieve = AchieveManager.getAchieveToShow();

                    showAchieve(achieve);

                }), "ShowAchievesQueueJob", true);
            }
        }

        /// <summary>
        /// Cancels the id and zeroes it. The zero is what lets createShowJob schedule again.
        /// </summary>
        private void destroyShowJob()
        {
            GameContext.gameplayProcessor.Cancel(myShowQueueJob);
            myShowQueueJob = 0;
        }

        #region Show/Hide
        /// <summary>
        /// Lays out the window, registers it as a tooltip, then slides it down by height plus 1.6.
        /// For example, Y 10 with height 3 tweens to 5.4 over 0.5.
        /// </summary>
        protected override void onShowWindow() {
            layout();
            GameContext.windowManager.addWindow(this, WindowType.Tooltip);
            setActive(true);

            float posY = getControlY();
            if(myShowTween == null) {
                myShowTween = new Tween(0.5f, posY, posY - getWindowHeight() - deltaYMove, null, (value) => {
                    setControlY(value);
                }, false);
            }
            // Rewinding lets the cached tween replay from its start on every show.
            myShowTween.rewind();
            TweenEngine.addTween(myShowTween);
        }

        /// <summary>
        /// Stops both tweens as well, so a slide still in progress doesn't keep moving the hidden
        /// window.
        /// </summary>
        protected override void onHideWindow() {
            GameContext.windowManager.removeWindow(this);
            setActive(false);
			
			if(myHideTween != null) {
                TweenEngine.removeTween(myHideTween);
            }

            if(myShowTween != null) {
                TweenEngine.removeTween(myShowTween);
            }
        }
        #endregion


        /// <summary>
        /// Fills in the text keys, progress text and small status icon. All icon children are
        /// destroyed before the new icon is added, so only the current achievement's icon remains.
        /// </summary>
        private void initialize(Achieve achieve) {
            myAchieveName.setText(achieve.getNameKey());
            myAchieveDesc.setText(achieve.getDescriptionKey());
            myStatusIconText.setText(achieve.getProgressText());
            myStatusIconText.setIcon(achieve.getSmallIcon(), -1f);

            myIconContainer.forEachChildren<BaseObject>((child)=>{
                child.destroy();
                return true;
            });
            
            myIconContainer.addChild(MeshAnimatorClass.build(achieve.getIcon(), false));
        }

        /// <summary>
        /// Set true by showAchieve and cleared only when the hide tween completes. The queue job
        /// therefore won't show another achievement while the popup is sliding out.
        /// </summary>
        private static bool isWindowShown = false;
        public void showAchieve(Achieve achieve) {
            initialize(achieve);
            GameContext.audioManager.PlaySoundByName("achiev_recieved");
            showWindow();

            isWindowShown = true;

            // Cancels any pending hide job, so the new achievement gets the full display time
            // instead of inheriting the old timer.
            if (myHideJob > 0)
            {
                GameContext.jobProcessor.Cancel(myHideJob);
            }

            // Hides the window after GameConfig.TimeToHideAchievePopup. The value is cast to long
            // for the scheduler.
            myHideJob = GameContext.jobProcessor.Schedule((long)GameConfig.TimeToHideAchievePopup(), new JobCallback(() =>
            {
                cancelShow();
            }), "CancelShowAchieveTooltipJob", false);
        }

        /// <summary>
        /// Job id of the pending auto-hide, 0 when none is pending.
        /// </summary>
        private static int myHideJob = 0;
        /// <summary>
        /// Does nothing unless the popup is shown. The hide tween moves up by the same height plus
        /// 1.6 that the show tween moved down, so the window returns to its start Y.
        /// </summary>
        private void cancelShow()
        {
            if(isWindowShown)
            {                
                if (myHideTween == null)
                {

                    var posY = getControlY();
                    myHideTween = new Tween(0.5f, posY, posY + getWindowHeight() + deltaYMove, null, (value) =>
                    {
                        setControlY(value);
                    }, false);

                    // Runs at the end of the slide. It clears the pending hide job, hides the
                    // window and only then lowers isWindowShown.
                    myHideTween.setTweenCompletedDelegate(() =>
                    {
                        if (myHideJob > 0)
                        {
                            GameContext.jobProcessor.Cancel(myHideJob);
                            myHideJob = 0;
                        }

                        hideWindow();
                        isWindowShown = false;
                    });
                }

                // Rewound and re-added on every call, so an earlier hide tween restarts from its
                // beginning.
                myHideTween.rewind();
                TweenEngine.addTween(myHideTween);
            }
        }
    }
}
