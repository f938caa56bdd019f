/*
 * Shows a hiring window with one tab per people specialization, where each tab lists that
 * specialization's workers as buy slots with a cost, free and trained counts, and a train button.
 * initialize builds the tabs and the empty-slot backs once, registers notification checks, and
 * selects the first tab if it is open. reInitialize runs on every show and on each
 * BuyWorkerWindowUpdateEvent; it locks or unlocks tabs and refills the selected tab's slots. The
 * tab list, the specialization list and the button-type list are all read by the same index.
 * myCurrentTab holds the one tab whose workers fill the slots.
 */
using System.Collections.Generic;
using App;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.windows;
using ni.ui.windows.notification;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using ni.utils.ui;
using rescueteam.events;
using rescueteam.ui.components;
using rescueteam.utils;
using UnityEngine;
using static ni.ui.levelui.SpecialResource;
using UIUtils = rescueteam.utils.BuyItemUtil;

namespace rescueteam.ui
{
	public class RescueTeamRecruitWindow:LevelUISingularWindow
	{
		private readonly List <TabButtonControl> myTabs = new List <TabButtonControl> ();

		/// <summary>
		/// Notification button for each tab, read at the same index as the specialization list, so
		/// entry i is bound to the tab built for specialization i.
		/// </summary>
		private readonly List<UIButtonType> myButtonTypes = new List<UIButtonType> ()
		{
			UIButtonType.WorkerSpecTab, 
			UIButtonType.MedicSpecTab, 
			UIButtonType.PoliceSpecTab, 
			UIButtonType.FireSpecTab, 
			UIButtonType.VeterinarianSpecTab, 
			UIButtonType.PilotSpecTab,
			UIButtonType.DiverSpecTab,
			UIButtonType.DispatcherSpecTab,
			UIButtonType.EngineerSpecTab,
			UIButtonType.DogSpecTab,
		};

		private TextObjectTMP myWorkerCountText;
		private IReadOnlyList<MeshAnimator> myBuyItems;

		/// <summary>
		/// One empty-slot backing per buy slot, at the same index as myBuyItems; it is shown in
		/// place of a slot that has no worker.
		/// </summary>
		private List<MeshAnimator> myEmptyBacks;
		
		private IReadOnlyList <TrainWorkersData> myPeopleSpecializations;

		/// <summary>
		/// Tab whose workers currently fill the buy slots; null when no open tab is selected.
		/// </summary>
		private TabButtonControl myCurrentTab = null;
		
		public override void onObjectCreated()
		{
			base.onObjectCreated();
			
			name = "recruitWindow";
			
			UIUtils.setWindowName(this, "%recruitWindow%");
		}

		public override void initialize()
		{
			var content = findChildByNameAndTypeDeep <MeshAnimator> ("content");
			var workersCount = content.findChildByNameAndTypeDeep <BaseObject> ("workersCount");
			myWorkerCountText = workersCount.findChildByNameAndTypeDeep <TextObjectTMP>("text");

			var itemContainer = findChildByNameAndTypeDeep <MeshAnimatorContainer> ("itemContainer");
			myBuyItems = itemContainer.getItems();
			// Every slot gets its empty backing up front, so later code can switch slot i by index
			// without creating objects.
			myEmptyBacks = new List<MeshAnimator>(myBuyItems.Count);
			for (int i = 0; i < myBuyItems.Count; i++)
			{
				MeshAnimator emptyBack = UIUtils.createEmptyBack(myBuyItems[i]);
				myEmptyBacks.Add(emptyBack);
			}
			
			var buyWorkerTabs = content.findChildByNameAndTypeDeep <MeshAnimatorContainer> ("buyWorkerTabs");
			
			myPeopleSpecializations = TrainWorkersData.getTrainWorkersData (WorkerType.People);
			// With no specializations no tabs exist, and the method returns before subscribing to
			// the update event, laying out or calling base.initialize.
			if (myPeopleSpecializations == null)
			{
				GameContext.GetLogger(LogLevel.error)?.Log("red", "myPeopleSpecializations=null");
				
				return;
			}

			for (int i = 0; i < myPeopleSpecializations.Count; i++)
			{
				// One tab item is added per specialization, which keeps tab i, specialization i
				// and myButtonTypes[i] aligned for every later index lookup.
				var tabBack = buyWorkerTabs.addItem ();
				var tab = tabBack.findChildByNameAndTypeDeep<TabButtonControl>("tab");
				tab.PassiveSequence = ni.game.logic.SystemStrings.str_work0;
				tab.ActiveSequence = ni.game.logic.SystemStrings.str_work1;
				myTabs.Add(tab);

				NotificationManager.setUIButton(myButtonTypes [i], tab);
				
				initializeTab(i);
				
				addConditionDataForNotifications(i);
			}

			// If the first specialization is locked, no tab is selected and every slot shows its
			// empty backing.
			if (!trySelectFirstTab())
			{
				disableBuyItems();
			}

			// Any later buy-worker update re-runs the lock checks and refills the selected tab.
			listenEvents<BuyWorkerWindowUpdateEvent>(evt => { reInitialize(); });

			layout();

			base.initialize();
		}
		
		private void disableBuyItems()
		{
			for (int i = myBuyItems.Count - 1; i >= 0; i--)
			{
				UIUtils.showEmptyItem(myBuyItems[i], myEmptyBacks[i], true);
			}
		}

		private bool trySelectFirstTab()
		{
			// Only index 0 is tried; a locked first tab is not passed over for a later open one.
			var result = myPeopleSpecializations[0].isAvailable();
			if (result)
			{
				onTabPressed(myTabs[0], myPeopleSpecializations[0]);
			}
			return result;
		}

		/// <summary>
		/// For each condition key of the specialization, and of each of its workers, this registers
		/// a check that flags both the general buy-worker button and this tab's own button through
		/// the matching isAvailable. Worker conditions are registered only inside the branch where
		/// the specialization itself has conditions.
		/// </summary>
		private void addConditionDataForNotifications(int index)
		{
			var specialization = myPeopleSpecializations [index];
			var notificationButton = myButtonTypes [index];
			
			var conditions = specialization.Conditions;
			if (conditions != null)
			{
				for (int j = conditions.GetCount() - 1; j >= 0; j--)
				{
					NotificationManager.addNotificationCheck(conditions.GetKey(j),
						specialization.isAvailable, UIButtonType.BuyWorkerButton);
					NotificationManager.addNotificationCheck(conditions.GetKey(j),
						specialization.isAvailable, notificationButton);
				}
				
				var workers = specialization.getWorkers ();
				if (workers != null)
				{
					for (int k = workers.Count - 1; k >= 0; k--)
					{
						var conditions2 = workers[k].Conditions;
						if (conditions2 != null)
						{
							for (int j = conditions2.GetCount() - 1; j >= 0; j--)
							{
								NotificationManager.addNotificationCheck(conditions2.GetKey(j),
									workers[k].isAvailable, UIButtonType.BuyWorkerButton);
								NotificationManager.addNotificationCheck(conditions2.GetKey(j),
									workers[k].isAvailable, notificationButton);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps a single active tab: the previous one is switched off before the new one is
		/// switched on and stored.
		/// </summary>
		private void selectTab(TabButtonControl tab)
		{
			if (myCurrentTab != null)
			{
				myCurrentTab.disableTab();
			}
			
			tab.enableTab();
			
			myCurrentTab = tab;
		}

		private void initializeTab(int tabIndex)
		{
			var tab = myTabs[tabIndex];
			var specialization = myPeopleSpecializations[tabIndex];
			var iconContainer = tab.findChildByNameAndTypeDeep <BaseObject> ("iconContainer");
			ni.utils.ui.UIUtils.createIcon(iconContainer, specialization.SmallIcon, false);
			var title = tab.findChildByNameAndTypeDeep <TextObjectTMP> ("title");
			title.setText(specialization.Specialization.String, "");
			
			// The lock icon sits on the tab's parent item, not on the tab itself.
			var lockBack = tab.Parent.findChildByNameAndTypeDeep <ButtonControl> ("lockIcon");
			// Open tabs get the passive back and a click listener. Locked tabs get the locked
			// back, a disabled button, and a popup on the lock icon that shows the lock
			// description.
			if (specialization.isAvailable())
			{
				tab.setBackSequence(ni.game.logic.SystemStrings.str_work0);
				lockBack.setActive(false);
				tab.setButtonEnabled(true, true);
				tab.setTabButtonListener(() => { onTabPressed(tab, specialization); });
			}
			else
			{
				tab.setBackSequence(ni.game.logic.SystemStrings.str_work2);
				lockBack.setActive(true);
				UIUtils.showPopupOnClick (lockBack, specialization.Specialization, specialization.LockDescription);
				tab.setButtonEnabled(false, true);
			}
		}
		
		/// <summary>
		/// Counts the workers that pass isAvailable and writes that number over the total; 2 of 5
		/// open gives the pair 2 and 5 joined by '/'.
		/// </summary>
		private void setOpenedWorkersCountText(TextObjectTMP countText, TrainWorkersData specialization)
		{
			int openedWorkersCount = 0;
			var workers = specialization.getWorkers();
			int totalWorkersCount = workers.Count;
			for (int i = 0; i < totalWorkersCount; i++)
			{
				if (workers[i].isAvailable())
				{
					openedWorkersCount ++;
				}
			}
			countText.setText(StringUtils.getStatusString (openedWorkersCount, totalWorkersCount, '/'), "");
		}

		private void onTabPressed(TabButtonControl tab, TrainWorkersData specialization)
		{
			selectTab (tab);
			
			initializeBuyItems (specialization);
		}

		/// <summary>
		/// Refreshes every tab against current availability. The selected tab keeps the active back
		/// and has its slots rebuilt. A selected tab that has become locked is switched off, its
		/// slots are emptied and the selection is cleared, after which the first tab is tried
		/// again.
		/// </summary>
		private void reInitialize()
		{
			if (myCurrentTab != null)
			{
				var currentTabIndex = myTabs.IndexOf(myCurrentTab);
			}
			for (int i = 0; i < myTabs.Count; i++)
			{
				var tab = myTabs[i];
				var specialization = myPeopleSpecializations[i];
				var lockBack = tab.Parent.findChildByNameAndTypeDeep <BaseObject>("lockIcon");
				if (specialization.isAvailable())
				{
					if (tab == myCurrentTab)
					{
						myCurrentTab.setBackSequence(ni.game.logic.SystemStrings.str_work1);
						initializeBuyItems(specialization);
					}
					else
					{
						tab.setBackSequence(ni.game.logic.SystemStrings.str_work0);
						tab.setButtonEnabled(true, true);
					}
					lockBack.setActive(false);
					revertAlphaForBack(tab);
					// The listener is set again for every open tab, so a tab unlocked since
					// initialize becomes clickable.
					tab.setTabButtonListener(() => { onTabPressed(tab, specialization); });
				}
				else
				{
					if (tab == myCurrentTab)
					{
						myCurrentTab.disableTab();
						disableBuyItems();
						myCurrentTab = null;
					}
					
					tab.setBackSequence(ni.game.logic.SystemStrings.str_work2);
					lockBack.setActive(true);
					tab.setButtonEnabled(false, true);
					revertAlphaForBack(tab);
				}
				tab.updateShader();
			}

			if (myCurrentTab == null)
			{
				trySelectFirstTab();
			}
		}

		/// <summary>
		/// Sets the tab back and its decorBack to full opacity after the tab's state changes.
		/// </summary>
		private static void revertAlphaForBack(TabButtonControl tab)
		{
			tab.Back.setAlpha(1);
			var decorBack = tab.findChildByNameAndTypeDeep<BaseObject>("decorBack");
			decorBack.setAlpha(1);
		}

		/// <summary>
		/// Fills slot i with worker i and empties the slots past the worker count, so a
		/// specialization must not have more workers than there are slots.
		/// </summary>
		private void initializeBuyItems(TrainWorkersData specialization)
		{
			var workers = specialization.getWorkers();
			var workersCount = workers.Count;
			var bought = 0;
			var limits = 0;
			for (int i = 0; i < workersCount; i++)
			{
				UIUtils.setInfoIcon(myBuyItems[i], workers[i].Title, Str.create(StringUtils.createString("%",  workers[i].WorkerRole.String, "_infoDesc%")));

				
				UIUtils.showEmptyItem(myBuyItems[i], myEmptyBacks[i], false);
				
				// Totals across all workers feed the header: limits of 3 and 2 with 1 and 2 bought
				// give bought 3 and limits 5.
				var boughtWorkersCount = LogicHelper.getBoughtWorkersCount (workers[i].WorkerRole);
				var boughtWorkersLimit = LogicHelper.getBoughtWorkersLimit (workers[i].WorkerRole);
				bought += boughtWorkersCount;
				limits += boughtWorkersLimit;
				
				var bigIcon = UIUtils.setBigIconForItem (myBuyItems[i], workers[i].BigIcon, workers[i].BigIconSequence,
					workers[i].BigIconPosition, workers[i].BigIconScale);
				UIUtils.setResName (myBuyItems[i],   workers[i].Title);
				var buyButton = UIUtils.setBuyButton (myBuyItems[i], "%trainWorker%");
				UIUtils.addLabelToButton (buyButton, Str.create(workers[i].WorkerRole.String + "_buyButton"));
				UIUtils.setMainBaseMoneyCostAndStatusText(myBuyItems[i], workers[i].Cost, GLOBAL_COINS, out var moneyText,
					out var countText, "%freeWorkers%", "%trained%");
				if (workers[i].isAvailable(out var lockDescription))
				{
					// For an open worker, the money text shows places left and the count text
					// shows workers trained: a limit of 3 with 1 bought shows 2 and 1.
					moneyText.setText ((boughtWorkersLimit - boughtWorkersCount).ToString (), "");
					countText.setText (boughtWorkersCount.ToString (), "");
					// The buy button is active only while places remain, and is enabled only when
					// isEnoughResources holds; at the limit it stays disabled.
					if (boughtWorkersCount < boughtWorkersLimit)
					{
						buyButton.setActive (true);
						// Copies the loop index so that each listener refers to its own worker
						// rather than to the final value of i.
						var workerIndex = i;
						buyButton.setListener ((ButtonBaseControl click) =>
						{
							if (buyButton.isButtonEnabled ())
							{
								UIUtils.buyWorker (workers [workerIndex].WorkerRole, workers [workerIndex].Cost);
                          
								// Rebuilding the slots right after the purchase refreshes the
								// counts and button states before the hired events are fired.
								initializeBuyItems (specialization);

								GameContext.eventRouter.fireEvent (new SpecialistHiredEvent(workers [workerIndex].WorkerRole));
                          
								GameContext.eventRouter.fireEvent (new ni.game.gameresources.events.ActionEvent (StringUtils.createString (
									workers [workerIndex].WorkerRole.String, "_HIRED")));
							}
						});
						var enoughResource = workers[i].isEnoughResources();
						buyButton.setButtonEnabled (enoughResource, true);
					}
					else
					{
						buyButton.setButtonEnabled (false, true);
					}

					UIUtils.setItemState (myBuyItems[i], bigIcon, true);
				}
				else
				{
					buyButton.setButtonEnabled (false, true);
					UIUtils.setItemState (myBuyItems[i], bigIcon, false, lockDescription.String);
				}
			}
			
			myWorkerCountText.setText (StringUtils.getStatusString (bought, limits, '/'), "");
			
			// Slots past the worker count show their empty backing.
			for (int i = workersCount; i < myBuyItems.Count; i++)
			{
				UIUtils.showEmptyItem(myBuyItems[i], myEmptyBacks[i], true);
			}
			
			layout();
		}

		protected override void onShowWindow()
		{
			// State is refreshed before the window is registered and shown, so changes made while
			// it was hidden appear when it opens.
			reInitialize();
			
			GameContext.windowManager.addWindow (this, WindowType.Form);

			layout();

			setActive(true);
		}
	}
}
