/*
 * Builds the on-screen views of level tasks: a full task panel with subtask rows, stars, timer,
 * progress and reward; compact subtask rows with a check box; and small task buttons, of which
 * only a limited set is shown at once. A TaskControl fills a view through initialize, then keeps
 * it current through setProgressStatus, setupTime and complete. The shared calculateProgressString
 * turns a task's finish conditions into a status text and a fraction for progress bars. Small
 * buttons share static state: a pool of freed buttons and a queue of tasks waiting for a slot.
 * Both are cleared when a level unloads. Hover and click on a button are reported through reusable
 * singleton events.
 */
using System;
using System.Collections.Generic;
using App;
using Collections;
using Components;
using ni.animation.mesh;
using ni.events;
using ni.game;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.tween;
using ni.ui.controls;
using ni.utils;
using ni.utils.calc;
using ni.utils.str;
using ni.utils.ui;
using UnityEngine;
using TweenRegistry = Components.TweenRegistry;

namespace ni.ui.window.tasks
{
    /// <summary>
    /// Визуал для Активных заданий и подзаданий
    /// </summary>
    public class LevelTaskView : MeshAnimator
    {
        /// <summary>
        /// "X / Y" подзадания
        /// </summary>
        protected TextSeparatorTextItem myTaskStateItem;

        /// <summary>
        ///   Во флеше этот элемент отвечал и за текущнюю иконку задания. В UI4 иконку задания
        ///   теперь  прячем  за  пеньком. Иконка задания задается как контент для  myIconBack
        /// </summary>
        protected BaseObject myIconBack;

        /// <summary>
        ///   animator  пенька  главного  подпункта, позволяет анимировать появление/исчезниовение
        ///   подпунктов
        /// </summary>
        protected MeshAnimator myProvideIcon;

        /// <summary>
        /// Star animators for five-star tasks and for every other maximum. initializeStars hides
        /// both and shows the chosen one, whose sequence index is the current star count.
        /// </summary>
        protected MeshAnimator my3StarsIcon;
        protected MeshAnimator my5StarsIcon;

        /// <summary>
        /// Название задания
        /// </summary>
        protected TextObjectTMP myTaskName;

        /// <summary>
        /// Описание задания
        /// </summary>
        protected TextObjectTMP myStatusText;

        /// <summary>
        /// "X / Y" задания, Y
        /// </summary>
        protected TextObjectTMP myTotalText;

        /// <summary>
        /// Контейнер таймера звезды
        /// </summary>
        protected BaseObject myTimerContainer;

        /// <summary>
        /// Таймер оставшегося времени на получение звезды
        /// </summary>
        protected TextObjectTMP myTimerText;

        /// <summary>
        /// Описание задания
        /// </summary>
        protected TextObjectTMP myTaskDescription;

        /// <summary>
        /// Hidden on every initialize and handed out through getWinContainer.
        /// </summary>
        protected BaseObject myWinContainer;

        /// <summary>
        /// Прогресс-бар таймера до следующей звезды
        /// </summary>
        protected ProgressBarCompositeAnimator myTimerProgressBar;

        /// <summary>
        /// Прогресс-бар прогресса выполнения задания
        /// </summary>
        protected ProgressBarCompositeAnimator myStatusProgressBar;
        /// <summary>
        /// Holds one icon-and-number item per reward variable and is rebuilt on each
        /// initializeReward.
        /// </summary>
        protected IconTextContainer myRewardContainer;
        /// <summary>
        /// Holds one SubTaskView row for each subtask added in initialize.
        /// </summary>
        private LevelSubTaskItemContainer mySubTaskItemContainer;

        /// <summary>
        /// Ссылка на текущий объект звезд
        /// </summary>
        protected MeshAnimator myStarsIcon;

        public TextObjectTMP TaskName { get { return myTaskName; } }

        /// <summary>
        /// A single-condition goal below this value is shown as "X / Y"; at or above it, progress
        /// is shown as a percentage.
        /// </summary>
        private const int maxSymbolsCount = 99;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            // findControls runs once the base object exists, so each subclass's override looks up
            // its own parts at creation.
            findControls();
        }

        protected virtual void findControls()
        {
            // Most panel parts are searched only under the "mainDescription" child, while the
            // subtask container below is searched from the view root.
            BaseObject lContentContainer = findChildByNameAndTypeDeep<BaseObject>("mainDescription");
            {
                myIconBack = lContentContainer.findChildByNameAndTypeDeep<BaseObject>("iconBack");

                myTaskName = lContentContainer.findChildByNameAndTypeDeep<TextObjectTMP>("name");
                myTaskStateItem = lContentContainer.findChildByNameAndTypeDeep<TextSeparatorTextItem>("taskStateItem");
                // The current and total texts are the two halves of the separator item; without
                // that item both stay null.
                if(myTaskStateItem != null)
                {
                    myStatusText = myTaskStateItem.CurrentValue;
                    myTotalText = myTaskStateItem.TotalValue;
                }

                myTaskDescription = lContentContainer.findChildByNameAndTypeDeep<TextObjectTMP>("taskDescription");

                mySubTaskItemContainer = findChildByNameAndTypeDeep<LevelSubTaskItemContainer>("itemContainer");
            }
        }

        protected void initializeStars(Task task)
        {
            // Both star icons are hidden first, so a reused view does not keep the previous task's
            // icon. Non-Gameplay tasks end with none shown.
            my5StarsIcon.setActive(false);
            my3StarsIcon.setActive(false);
            TaskType taskType = task.TaskType;
            if (taskType == TaskType.Gameplay)
            {
                // Example: a maximum of 5 and getStarsCount of 3 selects the five-star animator at
                // sequence 3; a maximum of 3 selects the other animator.
                if (task.MaxStarsCount == 5)
                {
                    myStarsIcon = my5StarsIcon;
                }
                else
                {
                    myStarsIcon = my3StarsIcon;
                }

                myStarsIcon.setSequence(task.getStarsCount(), SequenceSwitchType.Force);
                myStarsIcon.setActive(true);
            }
        }

        public virtual void initialize(TaskControl control)
        {
            var task = control.Task;

            // Each subtask gets a new row from addItem, bound through a new SubTaskControl built
            // from the parent control.
            var lSubTasks = task.SubTasks;
            if (lSubTasks != null)
            {
                for (int i = 0, cnt = lSubTasks.Count; i < cnt; i++)
                {
                    SubTaskView lSubTaskView = mySubTaskItemContainer.addItem();
                    SubTaskControl lSubTaskControl = new SubTaskControl(control, lSubTasks[i]);
                    lSubTaskControl.addAndInitializeView(lSubTaskView);
                }
            }

            //заголовок
            myTaskName.setText(task.Name.String);
            myTaskDescription.setText(task.Description.String);

            /////////задача
            float lProgress;
            // The status text and the bar are filled from one calculation, so they show the same
            // progress.
            var status = calculateProgressString(task, out lProgress);
            myStatusText.setText(status);
            myStatusProgressBar.setValue(lProgress, false);

            myWinContainer.setActive(false);

            // Must run before setupTime, which sets the sequence on the myStarsIcon chosen here.
            initializeStars(task);
            setupTime(task);

            addMainIcon(task.IconName);
            setProgressStatus(task);

            initializeReward(task.Reward);
            // Layout runs last, so sizes account for the texts, icon and reward items set above.
            layout();
        }

        private void initializeReward(IReadOnlyList<CalcVar> reward)
        {
            // Old items are always cleared, even when the new reward is empty.
            myRewardContainer.clear();

            if(reward == null || reward.Count == 0)
            {
                // A null or empty reward hides the provide icon and leaves the container empty.
                myProvideIcon.setActive(false);
                return;
            }

            myProvideIcon.setActive(true);
            for(int i = 0; i < reward.Count; i++)
            {
                IconTextControl lIconControl = myRewardContainer.addItem();

                lIconControl.setIcon(LogicHelper.getIconName(reward[i].getName()), -1);
                // The value is cut to an integer and capped at 999 so the text stays short: 1500.7
                // shows "999" and 12.9 shows "12".
                var lValue = (int)reward[i].getValue();
                if(lValue > 999)
                    lValue = 999;
                lIconControl.setText(lValue.ToString());
            }
        }

        protected void addMainIcon(Str iconName)
        {
            // The task icon is added as content of myIconBack, not as a separate child.
            myIconBack.addIconToContainer(iconName);
        }

        public virtual void setProgressStatus(Task task)
        {
            float lProgress;
            string status = calculateProgressString(task, out lProgress);
            // The bar is optional here, but the status text is required.
            if (myStatusProgressBar != null)
                myStatusProgressBar.setValue(lProgress, false);
            myStatusText.setText(status);
        }

        protected virtual void setTimerText(int time)
        {
            // Seconds are shown as MM:SS; SmallTaskButton extends this with blinking.
            myTimerText.setText(StringUtils.secondsToMMSSTimeString(time));
        }

        /// <summary>
        /// Сеттер таймера выполнения задачи
        /// </summary>
        /// <param name="task"></param>
        public void setupTime(Task task)
        {
            // A negative total time marks an untimed task, which hides the timer container and
            // stops here.
            float lMaxTime = task.ProcessedTotalTime;

            if (lMaxTime < 0)
            {
                setTimedStatus(false);
                return;
            }

            setTimedStatus(true);

            float lTimeRemaining = task.TimeRemaining;
            // Overdue time is clamped so the bar fraction below never goes negative.
            if (lTimeRemaining < 0)
                lTimeRemaining = 0;

            int lStars = 0;
            if (task.TaskType == TaskType.Gameplay)
            {
                lStars = task.getStarsCount();

                // The star sequence is refreshed from the current count so stars drop as time
                // passes.
                if (lStars >= 0)
                {
                    myStarsIcon.setSequence(lStars, SequenceSwitchType.Force);
                }
            }

            if (myTimerProgressBar != null)
            {
                // lStars stays 0 for non-Gameplay tasks, so with a bar present those tasks always
                // end with the timer hidden.
                if (lStars == 0)
                {
                    //может  оказаться  не выполнено для  задачи
                    setTimedStatus(false);
                    return;
                }

                // The text shows time left for the current star, while the bar shows the share of
                // the whole time left.
                int lRemainingTime = task.getRemainingTimeForCurrentStar();
                setTimerText(lRemainingTime);
                setTimedStatus(true);

                // Example: 30 seconds left of 120 gives a bar value of 0.25.
                float lCurVal = lTimeRemaining / lMaxTime;
                myTimerProgressBar.setValue(lCurVal, false);
            }
        }

        protected virtual void setTimedStatus(bool isTimed)
        {
            // Only toggles the container here; SmallTaskButton adds background and blink handling.
            myTimerContainer.setActive(isTimed);
        }

        public void setInfinityTaskTime()
        {
            // Replaces the MM:SS text with the infinity sign for tasks without a time limit.
            myTimerText.setText("∞");
        }

        public BaseObject getWinContainer()
        {
            return myWinContainer;
        }

        public virtual void complete(Task task)
        {
            // The base view only refreshes progress on completion; subclasses add their own
            // visuals.
            setProgressStatus(task);
        }

        public virtual void unComplete()
        {
        }

        /// <summary>
        /// Расчет строки прогресса задания
        /// </summary>
        /// <param name="task"></param>
        /// <param name="floatPercent"></param>
        /// <returns></returns>
        protected static string calculateProgressString(Task task, out float floatPercent)
        {
            // The fraction starts at 0, so every early return reports no progress.
            floatPercent = 0;
            Trigger lTriggerToFinish = task.TriggerToFinish;
            // Without a finish trigger, the view shows empty text and the missing condition is
            // logged at debug level.
            if (lTriggerToFinish == null)
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("blue", "Не указано условие завершения таска:" + task.Name);
                return "";
            }

            // Only AND conditions are read; any other condition type ends with "0%" and a fraction
            // of 0.
            AndCondition lAndCondition = lTriggerToFinish.getCondition() as AndCondition;
            if (lAndCondition != null)
            {
                List<ICalcCondition> lConditions = lAndCondition.getConditions();

                // Current values come from the logic manager by the condition variable's name,
                // defaulting to 0 when the variable is absent.
                var lVariables = GameContext.logicManager;
                float lVar = 0f;
                int count = lConditions.Count;
                // With one condition, the status can be shown as "current / target"; with several,
                // only an averaged percentage is shown.
                if (count == 1)
                {
                    CalcVar lCalcVar = lConditions[0].getCalcVar();
                    float lCurVal = lVariables.getVariable(lCalcVar.getName(), 0).getValue();
                    var maxVal = lConditions[0].getValue();
                    // Progress past the target is clamped in the text: 12 of 10 shows "10 / 10". A
                    // target of 99 or more shows "100%".
                    if (lCurVal > maxVal)
                    {
                        floatPercent = 1;
                        if (maxVal < maxSymbolsCount)
                        {
                            floatPercent = lCurVal / maxVal;
                            return StringUtils.getStatusString(maxVal, maxVal);
                        }
                        else
                        {
                            return "100%";
                        }
                    }
                    else
                    {
                        // Below the target with a small goal, the text is the pair: 3 of 10 gives
                        // "3 / 10" and 0.3.
                        if (maxVal < maxSymbolsCount)
                        {
                            floatPercent = lCurVal / maxVal;
                            return StringUtils.getStatusString(lCurVal, maxVal);
                        }
                    }
                    // Only large targets reach here: 50 of 200 gives 0.25, which becomes a
                    // percentage below.
                    lVar = lCurVal / maxVal;
                }
                //нужно вывести общий прогресс в процентах
                else
                {
                    // Each condition adds its own ratio weighted by 1/count. Example: 5 of 10 and
                    // 3 of 3 give 0.25 + 0.5 = 0.75. With no conditions, the sum stays 0.
                    for (int i = count - 1; i >= 0; --i)
                    {
                        CalcVar lCalcVar = lConditions[i].getCalcVar();
                        float lCurVal = lVariables.getVariable(lCalcVar.getName(), 0).getValue();
                        float lMaxVal = lConditions[i].getValue();
                        lVar += lCurVal / lMaxVal * (1f / count);
                    }
                }

                //все условия выполнены
                if (lVar > 1f)
                {
                    // Only a sum strictly above 1 is clamped; exactly 1 goes through the percent
                    // formatter.
                    floatPercent = 1f;
                    return "100%";
                }
                floatPercent = lVar;
                return StringUtils.floatToPercentString(lVar);
            }
            return "0%";
        }
    }

    /// <summary>
    /// Класс представления подзадач
    /// </summary>
    public class SubTaskView : LevelTaskView
    {
        /// <summary>
        /// Name of the check box part, read once with getPart.
        /// </summary>
        private static readonly Str str_readyCheckBox = Str.create("checkBox");
        private MeshAnimator checkBoxMA;

        protected override void findControls()
        {
            // Subtask rows search from their own root and have no name, stars, timer or reward
            // parts.
            myIconBack = findChildByNameAndTypeDeep<BaseObject>("iconBack");

            myTaskStateItem = findChildByNameAndTypeDeep<TextSeparatorTextItem>("taskStateItem");
            if (myTaskStateItem != null)
            {
                myStatusText = myTaskStateItem.CurrentValue;
                myTotalText = myTaskStateItem.TotalValue;
            }
            myTaskDescription = findChildByNameAndTypeDeep<TextObjectTMP>("taskDescription");
            // The part is cast to MeshAnimator directly; complete checks it for null before use.
            checkBoxMA = (MeshAnimator)getPart(str_readyCheckBox);
        }


        public override void complete(Task task)
        {
            // Progress is refreshed first, then the check box plays its work1 sequence when the
            // row has one.
            base.complete(task);
            if(checkBoxMA != null)
            {
                checkBoxMA.setSequence(SystemStrings.str_work1, SequenceSwitchType.Normal);
            }
        }

        public override void unComplete()
        {
            // Nothing is added to the base unComplete.
            base.unComplete();
        }

        /// <summary>
        /// Инициализация подзадачи
        /// </summary>
        /// <param name="control"></param>
        public override void initialize(TaskControl control)
        {
            // A subtask row only gets its icon, description and progress; stars, timer, reward and
            // nested subtasks are not set up.
            var task = control.Task;

            //иконка
            addMainIcon(task.IconName);

            //описание
            myTaskDescription.setText(task.Description.String);

            setProgressStatus(task);
        }
    }

    /// <summary>
    /// Визуальная оболочка, отвечающая за работу кнопок заданий
    /// </summary>
    public class SmallTaskButton : LevelTaskView
    {
        /// <summary>
        /// Ссылка на класс, использующиий мещ TaskButton для работы кнопок заданий
        /// </summary>
        public static SmallTaskButtonContainer ButtonsContainer;

        /// <summary>
        /// Очередь появления новой кнопки
        /// </summary>
        private static readonly List<TaskControl> notRunningTasks = new List<TaskControl>();

        /// <summary>
        /// Пул кнопок. Вместо кнопки, закрытой выполненным заданием,
        /// будет создаваться новая кнопка из этого пула
        /// </summary>
        private static readonly Stack<SmallTaskButton> smallTaskButtonsPool = new Stack<SmallTaskButton>();

        /// <summary>
        /// Контроллер связанного задания
        /// </summary>
        private TaskControl myControl;

        /// <summary>
        /// Проверка кнопки на hover
        /// </summary>
        private bool isUnderHover;

        /// <summary>
        /// Проверка кнопки на выполнение
        /// </summary>
        private bool isCompleted;

        /// <summary>
        /// The control currently bound to this button, or null while the button sits in the pool.
        /// </summary>
        public TaskControl Control
        {
            get { return myControl; }
        }

        /// <summary>
        /// Background animator: work1 while a timer is shown, work0 when it is hidden.
        /// </summary>
        protected MeshAnimator myBack;

        static SmallTaskButton()
        {
            // Registered once per type. Clearing on level unload means no queued control or pooled
            // button from the old level is reused.
            GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(evt =>
            {
                clearSmallTasksPool();
            });
        }

        public static void removeCompletedNotRunningTask(TaskControl taskControl)
        {
            // Drops a queued task that finished before it got a button; does nothing if the task
            // is not queued.
            notRunningTasks.Remove(taskControl);
        }

        private static void sortTasks()
        {
            // The whole queue is sorted with TaskControl.comparer before each take.
            QuickSorter.Sort(notRunningTasks, 0, notRunningTasks.Count, TaskControl.comparer);
        }

        private static void clearSmallTasksPool()
        {
            notRunningTasks.Clear();
            smallTaskButtonsPool.Clear();
        }

        private static void addToQueue(TaskControl taskControl)
        {
            notRunningTasks.Add(taskControl);
        }

        private static TaskControl getNewTaskFromQueue()
        {
            // After sorting, the last element is taken, so the task ordered last by the comparer
            // is served first. An empty queue gives null.
            sortTasks();
            if (notRunningTasks.Count > 0)
            {
                TaskControl taskControl = notRunningTasks[notRunningTasks.Count - 1];
                notRunningTasks.Remove(taskControl);
                return taskControl;
            }
            return null;
        }

        private static bool hasFreeButtons()
        {
            return smallTaskButtonsPool.Count > 0;
        }

        protected override void findControls()
        {
            // The button finds its stars, background and timer directly. The icon goes into
            // "centerContainer" and the status text is "countText"; it has no name, description,
            // status bar or reward parts.
            my3StarsIcon = findChildByNameAndTypeDeep<MeshAnimator>("3starsIcon");
            my5StarsIcon = findChildByNameAndTypeDeep<MeshAnimator>("5starsIcon");
            myBack = findChildByNameAndTypeDeep<MeshAnimator>("back");
            myTimerContainer = findChildByNameAndTypeDeep<MeshAnimator>("timer");
            myTimerText = myTimerContainer.findChildByNameAndTypeDeep<TextObjectTMP>("text");
            myTimerProgressBar = myTimerContainer.findChildByNameAndTypeDeep<ProgressBarCompositeAnimator>("progressBar");
            myIconBack = findChildByNameAndTypeDeep<BaseObject>("centerContainer");
            myStatusText = findChildByNameAndTypeDeep<TextObjectTMP>("countText");
        }

        /// <summary>
        /// Key of the blink tween in the entity's TweenRegistry, shared by setTimerText and
        /// setTimedStatus.
        /// </summary>
        private static readonly Str str_blinkingTween = Str.create("blinkingTween");

        protected override void setTimerText(int time)
        {
            base.setTimerText(time);
            var lEntity = getEntity();
            // Relies on the button's entity having a TweenRegistry component.
            var lTweenComponent = lEntity.getComponent<TweenRegistry>(TweenRegistry.index);
            var lBlinkingTween = lTweenComponent.FindTween(str_blinkingTween);
            // Under 10 seconds, a brightness pulse is created once, stored under the blink key,
            // and handed to the tween engine on every timer update.
            if(time < 10)
            {
                if(lBlinkingTween == null)
                {
                    lBlinkingTween = TweenEffects.pulseBrightnessForSelectedMAEffect(this, false, 0.5f);
                    lTweenComponent.AddTween(str_blinkingTween, lBlinkingTween);
                }
                TweenEngine.addTween(lBlinkingTween);
            }
            else if(lBlinkingTween != null)
            {
                // At 10 seconds or more, the pulse is finished and taken off the engine but kept
                // in the registry, so it can be reused later.
                lBlinkingTween.finalise(false);
                TweenEngine.removeTween(lBlinkingTween);
            }
        }

        protected override void setTimedStatus(bool isTimed)
        {
            // The base hides or shows the timer container first; the background sequence and blink
            // stop follow.
            base.setTimedStatus(isTimed);

            if (isTimed)
            {
                //подключить таймер
                myBack.setSequence(SystemStrings.str_work1, SequenceSwitchType.Normal);
            }
            else
            {
                //отключить таймер
                var lEntity = getEntity();
                // Hiding the timer also stops any running blink, the same way setTimerText does.
                var lTweenComponent = lEntity.getComponent<TweenRegistry>(TweenRegistry.index);
                var lBlinkingTween = lTweenComponent.FindTween(str_blinkingTween);
                if(lBlinkingTween != null)
                {
                    lBlinkingTween.finalise(false);
                    TweenEngine.removeTween(lBlinkingTween);
                }

                myBack.setSequence(SystemStrings.str_work0, SequenceSwitchType.Normal);
            }
        }

        /// <summary>
        /// Попытка создания новой кнопки
        /// </summary>
        /// <param name="control"></param>
        public static void tryCreateTaskButton(TaskControl control)
        {
            // A pooled button is rebound to the new control, shown, counted for resize again,
            // inserted, and the container is sorted and laid out.
            if (smallTaskButtonsPool.Count > 0)
            {
                SmallTaskButton taskButton = smallTaskButtonsPool.Pop();
                control.addAndInitializeView(taskButton);
                taskButton.setActive(true);
                taskButton.IgnoredChildForResize = false;
                ButtonsContainer.insertItem(taskButton, ButtonsContainer.XOffsetBetweenElements, ButtonsContainer.YOffsetBetweenElements);
                ButtonsContainer.Sort();
                ButtonsContainer.Parent.layout();
            }
            else
            {
                // With an empty pool, this branch reads the container's last item, so it relies on
                // at least one button being shown.
                var lSmallTaskButtons = ButtonsContainer.getItems();
                SmallTaskButton lastButton = lSmallTaskButtons[lSmallTaskButtons.Count - 1];
                TaskControl lastControl = lastButton.Control;
                // If the new task orders before the last shown task, it takes over that button;
                // otherwise the new control waits in the queue.
                if (control.Task.CompareTo(lastControl.Task) < 0)
                {
                    //активный таск меньше последнего присутствующего на экране.
                    //его новый место отображения в контейнере, замещая таск с lastControl
                    if (lastButton.isUnderHover)
                    {
                        // Hover highlighting is reversed before unbinding, because resetData
                        // clears the hover flag.
                        lastButton.unhighlightButton();
                    }

                    // The old control releases the view first, so it stops updating this button
                    // before the new control binds.
                    lastControl.removeView(lastButton);
                    lastButton.resetData();
                    ButtonsContainer.removeItem(lastButton, false);

                    lastButton.setActive(true);
                    lastButton.IgnoredChildForResize = false;
                    control.addAndInitializeView(lastButton);
                    ButtonsContainer.insertItem(lastButton, ButtonsContainer.XOffsetBetweenElements, ButtonsContainer.YOffsetBetweenElements);

                    ButtonsContainer.Sort();
                    ButtonsContainer.Parent.layout();

                    //add control to queue
                    addToQueue(lastControl);
                }
                else
                {
                    //add control to queue
                    addToQueue(control);
                }
            }
        }

        /// <summary>
        /// операции для чистки полей контроллера задания перед возвратом в пул
        /// </summary>
        private void resetData()
        {
            // The flags are cleared so the reused button neither blocks clicks nor defers
            // completion.
            isUnderHover = false;
            isCompleted = false;

            myControl = null;
        }

        /// <summary>
        /// Завершение таска. Возврат в пул кнопок заданий
        /// </summary>
        public void pushSmallTaskButtonToPool()
        {
            // The button is pooled and hidden before the hover check, and unhighlighted before
            // resetData clears isUnderHover.
            smallTaskButtonsPool.Push(this);
            setActive(false);
            if (isUnderHover)
            {
                unhighlightButton();
            }

            resetData();

            // Marked ignored for resize so the hidden button no longer affects the container size
            // during the relayout below.
            IgnoredChildForResize = true;
            ButtonsContainer.removeItem(this, false);
            ButtonsContainer.Parent.layout();
        }

        public override void initialize(TaskControl control)
        {
            // The control is stored first, since Control is read when another task competes for
            // this button.
            myControl = control;
            var task = control.Task;

            //stars
            initializeStars(task);

            //time
            setupTime(task);

            setProgressStatus(task);

            //иконка задания
            myIconBack.addIconToContainer(task.IconName);

            // A click selects the task only while the button has not completed under the cursor.
            setBubbleListener(EventDispatcher._leftClickEvent, click =>
            {
                if (!isCompleted)
                {
                    TaskSelectedEvent.fire(task);
                }
            });

            setBubbleListener(EventDispatcher._hoverEnterEvent, click =>
            {
                onHoverEnter(task);
            });
            setBubbleListener(EventDispatcher._hoverLeaveEvent, click =>
            {
                onHoverLeave(task);
            });
        }

        private void onHoverEnter(Task task)
        {
            TaskHoverEnterEvent.fire(this, task);
            isUnderHover = true;
            highlightButton();
        }

        private void onHoverLeave(Task task)
        {
            TaskHoverLeaveEvent.fire(task);
            isUnderHover = false;
            if (isCompleted)
            {
                // A completion that arrived while the button was hovered is replayed now; with
                // isUnderHover false, the button goes to the pool.
                complete(task);
            }
            unhighlightButton();
        }

        //подсвечивание кнопки выбранного (наведенного на нее) таска
        private void highlightButton()
        {
            //remove old
            EntityUtils.removeTweenFromTweenComponent(getEntity(), SystemStrings.str_unhighlight, false);

            //add new
            var lTween = TweenEffects.hsbaShiftEffect(this, false, ButtonBaseControl.defaultHoverHSBA, 0, 1f, 0.125f);
            // The opposite tween was removed just above so the two colour shifts do not run
            // together; rewind restarts this one from its start.
            EntityUtils.addTweenToTweenComponent(getEntity(), SystemStrings.str_highlight, lTween, false);
            lTween.rewind();
            TweenEngine.addTween(lTween);
        }

        //снятие  подсветки кнопки невыбранного (вышедшего) таска
        private void unhighlightButton()
        {
            //remove old
            EntityUtils.removeTweenFromTweenComponent(getEntity(), SystemStrings.str_highlight, false);

            //add new
            var lTween = TweenEffects.hsbaShiftEffect(this, false, Vector3.zero, 0, 1f, 0.125f);
            // Shifts back to a zero HSBA offset over the same duration as the highlight.
            EntityUtils.addTweenToTweenComponent(getEntity(), SystemStrings.str_unhighlight, lTween, false);
            lTween.rewind();
            TweenEngine.addTween(lTween);
        }

        /// <summary>
        /// Обновление прогресса выполнения задания
        /// </summary>
        /// <param name="task"></param>
        public override void setProgressStatus(Task task)
        {
            float lVoid;
            // Only the text is used; the fraction is dropped because the button has no status bar.
            string status = calculateProgressString(task, out lVoid);
            myStatusText.setText(status);
        }

        public override void complete(Task task)
        {
            //если нажал курсором, пока задача не перешла в состояние "выполнена"
            if (isUnderHover == true)
            {
                // Completing under the cursor is deferred: the flag blocks clicks, and
                // onHoverLeave completes the button later.
                isCompleted = true;
            }
            else
            {
                // The pooled button frees a slot, which the best queued task then takes through
                // tryCreateTaskButton.
                pushSmallTaskButtonToPool();
                if (hasFreeButtons())
                {
                    TaskControl lControl = getNewTaskFromQueue();
                    if (lControl != null)
                    {
                        tryCreateTaskButton(lControl);
                    }
                }
            }
        }

        public override void unComplete()
        {
        }
    }

    /// <summary>
    /// Класс события, вызываемое в случае нажатия на кнопку задачи
    /// </summary>
    public class TaskSelectedEvent : AbstractEvent
    {
        /// <summary>
        /// One instance is reused for every fire, so listeners must read its data during dispatch.
        /// </summary>
        private static readonly TaskSelectedEvent _event = new TaskSelectedEvent();

        private Task _task;

        public Task Task { get { return _task; } }

        public static void fire(Task task)
        {
            // Each fire overwrites the stored task before dispatch.
            _event._task = task;

            GameContext.eventRouter.fireEvent(_event);
        }
    }

    /// <summary>
    /// Класс события, вызываемое в случае наведения курсором на кнопку выбора задачи
    /// </summary>
    public class TaskHoverEnterEvent : AbstractEvent
    {
        /// <summary>
        /// Reused single instance carrying both the button and its task.
        /// </summary>
        private static readonly TaskHoverEnterEvent _event = new TaskHoverEnterEvent();

        private SmallTaskButton _smallTaskButton;

        private Task _task;

        public Task Task { get { return _task; } }
        public SmallTaskButton TaskButton
        {
            get { return _smallTaskButton; }
        }

        public static void fire(SmallTaskButton smallTaskButton, Task task)
        {
            // Both fields are overwritten before dispatch, so earlier values are lost on the next
            // hover.
            _event._smallTaskButton = smallTaskButton;
            _event._task = task;

            GameContext.eventRouter.fireEvent(_event);
        }
    }

    /// <summary>
    /// Класс события, вызываемое в случае, если курсор ушел с кнопки выбора задачи
    /// </summary>
    public class TaskHoverLeaveEvent : AbstractEvent
    {
        /// <summary>
        /// Reused single instance; only the task is carried on hover leave.
        /// </summary>
        private static readonly TaskHoverLeaveEvent _event = new TaskHoverLeaveEvent();

        private Task _task;

        public Task Task { get { return _task; } }

        public static void fire(Task task)
        {
            // The task is overwritten before dispatch, as in the other task events.
            _event._task = task;

            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
