/*
 * Models one level task loaded from JSON: its name, type, optional time limit, start and finish
 * conditions, reward and nested subtasks, plus its runtime state and remaining time. Condition
 * strings become Trigger objects over logic-manager variables, which TaskControl listens to, and
 * checkComplete reads either the finish trigger or the subtasks. The effective time limit depends
 * on the current gameplay mode, and star ratings come from how much of that limit has elapsed.
 * Progress is saved per level by the static serializeTasks and unSerializeTasks, and a difficulty
 * change resets the task.
 */
using App;
using Core;
using Events;
using ni.game.based;
using ni.game.logic;
using ni.serialization;
using ni.ui.levelui;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using System;
using System.Collections.Generic;
using Entity = Core.Entity;

namespace ni.ui.window.tasks
{
    public class Task : ISerializable, IComparable<Task>
    {
        private Task myParentTask;
        private TaskState myTaskState;
        private List<Task> mySubTasks;
        private Str myName;
        private Str myIconName;
        private Str myID;
        private Str myDescription;
        /// <summary>
        /// Limit read from the "time" key; -1 means the task has no time limit.
        /// </summary>
        private float myTotalTime;
        private float myTimeRemaining;
        private TaskType myTaskType;
        private Trigger myTriggerToFinish;
        private Trigger myTriggerToStart;
        /// <summary>
        /// Parts of the "bindKeys" value split on ';'; stays null when the key is absent or empty.
        /// </summary>
        private Str[] myBindKeys;
        /// <summary>
        /// Set only for quests: 6 when timed and 4 when untimed. Other types keep 0, which makes
        /// the star lookups return 0.
        /// </summary>
        private int myStarsStatesCount;
        private int myCurrentStarsCount;
        private List<CalcVar> myReward;
        private bool myIsMultipleTask;

        private readonly static Str str_timeRemaining = Str.create("timeRemaining");
        private readonly static Str str_taskState = Str.create("taskState");
        /// <summary>
        /// One buffer shared by every Task; getTaskEntities clears and refills it, so a list it
        /// returned changes on the next call from any task.
        /// </summary>
        private readonly static List<Entity> allEntities = new List<Entity>();

        public IReadOnlyList<Task> SubTasks => mySubTasks;
        public Str ID => myID;
        public TaskType TaskType => myTaskType;
        public Str Name => myName;
        public Str Description => myDescription;
        public Str IconName => myIconName;

        /// <summary>
        /// Applies the gameplay mode to the stored limit, read on every call. With time 100, relax
        /// mode gives -1 (no limit), newbie mode gives 120, and any other mode gives 100. An
        /// unlimited task stays -1 in every mode.
        /// </summary>
        public float ProcessedTotalTime
        {
            get
            {
                if (myTotalTime == -1) return -1;
                switch (GameContext.userProfile.GetCurrentGameplayMode())
                {
                    case var value when value == SystemStrings.str_relax: return -1;
                    case var value when value == SystemStrings.str_newbie: return myTotalTime * 1.2f;
                    default: return myTotalTime;
                }
            }
        }

        /// <summary>
        /// One less than the star states count: 5 for a timed quest, 3 for an untimed quest, 0 for
        /// other types.
        /// </summary>
        public int MaxStarsCount
        {
            get
            {
                var max = myStarsStatesCount - 1;
                if (max < 0) return 0;
                return max;
            }
        }

        public float TimeRemaining
        {
            get => myTimeRemaining;
            set => myTimeRemaining = value;
        }

        public IReadOnlyList<CalcVar> Reward => myReward;

        public Task ParentTask => myParentTask;

        public Trigger TriggerToFinish => myTriggerToFinish;

        public Trigger TriggerToStart => myTriggerToStart;

        public bool IsMultipleTask => myIsMultipleTask;

        /// <summary>
        /// Gathers the entities for every bind key into the shared static buffer, walking the keys
        /// from last to first; with no bind keys the result is empty.
        /// </summary>
        public IReadOnlyList<Entity> getTaskEntities()
        {
            allEntities.Clear();
            if (myBindKeys != null)
            {
                for (var i = myBindKeys.Length - 1; i >= 0; i--)
                {
                    allEntities.AddRange(GameObjectDescriptor.getEntitiesFromMap(myBindKeys[i]));
                }
            }

            return allEntities;
        }

        public Task(JsonSerializer json)
        {
            // Each Task, subtasks included, registers its own listener, so a difficulty change
            // restores every task's remaining time and waiting state.
            GameContext.eventRouter.registerListener<DifficultyChangedEvent>(_ =>
            {
                reset();
            });
            unSerialize(json);
        }

        /// <summary>
        /// Writes the ID, state and raw remaining time. The time is left out when it is zero or
        /// negative, so reading it back falls to the full processed limit.
        /// </summary>
        public void serialize(JsonSerializer json)
        {
            json.add("ID", myID);
            json.add(str_taskState.String, myTaskState);

            if (TimeRemaining > 0)
            {
                json.add(str_timeRemaining.String, TimeRemaining);
            }
        }

        public void unSerialize(JsonSerializer json)
        {
            myTaskState = json.getEnum<TaskState>(str_taskState.String, TaskState.WaitingForStart);
            myName = json.getStr("name");
            myID = json.getStr("ID");

            var str_bindKeys = json.getStr("bindKeys");
            if (!Str.isNullOrEmpty(str_bindKeys))
            {
                var splitBind = str_bindKeys.split(';');
                this.myBindKeys = new Str[splitBind.Length];
                for (var i = 0; i < splitBind.Length; i++)
                {
                    myBindKeys[i] = splitBind[i];
                }
            }

            myDescription = json.getStr("description");
            myTaskType = json.getEnum("type", TaskType.quest);
            myIconName = json.getStr("icoName");
            // The limit must be read before TimeRemaining and the star count below, because
            // ProcessedTotalTime is computed from it.
            myTotalTime = json.getFloat("time", -1f);
            // Without a saved value the task starts with its full processed limit, which is -1 for
            // untimed tasks.
            TimeRemaining = json.getFloat(str_timeRemaining.String, ProcessedTotalTime);

            // Star states follow the mode at load time, since ProcessedTotalTime is -1 in relax
            // mode as well as for untimed tasks.
            if (myTaskType == TaskType.quest)
            {
                if (ProcessedTotalTime == -1)
                {
                    myStarsStatesCount = 4;
                }
                else
                {
                    myStarsStatesCount = 6;
                }
            }

            // Any "subTasks" array, even an empty one, marks the task as multiple. Completion then
            // follows the subtasks only when no finish condition is given.
            var arr_subTasks = json.getJsonSerializerArray("subTasks");
            if (arr_subTasks != null)
            {
                myIsMultipleTask = true;

                var count = arr_subTasks.size();
                mySubTasks = new List<Task>(count);

                for (var i = 0; i < count; i++)
                {
                    // The initializer sets the parent link after the subtask's constructor has
                    // run, so the link is still null while the subtask reads its own JSON.
                    var subTask = new Task(arr_subTasks.getItem(i)) { myParentTask = this };
                    mySubTasks.Add(subTask);
                }
            }

            // Start and finish conditions share one format, parsed by createTrigger; a missing key
            // leaves that trigger null.
            var str_conditionToStart = json.getStr("conditionToStart");
            if (!Str.isNullOrEmpty(str_conditionToStart))
            {
                this.myTriggerToStart = this.createTrigger(condition: str_conditionToStart, splitter: '=', oneOff: false, unlistenAfterCompleted: true);
            }

            var str_conditionToEnd = json.getStr("conditionToEnd");
            if (!Str.isNullOrEmpty(str_conditionToEnd))
            {
                this.myTriggerToFinish = this.createTrigger(condition: str_conditionToEnd, splitter: '=', oneOff: false, unlistenAfterCompleted: true);
            }

            var str_reward = json.getStr("reward");
            if (!Str.isNullOrEmpty(str_reward))
            {
                // Reward entries are parsed from the "reward" string with '+' passed as the
                // separator character. Each entry has a name and a value, read by applyReward and
                // getMaximalGlobalPointCount.
                myReward = StringUtils.createCalcVarList(str_reward, '+');
            }
        }

        private static readonly Str globalCoinsStr = Str.create(SpecialResource.GLOBAL_COINS.ToString());
        private static readonly Str researchPointStr = Str.create(SpecialResource.RESEARCH_POINTS.ToString());
        private static readonly Str honorPointsStr = Str.create(SpecialResource.HONOR_POINTS.ToString());

        /// <summary>
        /// Maps the resource to a reward name built from its enum name, then returns the value of
        /// the first reward entry with that name, cast to int. It returns 0 when there is no reward
        /// or no matching entry, and also for an unlisted resource, which is logged.
        /// </summary>
        public int getMaximalGlobalPointCount(SpecialResource specialResource)
        {
            if (myReward != null)
            {
                Str rewardStr;
                switch (specialResource)
                {
                    case SpecialResource.GLOBAL_COINS:
                        rewardStr = globalCoinsStr;
                        break;
                    case SpecialResource.RESEARCH_POINTS:
                        rewardStr = researchPointStr;
                        break;
                    case SpecialResource.HONOR_POINTS:
                        rewardStr = honorPointsStr;
                        break;
                    default:
                        GameContext.GetLogger(null)?.Log("red", "Неизвестный вид переменной");
                        return 0;
                }

                for (int i = 0; i < myReward.Count; i++)
                {
                    if (myReward[i].getName() == rewardStr)
                    {
                        return (int)myReward[i].getValue();
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Adds each reward entry's value to the logic-manager variable of the same name; a task
        /// without a reward changes nothing.
        /// </summary>
        public void applyReward()
        {
            if (myReward != null)
            {
                for (int i = 0; i < myReward.Count; i++)
                {
                    var calcVar = myReward[i];
                    GameContext.logicManager.getVariable(calcVar.getName()).inc(calcVar.getValue());
                }
            }
        }

        private bool hasTime() => ProcessedTotalTime > 0;

        /// <summary>
        /// Restores the full processed limit, the waiting state and zero stars. Used on a
        /// difficulty change and by TaskControl when a level unloads.
        /// </summary>
        public void reset()
        {
            TimeRemaining = ProcessedTotalTime;
            myTaskState = TaskState.WaitingForStart;
            myCurrentStarsCount = 0;
        }

        /// <summary>
        /// Builds a trigger whose condition is an AND of one MoreOrEqualCalcCondition per
        /// ';'-separated entry: "wood=5;stone=3" compares variable wood with 5 and variable stone
        /// with 3. An entry that does not split into exactly two parts is logged and skipped, and
        /// the remaining entries still form the condition.
        /// </summary>
        private Trigger createTrigger(Str condition, char splitter, bool oneOff = false, bool unlistenAfterCompleted = false)
        {
            var logicManager = GameContext.logicManager;
            var trigger = new Trigger(logicManager, oneOff, unlistenAfterCompleted);
            var condition1 = new AndCondition(logicManager);
            var allCondition = condition.split(';');

            for (int i = 0, length = allCondition.Length; i < length; i++)
            {
                var str = allCondition[i];
                var split = str.split(splitter);
                if (split.Length == 2)
                {
                    condition1.addCondition(new MoreOrEqualCalcCondition(logicManager, logicManager.getVariable(split[0]), NIMathUtils.ParseToFloat(split[1].ToString())));
                }
                else
                {
                    GameContext.GetLogger(LogLevel.error)?.Log("Ошибка в данных таска. condition=" + condition);
                }
            }

            trigger.setCondition(condition1);
            return trigger;
        }

        /// <summary>
        /// A finish trigger takes precedence, and its result sets Completed or
        /// WaitingForCompleting. Without one, a multiple task checks its subtasks in order,
        /// skipping those already completed. It stops at the first one not done and leaves its own
        /// state unchanged. A plain task without a trigger returns false here.
        /// </summary>
        public bool checkComplete()
        {
            if (myTriggerToFinish != null)
            {
                var b = myTriggerToFinish.isCompleted();
                myTaskState = b ? TaskState.Completed : TaskState.WaitingForCompleting;
                return b;
            }

            if (myIsMultipleTask)
            {
                for (int i = 0; i < mySubTasks.Count; i++)
                {
                    if (mySubTasks[i].myTaskState != TaskState.Completed)
                    {
                        if (!mySubTasks[i].checkComplete()) return false;
                    }
                }

                myTaskState = TaskState.Completed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Recomputes the stars from the current remaining time and caches the result.
        /// </summary>
        public int getStarsCount()
        {
            myCurrentStarsCount = calculateStarsCount();
            return myCurrentStarsCount;
        }

        /// <summary>
        /// Elapsed time is split into a fast window of limit/1.8, worth 5 stars, followed by steps
        /// of a fifth of that window, each costing one star. With limit 180 the window is 100 and a
        /// step is 20. Elapsed 50 gives 5. Elapsed 130 leaves 30 after the window; 30 is not under
        /// 20, so 4 drops to 3 with 10 left, and 10 under 20 returns 3. Untimed tasks get
        /// MaxStarsCount, and timed ones with no time left get 0.
        /// </summary>
        private int calculateStarsCount()
        {
            if (myStarsStatesCount == 0)
            {
                return 0;
            }

            if (ProcessedTotalTime <= 0)
            {
                return MaxStarsCount;
            }

            if (TimeRemaining <= 0) return 0;

            var firstStarForQuickPassTime = ProcessedTotalTime / 1.8f;
            var starValue = firstStarForQuickPassTime * 0.2f;
            var remainingPassedTime = ProcessedTotalTime - TimeRemaining;

            if (remainingPassedTime < firstStarForQuickPassTime)
            {
                return 5;
            }

            remainingPassedTime -= firstStarForQuickPassTime;

            var result = 4;
            // The count stops at 0, so a very slow finish returns 0 rather than a negative number.
            while (result > 0 && remainingPassedTime > 0)
            {
                if (remainingPassedTime < starValue)
                {
                    return result;
                }

                result--;
                remainingPassedTime -= starValue;
            }

            return result;
        }

        /// <summary>
        /// Returns the time left, truncated to int, before the star count drops. With limit 180
        /// (window 100, step 20), elapsed 50 returns 50. Elapsed 130 moves the boundary to 120 and
        /// then 140, and returns 10. Untimed or expired tasks return 0.
        /// </summary>
        public int getRemainingTimeForCurrentStar()
        {
            if (myStarsStatesCount == 0)
            {
                return 0;
            }

            if (ProcessedTotalTime <= 0)
            {
                return 0;
            }

            if (TimeRemaining <= 0) return 0;

            var costForMaxStars = ProcessedTotalTime / 1.8f;
            var starValue = costForMaxStars * 0.2f;
            var remainingPassedTime = ProcessedTotalTime - TimeRemaining;

            if (remainingPassedTime < costForMaxStars)
            {
                return (int)(costForMaxStars - remainingPassedTime);
            }

            var star = 4;
            while (star > 0)
            {
                star--;
                costForMaxStars += starValue;
                if (remainingPassedTime < costForMaxStars)
                {
                    return (int)(costForMaxStars - remainingPassedTime);
                }
            }

            return 0;
        }

        /// <summary>
        /// Writes one object per level task, keyed by ID, holding the state as text. For timed
        /// tasks it also holds the remaining time as a fraction of the limit: 30 left of 120 is
        /// stored as 0.25, so restoring scales it to whatever limit applies then.
        /// </summary>
        public static void serializeTasks(JsonSerializer serializer, int levelNum)
        {
            var serializeTasks = serializer.addObject("tasks");
            var levelTasks = GameContext.GetBootManager().getGameDataModel().getLevelTasks(levelNum);
            if (levelTasks != null)
            {
                for (var i = levelTasks.Count - 1; i >= 0; i--)
                {
                    var task = levelTasks[i];
                    var serializeTask = serializeTasks.addObject(task.ID.String);
                    serializeTask.add(str_taskState.String, task.myTaskState.ToString());

                    if (task.ProcessedTotalTime > 0)
                    {
                        serializeTask.add(str_timeRemaining.String, task.TimeRemaining / task.ProcessedTotalTime);
                    }
                }
            }
        }

        /// <summary>
        /// Tasks without a saved entry keep their current values. A timed task's fraction is
        /// multiplied by the current limit, and a missing fraction yields zero remaining time.
        /// </summary>
        public static void unSerializeTasks(JsonSerializer serializer, int levelNum)
        {
            var unserializeTasks = serializer.getObject("tasks");
            var levelTasks = GameContext.GetBootManager().getGameDataModel().getLevelTasks(levelNum);
            if (unserializeTasks != null && levelTasks != null)
            {
                for (var i = levelTasks.Count - 1; i >= 0; i--)
                {
                    var task = levelTasks[i];
                    var unserializeTask = unserializeTasks.getObject(task.ID.String);
                    if (unserializeTask == null)
                    {
                        continue;
                    }

                    task.myTaskState = unserializeTask.getEnum(str_taskState.String, TaskState.WaitingForStart);
                    if (task.ProcessedTotalTime > 0)
                    {
                        task.TimeRemaining = task.ProcessedTotalTime * unserializeTask.getFloat(str_timeRemaining.String, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the task done and fixes its star count from the time left at this moment.
        /// </summary>
        public void setAsCompleted()
        {
            myTaskState = TaskState.Completed;
            getStarsCount();
        }

        /// <summary>
        /// A timeout leaves the task with no stars.
        /// </summary>
        public void setAsTimeIsUp()
        {
            myTaskState = TaskState.TimeIsUp;
            myCurrentStarsCount = 0;
        }

        public bool isComplete()
        {
            return myTaskState == TaskState.Completed;
        }

        /// <summary>
        /// Orders timed tasks first, then quests, then everything else. Two timed tasks compare
        /// equal whatever their types, and so do two untimed quests.
        /// </summary>
        public int CompareTo(Task other)
        {
            var thisHasTime = hasTime();
            var otherHasTime = other.hasTime();
            if (thisHasTime && otherHasTime)
            {
                return 0;
            }

            if (thisHasTime)
            {
                return -1;
            }

            if (otherHasTime)
            {
                return 1;
            }

            var isThisQuest = this.TaskType == TaskType.quest;
            var isOtherQuest = other.TaskType == TaskType.quest;

            if (isThisQuest && isOtherQuest)
            {
                return 0;
            }

            if (isThisQuest)
            {
                return -1;
            }

            if (isOtherQuest)
            {
                return 1;
            }

            return 0;
        }
    }
}
