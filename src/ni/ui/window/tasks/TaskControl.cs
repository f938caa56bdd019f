/*
 * Drives a task at runtime: it listens to the task's start and finish triggers, counts down its
 * time limit and updates the attached views. On completion it applies the reward and fires events.
 * Every instance is kept in a static list. listenTasks starts them all and tallies quest counts. A
 * level unload stops the triggers and timers, resets the tasks, and clears the list and counters.
 */
using App;
using App.Processing;
using Collections;
using Core;
using Events;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.ui.controls;
using ni.ui.windows;
using ni.utils;
using ni.utils.str;
using System.Collections.Generic;

namespace ni.ui.window.tasks
{
    public class TaskControl
    {
        private readonly PooledList<LevelTaskView> myTaskView = new PooledList<LevelTaskView>(4, false, "");
        private readonly Task myTask;
        private readonly ItemList<TaskControl> mySubControls = new ItemList<TaskControl>(8);
        /// <summary>
        /// Handle of the scheduled countdown job; 0 means none is running, which keeps
        /// runTimeUpdater from scheduling a second one.
        /// </summary>
        private int myTimerUpdater;

        public Task Task => myTask;
        public ItemList<TaskControl> SubControls => mySubControls;
        private static readonly List<TaskControl> allTaskControlInstances;

        public TaskControl(Task task)
        {
            myTask = task;
            allTaskControlInstances.Add(this);
        }

        /// <summary>
        /// The list must exist before any constructor adds to it, and the unload listener is
        /// registered once for the whole class.
        /// </summary>
        static TaskControl()
        {
            allTaskControlInstances = new List<TaskControl>();
            GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(_ =>
            {
                reset();
            });
        }

        private static void reset()
        {
            for (int i = allTaskControlInstances.Count - 1; i >= 0; i--)
            {
                stopListen(allTaskControlInstances[i].Task);
                allTaskControlInstances[i].stopTimeUpdaterJob();
                allTaskControlInstances[i].myTask.reset();
            }

            allTaskControlInstances.Clear();

            completedQuestTasksCount = 0;
            totalQuestTasksCount = 0;
        }

        /// <summary>
        /// Counts down a copy of the remaining time taken when the job is scheduled, lowering it by
        /// one per run and pushing it to the task and views. Starting from 3, the runs give 2, 1
        /// and 0, and the third fails the task and cancels the job. Tasks with no time left, or
        /// untimed ones at -1, get no job.
        /// </summary>
        private void runTimeUpdater()
        {
            var taskTime = myTask.TimeRemaining;

            if (taskTime > 0)
            {
                if (myTimerUpdater == 0)
                    myTimerUpdater = GameContext.gameplayProcessor.Schedule(1000L, () =>
                    {
                        var time = --taskTime;
                        myTask.TimeRemaining = time;
                        foreachTaskView(view => view.setupTime(myTask));
                        if (time <= 0)
                        {
                            failTask();
                            stopTimeUpdaterJob();
                        }
                    }, "timerUpdater", true);
            }
        }

        /// <summary>
        /// An unmet start trigger defers finish listening until it fires; otherwise listening to
        /// the finish trigger begins at once.
        /// </summary>
        private void startListen()
        {
            if (myTask.TriggerToStart is { } trigger && !trigger.isCompleted())
            {
                trigger.startListen(this.listenTriggerToFinish, false);
            }
            else
            {
                listenTriggerToFinish();
            }
        }

        /// <summary>
        /// Only tasks with a finish trigger are tracked. An already met trigger completes the task
        /// immediately. Otherwise the small button, countdown and progress are set up, and each
        /// trigger change refreshes the progress until completion.
        /// </summary>
        private void listenTriggerToFinish()
        {
            if (myTask.TriggerToFinish is { } trigger)
            {
                if (!trigger.isCompleted())
                {
                    SmallTaskButton.tryCreateTaskButton(this);
                    runTimeUpdater();
                    updateCurrentValue();
                    trigger.startListen(_ =>
                    {
                        updateCurrentValue();
                    }, completeTask, false);
                }
                else completeTask();
            }
        }

        private void updateCurrentValue()
        {
            for (var i = myTaskView.GetCount() - 1; i >= 0; i--)
            {
                myTaskView.GetItem(i).setProgressStatus(Task);
            }
        }

        private void stopTimeUpdaterJob()
        {
            if (myTimerUpdater > 0)
            {
                GameContext.gameplayProcessor.Cancel(myTimerUpdater);
                myTimerUpdater = 0;
            }
        }
        
        /// <summary>
        /// The countdown is stopped before setAsCompleted, so the stars come from the time left at
        /// completion. When the quest tally reaches the total from listenTasks, a level-completed
        /// trigger event fires before the per-task events.
        /// </summary>
        public virtual void completeTask()
        {
            SmallTaskButton.removeCompletedNotRunningTask(this);
            stopTimeUpdaterJob();
            myTask.setAsCompleted();
            myTask.applyReward();

            foreachTaskView(view => view.complete(myTask));

            if (myTask.TaskType == TaskType.quest)
            {
                completedQuestTasksCount++;
                if (TaskControl.completedQuestTasksCount == totalQuestTasksCount)
                {
                    GameContext.eventRouter.fireEvent(new TriggerCompletedEvent(SystemStrings.str_levelCompleted));
                }
            }

            TaskCompletedEvent.fire(completedQuestTasksCount, totalQuestTasksCount, myTask);
            UpdateTasksCountEvent.fire();
        }

        /// <summary>
        /// A timeout reverts every view and leaves the task with zero stars.
        /// </summary>
        public virtual void failTask()
        {
            foreachTaskView(view => view.unComplete());
            myTask.setAsTimeIsUp();
        }

        private void foreachTaskView(VoidDelegateTaskViewParam voidDelegate)
        {
            for (int i = myTaskView.GetCount() - 1; i >= 0; i--)
            {
                voidDelegate(myTaskView.GetItem(i));
            }
        }

        public void removeView(LevelTaskView levelTaskView)
        {
            myTaskView.Remove(levelTaskView);
        }

        /// <summary>
        /// Level-wide quest tallies, filled by listenTasks and completeTask and set back to zero
        /// when a level unloads.
        /// </summary>
        public static int totalQuestTasksCount;
        public static int completedQuestTasksCount;
        public static readonly TaskControlComparer comparer = new TaskControlComparer();

        public void addAndInitializeView(LevelTaskView taskView)
        {
            myTaskView.add(taskView);
            taskView.initialize(this);
        }

        /// <summary>
        /// Adds to the totals rather than resetting them, so calling it twice before an unload
        /// would count quests twice. It starts listening for unfinished tasks and shows finished
        /// ones as complete, counting the finished quests.
        /// </summary>
        public static void listenTasks()
        {
            for (int i = 0; i < allTaskControlInstances.Count; i++)
            {
                var task = allTaskControlInstances[i].myTask;
                if (task.TaskType == TaskType.quest)
                {
                    totalQuestTasksCount++;
                }

                if (!task.isComplete())
                {
                    allTaskControlInstances[i].startListen();
                }
                else
                {
                    allTaskControlInstances[i].foreachTaskView(view => view.complete(task));
                    // Counts only completed quests, as completeTask does.
                    if (task.TaskType == TaskType.quest)
                        completedQuestTasksCount++;
                }
            }

            UpdateTasksCountEvent.fire();
        }

        private static void stopListen(Task task)
        {
            var triggerToStart = task.TriggerToStart;
            var triggerToFinish = task.TriggerToFinish;
            triggerToStart?.stopListen();
            triggerToFinish?.stopListen();
        }

        private delegate void VoidDelegateTaskViewParam(LevelTaskView taskView);

        /// <summary>
        /// Sorts controls by their tasks' CompareTo: timed first, then quests.
        /// </summary>
        public class TaskControlComparer : IComparer<TaskControl>
        {
            public int Compare(TaskControl x, TaskControl y)
            {
                var task = x.myTask;
                var otherTask = y.myTask;

                return task.CompareTo(otherTask);
            }
        }
    }
}
