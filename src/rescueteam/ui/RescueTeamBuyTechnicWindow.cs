/*
 * Holds a single lazily created window for buying technic workers, with one item per technic role.
 * initialize builds the items from the first Technic TrainWorkersData entry. It stores them in the
 * static myItems list in data order, so reInitialize can pair data index i with myItems[i].
 * reInitialize derives counts, buy-button state, locks and cost from current profile data, and
 * runs on each show, after each purchase and on BuyTechnicWindowUpdateEvent. openWindow toggles:
 * it closes the window if it is already active, otherwise it updates the total counter and makes
 * the window current.
 */
using System.Collections.Generic;
using App;
using Events;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.ui.levelui;
using ni.ui.windows;
using ni.ui.windows.notification;
using ni.utils.str;
using ni.utils.ui;
using rescueteam.utils;
using UnityEngine;

namespace rescueteam.ui {
    /// <summary>
    /// On the first call the window is created, parked, initialized, placed at the right side and
    /// then deactivated, so it starts hidden. Later calls return the same instance.
    /// </summary>
    public abstract class RescueTeamBuyTechnicWindowClass {
        private static RescueTeamBuyTechnicWindow windowInstance;

        public static RescueTeamBuyTechnicWindow getInstance() {
            if (windowInstance == null) {
                windowInstance = AnimatorRegistry.createFromJson<RescueTeamBuyTechnicWindow>(ConfigConstants.BaseWindowName());
                WindowManager.park(windowInstance);
                windowInstance.initialize();
                LevelUIBase.placeWindowAtRightSide(windowInstance, 0, -1.6f);
                windowInstance.setActive(false);
            }
            return windowInstance;
        }
    }

    public class RescueTeamBuyTechnicWindow : LevelUISingularWindow {
        /// <summary>
        /// Static and filled in initialize. reInitialize indexes it with the current technic data
        /// list, so it needs at least as many entries, in the same order.
        /// </summary>
        private static readonly List<MeshAnimator> myItems = new List<MeshAnimator>();
        private TextObjectTMP myTotalCountText;
        private SliderControlNew mySliderControlNew;
        public override void onObjectCreated () {
            base.onObjectCreated();
            name = "technicWindow ";
            BuyItemUtil.setWindowName(this, "%technicWindow%");
        }

        public override void initialize() {
            MeshAnimatorContainer container = findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            // Clearing first keeps a repeated initialize from adding a second set of items.
            container.clear();

            IReadOnlyList<TrainWorkersData> technicData = TrainWorkersData.getTrainWorkersData(WorkerType.Technic);

            // With no data, it logs and returns before the counter, event listener, slider and
            // base.initialize are set up. myTotalCountText and mySliderControlNew then stay null.
            if (technicData == null || technicData.Count == 0) {
                GameContext.GetLogger(LogLevel.error)?.Log("red", "technicData=null");
                return;
            }

            // Only the first Technic entry is used; its getWorkers list supplies one item per
            // role.
            IReadOnlyList<TrainWorkersData> techickList = technicData[0].getWorkers();
            myItems.Clear();

            for (int i = 0; i < techickList.Count; i++) {
                TrainWorkersData technicData2 = techickList[i];

                MeshAnimator item = container.addItem();

                initItem(item, technicData2);
                myItems.Add(item);

                addConditionDataForNotifications(technicData2);
            }
            
            MeshAnimator counter = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("trainingcenter.workerscount"));
            BaseObject backItemReference = this.findChildByNameAndTypeDeep<BaseObject>("itemBack");
            
            addChild(counter, BaseObject.defaultChildPosition);
            // The counter is attached below the "itemBack" object through a tail layout, so it
            // follows that object on each layout.
            addTailLayout(new CenterTopLayout(counter, backItemReference, Anchor.BOTTOM, 0.62f, 0.02f));

            myTotalCountText = counter.findChildByNameAndTypeDeep<TextObjectTMP>("text");

            listenEvents<BuyTechnicWindowUpdateEvent>(
                (BuyTechnicWindowUpdateEvent evt) => {
                    reInitialize();
                }
            );

            // Layout runs before the window is hidden and before the scroll control is created
            // from it.
            layout();

            hideWindow();
            mySliderControlNew = BuyItemUtil.createScrollButton(this);

            base.initialize();
        }

        /// <summary>
        /// Each condition key registers a check that uses this worker's isAvailable, under the
        /// BuyTechnicButton type. This is what ties the button's notification to these conditions.
        /// </summary>
        private static void addConditionDataForNotifications(TrainWorkersData workerData) {
            IIndexedMap<Str, int> conditions = workerData.Conditions;
            
            if (conditions != null) {
                for (int i = conditions.GetCount() - 1; i >= 0; i--) {
                    NotificationManager.addNotificationCheck(conditions.GetKey(i), workerData.isAvailable, UIButtonType.BuyTechnicButton);
                }
            }
        }

        /// <summary>
        /// This sets the initial item. For example, MaxWorkersCount 5 with 2 bought shows free "3"
        /// and bought "2".
        /// </summary>
        private void initItem(MeshAnimator item, TrainWorkersData workerData) {
            int boughtWorkersCount = LogicHelper.getBoughtWorkersCount(workerData.WorkerRole);
            int maxWorkersCount = workerData.MaxWorkersCount;

            MeshAnimator bigIcon = BuyItemUtil.setBigIconForItem(item, workerData.BigIcon, workerData.BigIconSequence, workerData.BigIconPosition, workerData.BigIconScale);

            BuyItemUtil.setResName(item, workerData.Title);
            BuyItemUtil.setInfoIcon(item, workerData.Title, workerData.LockDescription);
            ButtonControl buyButton = BuyItemUtil.setBuyButton(item, "%buyTechnic%");
            BuyItemUtil.addLabelToButton(buyButton, Str.create(workerData.WorkerRole.String + "_buyButton"));
            BuyItemUtil.setMainBaseMoneyCostAndStatusText(item, workerData.Cost, SpecialResource.GLOBAL_COINS, out TextObjectTMP freeCount, out TextObjectTMP boughtCount, "%freeTechCount%", "%currentTechCount%");
            
            freeCount.setText((maxWorkersCount - boughtWorkersCount).ToString(), "");
            boughtCount.setText((boughtWorkersCount).ToString(), "");

            buyButton.setListener(
                (ButtonBaseControl click) => {
                    // Clicks on a disabled button do nothing. After a purchase, the counts are
                    // read again and every item is refreshed through reInitialize.
                    if (buyButton.isButtonEnabled()) {
                        BuyItemUtil.buyWorker(workerData.WorkerRole, workerData.Cost);
                        
                        boughtWorkersCount = LogicHelper.getBoughtWorkersCount(workerData.WorkerRole);
                        maxWorkersCount = workerData.MaxWorkersCount;
                        
                        freeCount.setText((maxWorkersCount - boughtWorkersCount).ToString(),"");
                        boughtCount.setText((boughtWorkersCount).ToString(),"");

                        reInitialize();
                    }
                }
            );

            // Every item starts in the unlocked state. The real lock state is applied by
            // reInitialize when the window is shown.
            BuyItemUtil.setItemState(item, bigIcon, true);
        }

        /// <summary>
        /// This counts the roles whose isAvailable is true. StringUtils.getStatusString formats
        /// that number against the item count with a '/' separator and the localized label keys.
        /// </summary>
        private void setOpenedWorkersCountText() {
            IReadOnlyList<TrainWorkersData> techickList = TrainWorkersData.getTrainWorkersData(WorkerType.Technic)[0].getWorkers();
            int techickAvailableCount = 0;

            for (int i = 0, iCount = techickList.Count; i < iCount; i++) {
                if (techickList[i].isAvailable()) {
                    techickAvailableCount++;
                }
            }

            myTotalCountText.setText(StringUtils.getStatusString(techickAvailableCount, myItems.Count, '/', new[] { "%technicCount%", " " }), "");
        }
        
        /// <summary>
        /// The method is static, so the event listener and the buy callbacks can call it without an
        /// instance. It works on the shared myItems list.
        /// </summary>
        private static void reInitialize() {
            IReadOnlyList<TrainWorkersData> technicData = TrainWorkersData.getTrainWorkersData(WorkerType.Technic)[0].getWorkers();

            for (int i = 0; i < technicData.Count; i++) {
                TrainWorkersData workerData = technicData[i];
                MeshAnimator item = myItems[i];

                int boughtWorkersCount = LogicHelper.getBoughtWorkersCount(workerData.WorkerRole);
                int maxWorkersCount = workerData.MaxWorkersCount;

                MeshAnimator icon = BuyItemUtil.getBigIcon(item);
                ButtonControl buyButton = BuyItemUtil.setBuyButton(item, "%buyTechnic%");

                // If the role is locked, condition supplies the text shown on the locked item.
                if (workerData.isAvailable(out Str condition)) {
                    BuyItemUtil.getStatusText(item, out TextObjectTMP freeCount, out TextObjectTMP boughtCount);

                    freeCount.setText((maxWorkersCount - boughtWorkersCount).ToString(),"");
                    boughtCount.setText((boughtWorkersCount).ToString(),"");
                    
                    // Example: 3 bought of a maximum of 3 disables the button. Below the maximum,
                    // the button is enabled only when there are enough resources.
                    if (boughtWorkersCount < maxWorkersCount) {
                        buyButton.setActive(true);
                        buyButton.setButtonEnabled(workerData.isEnoughResources(), true);
                    } else {
                        buyButton.setButtonEnabled(false, true);
                    }

                    BuyItemUtil.setItemState(item, icon, true);
                } else {
                    buyButton.setButtonEnabled(false, true);
                    BuyItemUtil.setItemState(item, icon, false, condition.String);
                }

                // The cost display is refreshed for every item, locked or not.
                BuyItemUtil.setupSpecialResourceCost(item, SpecialResource.GLOBAL_COINS, workerData.Cost);
            }
        }

        public override void openWindow() {
            if (isActive()) {
                LevelUIBase.closeCurrentWindow();
                return;
            }
            
            setOpenedWorkersCountText();
            
            LevelUIBase.setCurrentWindow(this);
        }

        /// <summary>
        /// The items are refreshed and the list is scrolled back to the top before the base show
        /// logic and a final layout.
        /// </summary>
        protected override void onShowWindow() {
            reInitialize();
            mySliderControlNew.setPercent(0);
            base.onShowWindow();
            layout();
        }
    }
}
