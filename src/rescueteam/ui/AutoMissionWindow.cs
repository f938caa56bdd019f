/*
 * Shows a per-level auto mission window where the player chooses how many workers of each role to
 * send, watches a win percentage change with each choice, and on accept records the mission in the
 * user profile. AutoMissionWindowClass lazily builds one window from the auto.mission.window
 * resource and makes clicks on the map window close it. initialize must run before each show: it
 * clears previous state, fills the profit list, assigns roles to the worker counters, wires their
 * click delegates, and places the window above the level button. Every counter click goes through
 * updateStatus, which moves the win percentage, refreshes the selected count and toggles the
 * accept and increment buttons. The pool of unassigned roles is static, so all instances share it.
 */
using System.Collections.Generic;
using App;
using Events;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.utils.str;
using ni.ui.controls;
using ni.utils.math;
using UnityEngine;
using ni.game.based;
using ni.serialization;
using ni.ui;
using ni.game.based.text;
using ni.game.logic;
using ni.utils.ui;
using rescueteam.ui.components;
using rescueteam.utils;

namespace rescueteam.ui
{
    public abstract class AutoMissionWindowClass
    {
        /// <summary>
        /// Created once and reused; every later getInstance call returns the same window.
        /// </summary>
        private static AutoMissionWindow windowInstance;
        private static BaseObject listeningObject;

        public static AutoMissionWindow getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = build();
                WindowManager.park(windowInstance, Vector3.zero);
            }

            // Checked separately from the window so the close-by-click hook on the map window is
            // registered only once.
            if (listeningObject == null)
            {
                listeningObject = MapWindowNewClass.getInstance();
                UIUtils.addCloseByClick(windowInstance, windowInstance.hideWindow, listeningObject);
            }

            return windowInstance;
        }

        private static AutoMissionWindow build()
        {
            var v = AnimatorRegistry.createFromJson<AutoMissionWindow>(Str.create("auto.mission.window"));
            construct(v);
            return v;
        }

        private static void construct(AutoMissionWindow autoMissionWindow)
        {
            autoMissionWindow.name = "AutoMissionWindow";
        }
    }

    public class AutoMissionWindow : MeshAnimator, ILevelWindow
    {
        /// <summary>
        /// Counters found under workersData. After the reverse in onObjectCreated, required roles
        /// fill them from index 0 and random roles fill the rest.
        /// </summary>
        private readonly List<WorkerCountControl> myWorkerItems = new List<WorkerCountControl>();
        private IconTextContainer myProvideContainer;
        private TextObjectTMP myTitle;
        private TextObjectTMP myWorkersStatus;
        private TextObjectTMP myWinText;
        private TextObjectTMP myTime;
        private CancelAndAcceptButtonControls myActionButtons;
        /// <summary>
        /// Sum of every required worker cost of the level, including roles the player has none of.
        /// It is the denominator of the per-worker percentage and the cap shown as selected/max.
        /// </summary>
        private int myMaxSendWorkersCount;
        /// <summary>
        /// Chance of success in percent. It is kept as a float, shown rounded, and starts at 0 on
        /// each initialize.
        /// </summary>
        private float myWinPercent;
        private RescueTeamAutoLevelButtonControl myLevelButton;
        /// <summary>
        /// Percent added or removed for each worker chosen beyond a role's required cost.
        /// </summary>
        private const int NeedExtraWorkerPercent = 2;
        private const int UnNeedWorkerPercent = 1;
        /// <summary>
        /// Icon scales passed to the counters; the cynologist role gets the larger one.
        /// </summary>
        private const float defaultIconScale = 0.8f;
        private const float cynologistIconScale = 1.5f;

        private static readonly Str cynologist = Str.create("cynologist");
        /// <summary>
        /// Every role the window knows. initializeWorkerCountControls scans this list backwards
        /// when collecting available roles.
        /// </summary>
        private static readonly IReadOnlyList<Str> allWorkersTypes = new List<Str>()
        {
            Str.create("worker"),
            Str.create("therapist"),
            Str.create("resuscitator"),
            Str.create("virologist"),
            Str.create("patrol"),
            Str.create("sapper"),
            Str.create("ranger"),
            Str.create("firemantrainee"),
            Str.create("fireman"),
            Str.create("firehotshot"),
            Str.create("veterinarian"),
            Str.create("diver"),
            cynologist
        };

        /// <summary>
        /// Roles the player has that the level did not require. The random fill draws from it and
        /// removes each pick, so no role repeats. Because the list is static, resetData empties it
        /// before each use.
        /// </summary>
        private static readonly List<Str> myAvailableWorkersRoles = new List<Str>(allWorkersTypes.Count);

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            // Repositions the window whenever a SerializerEventOne arrives, so it stays above its
            // level button.
            listenEvents<SerializerEventOne>(delegate { setPosition(); });
            // Title
            var titleContainer = findChildByHierarchyPath("allContent/titleBackContainer");

            if (titleContainer != null)
            {
                titleContainer.findChildByNameAndTypeDeep<MeshAnimator>("titleBack").setSequence(SystemStrings.str_work2);
                myTitle = titleContainer.findChildByNameAndTypeDeep<TextObjectTMP>("title");
                myTitle.setText(SystemStrings.str_autoMissionTitle.String, "");
            }

            // Middle container
            var middleContainer = findChildByHierarchyPath("allContent/content");
            // Without the content container, none of the counters, texts or buttons below are
            // looked up, and those fields stay null.
            if (middleContainer == null)
            {
                GameContext.GetLogger(LogLevel.error)?.Log($"Cannot find object = allContent/content");
                return;
            }

            // Currect middle container [Profite and Time]
            var currectMiddleContainer = middleContainer.findChildByNameAndTypeDeep<BaseObject>("provideAndTime");
            if (currectMiddleContainer != null)
            {
                myProvideContainer = currectMiddleContainer.findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");
                UIUtils.createIcon(currectMiddleContainer.findChildByNameAndTypeDeep<NIContainer>("iconContainer"), RescueTeamLevelInfoPopup.myProvideIcon);

                myTime = currectMiddleContainer.findChildByHierarchyPath("timer/text") as TextObjectTMP;
            }
            
            var workerDataMiddleContainer = middleContainer.findChildByNameAndTypeDeep<BaseObject>("workersData");
           

            // Will get the workers from the biggeast to smallest
            workerDataMiddleContainer.forEachChildren<WorkerCountControl>(control =>
            {
                myWorkerItems.Add(control);
                return true;
            });

            // So that the worker will be from smallest to biggeast
            myWorkerItems.Reverse();

            // The label texts are set once here; only the count texts beside them change later.
            var count3 = workerDataMiddleContainer.findChildByHierarchyPath("description/workersCount/label") as TextObjectTMP;

            if (count3 != null)
            {
                count3.setText("%AutoMissionWorkersStatus%", "");
                myWorkersStatus = workerDataMiddleContainer.findChildByHierarchyPath("description/workersCount/countAndBack/count") as TextObjectTMP;
            }

            var count2 = workerDataMiddleContainer.findChildByHierarchyPath("description/chanceCount/label") as TextObjectTMP;
            if (count2 != null)
            {
                count2.setText("%AutoMissionWinStatus%", "");
                myWinText = workerDataMiddleContainer.findChildByHierarchyPath("description/chanceCount/countAndBack/count") as TextObjectTMP;
            }

            // Action buttons
            myActionButtons = findChildByNameAndTypeDeep<CancelAndAcceptButtonControls>("buttons");
        }

        void setPosition()
        {
            // There is nothing to anchor to when no mission was initialized or the level button is
            // hidden.
            if (myLevelButton == null || !myLevelButton.isActive())
            {
                return;
            }

            Bounds aabb;
            var anim = myLevelButton.Back;
            var hotzone = anim.getPartByType(PartTypeEnum.hotzone);
            // The hotzone's frame bounds are preferred; without a hotzone part, the animation's
            // maximal bounds are used.
            if (hotzone != null)
            {
                aabb = hotzone.calculateFrameAABB();
            }
            else
            {
                aabb = anim.calculateMaxAABB();
            }

            var pos = anim.transform.position;
            // Places the window above the button: the button's y plus the top of its bounds plus
            // the window's own height.
            var y = pos.y + aabb.max.y + getWindowHeight();
            var horzAlign = getAlignmentHolder();

            // Centres the window on the button. For example, with button x 100, button width 40
            // and window width 200, x is 100 + 20 - 100 = 20.
            horzAlign.setAbsoluteX(pos.x + anim.getWindowWidth() / 2 - getWindowWidth() / 2);

            horzAlign.setAbsoluteY(y);

            // Passes the resulting local position to TransformDataComponent after alignment has
            // moved the window.
            TransformDataComponent.SetPosition(transform.localPosition);
        }

        private void resetData()
        {
            // Counters, profit items and the static role pool are reused between levels, so each
            // initialize starts from here.
            myAvailableWorkersRoles.Clear();
            myProvideContainer.clear();
            myWinPercent = 0f;
            myMaxSendWorkersCount = 0;

            for (int i = myWorkerItems.Count - 1; i >= 0; i--)
            {
                myWorkerItems[i].resetData();
            }
        }

        public void initialize(RescueTeamAutoLevelButtonControl levelButtonControl, LevelData levelData)
        {
            // Must run first: it empties the static role pool that initializeWorkerCountControls
            // refills and the profit container that is refilled just below.
            resetData();

            var profits = levelData.Profit;
            if (profits != null)
            {
                for (int i = 0; i < profits.GetCount(); i++)
                {
                    var control = myProvideContainer.addItem();
                    // Each profit entry becomes an icon at scale 0.6 and a plus-prefixed amount,
                    // such as +5.
                    control.setIcon(BuyItemUtil.getSpecialResourceIconName(profits.GetKey(i)), 0.6f);
                    control.setText("+" + profits.GetItem(i));
                }
            }
            
            // Computes myMaxSendWorkersCount, so the status text below has to come after it.
            initializeWorkerCountControls(levelData.Cost, levelData.CostParamNames);
            myLevelButton = levelButtonControl;
            int levelNum = levelButtonControl.CurrentLevel;

            myWorkersStatus.setText($"0/{myMaxSendWorkersCount}", "");
            setWinText();
            myTime.setText(StringUtils.secondsToMMSSTimeString(levelData.WorkTime), "");

            // The delegate captures this level number and work time; accepting sends the mission
            // and then hides the window.
            myActionButtons.setAcceptDelegate(click =>
            {
                sendOnMission(levelNum, levelData.WorkTime);

                hideWindow();
            });
            
            // Accept stays disabled until updateStatus sees at least one selected worker.
            myActionButtons.enableAcceptButton(false);
            myActionButtons.setCancelDelegate(click => { hideWindow(); });
            // Layout runs first so setPosition reads the final window size.
            layoutPreservingPosition();
            setPosition();
        }

        private void setWinText()
        {
            myWinText.setText($"{Mathf.RoundToInt(myWinPercent)}%", "");
            layoutPreservingPosition();
        }

        /// <summary>
        /// Fills the counters in two passes: first the roles the level requires and the player has,
        /// in the level's order, then random spare roles for any counters left. Costs and roles are
        /// read by the same index, so the i-th cost must belong to workerRoles[i].
        /// </summary>
        private void initializeWorkerCountControls(KeyedRegistry<Str, int> workersCost, List<Str> workerRoles)
        {
            // Collects every role the player currently has at least one of.
            for (int i = allWorkersTypes.Count - 1; i >= 0; i--)
            {
                if (LogicHelper.getAvailableWorkersCount(allWorkersTypes[i]) > 0)
                {
                    myAvailableWorkersRoles.Add(allWorkersTypes[i]);
                }
            }

            int initializedCountersCount = 0;
            for (int i = 0; i < workerRoles.Count; i++)
            {
                Str workerRole = workerRoles[i];
                int workerCost = workersCost.GetItem(i);
                myMaxSendWorkersCount += workerCost;

                // Remove both checks availability and takes the role out of the spare pool, so the
                // random fill cannot draw it again.
                if (myAvailableWorkersRoles.Remove(workerRole))
                {
                    var control = myWorkerItems[initializedCountersCount];
                    {
                        control.initialize(workerRole, (workerRole == cynologist) ? cynologistIconScale : defaultIconScale);
                        // Required-role counters change the win percentage by the role's cost.
                        // With costs 3 and 2 the total is 5, so each worker up to a role's cost is
                        // worth 100/5 = 20 percent and each extra one 2 percent. With cost 2, a
                        // count of 1 or 2 after an increment adds 20 and a count of 3 adds 2;
                        // after a decrement, 2 or more subtracts 2 and anything lower subtracts
                        // 20.
                        control.setOnClickDelegate(delta =>
                        {
                            float changePercent;
                            if (delta > 0)
                            {
                                if (control.SelectedWorkersCount > workerCost)
                                {
                                    changePercent = NeedExtraWorkerPercent;
                                }
                                else
                                {
                                    changePercent = 100f / myMaxSendWorkersCount;
                                }
                            }
                            else if (control.SelectedWorkersCount >= workerCost)
                            {
                                changePercent = -NeedExtraWorkerPercent;
                            }
                            else
                            {
                                changePercent = -100f / myMaxSendWorkersCount;
                            }

                            updateStatus(changePercent);
                        });
                    }
                    initializedCountersCount++;
                }
            }

            // Add rnd workers
            for (int i = initializedCountersCount; i < myWorkerItems.Count; i++)
            {
                Str workerRole = getRandomWorker();
                myWorkerItems[i].initialize(workerRole, (workerRole == cynologist) ? cynologistIconScale : defaultIconScale);
                myWorkerItems[i].setOnClickDelegate(delta => { updateStatus(delta); });
            }
        }

        private void changeWinPercent(float deltaPercent)
        {
            float oldPercent = myWinPercent;

            myWinPercent += deltaPercent;

            // Text and layout are refreshed only when the value actually changed.
            if (!NIMathUtils.equal(oldPercent, myWinPercent))
            {
                setWinText();
            }
        }

        private void updateStatus(float deltaPercent)
        {
            changeWinPercent(deltaPercent);

            int totalSelectedWoorkers = 0;

            for (int i = myWorkerItems.Count - 1; i >= 0; i--)
            {
                int selectedCount = myWorkerItems[i].SelectedWorkersCount;
                totalSelectedWoorkers += selectedCount;
            }

            myWorkersStatus.setText($"{totalSelectedWoorkers}/{myMaxSendWorkersCount}", "");
            myActionButtons.enableAcceptButton(totalSelectedWoorkers > 0);

            // When the selected total equals the level's total cost, every increment button is
            // disabled; otherwise all are enabled.
            bool notEnoughWorkers = (myMaxSendWorkersCount == totalSelectedWoorkers);

            for (int i = myWorkerItems.Count - 1; i >= 0; i--)
            {
                myWorkerItems[i].enableIncButton(!notEnoughWorkers);
            }
        }

        static Str getRandomWorker()
        {
            int roleNumber = myAvailableWorkersRoles.Count;
            if (roleNumber == 0)
            {
                // An empty pool yields Str.Empty instead of a role.
                return Str.Empty;
            }

            int workerIndex = NIMathUtils.randomNormal(0, roleNumber);
            Str role = myAvailableWorkersRoles[workerIndex];

            // The drawn role is removed, so the next call picks from the remaining ones.
            myAvailableWorkersRoles.Remove(role);
            return role;
        }

        /// <summary>
        /// Writes the mission under autoMissions and the level number in the user profile, storing
        /// the win percentage and one name/count entry for each counter with workers selected.
        /// Those workers are reserved as each entry is written.
        /// </summary>
        private void sendOnMission(int levelNum, int workTime)
        {
            var model = GameContext.userProfile;

            JsonSerializer autoMissions = model.GetObject("autoMissions");

            // The autoMissions object is created on first use and reused afterwards.
            if (autoMissions == null)
            {
                autoMissions = new JsonSerializer();
                model.AddObject("autoMissions", autoMissions);
            }

            JsonSerializer levelData = autoMissions.addObject(levelNum.ToString());
            levelData.add("winPercent", myWinPercent);

            JsonSerializer.Array workers = levelData.addArray("workers");
            for (int i = 0; i < myWorkerItems.Count; i++)
            {
                int selectedWorkersCount = myWorkerItems[i].SelectedWorkersCount;

                if (selectedWorkersCount > 0)
                {
                    JsonSerializer worker = workers.addItem();

                    Str role = myWorkerItems[i].WorkerRole;
                    LogicHelper.reserveWorkersCount(role, selectedWorkersCount);

                    worker.add("name", role);
                    worker.add("count", selectedWorkersCount);
                }
            }

            // Stores the work time as timed data under a key such as 5_MISSION_TIME for level 5.
            // The profile is then saved before the button starts its mission updater.
            GameContext.userProfile.SetTimedData(Str.create($"{levelNum}_MISSION_TIME"), workTime);
            model.SaveProfile(false);

            myLevelButton.runMissionUpdater(workTime);
        }

        protected override void onShowWindow()
        {
            // Registered as a tooltip-type window while shown and removed again on hide.
            GameContext.windowManager.addWindow(this, WindowType.Tooltip);
            setActive(true);
        }

        protected override void onHideWindow()
        {
            GameContext.windowManager.removeWindow(this);
            setActive(false);
        }

        public bool isOpened(int levelNum)
        {
            // True only for the level the window was last initialized for, and only while the
            // window is active.
            return myLevelButton != null && isActive() && myLevelButton.CurrentLevel == levelNum;
        }
    }
}
