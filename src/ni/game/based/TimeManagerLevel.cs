/*
 * Runs a level's gameplay start and its boosters. On load it resets the speed coefficients and
 * starts the level foreword. After the foreword it either runs a pending briefing callback or
 * pauses time and shows a pulsing "click to continue" text. The first GameplayPauseEvent that
 * arrives while the game is unpaused starts gameplay. Boosters arrive as BoosterEvent: a start is
 * dispatched by name to a method that changes a coefficient, highlights entities for a click,
 * gathers items or adds a worker, and a timed end job may follow; a finish undoes the change. The
 * listener holders, job ids and highlight lists shared by these methods are released in destroy
 * handlers registered on load.
 */
namespace ni.game.based {
using UnityEngine;
using System.Collections.Generic;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game;
using ni.manuscript;
using ni.serialization;
using ni.tween;
using ni.ui;
using ni.ui.levelui;
using ni.ui.window;
using ni.ui.window.tasks;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using ni.game.achievements;
using ni.game.based.text;
using ni.game.gameresources;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.units;
using ni.utils.calc;
using App;
using App.Processing;
using Events;
using Spots;
using Collections;
using Core;
using Components;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;
using EntityLinker = ni.game.EntityLinker;
    public class TimeManagerLevel : EELevelObject {
        /// <summary>
        /// False while the level waits for the first click after the start text is shown, and set
        /// to true by the pause listener. isReadyToStart reports it.
        /// </summary>
        private bool myStartGameplay;
        /// <summary>
        /// Static, so a listener registered by one level instance outlives it unless a destroy
        /// handler unregisters it. It is non-null only from showStartLevelText until gameplay
        /// starts or the level is destroyed, and isPauseListenerAlive relies on that.
        /// </summary>
        private static IListenerHolder myGameplayPauseEventListenerHolder;
        /// <summary>
        /// One scheduled end-job id per booster index, where 0 means no job. onObjectCreated sizes
        /// it from myBoostersCount, so it is null until then.
        /// </summary>
        private int[] myBoosterEndJobs;
        private string myLevelWindowTitle;
        private string myLevelWindowDescription;
        private Str myLevelWindowIcon;
        protected LevelUIBase myLevelMainUIWindow;
        /// <summary>
        /// Static and built only once, then reused by later levels; destroy handlers only hide it.
        /// </summary>
        private static TextObjectTMP myStartLevelText;
        /// <summary>
        /// Static pulse tween for the start text, created once alongside it.
        /// </summary>
        private static ITween myStartLevelTextTween;
        /// <summary>
        /// Entities highlighted for the upgrade booster. onFinishBooster restores and clears them.
        /// </summary>
        private List<Entity> myBoosterUpgradeEntitiesList;
        /// <summary>
        /// Set only while the gather booster is active; non-null means new gather items are
        /// collected as they appear.
        /// </summary>
        private IListenerHolder myAddLabelActionEventListenerHolder;
        private IListenerHolder myBoosterRemoveBlockersListenerHolder;
        private IListenerHolder myBoosterUpgradeProductionListenerHolder;

        public override bool isReadyToStart() {
            return myStartGameplay;
        }

        public override void setReadyToStart(bool value) {
            myStartGameplay = value;
        }

        public override bool isPauseListenerAlive() {
            return myGameplayPauseEventListenerHolder != null;
        }

		/// <summary>
		/// The editor grid size is ignored; only the structure is prepared.
		/// </summary>
		public override void prepareForEditor(int xSize, int ySize) {
			prepareStructure();
		}

        public string getLevelWindowTitle() {
            return myLevelWindowTitle;
        }

        public string getLevelWindowDescription() {
            return myLevelWindowDescription;
        }

        /// <summary>
        /// Falls back to the shared level-strings entry when no icon was loaded for this level.
        /// </summary>
        public Str getLevelWindowIcon() {
            if (!Str.isNullOrEmpty(myLevelWindowIcon))
                return myLevelWindowIcon;
            return myLevelStrings[SystemStrings.str_levelWindowIcon];
        }

        /// <summary>
        /// Only non-empty values are written, so a level that relies on the generated defaults
        /// keeps no title or description in its data.
        /// </summary>
        public override void serialize(JsonSerializer serializer) {
            if (!string.IsNullOrEmpty(myLevelWindowTitle))
                serializer.add("levelWindowTitle", myLevelWindowTitle);
            if (!string.IsNullOrEmpty(myLevelWindowDescription))
                serializer.add("levelWindowDescription", myLevelWindowDescription);
            if (!Str.isNullOrEmpty(myLevelWindowIcon))
                serializer.add("levelWindowIcon", myLevelWindowIcon);

            base.serialize(serializer);
        }

        protected override void _unSerializeImpl(JsonSerializer serializer) {
            base._unSerializeImpl(serializer);
            // In editor mode the window texts, scripts and destroy handlers below are never set
            // up.
            if (GameContext.EditorMode) return;

            // When nothing is stored, the title and description become keys built from the level
            // number, e.g. level 7 gives "%levelWindowTitle7%" and "%levelWindowDescription7%".
            int levelNum = getLevelNum();
            myLevelWindowTitle = serializer.getString("levelWindowTitle", "");
            if (string.IsNullOrEmpty(myLevelWindowTitle))
                myLevelWindowTitle = "%levelWindowTitle" + levelNum + "%";
            myLevelWindowDescription = serializer.getString("levelWindowDescription", "");
            if (string.IsNullOrEmpty(myLevelWindowDescription))
                myLevelWindowDescription = "%levelWindowDescription" + levelNum + "%";
            myLevelWindowIcon = serializer.getStr("levelWindowIcon");

            // On destroy, any production feature still boosted by applyProductionTimeCoeff gets
            // its timer coefficient put back to 1.
            addDestroyHandler(() => {
                for (int i = 0; i < myFeaturesUnderBoostProductionTime.Count; i++) {
                    myFeaturesUnderBoostProductionTime[i].timerCoeff = 1f;
                }
            });


            UserProfileManager profile = GameContext.userProfile;
            // When restoring from a snapshot, scripts whose name is already a true flag in the
            // profile are removed. Because of the else, a removed tutorial script never gets the
            // after-command delegate.
            for (int i = 0; i < myScripts.Count; i++) {
                Manuscript script = myScripts[i];
                if (IsLoadedFromSnapshot && profile.GetBool(script.getName())) {
                    ManuscriptEngine.removeScript(script);
                } else if (script.getType() == SystemStrings.str_tutorial) {
                    script.addAfterCommandExecuteDelegate(Manuscript.afterTutorialCommandExecuteHolder);
                }
            }
        }

        public override void onObjectCreated() {
            base.onObjectCreated();
            // The object name comes from the window name. The end-job array must exist before any
            // booster start reaches tryAddBoosterEndJob.
            name = getWindowName().ToString();
            myBoosterEndJobs = new int[myBoostersCount];
        }

        /// <summary>
        /// Number of slots in myBoosterEndJobs; getBoosterIndex results must stay below it.
        /// </summary>
        protected virtual int myBoostersCount => 1;

        public override void onLoaded() {
            // The speed coefficients are reset before base.onLoaded, so the base load never sees
            // values from a previous booster.
            myWorkerRunSpeedCoeff = 1;
            myWorkerJobSpeedCoeff = 1;
            myCharacterRunSpeedCoeff = 1;
            myCharacterJobSpeedCoeff = 1;

            base.onLoaded();
            if (GameContext.EditorMode) return;

            // Both flags start at 0; IsGamePlayStarted becomes 1 only when the pause listener in
            // showStartLevelText fires.
            GameContext.logicManager.getVariable(SystemStrings.str_IsTutorialActive).setValue(0);
            GameContext.logicManager.setVariableValue(SystemStrings.str_IsGamePlayStarted, 0);
            // When the foreword is done, a pending briefing callback wins: it is cleared before it
            // is called, so it runs at most once, and the start-text flow is skipped.
            GameContext.GetBootManager().processForeword(myLevelName, () => {
                var callback = GameContext.GetBootManager().getBriefingCompletedDelegate();
                if (callback != null) {
                    var func = callback;
                    GameContext.GetBootManager().setBriefingCompletedDelegate(null);
                    func();
                    return;
                }
                {
                    // Time is paused by level logic, and after 100 ms tasks and achievements start
                    // listening and the start text appears. The job is cancelled if the level is
                    // destroyed first.
                    TimeManager.SetPauseByLevelLogic(true);
                    int functionJob = GameContext.jobProcessor.Schedule(100, () => {
                        TaskControl.listenTasks();
                        AchieveManager.startListen(getLevelNum());
                        myWaitForFirstClick = true;
                        showStartLevelText();
                    }, "gameplay:started");
                    addDestroyHandler(() => {
                        GameContext.jobProcessor.Cancel(functionJob);
                    });
                }

            });
            UserProfileManager profile = GameContext.userProfile;
            // On destroy, achievements stop listening. For an unfinished level, achievement
            // progress and the profile are saved.
            addDestroyHandler(() => {
                AchieveManager.stopListen();
                if (!isCompleted()) {
                    AchieveManager.save("achieve");
                    profile.SaveProfile(false);
                }
            });
            // Each produced resource increments the logic variable with the same name, if one
            // exists; unknown names are ignored.
            listenEvents((ResourceProducedEvent evt) => {
                CalcVar calcVar = GameContext.logicManager.tryGetVariable(evt.RESOURCE_NAME);
                calcVar?.inc(evt.AMOUNT);
            });
            listenEvents((LevelUnLoadedEvent evt) => {
                removeSpecialSelector();
            });


            // Releases everything the booster and start-text code may still hold. The static start
            // text is hidden rather than destroyed so a later level can reuse it.
            addDestroyHandler(() => {
                if (myStartLevelText != null) {
                    myStartLevelText.setActive(false);
                }
                TweenEngine.removeTween(myStartLevelTextTween);
                if (myAddLabelActionEventListenerHolder != null) {
                    myAddLabelActionEventListenerHolder.unlisten();
                    myAddLabelActionEventListenerHolder = null;
                }
                if (myBoosterRemoveBlockersListenerHolder != null) {
                    myBoosterRemoveBlockersListenerHolder.unlisten();
                    myBoosterRemoveBlockersListenerHolder = null;
                }
                if (myBoosterUpgradeProductionListenerHolder != null) {
                    myBoosterUpgradeProductionListenerHolder.unlisten();
                    myBoosterUpgradeProductionListenerHolder = null;
                }
                removeClickListener(SystemStrings.str_booster_remove_blockers);
                removeClickListener(SystemStrings.str_booster_upgrade_production);
                if (myGameplayPauseEventListenerHolder != null) {
                    myGameplayPauseEventListenerHolder.unlisten();
                    myGameplayPauseEventListenerHolder = null;
                }
                BuildingCreationManager.sys_reset();
            });
            // Every booster start or finish is also announced as an ActionEvent named
            // "boosterstart:" or "boosterfinish:" plus the booster name, before the booster's
            // effect is applied or undone.
            listenEvents((BoosterEvent evt) => {
                if (evt.isStarted) {
                    GameContext.eventRouter.fireEvent(new ActionEvent("boosterstart:" + evt.boosterName.String));
                    onStartBooster(evt.boosterName);
                } else {
                    GameContext.eventRouter.fireEvent(new ActionEvent("boosterfinish:" + evt.boosterName.String));
                    onFinishBooster(evt.boosterName);
                }
            });
            addSpecialSelectorToWorkerBase();
            listenEvents((CantDoActionsEvent evt) => {
                GameContext.audioManager.PlaySoundByName("path_blocked");
            });
            // Marks this level as the last played and not yet completed.
            profile.SetInt("_LAST_PLAYED_LEVEL", getLevelNum());
            profile.SetBool("_WAS_LAST_PLAYED_LEVEL_COMPLETED", false);
            // The level UI is initialised and shown in a job with zero delay rather than inline.
            GameContext.jobProcessor.Schedule(0, () => {
                myLevelMainUIWindow.initialize();
                myLevelMainUIWindow.showUI();
            }, "ShowLevelUIJob");
        }

        /// <summary>
        /// Sets up the ambient level sounds. For each cue, the target is the number of entities
        /// with the cue's role or label. A positive SpecialValue replaces that count, and cues with
        /// no matching entities are skipped. A sound job is scheduled after a random delay between
        /// MinTime and MaxTime, and a listener on the cue's variable cancels it once the variable
        /// reaches the target; for example, with 3 labeled entities the job is cancelled when the
        /// variable changes to 3 or more.
        /// </summary>
        protected void addRepeatingSounds() {
            List<SoundCue> sounds = GameContext.GetBootManager().getGameDataModel().getRepeatingLevelSounds();
            for (int i = 0; i < sounds.Count; i++) {
                SoundCue levelSound = sounds[i];
                List<Entity> entities;
                int targetValueForVariable;
                if (!Str.isNullOrEmpty(levelSound.Role)) {
                    entities = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(levelSound.Role);
                    targetValueForVariable = entities.Count;
                } else if (!Str.isNullOrEmpty(levelSound.Label)) {
                    entities = BlackboardComponent.GetLabeledEntities(levelSound.Label);
                    targetValueForVariable = entities.Count;
                } else {
                    // A cue with neither a role nor a label only logs a debug message and is
                    // skipped.
                    App.Logger? traceControl = GameContext.GetLogger(LogLevel.debug);
                    traceControl?.Log("red", "Не указана role или label для звука");
                    continue;
                }
                if (targetValueForVariable == 0) continue;
                if (levelSound.SpecialValue > 0) {
                    targetValueForVariable = levelSound.SpecialValue;
                }
                if (targetValueForVariable <= 0) continue;
                int soundJob = GameContext.gameplayProcessor.Schedule((long)NIMathUtils.randomNormal(levelSound.MinTime, levelSound.MaxTime), () => {
                    GameContext.audioManager.PlaySound(levelSound.SoundKey, false);
                }, "soundOnLvl", true);
                CalcVar variable = GameContext.logicManager.getVariable(levelSound.VariableName);
                // The listener id is kept so a destroy handler can remove the listener from the
                // variable.
                ulong calcVarBaseListenerId = variable.addValueListener((calcVar, oldValue, newValue) => {
                    if (TypeConvert.asInt(newValue) >= targetValueForVariable) {
                        GameContext.gameplayProcessor.Cancel(soundJob);
                    }
                });
                addDestroyHandler(() => {
                    variable.removeValueListener(calcVarBaseListenerId);
                });
            }
        }

        private void showLevelStartWindow() {
        }

        /// <summary>
        /// Shows the "click to continue" prompt over fog and arms a one-shot listener that starts
        /// gameplay. The text and its tween are built once and kept in static fields, so later
        /// calls only reuse them.
        /// </summary>
        private void showStartLevelText() {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Called showStartLevelText(), (myStartLevelText == null) == " + (myStartLevelText == null));

            addFog();

            if (myStartLevelText == null) {
                myStartLevelText = TextObjectTMPClass.build("ClickToStartText", "%click_to_continue%", Str.create("TextClickOnStartLevel"),
                    "Center", 1f);

                myStartLevelText.isBlockDarken = true;
                WindowManager.park(myStartLevelText);
                // Placed at a fixed position near the bottom of the view and applied at once.
                myStartLevelText.TransformDataComponent.SetPositionXYZ(0, -3.14f, 310);
                myStartLevelText.TransformDataComponent.ApplyChanges();
                // Destroying the text also destroys its tween, so the static tween does not
                // outlive it.
                myStartLevelText.addDestroyHandler(()=> {
                    if (myStartLevelTextTween != null)
                        myStartLevelTextTween.destroy(false);
                });
            }

            if (myStartLevelTextTween == null) {
                myStartLevelTextTween = TweenEffects.pulseScaleEffect(myStartLevelText.transform, false, 1, 1.2f, 1f);
            }
            // Only while the level waits for the first click is the prompt shown and animated, and
            // the ready flag is cleared so isReadyToStart returns false until the click.
            if (myWaitForFirstClick) {
                myStartLevelText.setActive(true);
                TweenEngine.addTween(myStartLevelTextTween);
                myStartGameplay = false;
            }

            if (myGameplayPauseEventListenerHolder == null) {
                // Registered only once. It acts on the first pause event seen while the game is
                // unpaused and gameplay has not started: it unlocks scrolling, hides the prompt,
                // sets the ready flag, fires "gameplay:started", sets IsGamePlayStarted to 1 and
                // then unregisters itself.
                myGameplayPauseEventListenerHolder = GameContext.eventRouter.registerListener((GameplayPauseEvent evt) => {
                    if (!TimeManager.IsPaused && !myStartGameplay) {
                        setScrollLocked(false);
                        TransformDataComponent.SetAutoUpdate(true);
                        myStartLevelText.setActive(false);
                        TweenEngine.removeTween(myStartLevelTextTween);
                        myStartGameplay = true;

                        GameContext.eventRouter.fireEvent(new ActionEvent("gameplay:started"));
						GameContext.logicManager.setVariableValue(SystemStrings.str_IsGamePlayStarted, 1);

                        myGameplayPauseEventListenerHolder.unlisten();
                        myGameplayPauseEventListenerHolder = null;
                    }
                });
            }
        }

        /// <summary>
        /// Prepares the remove-blockers booster. Labeled items already under construction or marked
        /// are dropped, iterating backwards so RemoveAt does not skip an item. The rest get click
        /// actions disabled and a highlight, and the booster then waits for one of them to be
        /// clicked. With no items left, the booster is cancelled in the next job.
        /// </summary>
        private void applyBoosterRemoveBlockers() {
            List<Entity> itemList = BlackboardComponent.GetLabeledEntities(SystemStrings.str_removeBlockersBoosterItem);
            for (int i = itemList.Count - 1; i >= 0; i--) {
                if (EntityUtils.isUnderConstruction(itemList[i]) || CheckMarks.isEntityMarked(itemList[i])) {
                    itemList.RemoveAt(i);
                }
            }
            // Clears any earlier click listener first, because addClickListener adds a dictionary
            // key and would throw on a duplicate.
            removeClickListener(SystemStrings.str_booster_remove_blockers);
            if (itemList.Count > 0) {
                addClickListener(SystemStrings.str_booster_remove_blockers);

                for (int i = itemList.Count - 1; i >= 0; i--) {
                    EntityUtils.disableClickActions(itemList[i]);
                    highlightEntity(itemList[i]);
                }

                if (myBoosterRemoveBlockersListenerHolder == null) {
                    // Clicking a labeled item removes the click listener, which also cancels a
                    // pending cancel job from the same mouse click, and marks the item under
                    // construction. It runs the item's work feature straight through to its
                    // work-completed actions, as if a worker had finished the job.
                    myBoosterRemoveBlockersListenerHolder = GameContext.eventRouter.registerListener((EntityClickEvent evt) => {
                        if (BlackboardComponent.ContainsLabeledEntity(evt.myEntity, SystemStrings.str_removeBlockersBoosterItem)) {
                            removeClickListener(SystemStrings.str_booster_remove_blockers);
                            EntityUtils.setUnderConstruction(evt.myEntity, true);
                            ActorWorkFeature? actorWorkFeature = EntityUtils.getActorWorkFeature(evt.myEntity);

                            if (actorWorkFeature != null) {
                                actorWorkFeature.doActionsBeforeWorkTarget(evt.myEntity, () => {
                                    FeatureBase workCompleteableFeature = actorWorkFeature.getWorkCompletedFeature();
                                    workCompleteableFeature?.doActions(evt.myEntity, null);
                                });
                            }
                            // In the next job the item is unhighlighted and taken off the label
                            // list, and the booster is reported as used with a BoosterEvent whose
                            // third argument is true.
                            GameContext.jobProcessor.Schedule(0, () => {
                                unhighlightEntity(evt.myEntity);
                                BlackboardComponent.GetLabeledEntities(SystemStrings.str_removeBlockersBoosterItem).Remove(evt.myEntity);
                                GameContext.audioManager.PlaySoundByName("bonus_remove_blockers");
                                GameContext.eventRouter.fireEvent(new ActionEvent("boosterused:" + SystemStrings.str_booster_remove_blockers.String));
                                GameContext.eventRouter.fireEvent(new BoosterEvent(SystemStrings.str_booster_remove_blockers, false, true));
                            }, "FireBoosterEventJob");
                        }
                    });
                }
            } else {
                // The cancel path passes false as the third argument, where the used path passes
                // true.
                GameContext.jobProcessor.Schedule(0, () => {
                    GameContext.eventRouter.fireEvent(new ActionEvent("boostercancel:" + SystemStrings.str_booster_remove_blockers.String));
                    GameContext.eventRouter.fireEvent(new BoosterEvent(SystemStrings.str_booster_remove_blockers, false, false));
                }, "FireBoosterEventJob");
            }
        }

        /// <summary>
        /// Prepares the upgrade booster: every upgradable entity gets click actions disabled and
        /// the big highlight. Clicking one of them finishes the booster and levels that building
        /// up; with none available, the booster is cancelled in the next job.
        /// </summary>
        private void applyBoosterUpgradeProduction() {
            myBoosterUpgradeEntitiesList = getUpgradableObjects();
            removeClickListener(SystemStrings.str_booster_upgrade_production);
            if (myBoosterUpgradeEntitiesList.Count > 0) {
                addClickListener(SystemStrings.str_booster_upgrade_production);

                for (int i = myBoosterUpgradeEntitiesList.Count - 1; i >= 0; i--) {
                    EntityUtils.disableClickActions(myBoosterUpgradeEntitiesList[i]);
                    highlightEntity(myBoosterUpgradeEntitiesList[i], true);
                }

                // Any listener left from an earlier start is dropped before a new one is
                // registered, so at most one is active.
                myBoosterUpgradeProductionListenerHolder?.unlisten();
                myBoosterUpgradeProductionListenerHolder = GameContext.eventRouter.registerListener((EntityClickEvent evt) => {
                    if (myBoosterUpgradeEntitiesList != null && myBoosterUpgradeEntitiesList.Contains(evt.myEntity)) {
                        removeClickListener(SystemStrings.str_booster_upgrade_production);
                        GameContext.jobProcessor.Schedule(0, () => {
                            GameContext.eventRouter.fireEvent(new BoosterEvent(SystemStrings.str_booster_upgrade_production, false, true));
                            GameContext.audioManager.PlaySoundByName("bonus_building_upgrade");
                            GameContext.eventRouter.fireEvent(new ActionEvent("boosterused:" + SystemStrings.str_booster_upgrade_production.String));
                            levelUpBuilding(evt.myEntity);
                        }, "FireBoosterEventJob");
                    }
                });
            } else {
                GameContext.jobProcessor.Schedule(0, () => {
                    GameContext.eventRouter.fireEvent(new ActionEvent("boostercancel:" + SystemStrings.str_booster_upgrade_production.String));
                    GameContext.eventRouter.fireEvent(new BoosterEvent(SystemStrings.str_booster_upgrade_production, false, false));
                }, "FireBoosterEventJob");
            }
        }

        /// <summary>
        /// Gathers all current gather items at once, then keeps gathering items as they get the
        /// gather label until the booster finishes. A second start while active does nothing here,
        /// because the holder is already set.
        /// </summary>
        private void applyBoosterGather() {
            if (myAddLabelActionEventListenerHolder == null) {
                gatherItems();
                myAddLabelActionEventListenerHolder = GameContext.eventRouter.registerListener((AddLabelActionEvent evn) => {
                    if (evn.label == SystemStrings.str_gatherItem) {
                        // The newly labeled item is gathered in a later job, not inside the label
                        // event handler.
                        GameContext.jobProcessor.Schedule(0,
                            () => gatherItem(evn.entity), "GatherItemJob");
                    }
                });
            }
        }

        /// <summary>
        /// Dispatches a booster start by name. Names that match no branch change nothing, but
        /// tryAddBoosterEndJob still runs for them.
        /// </summary>
        private void onStartBooster(Str boosterName) {
            if (boosterName == SystemStrings.str_booster_gather) {
                applyBoosterGather();
            } else if (boosterName == SystemStrings.str_booster_remove_blockers) {
                applyBoosterRemoveBlockers();
            } else if (boosterName == SystemStrings.str_booster_upgrade_production) {
                applyBoosterUpgradeProduction();
            } else if (boosterName == SystemStrings.str_booster_runspeed) {
                // The speed boosters only swap in the virtual values below, which default to 1.
                // They have an effect only in a subclass that overrides those values.
                myCharacterRunSpeedCoeff = myBoosterRunspeedValue;
            } else if (boosterName == SystemStrings.str_booster_jobspeed) {
                myCharacterJobSpeedCoeff = myBoosterJobspeedValue;
            } else if (boosterName == SystemStrings.str_booster_produce) {
                forceItemProduction();
            } else if (boosterName == SystemStrings.str_booster_productionspeed) {
                applyProductionTimeCoeff(myBoosterProductionspeedValue);
            } else if (boosterName == SystemStrings.str_booster_worker_runspeed) {
                myWorkerRunSpeedCoeff = myBoosterWorkerRunspeedValue;
            } else if (boosterName == SystemStrings.str_booster_worker_jobspeed) {
                myWorkerJobSpeedCoeff = myBoosterWorkerJobspeedValue;
            } else if (boosterName == SystemStrings.str_booster_worker_add) {
                // Adds exactly one worker at the main base and reports the new count at the base.
                UnitWorkQueue.createWorkersInMainBase(SystemStrings.str_worker, 1);
                GameContext.eventRouter.fireEvent(new WorkersAmountAtBaseChangedEvent(
                        SystemStrings.str_worker,
                        UnitWorkComponent.CountWorkersAtBase(SystemStrings.str_worker)));
            }
            tryAddBoosterEndJob(boosterName);
        }

        /// <summary>
        /// Default multipliers for the speed boosters; 1 leaves speeds unchanged.
        /// </summary>
        protected virtual float myBoosterRunspeedValue => 1;

        protected virtual float myBoosterJobspeedValue => 1;

        protected virtual float myBoosterProductionspeedValue => 1;

        protected virtual float myBoosterWorkerRunspeedValue => 1;

        protected virtual float myBoosterWorkerJobspeedValue => 1;

        protected virtual int myBoosterWorkerAddValue => 1;

        /// <summary>
        /// Restarts the booster's timed end. A booster without an index, or with a duration of 0 or
        /// less, gets no end job and must finish by other means. Starting the same booster twice
        /// cancels the first timer, so the duration counts from the latest start. When the timer
        /// fires, the slot is cleared and a finishing BoosterEvent is sent.
        /// </summary>
        private void tryAddBoosterEndJob(Str boosterName) {
            int index = getBoosterIndex(boosterName);
            if (index >= 0) {
                if (myBoosterEndJobs[index] > 0) {
                    GameContext.gameplayProcessor.Cancel(myBoosterEndJobs[index]);
                    myBoosterEndJobs[index] = 0;
                }
                int boosterDur = getBoosterDurationInMilliseconds(boosterName);
                if (boosterDur > 0) {
                    myBoosterEndJobs[index] = GameContext.gameplayProcessor.Schedule(boosterDur, () => {
                        if (myBoosterEndJobs[index] > 0) {
                            GameContext.gameplayProcessor.Cancel(myBoosterEndJobs[index]);
                            myBoosterEndJobs[index] = 0;
                        }
                        GameContext.eventRouter.fireEvent(new BoosterEvent(boosterName, false, true));
                    }, "WaitForBoosterEndJob");
                }
            }
        }

        /// <summary>
        /// Undoes what onStartBooster did for the same name: it removes listeners, restores click
        /// actions and highlights, resets coefficients to 1, or removes one worker. The produce
        /// booster has nothing to undo.
        /// </summary>
        private void onFinishBooster(Str boosterName) {
            if (boosterName == SystemStrings.str_booster_gather) {
                if (myAddLabelActionEventListenerHolder != null) {
                    myAddLabelActionEventListenerHolder.unlisten();
                    myAddLabelActionEventListenerHolder = null;
                }
            } else if (boosterName == SystemStrings.str_booster_remove_blockers) {
                List<Entity> itemList = BlackboardComponent.GetLabeledEntities(SystemStrings.str_removeBlockersBoosterItem);
                for (int i = itemList.Count - 1; i >= 0; i--) {
                    EntityUtils.enableClickActions(itemList[i]);
                    unhighlightEntity(itemList[i]);
                }

                if (myBoosterRemoveBlockersListenerHolder != null) {
                    myBoosterRemoveBlockersListenerHolder.unlisten();
                    myBoosterRemoveBlockersListenerHolder = null;
                }
            } else if (boosterName == SystemStrings.str_booster_upgrade_production) {
                if (myBoosterUpgradeEntitiesList != null) {
                    for (int i = myBoosterUpgradeEntitiesList.Count - 1; i >= 0; i--) {
                        EntityUtils.enableClickActions(myBoosterUpgradeEntitiesList[i]);
                        unhighlightEntity(myBoosterUpgradeEntitiesList[i]);
                    }
                    myBoosterUpgradeEntitiesList.Clear();
                }

                if (myBoosterUpgradeProductionListenerHolder != null) {
                    myBoosterUpgradeProductionListenerHolder.unlisten();
                    myBoosterUpgradeProductionListenerHolder = null;
                }
            } else if (boosterName == SystemStrings.str_booster_runspeed) {
                myCharacterRunSpeedCoeff = 1;
            } else if (boosterName == SystemStrings.str_booster_jobspeed) {
                myCharacterJobSpeedCoeff = 1;
            } else if (boosterName == SystemStrings.str_booster_productionspeed) {
                // Going back to coefficient 1 also collects the production features again, so
                // features that appeared during the boost are reset too.
                applyProductionTimeCoeff(1);
            } else if (boosterName == SystemStrings.str_booster_worker_runspeed) {
                myWorkerRunSpeedCoeff = 1;
            } else if (boosterName == SystemStrings.str_booster_worker_jobspeed) {
                myWorkerJobSpeedCoeff = 1;
            } else if (boosterName == SystemStrings.str_booster_worker_add) {
                UnitWorkComponent.DestroyWorkersAtBase(SystemStrings.str_worker, 1);
            }
        }

        /// <summary>
        /// Per booster name, the mouse-click listener and the pending cancel job that a click
        /// schedules.
        /// </summary>
        private readonly Dictionary<Str, IListenerHolder> myBoosterClickListeners = new Dictionary<Str, IListenerHolder>();
        private readonly Dictionary<Str, int> myBoosterClickJobs = new Dictionary<Str, int>();

        /// <summary>
        /// While a booster waits for a target, any mouse click schedules a cancel of that booster
        /// 200 ms later, and only one such job is kept per name. An entity click handler that
        /// accepts the target calls removeClickListener, which cancels that job before it fires.
        /// </summary>
        private void addClickListener(Str boosterName) {
            myBoosterClickListeners.Add(boosterName, GameContext.eventRouter.registerListener((MouseClickEvent evt) => {
                if (!myBoosterClickJobs.ContainsKey(boosterName)) {
                    myBoosterClickJobs.Add(boosterName, GameContext.jobProcessor.Schedule(200, () => {
                        GameContext.eventRouter.fireEvent(new BoosterEvent(boosterName, false, false));
                    }, "FireBoosterEventJob"));
                }
            }));
        }

        /// <summary>
        /// Does nothing for a name that has no listener or job; otherwise it unregisters and
        /// cancels both.
        /// </summary>
        private void removeClickListener(Str boosterName) {
            if (myBoosterClickListeners.ContainsKey(boosterName)) {
                myBoosterClickListeners[boosterName].unlisten();
                myBoosterClickListeners.Remove(boosterName);
            }
            if (myBoosterClickJobs.ContainsKey(boosterName)) {
                GameContext.jobProcessor.Cancel(myBoosterClickJobs[boosterName]);
                myBoosterClickJobs.Remove(boosterName);
            }
        }

        private static readonly Str str_boosterHighlighting = Str.create("boosterHighlighting");
        private static readonly Str str_boosterHighlightName = Str.create("selectorbonusactive");
        private static readonly Str str_boosterHighlightBigName = Str.create("selectorbonusactivebig");

        /// <summary>
        /// Starts a brightness pulse on the entity's mesh, reusing the tween stored in its registry
        /// under a fixed key, and adds a selector: the big one for upgrades, the normal one
        /// otherwise. Entities without a tween registry or mesh animator get only the selector.
        /// </summary>
        private void highlightEntity(Entity entity, bool useBigHighlight = false) {
            TweenRegistry? tweenRegistry = entity.getComponent<TweenRegistry>(TweenRegistry.index);
            MeshAnimatorComponent? mesh = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            if (tweenRegistry != null && mesh != null) {
                ITween tween = tweenRegistry.FindTween(str_boosterHighlighting);
                if (tween == null) {
                    tween = TweenEffects.pulseBrightnessForSelectedMAEffect(mesh.GetMeshAnimator(), false, 0.5f);
                    tweenRegistry.AddTween(str_boosterHighlighting, tween);
                }
                TweenEngine.addTween(tween);
            }

            if (useBigHighlight) {
                ObjectSelector.addObjectSelector(entity, str_boosterHighlightBigName);
            } else {
                ObjectSelector.addObjectSelector(entity, str_boosterHighlightName);
            }
        }

        /// <summary>
        /// Stops the pulse tween and the selector added by highlightEntity; a null entity is
        /// ignored.
        /// </summary>
        private void unhighlightEntity(Entity entity) {
            if (entity == null) return;
            TweenRegistry? tweenRegistry = entity.getComponent<TweenRegistry>(TweenRegistry.index);
            if (tweenRegistry != null) {
                ITween pulseTween = tweenRegistry.FindTween(str_boosterHighlighting);
                if (pulseTween != null) {
                    // The tween is finalised before it is removed from the engine.
                    pulseTween.finalise(false);
                    TweenEngine.removeTween(pulseTween);
                }
            }
            ObjectSelector.removeObjectSelector(entity);
        }

        /// <summary>
        /// Upgrades a building using the first features-menu entry that is an actorWork feature,
        /// allowed at this level, with a presentation name containing "upgrade" and with all its
        /// conditions met. These are the same tests as in isUpgradableObject. The entity is unbound
        /// from its descriptor and made unclickable, and the work runs without a worker.
        /// </summary>
        public void levelUpBuilding(Entity entity) {
            GameObjectDescriptorComponent? type = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (type != null) {
                FeaturesMenuFeature? featuresMenuFeature = type.GetGameObjectDescriptor().getFeature(SystemStrings.str_featuresMenu) as FeaturesMenuFeature;
                if (featuresMenuFeature != null) {
                    ItemList<FeatureBase> featuresInMenu = featuresMenuFeature.getFeaturesInMenu();

                    for (int j = 0; j < featuresInMenu.size(); j++) {
                        FeatureBase featureFromMenu = featuresInMenu.get(j);
                        if (featureFromMenu.getName() == SystemStrings.str_actorWork
                            && featureFromMenu.getMinLevel() <= getLevelNum()
                            && featureFromMenu.getPresentationName().Contains("upgrade")
                            && featureFromMenu.checkAllConditions(entity)) {
                            ActorWorkFeature? actorWorkFeature = featureFromMenu as ActorWorkFeature;
                            if (actorWorkFeature != null) {
                                type.GetGameObjectDescriptor().unbind(entity);
                                EntityUtils.disableClickActions(entity);
                                actorWorkFeature.doActionsBeforeWorkTarget(entity, () => {
                                    // Only a queued-work upgrade gets completed here: after the
                                    // feature's work time, if the entity still exists, the
                                    // work-completed actions run and the click-disabled flag is
                                    // removed.
                                    if (actorWorkFeature.getActionByType(SystemStrings.str_queueForWork) is QueueForWorkAction) {
                                        GameContext.jobProcessor.Schedule(actorWorkFeature.getWorkTime(), () => {
                                            if (entity.isAlive()) {
                                                FeatureBase workCompleteableFeature = actorWorkFeature.getWorkCompletedFeature();
                                                workCompleteableFeature?.doActions(entity, null);
                                                entity.getComponent<BlackboardComponent>(BlackboardComponent.index)
                                                    .RemoveValue(SystemStrings.str_clickActionsDisabled);
                                            }
                                        }, "RemoveEntityLockingJob");
                                    }
                                });
                            }
                            // Stops at the first matching entry, even when it is not an
                            // ActorWorkFeature.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects every entity with a descriptor and a blackboard that is upgradable and not
        /// under construction. The darken is removed from every queried entity, whether or not it
        /// qualifies.
        /// </summary>
        private List<Entity> getUpgradableObjects() {
            List<Entity> entities = new List<Entity>();
            IIndexedCollection<Core.Entity> descriptorEntities = GameContext.entityEngine.getEntitiesFor(
                GameContext.entityEngine.allOf(new System.Type[] { typeof(GameObjectDescriptorComponent), typeof(BlackboardComponent) }).build());
            for (int i = descriptorEntities.GetCount() - 1; i >= 0; i--) {
                Entity entity = descriptorEntities.GetItem(i).getEntity();
                if (isUpgradableObject(entity) && !EntityUtils.isUnderConstruction(entity))
                    entities.Add(entity);
                WindowManager.removeDarken(entity.getEntity());
            }
            return entities;
        }

        /// <summary>
        /// Returns true when the entity's features menu holds an entry that levelUpBuilding would
        /// accept. The level number here comes from the current level object.
        /// </summary>
        private bool isUpgradableObject(Entity entity) {
            GameObjectDescriptorComponent? type = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (type != null) {
                FeaturesMenuFeature? featuresMenuFeature =
                    type.GetGameObjectDescriptor().getFeature(SystemStrings.str_featuresMenu) as FeaturesMenuFeature;
                if (featuresMenuFeature != null) {
                    ItemList<FeatureBase> featuresInMenu = featuresMenuFeature.getFeaturesInMenu();

                    for (int j = 0; j < featuresInMenu.size(); j++) {
                        FeatureBase featureFromMenu = featuresInMenu.get(j);

                        if (featureFromMenu.getName() == SystemStrings.str_actorWork
                            && featureFromMenu.getMinLevel() <= LevelObject.getLevelObject().getLevelNum()
                            && featureFromMenu.getPresentationName().Contains("upgrade")
                            && featureFromMenu.checkAllConditions(entity)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Asks each entity labeled for item production to produce once right away.
        /// </summary>
        private void forceItemProduction() {
            List<Entity> entities = BlackboardComponent.GetLabeledEntities(SystemStrings.str_itemProduction);
            for (int i = entities.Count - 1; i >= 0; i--) {
                Entity entity = entities[i];
                GameObjectDescriptorComponent? type = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                if (type != null) {
                    // The explicit cast requires the feature under this name to be a
                    // ProductionFeature or null.
                    ProductionFeature? productionFeature =
                        (ProductionFeature?)type.GetGameObjectDescriptor().getFeature(SystemStrings.str_productionFeature);
                    productionFeature?.tryProduceResource(entity);
                }
            }
        }

        private static readonly Str str_effectResPickupName = Str.create("effectrespickup");
        private static readonly Str str_effectDotName = Str.create("effectdot");

        /// <summary>
        /// Spawns a small resource-pickup effect on the item's layer. It is placed at the item's
        /// effect dot with a z offset of -0.001 and at half scale, then bound and linked with no
        /// owner.
        /// </summary>
        private void createFlashOverResource(Entity entity) {
            EntityTransform transformData = entity.getComponent<EntityTransform>(EntityTransform.index);
            Entity respickup = GameContext.gameObjectDescriptorManager.createAndBindEntity(
                str_effectResPickupName, transformData.GetLayer(), false);
            MeshAnimator animator = respickup.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            // The colour vector is set to all zeros and pushed to the shader before placement.
            animator.HSBA = new Vector4(0, 0, 0, 0);
            animator.updateShader();
            UnitsManager.placeEntityAtDot(respickup, str_effectDotName, entity, false, 0f, 0f, -0.001f);
            respickup.getComponent<EntityTransform>(EntityTransform.index).SetScale(0.5f, 0.5f);
            GameContext.gameObjectDescriptorManager.bindEntity(respickup, null);
            EntityLinker.add(respickup, null);
        }

        private void gatherItems() {
            List<Entity> entities = BlackboardComponent.GetLabeledEntities(SystemStrings.str_gatherItem);
            for (int i = entities.Count - 1; i >= 0; i--) {
                gatherItem(entities[i]);
            }
        }

        /// <summary>
        /// Collects an item instantly by running its actorWork chain without a worker: any queued
        /// work on it is cancelled, then the before-work, work-completed and returned-to-base
        /// actions run in that order. The entity's actorWork feature is expected to be an
        /// ActorWorkFeature.
        /// </summary>
        private void gatherItem(Entity entity) {
            GameObjectDescriptorComponent? type = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (type != null) {
                FeatureBase? featureBase = type.GetGameObjectDescriptor().getFeature(SystemStrings.str_actorWork);

                if (featureBase != null && featureBase.getActionByType(SystemStrings.str_queueForWork) is QueueForWorkAction) {
                    UnitWorkQueue.tryCancelWorkOnItem(entity);
                }
                ActorWorkFeature? actorWorkFeature = (ActorWorkFeature?)featureBase;
                actorWorkFeature.doActionsBeforeWorkTarget(entity, null);
                featureBase = actorWorkFeature.getWorkCompletedFeature();
                featureBase?.doActions(entity, null);
                featureBase = actorWorkFeature.getReturnedToBaseFeature();
                // Only items with a returned-to-base feature get the pickup effect and the
                // resource event.
                if (featureBase != null) {
                    createFlashOverResource(entity);
                    featureBase.doActions(entity, null);
                    ActionBase? actionBase = featureBase.getActionByType(SystemStrings.str_changeVariables);
                    if (actionBase != null) {
                        // When the return actions change variables, a
                        // ResourcesAddedAtPositionEvent is fired at the worker base's world
                        // position, so gained resources appear to arrive there.
                        List<CalcVar> variablesToIncreaseCollection = ((ChangeVariablesAction)actionBase).myVariables;
                        if (variablesToIncreaseCollection.Count > 0) {
                            WorkerBaseFeature? workerBaseFeature = WorkerBaseFeature.getWorkerBaseFeature(SystemStrings.str_worker);
                            if (workerBaseFeature != null) {
                                Vector3 position = workerBaseFeature.myWorkerBaseEntity.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject().transform.position;
                                GameContext.eventRouter.fireEvent(new ResourcesAddedAtPositionEvent(variablesToIncreaseCollection, position));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Production features whose timer coefficient was changed by the last
        /// applyProductionTimeCoeff call, reset on destroy.
        /// </summary>
        private readonly List<FeatureBase> myFeaturesUnderBoostProductionTime = new List<FeatureBase>();
        /// <summary>
        /// Sets the speed of each production entity's item and auto-production timers to coeff and
        /// records coeff on the feature itself. For example, a coefficient of 2 applies to running
        /// timers and, through timerCoeff, to the feature; a coefficient of 1 restores normal
        /// speed. Each feature is recorded once even if several entities share it.
        /// </summary>
        private void applyProductionTimeCoeff(float coeff) {
            myFeaturesUnderBoostProductionTime.Clear();
            List<Entity> entities = BlackboardComponent.GetLabeledEntities(SystemStrings.str_itemProduction);
            for (int i = entities.Count - 1; i >= 0; i--) {
                GameObjectDescriptorComponent? type = entities[i].getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                if (type != null) {
                    ProductionFeature? productionFeature =
                        (ProductionFeature?)type.GetGameObjectDescriptor().getFeature(SystemStrings.str_productionFeature);
                    if (productionFeature != null) {

                        TimerTween? productionTween = type.GetTimer(productionFeature.myItemProductionId);
                        if (productionTween != null) {
                            productionTween.setSpeedCoeff(coeff);
                        }
                        productionTween = type.GetTimer(productionFeature.myAutoProductionId);
                        if (productionTween != null) {
                            productionTween.setSpeedCoeff(coeff);
                        }
                        if (!myFeaturesUnderBoostProductionTime.Contains(productionFeature)) {
                            myFeaturesUnderBoostProductionTime.Add(productionFeature);
                        }
                    }
                }

            }
            for (int i = 0; i < myFeaturesUnderBoostProductionTime.Count; i++) {
                myFeaturesUnderBoostProductionTime[i].timerCoeff = coeff;
            }
        }

        /// <summary>
        /// Hides the base method. It sets the global grid step to 0.32 by 0.16 before snapping, so
        /// the step stays changed for all later callers.
        /// </summary>
        public new static void moveWithMagnet(float x, float y, out Vector2 newPosition) {
            LevelObject.gridStepX = 32 / 100f;
            LevelObject.gridStepY = 16 / 100f;
            newPosition = BaseObject.positionByMagnet(x, y);
        }
    }
}
