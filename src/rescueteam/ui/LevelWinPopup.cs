/*
 * Fills and shows the level-complete popup with task count, times, star rating and rewards in
 * three special resources, plus buttons to replay or return to the base level. LevelWinPopupClass
 * builds one shared instance on demand, parks it, centres it and leaves it inactive. initialize
 * fills the popup for the current level: it computes stars from task results, stores them in the
 * user profile and then pays out rewards. Rewards are credited only above the best total stored
 * for that level in the profile, so replaying pays only the improvement. Showing registers a
 * system-modal window with a hide screen, and hiding undoes both and cancels stored jobs and
 * tweens.
 */
using System;

using UnityEngine;
using App;
using App.Processing;
using Events;
using ni.animation;
using ni.animation.mesh;
using ni.game.based.text;
using ni.game.based;
using ni.game.logic;
using ni.ui.controls;
using ni.serialization;
using ni.tween;
using ni.ui;

using ni.ui.levelui;
using ni.ui.window;
using ni.ui.window.tasks;
using System.Collections.Generic;
using ni.core;
using ni.utils.calc;
using ni.utils.str;
using rescueteam.utils;

namespace rescueteam.ui
{
    public abstract class LevelWinPopupClass
    {
        /// <summary>
        /// Cached instance, created by the first getInstance call; this class does not clear it.
        /// </summary>
        private static LevelWinPopup windowInstance;

        public static LevelWinPopup getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = build();

                WindowManager.park(windowInstance);
                ni.ui.levelui.LevelUIBase.placeWindowAtCenter(windowInstance, 0, 0);

                // Left inactive until shown.
                windowInstance.setActive(false);
            }
            return windowInstance;
        }

        private static LevelWinPopup build()
        {
            return AnimatorRegistry.createFromJson<LevelWinPopup>(Str.create("level.win.popup"));
        }
    }

    public class LevelWinPopup : MeshAnimator
    {
        private TextObjectTMP myYourTimeValue;

        private TextObjectTMP myBestTimeValue;

        private ni.game.based.BaseObject taskContainer;

        private ni.game.based.BaseObject myCoinsContainer;
        private ni.game.based.BaseObject myResearchContainer;

        private ni.game.based.BaseObject myHonorContainer;

        private ButtonControl myFinishButton;
        private ButtonControl myRestartButton;

        /**
         * Запоминаем, чтобы потом успешно убивать (врядли первое где уместно, но все равно)
         */
        private readonly List<ni.tween.ITween> myTweens = new List<ITween>();

        /**
         * Запоминаем, чтобы потом убить если че (лучше отдельным методом все вычищать, чем в ондестрой или типо того)
         */
        private readonly List<int> myJobs = new List<int>();

        private const int maxStarsCount = 5;
        private MeshAnimator myStars;

        private readonly Vector3[] myStarLocalPositions = new Vector3[3];

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            name = "winScreen";
            BuyItemUtil.setWindowName(this, "%winScreen%");

            var content = findChildByNameAndTypeDeep<BaseObject>("content");
            var times = content.findChildByNameAndTypeDeep<BaseObject>("times");
            myYourTimeValue = times.findChildByNameAndTypeDeep<TextObjectTMP>("text1");
            myBestTimeValue = times.findChildByNameAndTypeDeep<TextObjectTMP>("text2");

            myStars = content.findChildByNameAndTypeDeep<MeshAnimator>("stars");

            myCoinsContainer = findChildByNameAndTypeDeep<BaseObject>("res1");
            myResearchContainer = findChildByNameAndTypeDeep<BaseObject>("res2");
            myHonorContainer = findChildByNameAndTypeDeep<BaseObject>("res3");

            taskContainer = findChildByNameAndTypeDeep<BaseObject>("tasksCount");

            BuyItemUtil.setProduceContentIco(myCoinsContainer, BuyItemUtil.getSpecialResourceIconName(SpecialResource.GLOBAL_COINS));
            BuyItemUtil.setProduceContentIco(myResearchContainer, BuyItemUtil.getSpecialResourceIconName(SpecialResource.RESEARCH_POINTS));
            BuyItemUtil.setProduceContentIco(myHonorContainer, BuyItemUtil.getSpecialResourceIconName(SpecialResource.HONOR_POINTS));

            // Replay asks for confirmation before restarting, while finish hides the popup and
            // opens the base level at once.
            myRestartButton = (ButtonControl)findChildByHierarchyPath("replayItem/button");
            myRestartButton.setText("text", "%replayButton%");
            myRestartButton.addListener((btn) => openRestartConfirmationWindow(this));

            myFinishButton = (ButtonControl)findChildByHierarchyPath("endItem/button");
            myFinishButton.setText("text", "%finishButton%");
            myFinishButton.setListener((click) => { hideWindow(); RescueTeamBootManager.openBaseLevel(); });
			
			layout();
        }

        /// <summary>
        /// The popup is passed in explicitly because the accept delegate needs it to hide the
        /// window.
        /// </summary>
        private static void openRestartConfirmationWindow(LevelWinPopup levelWinPopup)
        {
            var confirmationWindow = GameContext.GetBootManager().createConfirmationWindow();
            confirmationWindow.setDescription("%try_again%");
            confirmationWindow.setAcceptButtonText("%YES_BTN%");
            confirmationWindow.setCancelButtonText("%NO_BTN%");
            // On accept, the current level is marked as not ready to start before the replay is
            // requested.
            confirmationWindow.setActionDelegate(() =>
            {
                var levelObject = LevelObject.getLevelObject();
                if (levelObject != null)
                {
                    levelObject.setReadyToStart(false);
                }
                levelWinPopup.hideWindow();
                GameContext.GetBootManager().replayLevel();
            });
        }

        private void setSpecialRes(SpecialResource specialResource, int currentCount,
            int maxCount)
        {
            BaseObject containerContent;
            // NONE and any value not listed leave the popup unchanged.
            switch (specialResource)
            {
                case SpecialResource.NONE:
                    return;
                case SpecialResource.GLOBAL_COINS:
                    containerContent = myCoinsContainer;
                    break;
                case SpecialResource.RESEARCH_POINTS:
                    containerContent = myResearchContainer;
                    break;
                case SpecialResource.HONOR_POINTS:
                    containerContent = myHonorContainer;
                    break;
                default:
                    return;
            }

            // Shown as current/max, such as 12/20.
            containerContent.setText("text", StringUtils.createString(currentCount.ToString(), "/", maxCount.ToString()));
        }

        /// <summary>
        /// Returns the best amount of this resource collected on the level, and through maxResCount
        /// the sum of the tasks' maximum global points. With no task list for the level both
        /// results are 0. Otherwise the live logic variable named after the resource is compared
        /// with the stored best under a key built from the resource name and level number. With a
        /// stored 7 and a current 10, the method stores 10 and returns 10; with a current 5 it
        /// returns 7 and stores nothing.
        /// </summary>
        private int addSpecialResourceCollectedOnLvl(DataModel datamodel, int levelNum, SpecialResource specialResource, out int maxResCount)
        {
            int resToAdd = 0;
            maxResCount = 0;

            List<Task> levelTasks;
            if (null != (levelTasks = datamodel.getLevelTasks(levelNum)))
            {
                for (int i = levelTasks.Count - 1; i >= 0; --i)
                {
                    maxResCount += levelTasks[i].getMaximalGlobalPointCount(specialResource);
                }

                CalcVar currentSpecialResource = GameContext.logicManager.getVariable(Str.create(specialResource.ToString()));

                int currentResourceCount = (int)currentSpecialResource.getValue();

                var accountData = GameContext.userProfile;
                string resCountStr = StringUtils.createString("maxCollected_", currentSpecialResource.getName().String, "_on", levelNum.ToString());
                int maxCollectedOnLvl = accountData.GetInt(resCountStr);

                int delta = currentResourceCount - maxCollectedOnLvl;
                if (delta > 0)
                {
                    resToAdd = currentResourceCount;

                    accountData.SetInt(resCountStr, currentResourceCount);
                }
                else resToAdd = maxCollectedOnLvl;
            }

            return resToAdd;
        }

        /// <summary>
        /// Credits only the improvement over the stored best total for this resource and level. For
        /// coins and honor the base reward gains 10% per star above one, and the shown maximum
        /// assumes five stars: a base of 100 with 3 stars gives 100 + round(20) = 120, with a
        /// maximum of 140. Research points keep the plain base reward. The total adds the collected
        /// amount: 120 + 15 = 135, and with a stored 110 the profile gains 25, an update event
        /// fires and 135 becomes the new stored total.
        /// </summary>
        private void addTotalResCount(int levelNum, int starsCount, SpecialResource specialResource, int levelReward, int currentTasksReward,
            int maxTasksReward)
        {
            var accountData = GameContext.userProfile;
            string specialResourceName = specialResource.ToString();
            string currentResourceCountStr = StringUtils.createString("max_", specialResourceName, "_on", levelNum.ToString());
            int maxResOnLvl = accountData.GetInt(currentResourceCountStr);

            int maxLevelPotentialReward = levelReward;
            switch (specialResource)
            {
                case SpecialResource.GLOBAL_COINS:
                    maxLevelPotentialReward = levelReward + Mathf.RoundToInt(levelReward * 4 * 0.1f);
                    levelReward += Mathf.RoundToInt(levelReward * (starsCount - 1) * 0.1f);
                    break;
                case SpecialResource.HONOR_POINTS:
                    // For honor, the shown maximum also assumes 5 stars, as for coins.
                    maxLevelPotentialReward = levelReward + Mathf.RoundToInt(levelReward * 4 * 0.1f);
                    levelReward += Mathf.RoundToInt(levelReward * (starsCount - 1) * 0.1f);
                    break;
            }

            int totalReward = levelReward + currentTasksReward; // тут мы собираем ресурсы разного типа скопом, но считаем их как бы отдельно
            int delta = totalReward - maxResOnLvl;
            if (delta > 0)
            {
                accountData.IncrementInt(specialResourceName, delta);
                GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(specialResource));
                accountData.SetInt(currentResourceCountStr, totalReward);

                // The popup shows the new total, or the stored best when there is no improvement,
                // against the level's maximum plus the tasks' maximum.
                setSpecialRes(specialResource, totalReward, maxLevelPotentialReward + maxTasksReward);
            }
            else
            {
                setSpecialRes(specialResource, maxResOnLvl, maxLevelPotentialReward + maxTasksReward);
            }
        }

        /// <summary>
        /// Gathers the collected amount and task maximum for each resource, reads the base profit
        /// from the level data, pays out each resource and saves the profile once at the end.
        /// </summary>
        private void addReward(DataModel datamodel, int levelNum, int starsCount)
        {
            var accountData = GameContext.userProfile;

            int maxCoinsOnLvl, maxHonorOnLvl, maxResearchOnLvl;
            int cColl = addSpecialResourceCollectedOnLvl(datamodel, levelNum, SpecialResource.GLOBAL_COINS, out maxCoinsOnLvl);
            int hColl = addSpecialResourceCollectedOnLvl(datamodel, levelNum, SpecialResource.HONOR_POINTS, out maxHonorOnLvl);
            int rColl = addSpecialResourceCollectedOnLvl(datamodel, levelNum, SpecialResource.RESEARCH_POINTS, out maxResearchOnLvl);

            var levelData = datamodel.getLevelData(levelNum);
            int levelBaseCoins = 0, levelBaseHonor = 0, levelBaseResearch = 0;
            // Missing level data or missing profit leaves every base reward at 0, so only the
            // collected amounts count.
            if (levelData != null)
            {
                var profit = levelData.Profit;
                if (profit != null)
                {
                    levelBaseCoins = profit.get(SpecialResource.GLOBAL_COINS);
                    levelBaseHonor = profit.get(SpecialResource.HONOR_POINTS);
                    levelBaseResearch = profit.get(SpecialResource.RESEARCH_POINTS);
                }
            }

            addTotalResCount(levelNum, starsCount, SpecialResource.GLOBAL_COINS, levelBaseCoins, cColl, maxCoinsOnLvl);
            addTotalResCount(levelNum, starsCount, SpecialResource.RESEARCH_POINTS, levelBaseResearch, rColl, maxResearchOnLvl);
            addTotalResCount(levelNum, starsCount, SpecialResource.HONOR_POINTS, levelBaseHonor, hColl, maxHonorOnLvl);

            accountData.SaveProfile(false);
        }


        /// <summary>
        /// Stars default to 1 when the level has no task list or the popup has no task counter.
        /// Otherwise the counter shows completed/total, such as 3/5, and the stars come from
        /// calculateAndSetStars.
        /// </summary>
        private void setTasksStatus(DataModel datamodel, int levelNum, out int starsCount)
        {
            starsCount = 1;

            List<Task> tasks;
            if (null != (tasks = datamodel.getLevelTasks(levelNum)) && null != taskContainer)
            {
                int tasksCount = tasks.Count;
                int completeTasksCount = 0;

                for (var i = 0; i < tasksCount; i++)
                {
                    if (tasks[i].isComplete())
                    {
                        ++completeTasksCount;
                    }
                }

                taskContainer.setText("text", StringUtils.createString(completeTasksCount.ToString(), "/", tasksCount.ToString()));

                starsCount = calculateAndSetStars(tasks, levelNum);
            }
        }

        /// <summary>
        /// Maps the fraction of task stars earned to 1..5: 0.95 gives 5, 0.65 gives 4, 0.5 gives 3,
        /// 0.2 gives 2 and anything below 0.1 gives 1.
        /// </summary>
        static int getStarsCountByPercent(float percent)
        {
            if (percent >= 0.9f)
                return 5;
            if (percent >= 0.6f)
                return 4;
            if (percent >= 0.4f)
                return 3;
            if (percent >= 0.1f)
                return 2;
            return 1;
        }

        /// <summary>
        /// Adds up earned and maximum stars over all tasks; 7 earned out of 10 gives 0.7, which is
        /// 4 stars.
        /// </summary>
        private int calculateAndSetStars(IReadOnlyList<Task> levelTasks, int levelNum)
        {
            int max = 0;
            int sum = 0;
            for (var i = levelTasks.Count - 1; i >= 0; --i)
            {
                max += levelTasks[i].MaxStarsCount;
                sum += levelTasks[i].getStarsCount();
            }
            var percent = (float)sum / max;
            var starsCount = getStarsCountByPercent(percent);

            // The count returned by the profile replaces the computed one, both for the star
            // display and for the reward bonus.
            starsCount = GameContext.userProfile.UpdateStarsOnLevel(levelNum, starsCount);
            
            myStars.setSequence(starsCount, SequenceSwitchType.Normal);
			
			// The raw fraction, not the star count, is stored as the level's completion value.
			GameContext.userProfile.UpdateCompletionOnLevel(levelNum, percent);
            
            return starsCount;
        }

        public void initialize()
        {
            // Jobs and tweens left from an earlier run are cancelled before the popup is filled
            // again.
            cancelJobsAndTweens();
            var levelObject = LevelObject.getLevelObject();
            // Without a level object nothing is filled and no reward is paid.
            if (levelObject == null)
            {
                return;
            }

            // Both times are read from logic variables in milliseconds and shown as minutes and
            // seconds.
            myYourTimeValue.setTextAsIs(StringUtils.millisecondsToMMSSTimeString((int)GameContext.logicManager.getVariable(SystemStrings.str_lastLevelTime).getValue()));
            myBestTimeValue.setTextAsIs(StringUtils.millisecondsToMMSSTimeString((int)GameContext.logicManager.getVariable(SystemStrings.str_lastLevelBestTime).getValue()));

            int levelNum = levelObject.getLevelNum();

            var dataModel = GameContext.GetBootManager().getGameDataModel();
            int starsCount;
            // Stars must be known before rewards because the coin and honor bonus depends on them.
            setTasksStatus(dataModel, levelNum, out starsCount);

            addReward(dataModel, levelNum, starsCount);

            layout();
        }

        protected override void onShowWindow()
        {
            GameContext.windowManager.addWindow(this, WindowType.SystemModal);
            setActive(true);
            // The hide screen is created after the window is registered and activated;
            // onHideWindow removes both.
            GameContext.windowManager.createHideScreen(this);
        }

        protected override void onHideWindow()
        {
            cancelJobsAndTweens();

            GameContext.windowManager.removeWindow(this);
            setActive(false);
            WindowManager.disableHideScreen(this);
        }

        /// <summary>
        /// Cancels every stored job id, then finalises and destroys each non-null tween, and
        /// empties both lists so that a second call does nothing.
        /// </summary>
        private void cancelJobsAndTweens()
        {
            for (var i = 0; i < myJobs.Count; i++)
            {
                GameContext.jobProcessor.Cancel(myJobs[i]);
            }

            myJobs.Clear();

            for (var i = 0; i < myTweens.Count; i++)
            {
                if (myTweens[i] != null)
                {
                    myTweens[i].finalise(false);
                    myTweens[i].destroy(false);
                }
            }

            myTweens.Clear();
        }
    }


}
