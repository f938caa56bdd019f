/*
 * Builds and drives a window with three worker-hiring offers, each paid for in food. initialize
 * finds the status counters and subscribes to worker-count events and the busy-workers variable.
 * It then creates one item per offer, each with a buy button and listeners on the food and
 * warehouse variables. A change to either variable, or showing the window, re-runs onCostUpdate
 * for each offer. That call shows or hides the button by available worker capacity and enables it
 * by the food balance. Buying registers the workers, raises the bought counter, deducts food and
 * calls openWindow.
 */
using System.Collections.Generic;
using App;
using Components;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.game.logic.workqueue;
using ni.ui;
using ni.ui.controls;
using ni.ui.windows;
using ni.utils.calc;
using ni.utils.str;
using ni.utils.ui;
using rescueteam.utils;
using UnityEngine;

namespace rescueteam.ui
{
    public class BuyWorkerWindow : LevelUISingularWindow
    {
        private readonly Str smallWorkerIco = Str.create("workericolarge");
        /// <summary>
        /// Prefix of each offer's large icon; offer i appends i + 1, so the three offers use
        /// suffixes 1, 2 and 3.
        /// </summary>
        private const string bigWorkerIco = "hiringsection1itm";
        /// <summary>
        /// Prices shown on the items, indexed by loop index i; offer i hires i + 1 workers, so
        /// index 0 means one worker for 60 food.
        /// </summary>
        private readonly int[] cost = {60,80,100};
        /// <summary>
        /// Prices used for deducting and for affordability checks, indexed by workersCount - 1; it
        /// needs at least buttonsCount entries.
        /// </summary>
        private static readonly int[] costs = {60,80,100};
        /// <summary>
        /// Static and assigned in initialize; the buy handlers and onCostUpdate read it, so they
        /// depend on initialize having run first.
        /// </summary>
        private static CalcVar foodVar;
        private static CalcVar myBuildVar;
        /// <summary>
        /// Name of the variable holding the running total of bought workers; each purchase adds its
        /// worker count to it.
        /// </summary>
        public static readonly Str str_boughtWorkersVariable = Str.create("catBought");
        private static readonly Str str_food = Str.create("food");
        private static readonly Str testDescription = Str.create("%worker_infoDesc%");
        private static readonly Str buttonTitle = Str.create("%buyWorker%");
        private static readonly Str str_buildWarehouse = Str.create("%build_warehouse%");

        private TextObjectTMP freeCount;
        private TextObjectTMP totalCount;
        private TextObjectTMP availableCount;
        /// <summary>
        /// Number of offers built; offer i hires i + 1 workers.
        /// </summary>
        private const int buttonsCount = 3;
        /// <summary>
        /// These three lists are filled together in offer order, so index i in each refers to the
        /// same offer; onShowWindow relies on that.
        /// </summary>
        private List<MeshAnimator> myItemControls = new List<MeshAnimator>();
        private List<MeshAnimator> myBigIconControls = new List<MeshAnimator>();
        private List<ButtonControl> myButtonControls = new List<ButtonControl>();
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            BuyItemUtil.setWindowName(this, "%workerWindow%");
            BuyItemUtil.hideMask(this);
        }

        /// <summary>
        /// Old and new values are ignored because updateWorkersCount reads fresh counts from the
        /// worker component.
        /// </summary>
        private void workerValueListener(CalcVar calcVar, float oldValue, float newValue)
        {
            updateWorkersCount();
        }

        private void updateWorkersCount()
        {
            // The all-workers count feeds the total label and the available count feeds the free
            // label; both are clamped to 0..99, so 120 shows as 99.
            int freeWorkersCount = UnitWorkComponent.CountAllWorkers(SystemStrings.str_worker);
            int free = UnitWorkComponent.CountAvailableWorkers(SystemStrings.str_worker);
            totalCount.setText(StringUtils.formatInt(Mathf.Clamp(freeWorkersCount, 0, 99)));
            freeCount.setText(StringUtils.formatInt(Mathf.Clamp(free, 0, 99)));
        }

        public override void initialize()
        {
            MeshAnimator infoIcons = BuyItemUtil.addWorkersStatusContainer(this);
            BaseObject freeItem = infoIcons.findChildByNameAndTypeDeep<BaseObject>("freeCount");
            BaseObject totalItem = infoIcons.findChildByNameAndTypeDeep<BaseObject>("totalCount");
            BaseObject availableItem = infoIcons.findChildByNameAndTypeDeep<BaseObject>("availableCount");
            // Each status entry has a "label" child that gets a localization key and a "count"
            // child kept in a field for later updates.
            freeItem.findChildByNameAndTypeDeep<TextObjectTMP>("label")
                .setText("%freeLevelWorkers%");
            totalItem.findChildByNameAndTypeDeep<TextObjectTMP>("label")
                .setText("%totalWorker%");
            availableItem.findChildByNameAndTypeDeep<TextObjectTMP>("label")
                .setText("%availableWorkers%");
            freeCount = freeItem.findChildByNameAndTypeDeep<TextObjectTMP>("count");
            totalCount = totalItem.findChildByNameAndTypeDeep<TextObjectTMP>("count");
            availableCount = availableItem.findChildByNameAndTypeDeep<TextObjectTMP>("count");

            // Events for roles other than the worker role are ignored.
            listenEvents<WorkersAmountAtBaseChangedEvent>(evt =>
            {
                if (evt.ROLE == SystemStrings.str_worker)
                {
                    updateWorkersCount();
                }
            });

            CalcVar workerValue = GameContext.logicManager.getVariable(SystemStrings.str_busyWorkers, 0.0f);
            ulong myWorkersFreeListenerHolder =
                GameContext.logicManager.getVariable(SystemStrings.str_busyWorkers, 0.0f).addValueListener(workerValueListener);
            // Detaches the value listener by its id when the window is destroyed, so the variable
            // stops calling into it.
            addDestroyHandler(() => { workerValue.removeValueListener(myWorkersFreeListenerHolder); });
            // Fills the counters once now, because the listeners only react to later changes.
            updateWorkersCount();

            Str icon = LogicHelper.getIconName(str_food);
            var itemContainer = findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            // Existing items are cleared before the offers are added.
            itemContainer.clear();

            foodVar = GameContext.logicManager.getVariable(str_food, 0.0f);
            myBuildVar = GameContext.logicManager.getVariable(RescueTeamStrings.str_warehouseBaseVar, 0.0f);
            LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
            for (int i = 0; i < buttonsCount; i++)
            {
                // For i = 0 the description key is "%0worker%".
                Str workerDesc = Str.create("%" + i + "worker%");
                MeshAnimator item = itemContainer.addItem();
                MeshAnimator bigIcon =
                    BuyItemUtil.setBigIconForItem(item, Str.create(bigWorkerIco + (i + 1)), null,
                        Vector2.zero, Vector2.zero);

                BuyItemUtil.setInfoIcon(item, workerDesc, testDescription);
                BuyItemUtil.setProduceInfo(item, smallWorkerIco, i + 1, 0.8f);
                BuyItemUtil.setResName(item, workerDesc);
                BuyItemUtil.setCost(item, "%need%", icon, foodVar, cost[i]);

                ButtonControl buyButton = BuyItemUtil.setBuyButton(item, buttonTitle.String);
                // Copied inside the loop, so each closure captures its own count (1, 2 or 3)
                // rather than the shared loop variable.
                int workersCount = i + 1;
                BuyItemUtil.addLabelToButton(buyButton, Str.create("buyWorkers" + workersCount + "_buyButton"));
                // Pressing the second offer registers 2 workers, adds 2 to the bought counter,
                // deducts costs[1] = 80 food, then calls openWindow.
                buyButton.setListener((btn) =>
                {
                    UnitWorkQueue.registerWorkersAmount(SystemStrings.str_worker, workersCount);
                    var workersVariable = GameContext.logicManager.getVariable(str_boughtWorkersVariable, 0.0f);
                    // If the counter variable is missing, the purchase still goes through; only
                    // the counter update is skipped, and a debug line is logged.
                    if (workersVariable != null)
                    {
                        workersVariable.inc(workersCount);
                    }
                    else
                    {
                        GameContext.GetLogger(LogLevel.debug)?.Log("BoughtWorkersCount variable not found");
                    }

                    foodVar.dec(costs[workersCount - 1]);
                    openWindow();
                });

                // Both listeners re-run onCostUpdate for this offer, so affordability and capacity
                // follow changes to food or the warehouse variable.
                ulong listenerId = foodVar.addValueListener((calcVar, oldValue, newValue) =>
                {
                    onCostUpdate(item, bigIcon, buyButton, workersCount);
                });
                ulong buildBaseListener = myBuildVar.addValueListener((calcVar, oldValue, newValue) =>
                {
                    onCostUpdate(item, bigIcon, buyButton, workersCount);
                });
                myItemControls.Add(item);
                myBigIconControls.Add(bigIcon);
                myButtonControls.Add(buyButton);

                // The static variables outlive the items, so each item removes its two listeners
                // when it is destroyed.
                item.addDestroyHandler(() =>
                {
                    foodVar.removeValueListener(listenerId);
                    myBuildVar.removeValueListener(buildBaseListener);
                });
                BuyItemUtil.setItemState(item, bigIcon, true);
            }


            // The window is laid out and then hidden; the offers are refreshed when it is shown.
            layout();
            hideWindow();
            base.initialize();
        }

        protected override void onShowWindow()
        {
            // Every offer is refreshed on show, so its state matches current values even if no
            // variable has changed.
            for (int i = 0; i < myItemControls.Count; i++)
            {
                onCostUpdate(myItemControls[i], myBigIconControls[i], myButtonControls[i], i + 1);
            }

            base.onShowWindow();
        }

        /// <summary>
        /// Example with 2 available workers and 70 food: offer 1 (60 food) is shown and enabled;
        /// offer 2 (80 food) is shown but disabled with the not-enough-resources text; offer 3 is
        /// hidden and its item gets the build-warehouse text.
        /// </summary>
        private void onCostUpdate(MeshAnimator item, MeshAnimator bigIcon, ButtonControl buyButton, int workersCount)
        {
            var enoughRes = isEnoughRes(foodVar, costs[workersCount - 1]);
            var availableWorkersCount = RescueTeamBootManager.getAvailableWorkersCount();
            // Each offer rewrites the shared available label, and every call writes the same
            // value.
            availableCount.setText(StringUtils.formatInt(Mathf.Clamp(availableWorkersCount, 0, 99)));

            var isEnoughSpace = workersCount <= availableWorkersCount;
            buyButton.setActive(isEnoughSpace);
            buyButton.setButtonEnabled(enoughRes, true);
            if (isEnoughSpace && !enoughRes)
            {
                buyButton.setDisabledDescription(RescueTeamStrings.str_notEnoughResources);
            }

            // The build-warehouse text is passed only when capacity is short; otherwise null is
            // passed.
            BuyItemUtil.setItemState(item, bigIcon, true, isEnoughSpace ? null : str_buildWarehouse.String);
        }

        /// <summary>
        /// A value equal to the cost counts as enough.
        /// </summary>
        private static bool isEnoughRes(CalcVar calcVar, int foodCost)
        {
            if (calcVar.getValue() < foodCost) return false;

            return true;
        }
    }
}
