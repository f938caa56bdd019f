/*
 * Holds a single lazily created two-tab window for buying worker-base buildings and decorations.
 * createItems reads both building lists from the game data model, clones the item container for
 * the decor tab and attaches each tab to its container. It then fills both containers and records
 * every data/item pair in myDataAndView. setupItemState works out an item's lock, buy-button
 * state, counts and cost; item creation and reInitialize both go through it. The window returns to
 * the worker-base tab when a base level loads or a tutorial pause happens in one, and refreshes
 * every item on each open.
 */
using System;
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
using ni.ui.levelui;
using ni.ui.windows;
using ni.ui.windows.notification;
using ni.utils.calc;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;
using rescueteam.utils;

namespace rescueteam.ui {
    /// <summary>
    /// On the first call the window is created, parked, initialized, placed at the left side and
    /// deactivated, so it starts hidden.
    /// </summary>
    public abstract class RescueTeamMainBaseBuildingWindowClass {
        private static RescueTeamMainBaseBuildingWindow windowInstance;

        public static RescueTeamMainBaseBuildingWindow getInstance() {
            if (windowInstance == null) {
                windowInstance = AnimatorRegistry.createFromJson<RescueTeamMainBaseBuildingWindow>(ConfigConstants.BaseWindowName());
                WindowManager.park(windowInstance);
                windowInstance.initialize();
                LevelUIBase.placeWindowAtLeftSide(windowInstance, 0, -1.6f);
                windowInstance.setActive(false);
            }
            return windowInstance;
        }
    }

    public class RescueTeamMainBaseBuildingWindow : RescueTeamCreateBuildingWindow {
        /// <summary>
        /// Decor items get the decor buy title and all other building types the building title; see
        /// getButtonTitle.
        /// </summary>
        private static readonly Str str_buyBuildingTitle = Str.create("%buyBuilding%");
        private static readonly Str str_buyDecorTitle = Str.create("%buyDecor%");
        /// <summary>
        /// This is the lock text for decor whose required level has not been completed.
        /// </summary>
        private static readonly Str str_decor_unavailable = Str.create("%obj_locked%");

        /// <summary>
        /// Null until the first selectTab, so the first selection has no tab to disable.
        /// </summary>
        private TabButtonControl myCurrentTab;

        private MeshAnimatorContainer myWorkerBaseContainer;
        private MeshAnimatorContainer myDecorContainer;
        private TabButtonControl myWorkerBaseTab;
        private TabButtonControl myDecorTab;

        public override void onObjectCreated() {
            base.onObjectCreated();

            listenEvents<LevelLoadedEvent>(
                (LevelLoadedEvent evt) => {
                    if (evt.levelObject is RescueTeamBaseLevel) {
                        resetWindowState();
                    }
                }
            );

            listenEvents<GameplayPauseEvent>(
                (GameplayPauseEvent evt) => {
                    // Only a pause caused by the tutorial while a base level is loaded resets the
                    // window.
                    if (TimeManager.PauseByTutorial && (LevelObject.getLevelObject() as RescueTeamBaseLevel) != null) {
                        resetWindowState();
                    }
                }
            );
        }

        protected override void createItems() {
            RescueTeamGameDataModel gameDataModel = GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>();
            List<BuildingData> buildings = gameDataModel.getBuildingData(BuildingType.workerBase);
            List<BuildingData> decors = gameDataModel.getBuildingData(BuildingType.decor);

            myWorkerBaseContainer = findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            // The decor container is cloned from the worker-base container before either one is
            // filled.
            myDecorContainer = ItemContainer<MeshAnimator>.clone<MeshAnimatorContainer>(myWorkerBaseContainer);

            MeshAnimator tabs = BuyItemUtil.addTwoTabs(this);
            myWorkerBaseTab = tabs.findChildByNameAndTypeDeep<TabButtonControl>("tab1");
            myWorkerBaseTab.Text.setText("%mainBuilding%", "");
            myWorkerBaseTab.setTabButtonListener(() => { selectTab(myWorkerBaseTab); });
            myWorkerBaseTab.setContainer(myWorkerBaseContainer);

            myDecorTab = tabs.findChildByNameAndTypeDeep<TabButtonControl>("tab2");
            myDecorTab.Text.setText("%decorBuilding%", "");
            myDecorTab.setTabButtonListener(() => { selectTab(myDecorTab); });
            myDecorTab.setContainer(myDecorContainer);

            // The decor container starts hidden, matching the worker-base tab that initialize
            // selects.
            myDecorContainer.setActive(false);

            for (int i = 0; i < buildings.Count; i++) {
                MeshAnimator item = myWorkerBaseContainer.addItem();
                BuildingData buildingData = buildings[i];
                initializeItem(item, buildingData);
                myDataAndView.add(buildingData, item);
                // Notification checks are registered for worker bases only, not for decor.
                addConditionDataForNotifications(buildingData);
            }

            for (int i = 0; i < decors.Count; i++) {
                MeshAnimator item = myDecorContainer.addItem();
                initializeItem(item, decors[i]);
                myDataAndView.add(decors[i], item);
            }

            layout();
            myDecorContainer.IgnoredChildForResize = true;
        }

        /// <summary>
        /// Each special-cost entry's name registers a check that uses the building's
        /// isAvailableInProfile, under the CreateBuildingButton type.
        /// </summary>
        private static void addConditionDataForNotifications(BuildingData buildingData) {
            IReadOnlyList<CalcVar> conditions = buildingData.SpecialCost;
            
            if (conditions != null) {
                for (int i = conditions.Count - 1; i >= 0; i--) {
                    NotificationManager.addNotificationCheck(conditions[i].getName(), buildingData.isAvailableInProfile, UIButtonType.CreateBuildingButton);
                }
            }
        }

        public override void initialize() {
            base.initialize();
            // After base initialization the worker-base tab is selected, which puts its container
            // into the slider.
            selectTab(myWorkerBaseTab);

            layout();
        }

        private void initializeItem(MeshAnimator item, BuildingData buildingData) {
            BuyItemUtil.setResName(item, buildingData.myName);
            BuyItemUtil.setInfoIcon(item, buildingData.myName, buildingData.myDescription);

            ButtonControl buyButton = BuyItemUtil.setBuyButton(item, getButtonTitle(buildingData).String);
            BuyItemUtil.addLabelToButton(buyButton, Str.create(buildingData.myRole.String + "_buyButton"));

            buyButton.setListener(
                (ButtonBaseControl btn) => {
                    // Availability and affordability are checked again at click time. On success
                    // the building is created and the window closes.
                    if (buildingData.isAvailableInProfile() && BuildingCreationManager.canDoActionsAndSpend(buildingData)) {
                        RescueTeamBuildingCreationManager.createBuilding(buildingData);
                        LevelUIBase.closeCurrentWindow();
                    }
                }
            );

            BuyItemUtil.setBigIconForItem(item, buildingData.myIconName, buildingData.myIconSequence, buildingData.myIconPosition, buildingData.myIconScale);

            // Only the first cost entry is used. Its name must exactly match a SpecialResource
            // member, or Enum.Parse throws.
            CalcVar cost = buildingData.myCost[0];
            SpecialResource resource = (SpecialResource)Enum.Parse(typeof(SpecialResource), cost.getName().String);
            BuyItemUtil.setMainBaseMoneyCostAndStatusText(item, (int)cost.getValue(), resource, out TextObjectTMP freeCount, out TextObjectTMP totalCount, "%freeBuild%", "%totalBuild%");

            setupItemState(item, buildingData, buyButton);
        }
        
        /// <summary>
        /// Example: myMaxCount 4 with 1 built shows free "3" and total "1". When myMaxCount is 0 or
        /// less, the free label is hidden but its text is still set.
        /// </summary>
        private void setCountTexts(BaseObject freeLabel, BaseObject totalCount, BuildingData buildingData) {
            TextObjectTMP freeCountTextObjectTMP = freeLabel.findChildByHierarchyPath("countAndBack/count") as TextObjectTMP;
            TextObjectTMP totalCountTextObjectTMP = totalCount.findChildByHierarchyPath("countAndBack/count") as TextObjectTMP;

            int builtCount = buildingData.getBuiltCount();
            int maxCount = buildingData.myMaxCount;

            if (buildingData.myMaxCount > 0) {
                freeLabel.setActive(true);
            } else {
                freeLabel.setActive(false);
            }

            freeCountTextObjectTMP.setText((maxCount - builtCount).ToString(),"");
            totalCountTextObjectTMP.setText((builtCount).ToString(),"");
        }

        private Str getButtonTitle(BuildingData buildingData) {
            if (buildingData.myBuildingType == BuildingType.decor) {
                return str_buyDecorTitle;
            }

            return str_buyBuildingTitle;
        }

        /// <summary>
        /// Before myWorkerBaseTab exists, events that arrive here do nothing.
        /// </summary>
        public void resetWindowState() {
            if (myWorkerBaseTab != null) {
                selectTab(myWorkerBaseTab);
                reInitialize();
            }
        }

        /// <summary>
        /// This walks every recorded pair, covering both tabs, and sets the button title again
        /// before applying the state.
        /// </summary>
        private void reInitialize() {
            for (int i = 0; i < myDataAndView.GetCount(); i++) {
                BuildingData buildingData = myDataAndView.GetKey(i);
                MeshAnimator item = myDataAndView.GetItem(i);
                ButtonControl buyButton = BuyItemUtil.setBuyButton(item, getButtonTitle(buildingData).String);

                setupItemState(item, buildingData, buyButton);
            }
        }

        private void setupItemState(MeshAnimator item, BuildingData buildingData, ButtonControl buyButton) {
            MeshAnimator icon = BuyItemUtil.getBigIcon(item);

            BaseObject freeCountBaseObject = item.findChildByNameAndTypeDeep<BaseObject>("freeCount");
            BaseObject totalCountBaseObject = item.findChildByNameAndTypeDeep<BaseObject>("totalCount");

            bool isAvailable = buildingData.isAvailableInProfile(out Str condition);
            bool isMaxCount = buildingData.isBuildLimitAchieved();
            bool isEnoughCost = buildingData.isEnoughCostInProfile();
            setCountTexts(freeCountBaseObject, totalCountBaseObject, buildingData);

            // Decor is unlocked by completing its minimum level. Other buildings are unlocked by
            // profile availability, which also supplies the lock text.
            if (buildingData.myBuildingType == BuildingType.decor) {
                if (LogicHelper.isLevelWasCompleted(buildingData.myMinLvl)) {
                    BuyItemUtil.setItemState(item, icon, true);
                    buyButton.setActive(true);
                } else {
                    BuyItemUtil.setItemState(item, icon, false, str_decor_unavailable.String);
                    buyButton.setActive(false);
                }
            } else {
                if (isAvailable) {
                    BuyItemUtil.setItemState(item, icon, true);
                    buyButton.setActive(true);
                } else {
                    BuyItemUtil.setItemState(item, icon, false, condition.String);
                    buyButton.setActive(false);
                }
            }

            // Reaching the build limit disables the button even when the cost can be paid.
            // Otherwise the button's enabled state follows whether the cost is affordable.
            if (isMaxCount) {
                buyButton.setButtonEnabled(false, true);
            } else {
                buyButton.setButtonEnabled(isEnoughCost, true);
            }

            // The cost text is reached through the named children "block3" and then
            // "statuspanel.component.rescount".
            TextObjectTMP countTextObject = item.findChildByNameAndTypeDeep<BaseObject>("block3").findChildByNameAndTypeDeep<BaseObject>("statuspanel.component.rescount").findChildByNameAndTypeDeep<TextObjectTMP>("text");
            CalcVar cost = buildingData.myCost[0];
            SpecialResource resource = (SpecialResource)Enum.Parse(typeof(SpecialResource), cost.getName().String);
            BuyItemUtil.setupSpecialResourceCost(countTextObject, resource, (int) cost.getValue());
        }

        /// <summary>
        /// The old tab is disabled before the new one is enabled. The slider then switches to the
        /// new tab's container.
        /// </summary>
        private void selectTab(TabButtonControl tab) {
            if (myCurrentTab != null) {
                myCurrentTab.disableTab();
            }

            tab.enableTab();
            mySlider.changeContent(tab.getContainer());
            myCurrentTab = tab;
        }

        /// <summary>
        /// A second call while the window is open closes it. Otherwise the slider scrolls to the
        /// top and all items are refreshed before the window becomes current.
        /// </summary>
        public override void openWindow() {
            if (isActive()) {
                LevelUIBase.closeCurrentWindow();
                return;
            }
            mySlider.setPercent(0);
            reInitialize();
            LevelUIBase.setCurrentWindow(this);
        }
    }
}
