/*
 * Map button for an auto mission level. Its state is NotRunning, Running or Completed, taken from
 * the profile's timed entry "<level>_MISSION_TIME". While Running, a repeating 1000 job counts the
 * remaining time down. Completed adds a pulsing indicator. Clicking a NotRunning mission opens
 * AutoMissionWindow. Clicking a Completed one pays out the rewards stored under "autoMissions",
 * completes the level and fades the button out. Hovering shows one of three static popups, picked
 * by state and created on first use.
 */
using AutoMissionInfoPopupClass = rescueteam.ui.AutoMissionInfoPopupClass;
using RunningAutoMissionInfoPopupClass = rescueteam.ui.RunningAutoMissionInfoPopupClass;
using CompletedMissionInfoPopupClass = rescueteam.ui.CompletedMissionInfoPopupClass;

using ni.tween;
using ni.animation.mesh;
using ni.ui.controls;
using ni.utils.str;
using ni.ui.levelui;
using ni.utils;
using ni.utils.calc;
using ni.serialization;
using ni.ui;
using ni.events;
using ni.game.based;
using ni.game.logic;

using rescueteam.events;

using App;
using Collections;
using Components;
using Events;

using System;
using System.Collections.Generic;
using UnityEngine;
using TweenRegistry = Components.TweenRegistry;

namespace rescueteam.ui.components {
    /* Useed for custom automission hardcode */
    public class RescueTeamAutoLevelButtonControl : StartLevelButtonControl {
        
        #region Statics & Const
        /// <summary>
        /// Button icon for the auto mission, set by setState in place of the base class's icon.
        /// </summary>
        private static readonly Str myAutoMissionIconName = Str.create("rtgamemapselectorico2");
        /// <summary>
        /// Part name checked in setState to see whether the icon has already been added.
        /// </summary>
        private static readonly Str str_icon = Str.create("icon");
        /// <summary>
        /// Localization keys shown as the level name while running or completed.
        /// </summary>
        private static readonly Str missionIsRunning = Str.create("%missionIsRunning%");
        private static readonly Str missionCompleted = Str.create("%missionCompleted%");

        /// <summary>
        /// Static, so all buttons share these popups. Each is created on first hover in its state.
        /// </summary>
        private static AutoMissionInfoPopup myNotRunningMissionInfoPopup = null;
        private static RunningAutoMissionInfoPopup myRunningMissionInfoPopup = null;
        private static CompletedMissionInfoPopup myCompletedMissionInfoPopup = null;

        /// <summary>
        /// Local offset of the completion indicator on the button.
        /// </summary>
        private static readonly Vector3 indicatorPosition = new Vector3(0.490f, -0.240f, -0.004f);
        private static readonly Str indicatorName = Str.create("moving.questready");

        /// <summary>
        /// Subtracted from the flying-resources start point, which shifts it 0.16 to the right.
        /// </summary>
        private static readonly Vector3 fixPositionVector = new Vector3(-0.16f, 0f, 0f);
        #endregion

        #region private fields
        /// <summary>
        /// Remaining work time, decremented once on each run of the 1000 job. It is -1 when no
        /// timer is active.
        /// </summary>
        private int myWorkTime = -1;        
        private AutoMissionState myProgressState;
        /// <summary>
        /// Job id of the countdown, 0 when none is running.
        /// </summary>
        private int myUpdater = 0;
        /// <summary>
        /// Suffix for the timed profile key. Level 12, for example, reads "12_MISSION_TIME".
        /// </summary>
        private const string missionTimeKey = "_MISSION_TIME";
        #endregion

        #region private methods

        /// <summary>
        /// The three factories get the popup singleton, park it at the origin and hide it at once.
        /// The first showPopup then starts from a hidden popup.
        /// </summary>
        private static AutoMissionInfoPopup createAutoMissionInfoPopup() {
            AutoMissionInfoPopup popup = AutoMissionInfoPopupClass.getInstance();
            WindowManager.park(popup, Vector3.zero);
            popup.hideNow();
            return popup;
        }

        private static RunningAutoMissionInfoPopup createRunningAutoMissionInfoPopup() {
            RunningAutoMissionInfoPopup popup = RunningAutoMissionInfoPopupClass.getInstance();
            WindowManager.park(popup, Vector3.zero);
            popup.hideNow();
            return popup;
        }

        private static CompletedMissionInfoPopup createCompletedMissionInfoPopup() {
            CompletedMissionInfoPopup popup = CompletedMissionInfoPopupClass.getInstance();
            WindowManager.park(popup, Vector3.zero);
            popup.hideNow();
            return popup;
        }

        public override void onObjectCreated() {
            base.onObjectCreated();
            myTitle = SystemStrings.str_autoMissionTitle;
        }

        /// <summary>
        /// Works out the state from the profile. Level 0 means no level, and the state is left as
        /// it is. With no timed entry the mission is NotRunning. CheckExpired(true) decides
        /// Completed versus Running, and Running starts the countdown from TimeRemaining.
        /// </summary>
        public override bool initializeButton(bool registerCollider) {
            bool result = base.initializeButton(registerCollider);
            if (myCurrentLevel == 0) {
                return result;
            }

            ProfileValue mission = GameContext.userProfile.GetTimedData(Str.create(myCurrentLevel + missionTimeKey));
            if (mission == null) {
                myProgressState = AutoMissionState.NotRunning;
                return result;
            }
            
            myProgressState = mission.CheckExpired(true) ? AutoMissionState.Completed : AutoMissionState.Running;
            if(myProgressState == AutoMissionState.Running) {
                runMissionUpdater(Convert.ToInt32(mission.TimeRemaining));
                return result;
            }
            setAsCompleted();
            return result;
        }

        private MeshAnimator myCompleteIndicator;
        private TweenChain myShowCompleteIndicatorTween = null;
        private ITween myHideTween = null;

        /// <summary>
        /// Reuses an indicator child that already exists. Otherwise it builds one, scales it from 0
        /// to 1 and then pulses its brightness. The chain is registered as "tweenChain" on the
        /// indicator's entity, and a hover listener is added to remove it. The hover listener is
        /// only added when the indicator is newly built.
        /// </summary>
        private void addIndicator()
        {
            myCompleteIndicator = getChildByName(indicatorName.String) as MeshAnimator;
            if (myCompleteIndicator == null)
            {
                myCompleteIndicator = MeshAnimatorClass.build(indicatorName, false);

                var entity = myCompleteIndicator.getEntity();

                myCompleteIndicator.setSequence(1, SequenceSwitchType.Force);

                addChild(myCompleteIndicator, indicatorPosition);

                var scaleTween = TweenEffects.scaleEffect(myCompleteIndicator.transform, 0f, 1f, false, 0.5f, null);
                var brightnessTween = TweenEffects.pulseBrightnessForSelectedMAEffect(myCompleteIndicator, false, 0.5f);

                myShowCompleteIndicatorTween = new TweenChain(new ITween[] { scaleTween, brightnessTween });

                EntityUtils.addTweenToTweenComponent(entity, Str.create("tweenChain"), myShowCompleteIndicatorTween);

                TweenEngine.addTween(myShowCompleteIndicatorTween);

                setHoverEnterListener((evt) => {
                    destroyIndicator();
                });
            }            
        }

        /// <summary>
        /// Looks up "outScaleTween" first. If it already exists, nothing happens, so repeated
        /// hovers don't restart the fade. Otherwise it scales from 1 to 0 over 0.5 and destroys the
        /// indicator on completion.
        /// </summary>
        private void destroyIndicator()
        {
            if (myCompleteIndicator != null)
            {
                ITween outTween = EntityUtils.getTweenFromTweenComponent(myCompleteIndicator.getEntity(), Str.create("outScaleTween"));
                if (outTween == null)
                {
                    outTween = TweenEffects.scaleEffect(myCompleteIndicator.transform, 1f, 0f, false, 0.5f, null);
                    EntityUtils.addTweenToTweenComponent(myCompleteIndicator.getEntity(), Str.create("outScaleTween"), outTween);

                    TweenEngine.addTween(outTween);
                    
                    outTween.setTweenCompletedDelegate(() =>
                    {
                        if(myCompleteIndicator != null)
                            myCompleteIndicator.destroy();
                    });
                }
            }
        }

        /// <summary>
        /// Non-positive times are logged and ignored. The text is updated straight away. If a
        /// countdown job already exists, only myWorkTime is replaced and that job keeps ticking.
        /// For example, workTime 3 shows 2 and then 1 on the first two ticks, and the third tick
        /// reaches 0 and calls setAsCompleted, which cancels the job.
        /// </summary>
        public void runMissionUpdater(int workTime) {
            if(workTime <= 0) {
                GameContext.GetLogger(LogLevel.error) ?.Log(workTime + "=workTime.workTime<=0");
                return;
            }
            myWorkTime = workTime;
            myProgressState = AutoMissionState.Running;

            setLevelName(missionIsRunning);
            setStatusText(myWorkTime, true);

            if(myUpdater > 0) {
                return;
            }

            myUpdater = GameContext.jobProcessor.Schedule(1000L, new JobCallback(() => {
                   myWorkTime --;
                                                          
                    if (myWorkTime > 0) {
                        setStatusText(myWorkTime);
                        return;
                    }
                    setAsCompleted();
            }), "missionUpdater", true);
        }

        /// <summary>
        /// Stops the countdown before switching state, so no later tick overwrites the completed
        /// text. Then it adds the indicator.
        /// </summary>
        private void setAsCompleted() {
            stopTimerUpdater();
            setStatusText("");
            myProgressState = AutoMissionState.Completed;
            setLevelName(missionCompleted);
            addIndicator();
        }

        /// <summary>
        /// Resets the id and the work time only when a job exists.
        /// </summary>
        private void stopTimerUpdater() {
            if(myUpdater > 0) {
                GameContext.jobProcessor.Cancel(myUpdater);
                myUpdater = 0;
                myWorkTime = -1;
            }
        }

        /// <summary>
        /// The timed entry is removed first, even if the mission info is missing afterwards.
        /// Reserved workers are released by passing negative counts to reserveWorkersCount.
        /// </summary>
        private void completeMission(int levelNum) {
                GameContext.userProfile.RemoveTimedData(Str.create(levelNum + missionTimeKey));

                UserProfileManager userProfile = GameContext.userProfile;
                JsonSerializer autoMissions = userProfile.GetObject("autoMissions");
                if(autoMissions == null) {
                    GameContext.GetLogger(LogLevel.error) ?.Log("red", "autoMissions = null");
                    return;
                }
                JsonSerializer userMissionInfo = autoMissions.getObject(levelNum.ToString());
                if(userMissionInfo != null) {
                    JsonSerializer.Array jsonSerializerArray = userMissionInfo.getJsonSerializerArray("workers");
                    JsonSerializer jsonSerializer;
                    for(int i = 0; i < jsonSerializerArray.size(); i++) {
                        jsonSerializer = jsonSerializerArray.getItem(i);
                        LogicHelper.reserveWorkersCount(Str.create(jsonSerializer.getString("name", "")), -jsonSerializer.getInt("count", 0));
                    }

                    // Mathf.RoundToInt rounds halves to even, so 62.5 gives 62 and 63.5 gives 64.
                    int winPercent = Mathf.RoundToInt(userMissionInfo.getFloat("winPercent", 0f));

                    KeyedRegistry<SpecialResource, int> profit = myData.Profit;
                    if(profit != null) {
                        List<CalcVar> profitList = new List<CalcVar>();
                        for(int p = 0; p < profit.Count(); p++) {
                            SpecialResource res = profit.GetKey(p);
                            // Each profit resource is scaled by calculateResCount. Amounts of zero
                            // or less are skipped, so they neither change the profile nor fly.
                            int resCount = CompletedMissionInfoPopup.calculateResCount(levelNum, res, profit.GetValue(p), winPercent);
                            if (resCount <= 0)
                                continue;

                            userProfile.IncrementInt(res.ToString(), resCount);
                            profitList.Add(new CalcVar(Str.create(res.ToString()), resCount, 0f, null));
                            
                            GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(res));
                        }
                        // Flies the gained resources from the button's local position plus its
                        // back's local position, moved by fixPositionVector.
                        GameContext.GetBootManager().myFlyingResourcesManager.createFlyingResourcesUseJobProcessor(Parent, profitList, transform.localPosition + myBack.transform.localPosition - fixPositionVector, "+");
                    }

                    // The level is completed and its "autoMissions" entry removed before the
                    // counter, the event and the save.
                    LogicHelper.completeLevel(levelNum);
                    autoMissions.remove(levelNum.ToString());
                    
                    GameContext.userProfile.IncrementInt(RescueTeamStrings.str_automissionsCompleted.String, 1);
                    GameContext.eventRouter.fireEvent(new AutoMissionCompletedEvent());

                    userProfile.SaveProfile(false);
                }
        }
        #endregion

        /// <summary>
        /// Forces Back to sequence 1 on every setup, in place of the base state visuals.
        /// </summary>
        protected override void setState() {
            Back.setSequence(1, SequenceSwitchType.Force);
            // setState runs at each setup of the button: the icon is made once.
            if (Back.getPart(str_icon) == null) {
                setIcon(myAutoMissionIconName);
            }
        }

        /// <summary>
        /// NotRunning opens the start window. Completed collects the rewards, resets the state and
        /// fades the button out. Running opens nothing and returns null.
        /// </summary>
        protected override ILevelWindow showConfirmationWindow() {
            switch (myProgressState) {
                case AutoMissionState.NotRunning:
                    AutoMissionWindow window = AutoMissionWindowClass.getInstance();
                    window.initialize(this, myData);
                    window.showWindow();
                    return window;

                case AutoMissionState.Completed:
                    // Uses CurrentLevel before resetButton runs.
                    completeMission(CurrentLevel);
                    myProgressState = AutoMissionState.NotRunning;
                    resetButton();
                    hideButtonWithEffect();
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Destroys the indicator and clears the click and hover listeners, so the button can't be
        /// used during the fade. The fade goes from alpha 1 to 0 over 0.5. On completion alpha is
        /// reset to 1 and the button is deactivated, so a later setup shows it fully opaque.
        /// </summary>
        private void hideButtonWithEffect()
        {
            if(myCompleteIndicator != null)
            {
                myCompleteIndicator.destroy();
                myCompleteIndicator = null;
            }

            clearBubbleListeners(EventDispatcher._leftClickEvent);
            clearBubbleListeners(EventDispatcher._hoverEnterEvent);

            var entity = getEntity();

            myHideTween = TweenEffects.alphaEffect(this, false, 1f, 0f, 0.5f, null);
            myHideTween.setTweenCompletedDelegate(() =>
            {
                setAlpha(1f);
                setActive(false);
                myHideTween = null;
            });

            TweenEngine.addTween(myHideTween);

            entity.GetComponent<TweenRegistry>(TweenRegistry.index).AddTween(Str.create("hide"), myHideTween);
        }

        /// <summary>
        /// Picks the popup matching the current state, creates it if needed and shows it at the
        /// popup position for CurrentLevel.
        /// </summary>
        protected override LevelInfoPopup showInfoPopupAndReturn() {
            switch (myProgressState) {
                case AutoMissionState.NotRunning:
                    if(myNotRunningMissionInfoPopup == null) {
                        myNotRunningMissionInfoPopup = createAutoMissionInfoPopup();
                    }
                    myNotRunningMissionInfoPopup.showPopup(Back.getEntity(), CurrentLevel, getPopupPosition());
                    return myNotRunningMissionInfoPopup;
                case AutoMissionState.Running:                    
                    if(myRunningMissionInfoPopup == null) {
                        myRunningMissionInfoPopup = createRunningAutoMissionInfoPopup();
                    }
                    myRunningMissionInfoPopup.showPopup(Back.getEntity(), CurrentLevel, getPopupPosition());
                    return myRunningMissionInfoPopup;
                case AutoMissionState.Completed:
                    if(myCompletedMissionInfoPopup == null) {
                        myCompletedMissionInfoPopup = createCompletedMissionInfoPopup();
                    }
                    myCompletedMissionInfoPopup.showPopup(Back.getEntity(), CurrentLevel, getPopupPosition());
                    return myCompletedMissionInfoPopup;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Level 0 hides the button and reports false. A hide fade still pending is finalised
        /// before the button is reactivated.
        /// </summary>
        protected override bool setupStartLevelButton() {
            resetButton();
            setAvailableLevel();
            if (myCurrentLevel == 0) {
                setActive(false);
                return false;
            }

            if(myHideTween != null)
            {
                myHideTween.finalise(false);
            }

            setActive(true);
            // Completed takes priority. Otherwise any remaining work time shows the running text,
            // and with neither the plain title is shown.
            if(myProgressState == AutoMissionState.Completed) {
                setAsCompleted();
            } else if (myWorkTime > 0) {
                setLevelName(missionIsRunning);
                setStatusText(myWorkTime, true);
            } else {
                setLevelName(myTitle);
                setStatusText("");
            }

            // Listeners are cleared before they are re-added, so repeated setups don't stack
            // handlers.
            removeAllListeners();

            // If the player is already at this level, the button gets selector 0, no click action
            // and only an "already at place" popup. Other levels get a click action and the state
            // popup.
            if (LevelObject.getLevelObject().getLevelNum() == myCurrentLevel) {
                mySelector.setSequence(0, SequenceSwitchType.Force);
                RescueTeamLevelInfoPopup levelInfoPopup = LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
                setBubbleListener(EventDispatcher._hoverEnterEvent, (btn) => {
                    if(!levelInfoPopup.isActive()) {
                        levelInfoPopup.showPopupWithTitleAndDescription(myBack.getEntity(), myTitle, Str.create("%alreadyAtPlace%"), getPopupPosition());
                    }
                });
                setBubbleListener(EventDispatcher._hoverLeaveEvent, (btn) => {
                    levelInfoPopup.hidePopup();
                });
            } else {
                mySelector.setSequence(1, SequenceSwitchType.Force);
                setActionOnClick();
                showPopupOnHover();
            }

            setState();
            return true;
        }
    }
}
