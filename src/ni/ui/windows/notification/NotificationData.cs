/*
 * Holds one notification's settings read from a JSON item and performs its action. The constructor
 * reads the fields with defaults and splits the description on semicolons. It also turns an
 * optional condition string into a trigger whose AND condition needs each named logic variable to
 * be at least a given value; stopListen stops that trigger. doAction opens a message window from
 * the boot manager or a tip window, attaches it under the given window, shows it and passes the
 * completion delegate on.
 */
using ni.utils.str;
using ni.animation.mesh;
using ni.game.logic;
using ni.game.based;
using ni.utils.math;
using ni.serialization;
using ni.utils.calc;
using UnityEngine;
using App;
using App.Processing;

namespace ni.ui.windows.notification
{
    public class NotificationData
    {
        /// <summary>
        /// Default level number, used when the item has no levelNum.
        /// </summary>
        public static readonly Str All = Str.create("All");

        public readonly Str myLevelNum;
        public readonly Str myKey;
        public readonly Str[] myDescription;
        public readonly Str myIconName;
        public readonly NotificationActionType myActionType;
        public readonly bool hasButtons;
        public readonly bool addArrowsToObject;
        public readonly bool isMoveCamera;

        private readonly Trigger myTriggerToStart = null;

        public NotificationData(JsonSerializer item)
        {
            // A missing action defaults to CreateMission, for which doAction does nothing.
            myActionType = item.getEnum("action", NotificationActionType.CreateMission);
            myLevelNum = item.getStr("levelNum", All);
            myKey = item.getStr("key");
            myIconName = item.getStr("iconName");
            isMoveCamera = item.getBool("moveCamera", false);
            addArrowsToObject = item.getBool("addArrows", false);

            Str descriptions = item.getStr("descriptionText");
            if (!Str.isNullOrEmpty(descriptions))
            {
                // "Text one;Text two" gives two parts, which makes hasButtons true. A single part
                // gives false, and a missing text leaves myDescription null, which is also false.
                myDescription = descriptions.split(';');
            }

            hasButtons = myDescription != null && myDescription.Length > 1;

            Str condition = item.getStr("condition");

            if (!Str.isNullOrEmpty(condition))
            {
                LogicManager logicManager = GameContext.logicManager;
                AndCondition andCondition = new AndCondition(logicManager);
                // Each part has the form name=threshold, so "a=3;b=1" needs variable a >= 3 and
                // variable b >= 1 together.
                Str[] conditions = condition.split(';');
                int conditionLast = conditions.Length;
                for (int i = 0; i < conditionLast; i++)
                {
                    Str[] conditions_i = conditions[i].split('=');
                    if (conditions_i.Length == 2)
                    {
                        andCondition.addCondition(
                                new MoreOrEqualCalcCondition(
                                    logicManager,
                                    logicManager.getVariable(conditions_i[0]),
                                    NIMathUtils.ParseToFloat(conditions_i[1].ToString())
                                    )
                                );
                    }
                    else
                    {
                        // A part without exactly one '=' logs the whole condition and leaves the
                        // constructor at once. No trigger is then created, and parts already
                        // parsed are dropped along with the AndCondition.
                        GameContext.GetLogger(LogLevel.error)?.Log("Ошибка в данных  condition=" + condition);
                        return;
                    }
                }
                // Reached only when every part parsed.
                myTriggerToStart = new Trigger(logicManager, false, true);
                myTriggerToStart.setCondition(andCondition);
            }
        }

        /// <summary>
        /// Does nothing when no trigger was created.
        /// </summary>
        public void stopListen()
        {
            if (myTriggerToStart != null)
            {
                myTriggerToStart.stopListen();
            }
        }

        public void doAction(MeshAnimator notificationWindow, ActionHandler completeDelegate)
        {
            switch (myActionType)
            {
                case NotificationActionType.CreateMessage:
                    // Message windows come from the boot manager's factory; tip windows below come
                    // from NotificationTipWindowClass.getInstance.
                    INotificationMessageWindow notificationMessageWindow = GameContext.GetBootManager().createNotificationWindow();
                    notificationMessageWindow.initialize(this, completeDelegate);
                    // The window becomes a child of notificationWindow before showWindow runs.
                    notificationWindow.addChild((BaseObject)notificationMessageWindow, Vector3.zero, true);
                    notificationMessageWindow.showWindow();
                    break;
                case NotificationActionType.CreateTip:
                    NotificationTipWindow tipWindow = NotificationTipWindowClass.getInstance();
                    tipWindow.initialize(this, completeDelegate);
                    notificationWindow.addChild(tipWindow, Vector3.zero, true);
                    tipWindow.showWindow();
                    break;
                // Handled exactly like CreateTip.
                case NotificationActionType.CreateUnblockedTip:
                    NotificationTipWindow unblockedTipWindow = NotificationTipWindowClass.getInstance();
                    unblockedTipWindow.initialize(this, completeDelegate);
                    notificationWindow.addChild(unblockedTipWindow, Vector3.zero, true);
                    unblockedTipWindow.showWindow();
                    break;
                // These types do no work here and never call completeDelegate.
                case NotificationActionType.CreateMission:
                case NotificationActionType.CreateLevelTask:
                    break;
                default:
                    // Any other value is only logged at debug level.
                    GameContext.GetLogger(LogLevel.debug)?.Log("red", "Неизвестный тип нотификации:" + myActionType);
                    break;
            }
        }
    }
}
