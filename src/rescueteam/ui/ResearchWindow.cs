/*
 * Runs the research window. initialize builds two tabs, puts laboratory research into a clone of
 * itemContainer and engineering research into the original, and records each ResearchData with its
 * view in myDataAndView. setItemState decides an item's look and buy button from the profile.
 * reInitialize reapplies it to every recorded item and reports whether any item deserves a
 * notification. That refresh runs when the window opens, after a purchase, and when a base level
 * is initialized; in the last case a true result fires a research button notification.
 */
using ni.game.based;
using ni.game.based.text;
using ni.ui.controls;
using ni.ui.controls.scroll;
using rescueteam.events;
using rescueteam.utils;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using ni;
using ni.animation;
using ni.animation.mesh;
using ni.core;
using ni.utils.str;
using ni.utils;
using ni.serialization;
using ni.ui;
using ni.ui.alignment;
using ni.ui.levelui;
using ni.ui.windows;
using ni.ui.windows.notification;
using App;
using Events;

namespace rescueteam.ui
{
    public class ResearchWindow : LevelUISingularWindow
    {
        /// <summary>
        /// Pairs each shown ResearchData with its item view in creation order, laboratory items
        /// first and engineering items after; reInitialize walks it by index.
        /// </summary>
        private readonly KeyedRegistry<ResearchData, MeshAnimator> myDataAndView = new KeyedRegistry<ResearchData, MeshAnimator>(false, "");

        private TabButtonControl myCurrentTab;
        private TabButtonControl myLaboratoryTab;
        private TabButtonControl myTechTab;

        private SliderControlNew mySliderControlNew;

        private static readonly Str str_researchLocked = Str.create("%researchLocked%");
        private static readonly Str str_hireMoreEngineers = Str.create("%hireMoreEngineers%");
        private static readonly Str str_hireMoreVirologists = Str.create("%hireMoreVirologists%");

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            BuyItemUtil.setWindowName(this, "%researchWindow%");
            listenEvents<LevelInitializedEvent>(evt =>
            {
                // Only base levels refresh the window. The laboratory tab is reselected only if
                // initialize has already created it, and an empty registry makes reInitialize
                // return false.
                if (evt.levelObject is RescueTeamBaseLevel)
                {
                    if (myLaboratoryTab != null)
                    {
                        selectTab(myLaboratoryTab);
                    }
                    if (reInitialize())
                    {
                        AddNotificationIndicatorEvent.fire(UIButtonType.ResearchButton);
                    }
                }
            });
        }

        public override void initialize()
        {
            // The window is hidden first, and the slider is created only after the items and
            // layout exist; openWindow uses that slider, so it needs initialize to have run.
            hideWindow();
            createItems();
            layout();
            mySliderControlNew = BuyItemUtil.createScrollButton(this);
            base.initialize();
        }

        private void createItems()
        {
            Str researchTabs = Str.create("two.tabs");
            MeshAnimator imitateItems = AnimatorRegistry.createFromJson<MeshAnimator>(researchTabs);

            NIContainer rightTopContainer = findChildByNameAndTypeDeep<NIContainer>("rightTopContainer");
            rightTopContainer.addChild(imitateItems, defaultChildPosition, false);
            imitateItems.addLayout(new LeftTopLayout(imitateItems, rightTopContainer, Anchor.LEFT_TOP, 0, 0));

            RescueTeamGameDataModel rescueTeamModel = GameContext.GetBootManager().getGameDataModel<RescueTeamGameDataModel>();
            List<ResearchData> laboratoryDataList = rescueTeamModel.getResearchData(ResearchType.Laboratory);
            List<ResearchData> technologyDataList = rescueTeamModel.getResearchData(ResearchType.Engineering);

            // laboratory buildings and collectors
            MeshAnimatorContainer medicamentsContainerOrig = findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            // Cloned from itemContainer before either container gets items. The clone receives the
            // laboratory items and the original receives the engineering items.
            ItemContainer<MeshAnimator> laboratoryItemsContainer = ItemContainer<MeshAnimator>.clone(medicamentsContainerOrig);

            myLaboratoryTab = imitateItems.findChildByNameAndTypeDeep<TabButtonControl>("tab1");
            myLaboratoryTab.Text.setText("%laboratoryTab%", "");
            myLaboratoryTab.setTabButtonListener(() => { selectTab(myLaboratoryTab); });
            myLaboratoryTab.setContainer(laboratoryItemsContainer);

            myTechTab = imitateItems.findChildByNameAndTypeDeep<TabButtonControl>("tab2");
            myTechTab.Text.setText("%techTab%", "");
            myTechTab.setTabButtonListener(() => { selectTab(myTechTab); });
            myTechTab.setContainer(medicamentsContainerOrig);

            // The original container starts inactive; the tab selection at the end decides what is
            // shown.
            medicamentsContainerOrig.setActive(false);

            myDataAndView.Clear();
            for (int i = 0; i < laboratoryDataList.Count; i++)
            {
                ResearchData researchData = laboratoryDataList[i];
                // Non-collector research is always shown; collector research is shown only when
                // CollectorsEdition is on and the profile has the Extra_opened property.
                if (!researchData.myIsCollector || (ConfigConstants.CollectorsEdition() && GameContext.userProfile.isPropertyExist("Extra_opened")))
                {
                    MeshAnimator item = laboratoryItemsContainer.addItem();
                    myDataAndView.Add(researchData, item);
                    this.initializeItem(researchData, item);
                    addConditionDataForNotifications(researchData);
                }
            }

            for (int i = 0; i < technologyDataList.Count; i++)
            {
                ResearchData researchData = technologyDataList[i];
                if (!researchData.myIsCollector || (ConfigConstants.CollectorsEdition() && GameContext.userProfile.isPropertyExist("Extra_opened")))
                {
                    MeshAnimator item = medicamentsContainerOrig.addItem();
                    myDataAndView.Add(researchData, item);
                    this.initializeItem(researchData, item);
                    addConditionDataForNotifications(researchData);
                }
            }

            selectTab(myLaboratoryTab);
        }

        /// <summary>
        /// Registers every key of Conditions and of WorkerRequirement, from last to first, as a
        /// notification check for the research button using isAvailableInProfile. A null map adds
        /// nothing.
        /// </summary>
        private static void addConditionDataForNotifications(ResearchData researchData)
        {
            IIndexedMap<Str, int> conditions = researchData.Conditions;
            if (conditions != null)
            {
                for (int i = conditions.GetCount() - 1; i >= 0; i--)
                {
                    NotificationManager.addNotificationCheck(conditions.GetKey(i), researchData.isAvailableInProfile, UIButtonType.ResearchButton);
                }
            }
            IIndexedMap<Str, int> workerRequirement = researchData.WorkerRequirement;
            if (workerRequirement != null)
            {
                for (int i = workerRequirement.GetCount() - 1; i >= 0; i--)
                {
                    NotificationManager.addNotificationCheck(workerRequirement.GetKey(i), researchData.isAvailableInProfile, UIButtonType.ResearchButton);
                }
            }
        }

        private void initializeItem(ResearchData data, MeshAnimator item)
        {
            MeshAnimator bigIcon = BuyItemUtil.setBigIconForItem(item, data.myIconName,
                                                                       data.myIconSequence,
                                                                       data.myIconPosition,
                                                                       data.myIconScale);
            BuyItemUtil.setResName(item, data.myName);
            BuyItemUtil.setInfoIcon(item, data.myName, data.myDescription);
            ButtonControl buyButton = BuyItemUtil.setBuyButton(item, "%research%");
            StringBuilder strBld = StringUtils.getStaticBuilder();
            
            var strVal = data.myName.String;
            // The label key is the name without its first and last characters, followed by
            // _buyButton, so a seven-character name keeps its middle five. Names shorter than
            // three characters leave only _buyButton.
            for (int i = 1; i < strVal.Length - 1; i++)
            {
                strBld.Append(strVal[i]);
            }

            strBld.Append("_buyButton");
            BuyItemUtil.addLabelToButton(buyButton, Str.create(strBld.ToString()));
            
            BuyItemUtil.setResearchCost(item, data.Cost);
            setItemState(item, bigIcon, buyButton, data);
            // The whole window is laid out again after each item.
            layout();
        }

        /// <summary>
        /// Refreshes every recorded item in index order and returns true if at least one is
        /// purchasable. Once one is found, isItemPurchasable is not called for the remaining items.
        /// </summary>
        private bool reInitialize()
        {
            bool shouldBeNotified = false;
            for (int i = 0; i < myDataAndView.GetCount(); i++)
            {
                setItemState(myDataAndView.GetItem(i),
                             BuyItemUtil.getBigIcon(myDataAndView.GetItem(i)),
                             BuyItemUtil.setBuyButton(myDataAndView.GetItem(i), "%buyBuilding%"),
                             myDataAndView.GetKey(i));
                if (!shouldBeNotified && isItemPurchasable(myDataAndView.GetKey(i)))
                {
                    shouldBeNotified = true;
                }
            }
    
            return shouldBeNotified;
        }

        /// <summary>
        /// True for an available item that is not bought and is affordable. Also true for an
        /// unavailable item whose conditions and level requirement are both completed, which is the
        /// case setItemState labels with a hire message.
        /// </summary>
        private bool isItemPurchasable(ResearchData data)
        {
            bool shouldBeNotified = false;
            if (data.isAvailableInProfile())
            {
                if (!data.isBought() && data.isEnoughResInProfile())
                {
                    shouldBeNotified = true;
                }
            }
            else
            {
                bool isConditionCompleted = data.isConditionsCompleted();
                bool isLevelRequirementCompleted = data.isLevelRequiredCompleted();
                if (isConditionCompleted && isLevelRequirementCompleted)
                {
                    shouldBeNotified = true;
                }
            }

            return shouldBeNotified;
        }

        private void setItemState(MeshAnimator item, MeshAnimator bigIcon, ButtonControl buyButton, ResearchData data)
        {
            if (data.isAvailableInProfile())
            {
                BuyItemUtil.setItemState(item, bigIcon, true);
                if (!data.isBought())
                {
                    buyButton.setActive(true);
                    // The handler checks that the button is still enabled, spends the resources
                    // and adds the profit, refreshes every item through reInitialize, then fires
                    // CraftItemCompletedEvent with the item's var name.
                    buyButton.setListener(click =>
                                          {
                                              if (buyButton.isButtonEnabled())
                                              {
                                                  data.spendRessAndAddProfit();
                                                  reInitialize();
                                                  GameContext.eventRouter.fireEvent(new CraftItemCompletedEvent(data.myVarName));
                                              }
                                          });
                    bool isEnoughResources = data.isEnoughResInProfile();
                    // Enabled only while the profile has enough resources; reInitialize
                    // re-evaluates this after each purchase.
                    buyButton.setButtonEnabled(isEnoughResources);
                }
                else
                {
                    BuyItemUtil.setItemState(item, bigIcon, true, "%alreadyResearched%");
                    buyButton.setActive(false);
                }
            }
            else
            {
                buyButton.setButtonEnabled(false);
                bool isConditionCompleted = data.isConditionsCompleted();
                bool isLevelRequirementCompleted = data.isLevelRequiredCompleted();
                // Locked by default. When both the conditions and the level requirement are
                // completed, Laboratory items get str_hireMoreEngineers and all other items get
                // str_hireMoreVirologists.
                Str message = str_researchLocked;
                if (isConditionCompleted && isLevelRequirementCompleted)
                {
                    message = data.myType == ResearchType.Laboratory ? str_hireMoreEngineers : str_hireMoreVirologists;
                }

                BuyItemUtil.setItemState(item, bigIcon, false, message.String);
            }

            // The cost colour is updated in every state, bought and locked items included.
            BuyItemUtil.updateCostColor(item, data.Cost);
        }

        private void selectTab(TabButtonControl tab)
        {
            // Null before the first selection, so nothing is disabled then.
            if (myCurrentTab != null)
            {
                myCurrentTab.disableTab();
            }
            tab.enableTab();
            myCurrentTab = tab;
        }

        public override void openWindow()
        {
            // Acts as a toggle. An active window is closed as the current window; otherwise it
            // becomes the current window, all items are refreshed and the slider is moved back to
            // 0.
            if (isActive())
            {
                LevelUIBase.closeCurrentWindow();
            }
            else
            {
                LevelUIBase.setCurrentWindow(this);
                reInitialize();
                mySliderControlNew.setPercent(0);
            }
        }
    }
}
