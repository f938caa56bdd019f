/*
 * Lists the production buildings from the game data model in a lazily created singleton window.
 * Each item shows an icon, name, info, profit, cost and a buy button, and its availability is
 * recomputed whenever a cost or worker variable changes. Buying starts placement through
 * RescueTeamBuildingCreationManager. While a building is being placed, mouse clicks finalize or
 * cancel it. Click handling is enabled on level initialization and disabled on level unload.
 */
using System.Collections.Generic;

using ni.animation;
using ni.events;
using ni.utils.str;
using ni.utils.calc;

using ni.ui.controls;
using ni.ui.levelui;
using ni.game.logic;
using rescueteam.utils;
using ni.game.based;
using ni.game.logic.features;
using ni.game.tutorial;
using ni.ui;
using ni.serialization;
using ni.ui.windows;
using ni.utils;
using ni.utils.ui;

using ni.animation.mesh;
using ni.game.based.text;
using ni.ui.controls.scroll;
using UnityEngine;

using App;
using Collections;
using Components;
using Events;



namespace rescueteam.ui
{
    public abstract class RescueTeamCreateBuildingWindowClass
    {
        private static RescueTeamCreateBuildingWindow windowInstance;
        /// <summary>
        /// The first call builds the window from JSON, parks it, initializes it, places it at the
        /// left side and hides it; later calls return the same instance.
        /// </summary>
        public static RescueTeamCreateBuildingWindow getInstance()
        {
            if (windowInstance == null)
            {
                windowInstance = AnimatorRegistry.createFromJson<RescueTeamCreateBuildingWindow>(ConfigConstants.BaseWindowName());
                WindowManager.park(windowInstance);
                windowInstance.initialize();
                LevelUIBase.placeWindowAtLeftSide(windowInstance, 0, -1.6f);
                windowInstance.setActive(false);
            }
            return windowInstance;
        }
    }

    public class RescueTeamCreateBuildingWindow : LevelUISingularWindow
	{
        /// <summary>
        /// Keeps item order, so reInitialize can walk data and views by index.
        /// </summary>
        protected readonly KeyedRegistry<BuildingData, MeshAnimator> myDataAndView = new KeyedRegistry<BuildingData, MeshAnimator>(false, "");

        private HashMap<Str, TextObjectTMP> incomeText;
		protected SliderControlNew mySlider;

        protected virtual Str WindowName => Str.create("%buildWindow%");

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            BuyItemUtil.setWindowName(this, WindowName.String);

            // The click listener is registered and then immediately unlistened, so clicks are
            // ignored until a level has initialized.
            IListenerHolder clickListener = listenEvents((MouseClickEvent evt) =>
            {
                if (!GameContext.IsLoading() && BuildingCreationManager.getCreatedEntity() != null)
                {
                    if (evt.isLeftButtonClick)
                    {
                        // Left click tries to finalize placement; if the position is invalid,
                        // setupNewEntity returns false and placement continues.
                        RescueTeamBuildingCreationManager.setupNewEntity();
                    }
                    else
                    {
                        // Other clicks cancel placement unless a tutorial is active; the refund
                        // flag is true only on a RescueTeamBaseLevel.
                        if (!TutorialManager.isTutorialActive())
                        {
                            RescueTeamBuildingCreationManager.cancelCreating(LevelObject.getLevelObject() is RescueTeamBaseLevel);
                        }
                    }
                }
            });
            clickListener.unlisten();

            listenEvents((LevelInitializedEvent evt) =>
            {
                if (!GameContext.IsLoading())
                {
                    // Skipped while loading, so click handling stays off until a non-loading
                    // initialization.
                    BuildingCreationManager.createShowingBuildArea();
                    clickListener.listen();

                    if (LevelObject.getLevelObject() is RescueTeamLevel)
                    {
                        // Only RescueTeamLevel refreshes item states on initialization.
                        reInitialize();
                    }
                }
            });
            
            listenEvents((LevelUnLoadedEvent evt) =>
            {
                // On unload, clicks are ignored again and the window is hidden with its scroll
                // reset.
                clickListener.unlisten();

                setActive(false);
                mySlider.setPercent(0f);
            });
        }

        public override void initialize()
        {
            // Items are created and laid out before the scroll control is made from the window;
            // base initialization runs last.
            createItems();
            layout();

            mySlider = BuyItemUtil.createScrollButton(this);

            base.initialize();
        }

        protected virtual void createItems()
        {
            initIncomeText();

            List<BuildingData> possibleBuildingList = GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>().getBuildingData(BuildingType.production);

            MeshAnimatorContainer itemContainer = findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            // Cleared so existing views are removed before the production building list is
            // rebuilt.
            itemContainer.clear();

            for (int i = 0; i < possibleBuildingList.Count; i++)
            {
                MeshAnimator item = itemContainer.addItem();
                myDataAndView.Add(possibleBuildingList[i], item);
                initializeItem(item, possibleBuildingList[i]);
            }

            layout();
        }

        private void initializeItem(MeshAnimator item, BuildingData buildingData)
        {
            MeshAnimator bigIcon = BuyItemUtil.setBigIconForItem(item, buildingData.myIconName, buildingData.myIconSequence, buildingData.myIconPosition, buildingData.myIconScale);
            BuyItemUtil.setResName(item, buildingData.myName);
            BuyItemUtil.setInfoIcon(item, buildingData.myName, buildingData.myDescription);
            ButtonControl buyButton = BuyItemUtil.setBuyButton(item, "%buyBuilding%");
            // The label key is the building role followed by "_buyButton".
            BuyItemUtil.addLabelToButton(buyButton, Str.create(buildingData.myRole + "_buyButton"));

			if (buildingData.myProfit != null)
			{
                // Only the first profit entry is shown, with its value truncated to int.
                CalcVar varProfit = buildingData.myProfit[0];
                Str resIcon = GameContext.GetBootManager().getGameDataModel().getResource(varProfit.getName()).getIcon2();
                BuyItemUtil.setProduceInfo(item, resIcon, (int)varProfit.getValue(), 0.8f);
            }

			BuyItemUtil.setCost(item, "%need%", buildingData.myCost);
            
            if (buildingData.myIsUpgradable)
            {
                BuyItemUtil.addStarIcon(item, SystemStrings.str_work1);
            }

			// Each cost variable, plus the bought-workers and busy-workers variables, re-runs
			// onCostUpdate for this item on any change.
			for (int i = 0; i < buildingData.myCost.Count; i++)
			{
				CalcVar cost = buildingData.myCost[i];

                GameContext.logicManager.getVariable(cost.getName(), 0f).addValueListener(delegate (CalcVar calcVar, float oldValue, float newValue)
				{
					onCostUpdate(item, bigIcon, buyButton, buildingData);
				});
            }

            GameContext.logicManager.getVariable(BuyWorkerWindow.str_boughtWorkersVariable, 0f).addValueListener(delegate (CalcVar calcVar, float oldValue, float newValue)
            {
                onCostUpdate(item, bigIcon, buyButton, buildingData);
            });

            GameContext.logicManager.getVariable(SystemStrings.str_busyWorkers, 0f).addValueListener(delegate (CalcVar calcVar, float oldValue, float newValue)
            {
                onCostUpdate(item, bigIcon, buyButton, buildingData);
            });

            // Applies the current state once without waiting for a variable change.
            onCostUpdate(item, bigIcon, buyButton, buildingData);

            buyButton.setListener(delegate (ButtonBaseControl btn)
            {
                // Rechecks at click time: free workers must strictly exceed myMinWorkers and
                // canDoActionsAndSpend must accept the cost before placement starts and the window
                // is opened again.
                if (UnitWorkComponent.CountAvailableWorkers(SystemStrings.str_worker) > buildingData.myMinWorkers && BuildingCreationManager.canDoActionsAndSpend(buildingData.myCost))
                {
                    RescueTeamBuildingCreationManager.createBuilding(buildingData);
                    openWindow();
                }
            });

            BuyItemUtil.setItemState(item, bigIcon, true);
        }

        private void reInitialize()
        {
            // Refreshes every item's availability, fetching its big icon and buy button again.
            for (int i = 0; i < myDataAndView.GetCount(); i++)
            {
                BuildingData buildingData = myDataAndView.GetKeyAt(i);
                MeshAnimator item = myDataAndView.GetValueAt(i);
                MeshAnimator bigIcon = BuyItemUtil.getBigIcon(myDataAndView.GetValueAt(i));
                ButtonControl buyButton = BuyItemUtil.setBuyButton(item, "%buyBuilding%");
                onCostUpdate(item, bigIcon, buyButton, buildingData);
            }
        }

        private void initIncomeText()
        {
            incomeText = BuyItemUtil.initIncomeElements(this);

            listenEvents((IncomeChangeEvent evt) => {
                // Writes "+N" into the text keyed by the event's resource name.
                incomeText[evt.ResName].setText("+" + evt.TotalIncome.ToString(), "");
            });
		}

        /// <summary>
        /// Availability needs the level feature, the special cost and enough workers; the regular
        /// cost only enables or disables the visible button.
        /// </summary>
        private void onCostUpdate(MeshAnimator item, MeshAnimator bigIcon, ButtonControl buyButton, BuildingData buildingData)
		{
            bool isAvailableFromFeature = buildingData.isAvailableLvl();
            bool isSpecialCostEnough = BuildingCreationManager.isEnoughResources(buildingData.mySpecialCost);
            bool isEnoughResources = BuildingCreationManager.isEnoughResources(buildingData.myCost);
            // Strict comparison: with 3 free workers and myMinWorkers 3, the item is unavailable
            // and shows str_notEnoughWorkers.
            bool isEnoughWorkers = UnitWorkComponent.CountAvailableWorkers(SystemStrings.str_worker) > buildingData.myMinWorkers;

            bool isAvailable = isAvailableFromFeature && isSpecialCostEnough && isEnoughWorkers;

            Str description = Str.Empty;
            // A feature or special-cost failure takes priority over the worker message.
            if(!(isAvailableFromFeature && isSpecialCostEnough))
            {
                description = buildingData.DescriptionIfCondFailed;
            } else if(!isEnoughWorkers)
            {
                description = SystemStrings.str_notEnoughWorkers;
            }

            BuyItemUtil.setItemState(item, bigIcon, isAvailable, isAvailable ? null : description.String);
            // When the item is unavailable the buy button is hidden; when it is available but
            // regular resources are short, the button shows disabled.
            buyButton.setActive(isAvailable);
            buyButton.setButtonEnabled(isAvailable && isEnoughResources);
        }

        protected override void onShowWindow()
        {
            // Acts as a toggle: an inactive window resets the scroll, cancels any placement in
            // progress, registers as a form and shows; an active one hides.
            if (!isActive())
            {
                mySlider.setPercent(0f);
                mySlider.resetPrevPositions();
                RescueTeamBuildingCreationManager.cancelCreating(LevelObject.getLevelObject() is RescueTeamBaseLevel);
                GameContext.windowManager.addWindow(this, WindowType.Form);
                setActive(true);
            }
            else
            {
                hideWindow();
            }
        }
    }
}
