/*
 * Queues notification data per action type, shows it in a small pool of reusable windows, and adds
 * arrow indicators to registered UI buttons when keyword checks pass. Callers enqueue through
 * tryInitializeNotificationWindow. A job scheduled on each level load pulls the next eligible
 * entry and hands it to showWindow, which takes a window from the pool and either activates it or
 * parks it in a waiting list while another window is open. Closing a window returns it to the
 * pool, lowers its type's visible count and activates the next waiting window. Level unload clears
 * all queues and counters and returns every window in the container to the pool.
 */
#region

using System;
using System.Collections.Generic;
using App;
using App.Processing;
using Collections;
using Core;
using Events;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.game.tutorial;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

#endregion

namespace ni.ui.windows.notification {
    public static class NotificationManager {
        /// <summary>
        /// Pairs a condition delegate with the button type that gets an indicator when the delegate
        /// returns true.
        /// </summary>
        private class NotificationCheckContainer {
            private static int idGenerator = 0;
            public int id;
            public ConditionCheck myCheckDelegate;
            public UIButtonType myUIButtonType;

            public NotificationCheckContainer(ConditionCheck checkDelegate, UIButtonType buttonType) {
                id = idGenerator++;
                myCheckDelegate = checkDelegate;
                myUIButtonType = buttonType;
            }
        }
        
        /// <summary>
        /// The panel and its container are fetched once in the static constructor; a window sits in
        /// the container only while it is taken out of the pool.
        /// </summary>
        private static readonly ni.ui.panel.NotificationPanel notificationPanel;

        private static readonly ItemContainer<NotificationWindow> notificationContainer;
        /// <summary>
        /// One FIFO queue per action type, created on the first enqueue in addToQueue.
        /// </summary>
        private static readonly KeyedRegistry<NotificationActionType, Queue<NotificationData>> myNotificationsQueue = new (true, "NotificationManager.myNotificationsQueue");

        /// <summary>
        /// Optional entities bound to a notification, keyed by bind key; getAvailableEntities
        /// prunes this map in place.
        /// </summary>
        private static readonly HashMap<NotificationData, KeyedRegistry<Str, Entity>>
            myDataEntityMap = new HashMap<NotificationData, KeyedRegistry<Str, Entity>>(true, "NotificationManager.myDataEntityMap");
        
        /// <summary>
        /// Hidden windows ready for reuse; the level-load job shows nothing while this stack is
        /// empty.
        /// </summary>
        private static readonly Stack<NotificationWindow> myNotificationWindowsPool = new Stack<NotificationWindow>();

        //окна открытые после нажатия на уведомления
        //используется только в случае когда isButtonsEnabled = false
        private static readonly List<NotificationWindow> myWaitingWindows = new List<NotificationWindow>(maxVisibleItems);

        /// <summary>
        /// Condition checks registered per keyword by addNotificationCheck and evaluated in
        /// tryAddNotificationIndicator.
        /// </summary>
        private static readonly HashMap<Str, List<NotificationCheckContainer>> myNotificationsCheckByKeyword = new HashMap<Str, List<NotificationCheckContainer>>(true, "");

        //указатели на классы, которые используются для привязки к этим классам уведомлений
        private static readonly HashMap<UIButtonType, BaseObject> myUIButtons = new HashMap<UIButtonType, BaseObject>(true, "");

        //количество допустимых уведомлений на экране
        private readonly static KeyedRegistry<NotificationActionType, int> maxVisibleNotificationsByType = new KeyedRegistry<NotificationActionType, int>(false, "") {
            {NotificationActionType.CreateUnblockedTip,1},
            {NotificationActionType.CreateMessage,1},
            {NotificationActionType.CreateMission,1},
            {NotificationActionType.CreateTip,1},
            {NotificationActionType.CreateLevelTask,1}
        };

        //текущее количествао окон уведомлений
        private static readonly HashMap<NotificationActionType, int> myCurrentVisibleNotificationsByType =
            new HashMap<NotificationActionType, int>(true, "");

        /// <summary>
        /// When false, a window is already open and newly shown windows wait in myWaitingWindows
        /// instead of activating; it goes back to true when the waiting list empties on a close, or
        /// on clear.
        /// </summary>
        private static bool isButtonsEnabled = true;

        /// <summary>
        /// Number of windows created for the pool, so no more than three notification windows are
        /// out at once, even though five types each allow one.
        /// </summary>
        private const int maxVisibleItems = 3;
        /// <summary>
        /// Id of the level-load job; -1 means none is scheduled, which clear() checks before
        /// cancelling.
        /// </summary>
        private static int runNextNotificationIDJob = -1;
        /// <summary>
        /// Window whose content is currently open; hideCurrentWindow hides it when another window's
        /// icon is clicked.
        /// </summary>
        private static NotificationWindow myCurrentActiveWindow;
        
        /// <summary>
        /// Arrows added by addIndicator, tracked so they can all be destroyed when the player
        /// changes.
        /// </summary>
        private static List<BaseObject> myCurrentNotificationIndicator = new();

        /// <summary>
        /// Deferred actions from hideCurrentWindow; while non-null the level-load job shows
        /// nothing, and closeNotificationWindow runs and then clears them.
        /// </summary>
        private static ActionHandler onHoverLeaveDelegates;

        /// <summary>
        /// Field initializers, the pool stack included, run before this body, and
        /// notificationContainer must be assigned before initializePool because pushWindowToPool
        /// removes items from it.
        /// </summary>
        static NotificationManager() {
            notificationPanel = GameContext.GetBootManager().getNotificationPanel();
            notificationContainer = notificationPanel.NotificationContainer;
            initializePool(maxVisibleItems);

            GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(evt => {
                clear();
                var windows = notificationContainer.getItems();
                // Walks the container backwards because pushWindowToPool removes each window from
                // it along the way.
                for (int i = windows.Count - 1; i >= 0; i--) {
                    pushWindowToPool(windows[i]);
                }
            });

            GameContext.eventRouter.registerListener<LevelLoadedEvent>(evt => {
                int timeDelay = ConfigConstants.NotificationDelayBetweenOpening();
                // A delay under 1000 is logged and raised to 1000.
                if (timeDelay < 1000) {
                    GameContext.GetLogger(LogLevel.debug)?.Log("red",
                        "NotificationDelayBetweenOpening меньше 1 секкунды!");
                    timeDelay = 1000;
                }

                // Each run shows at most one notification, and only when no deferred hide is
                // pending and a pooled window is free.
                runNextNotificationIDJob = GameContext.gameplayProcessor.Schedule(timeDelay, () => {
                                if (onHoverLeaveDelegates == null && myNotificationWindowsPool.Count > 0) {
                                    NotificationData data = getNewNotificationDataFromQueue();
                                    if (data != null) {
                                        showWindow(data);
                                    }
                                }
                            }, "runNextNotification", true);
            });
            
            GameContext.eventRouter.registerListener<AddNotificationIndicatorEvent> (evt => {
                tryAddNotificationIndicator(evt.Profit, evt.UIButton);
            });

            GameContext.eventRouter.registerListener<PlayerChangedEvent> (evt => {
                // Indicators from the previous player are destroyed, and the tracking list is
                // emptied so they are not destroyed twice.
                for (int i = 0; i < myCurrentNotificationIndicator.Count; i++) {
                    myCurrentNotificationIndicator[i].destroy();
                }

                myCurrentNotificationIndicator.Clear();
            });
        }

        /// <summary>
        /// Creates each window in the container and pushes it straight to the pool, which hides it
        /// and takes it back out of the container.
        /// </summary>
        private static void initializePool(int maxVisibleItems) {
            for (int i = 0; i < maxVisibleItems; i++) {
                pushWindowToPool(notificationContainer.addItem());
            }
        }

        /// <summary>
        /// A keyword runs every check registered under it, newest first; each passing check
        /// refreshes the matching window and adds an indicator to its button. A non-None button
        /// type also adds an indicator directly, so one event can mark several buttons.
        /// </summary>
        private static void tryAddNotificationIndicator(Str conditionKey, UIButtonType evtButtonType) {
            //Добавление индикатора по типу ивента
            if (!Str.isNullOrEmpty(conditionKey)) {
                if (myNotificationsCheckByKeyword[conditionKey] is List<NotificationCheckContainer> checkConditionList) {
                    for (int i = checkConditionList.Count - 1; i >= 0; i--) {
                        NotificationCheckContainer container = checkConditionList[i];
                        if (container.myCheckDelegate()) {
                            UIButtonType buttonType = container.myUIButtonType;
                            // updateWindowContent casts the button type to a window type, so only
                            // button values that match a handled window type fire an update.
                            UpdateWindowUtils.updateWindowContent(buttonType);
                            addIndicator(buttonType);
                        }
                    }
                }
            }

            //Добавление индикатора по типу кнопки
            if (evtButtonType != UIButtonType.None) {
                addIndicator(evtButtonType);
            }
        }

        /// <summary>
        /// Does nothing for a button type never registered through setUIButton; a child already
        /// carrying the default indicator name blocks a second arrow on the same button.
        /// </summary>
        private static void addIndicator(UIButtonType buttonType) {
            BaseObject buttonObject = myUIButtons[buttonType];

            if (buttonObject != null) {
                Str indicatorKey = SystemStrings.str_indicatorDefaultName;
                if (buttonObject.findChildByNameDeep(indicatorKey) == null) {
                    TutorialArrow tutorialArrow = TutorialArrowClass.build(indicatorKey);
                    tutorialArrow.setSequence(SystemStrings.str_idle1, SequenceSwitchType.Force);
                    tutorialArrow.addToButton(buttonObject, 0.08f);
                    myCurrentNotificationIndicator.Add(tutorialArrow);
                }
            }
        }
        
        public static void setUIButton(UIButtonType key, BaseObject baseObject) {
            myUIButtons.Put(key, baseObject);
        }

        /// <summary>
        /// The first check for a key creates its list; later checks for the same key are appended,
        /// and nothing stops the same delegate from being added twice.
        /// </summary>
        public static void addNotificationCheck(Str key, ConditionCheck conditionResult, UIButtonType buttonType) { 
            if(myNotificationsCheckByKeyword[key] is not List<NotificationCheckContainer> container) {
                container = new List<NotificationCheckContainer>();
                myNotificationsCheckByKeyword.Put(key, container);
            }

            container.Add(new NotificationCheckContainer(conditionResult, buttonType));
        }

        /// <summary>
        /// Cancelling the job means no further notifications open until the next LevelLoadedEvent
        /// schedules a new one.
        /// </summary>
        private static void clear() {
            isButtonsEnabled = true;
            onHoverLeaveDelegates = null;
            myCurrentActiveWindow = null;
            myNotificationsQueue.Clear();
            myWaitingWindows.Clear();
            myDataEntityMap.Clear();
            myCurrentVisibleNotificationsByType.Clear();
            
            if (runNextNotificationIDJob != -1) {
                GameContext.gameplayProcessor.Cancel(runNextNotificationIDJob);
                runNextNotificationIDJob = -1;
            }            
        }

        /// <summary>
        /// Returns null when no entities were bound or the bound map is empty. Otherwise it
        /// removes, in place, every entry whose key no longer equals the entity's current bind key
        /// or whose entity is under construction, and returns the same map, which may now be empty.
        /// Example: keys A and B, where B's entity is under construction, leave a map with only A
        /// and a count of 1.
        /// </summary>
        public static IIndexedMap<Str, Entity> getAvailableEntities(NotificationData notificationData) {
            KeyedRegistry<Str, Entity> dataEntities = myDataEntityMap[notificationData];
            if (dataEntities == null || dataEntities.GetCount() == 0) {
                return null;
            }

            // Goes from the last index down so that removing an entry does not shift the entries
            // not yet checked.
            for (int i = dataEntities.GetCount() - 1; i >= 0; i--) {
                Entity entity = dataEntities.GetItem(i);
                Str key = dataEntities.GetKey(i);

                if (key != EntityUtils.getBindKey(entity) || EntityUtils.isUnderConstruction(entity)) {
                    dataEntities.Remove(key);
                }
            }
            
            return dataEntities; 
        }

        /// <summary>
        /// Passing false hides the accept and cancel buttons of waiting windows and makes
        /// showWindow park new windows instead of activating them; passing true shows those buttons
        /// again.
        /// </summary>
        public static void showNotificationWindowsButtons(bool showButtons) {
            for (int i = myWaitingWindows.Count - 1; i >= 0; i--) {
                myWaitingWindows[i].enableAllButtons(showButtons);
            }

            isButtonsEnabled = showButtons;
        }

        /// <summary>
        /// Entries that fail isNotificationEnabled are dropped here; those that pass are checked
        /// again when they are dequeued.
        /// </summary>
        private static void addToQueue(NotificationData notificationData) {
            if (isNotificationEnabled(notificationData)) {
                NotificationActionType action = notificationData.myActionType;
                Queue<NotificationData> queue = myNotificationsQueue.GetValueByKey(action);
                if (queue == null) {
                    queue = new Queue<NotificationData>();
                    myNotificationsQueue.Add(action, queue);
                }
                queue.Enqueue(notificationData);
            }
        }

        /// <summary>
        /// Picks the first action type, in the order of maxVisibleNotificationsByType, whose queue
        /// has items and whose visible count is below its limit; types absent from that table are
        /// never picked. From that one queue it dequeues until an entry is still enabled and either
        /// has no bound entities or keeps at least one after pruning. Rejected entries are
        /// discarded, and null is returned if that queue runs dry, even when other types still have
        /// entries.
        /// </summary>
        private static NotificationData getNewNotificationDataFromQueue() {
            Queue<NotificationData> validQueue = null;
            for (int i = 0; i < maxVisibleNotificationsByType.GetCount(); i++) {
                NotificationActionType action = maxVisibleNotificationsByType.GetKey(i);
                Queue<NotificationData> queue = myNotificationsQueue.GetValueByKey(action);
                if (queue != null && queue.Count > 0
                                  && maxVisibleNotificationsByType.GetItem(i) > myCurrentVisibleNotificationsByType[action]) {
                    validQueue = queue;
                    break;
                }
            }
            
            if (validQueue == null) {
                return null;
            }
            
            while (validQueue.Count > 0) {
                NotificationData notificationData = validQueue.Dequeue();
                if (isNotificationEnabled(notificationData)
                                  && (getAvailableEntities(notificationData) is not { } availbleEntitys
                                  || availbleEntitys.GetCount() != 0)) {
                    return notificationData;
                }
            }

            return null;
        }

        private static void incVisibleNotifications(NotificationActionType type) {
            int count = myCurrentVisibleNotificationsByType[type];
            myCurrentVisibleNotificationsByType.Put(type, ++count);
        }

        /// <summary>
        /// Refuses to go below zero: a decrement at zero is logged and ignored, so closing a window
        /// twice leaves the count at zero.
        /// </summary>
        private static void decVisibleNotifications(NotificationActionType type) {
            int count = myCurrentVisibleNotificationsByType[type];
            if (count == 0) {
                GameContext.GetLogger(LogLevel.manuscript)?.Log("red", "decVisibleNotificationsByType(), Попытка записать отрицательное значение для типа="+type);
                return;
            }
            
            myCurrentVisibleNotificationsByType.Put(type, --count);
        }

        /// <summary>
        /// CreateTip also needs the hint checkbox to be on. For tips and unblocked tips on a
        /// time-manager level, the entry passes unless the level was loaded from a snapshot and the
        /// tip was already seen; on other levels it passes only if unseen. Example: a seen tip
        /// passes on a time-manager level started fresh, but is skipped after a snapshot load.
        /// Every other action type passes.
        /// </summary>
        public static bool isNotificationEnabled(NotificationData notificationData) {
            UserProfileManager userProfile = GameContext.userProfile;
            LevelObject level = LevelObject.getLevelObject();

            bool isNotificationViewed = userProfile.HasSeenTip(level.getWindowName(), notificationData.myKey);
            bool isTimeManager = level is TimeManagerLevel;

            switch (notificationData.myActionType) {
                //окно с подсказкой
                case NotificationActionType.CreateTip:
                    if (!userProfile.GetHintCheckboxState()) {
                        return false;
                    }
                    if (isTimeManager) {
                        EELevelObject eeLevelObject = level as EELevelObject;
                        return !eeLevelObject.IsLoadedFromSnapshot || !isNotificationViewed;
                    }
                    return !isNotificationViewed;
                
                //окно для высвечивания разблокируемого объекта
                case NotificationActionType.CreateUnblockedTip:
                    if (isTimeManager) {
                        EELevelObject eeLevelObject = level as EELevelObject;
                        return !eeLevelObject.IsLoadedFromSnapshot || !isNotificationViewed;
                    }
                    return !isNotificationViewed;
               
                default:
                    return true;
            }
        }

        private static void pushWindowToPool(NotificationWindow notificationWindow) {
            // The Contains check keeps a window from entering the pool twice; the panel is then
            // laid out again without it.
            if (!myNotificationWindowsPool.Contains(notificationWindow)) {
                myNotificationWindowsPool.Push(notificationWindow);
                notificationWindow.setActive(false);
                notificationWindow.IgnoredChildForResize = true;
                notificationContainer.removeItem(notificationWindow, false);
                notificationPanel.layout();
            }
        }
        
        /// <summary>
        /// A given bind map replaces any map stored for this data; without one, an earlier mapping
        /// stays in place.
        /// </summary>
        public static void tryInitializeNotificationWindow(NotificationData notificationData,
                        KeyedRegistry<Str, Entity> bindKeyMap = null) {
            if (bindKeyMap != null) {
                myDataEntityMap.Put(notificationData, bindKeyMap);
            }
            addToQueue(notificationData);
        }

        /// <summary>
        /// Stack.Pop throws on an empty stack, which is why the level-load job checks the pool
        /// count first. The new window goes to index 0 of the container, and its type's visible
        /// count rises before initialize runs.
        /// </summary>
        private static void showWindow(NotificationData notificationData) {
            NotificationWindow notificationWindow = myNotificationWindowsPool.Pop();
            notificationContainer.insertItemByIndex(0, notificationWindow);
            notificationWindow.setActive(true);
            notificationWindow.IgnoredChildForResize = false;

            incVisibleNotifications(notificationData.myActionType);
            notificationWindow.initialize(notificationData);

            if (isButtonsEnabled) {
                myCurrentActiveWindow = notificationWindow;
                notificationWindow.activateWindow();
            } else {
                myWaitingWindows.Add(notificationWindow);
            }

            notificationPanel.layout();
        }

        /// <summary>
        /// Returns the window to the pool and activates the next waiting one, then runs the
        /// deferred hide actions, which pool any windows hidden by hideCurrentWindow and lower
        /// their counts as well.
        /// </summary>
        public static void closeNotificationWindow(NotificationWindow notificationWindow, bool addReopenJob) {
            myCurrentActiveWindow = null;
            pushWindowToPoolAndRunNext(notificationWindow);
            if (onHoverLeaveDelegates != null) {
                onHoverLeaveDelegates();
                onHoverLeaveDelegates = null;
            } 
        }

        /// <summary>
        /// Remove does nothing for a window that was never waiting. When none are waiting,
        /// isButtonsEnabled goes back to true so the next shown window activates straight away.
        /// </summary>
        private static void pushWindowToPoolAndRunNext(NotificationWindow notificationWindow) {
            pushWindowToPool(notificationWindow);
            decVisibleNotifications(notificationWindow.ActionType);
            myWaitingWindows.Remove(notificationWindow);
            if (myWaitingWindows.Count > 0) {
                NotificationWindow window = myWaitingWindows[0];
                myWaitingWindows.RemoveAt(0);
                myCurrentActiveWindow = window;
                window.activateWindow();
                notificationPanel.layout();
            } else {
                isButtonsEnabled = true;
            }
        }
        
        /// <summary>
        /// Hides the open window at once but defers its return to the pool until the next
        /// closeNotificationWindow, so its visible count stays up until then. Actions are chained
        /// with +=, so several hidden windows are all pooled together.
        /// </summary>
        public static void hideCurrentWindow()
        {
            if (myCurrentActiveWindow != null)
            {
                NotificationWindow oldWindow = myCurrentActiveWindow;
                myCurrentActiveWindow.setActive(false);
                myCurrentActiveWindow = null;
                onHoverLeaveDelegates += () => {
                    pushWindowToPoolAndRunNext(oldWindow); 
                };
            }
        }
    }
}
