/*
 * Presents a level's tasks in a tabbed window with four item containers: all tasks, collect, quest
 * and hidden. Once the level is loaded it builds one TaskControl per level task and gives it two
 * views, one in its type's container and one in the all-tasks container. The generic parameter
 * fixes the view type held by the containers.
 */
using App;
using ni.events;
using ni.game.based;
using ni.ui.controls;
using ni.ui.windows;
using ni.utils.str;
using System;

namespace ni.ui.window.tasks
{
    public class TasksWindow<T> : LevelUISingularWindow, ITaskWindow where T : LevelTaskView
    {
        protected static readonly Str str_all = Str.create("%all%");
        protected static readonly Str str_collect = Str.create("%collect%");
        protected static readonly Str str_quest = Str.create("%quest%");
        protected static readonly Str str_hidden = Str.create("%hidden%");

        protected ItemContainer<T> myAllTasksContainer;
        protected ItemContainer<T> myCollectTasksContainer;
        protected ItemContainer<T> myQuestTasksContainer;
        protected ItemContainer<T> myHiddenTasksContainer;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            myName = Str.create("taskWindow");
            // LevelLoadedEvent послыается  после того как логика уровня создана. Тут
            // добавляем листенер на создание контроллов таска.
            listenEvents<LevelLoadedEvent>(lvl =>
             {
                 initialize();
                 layout();
             });
        }

        /// <summary>
        /// Hides the window, wires the controls, then creates the task controls. The containers
        /// must be found before createTaskControls, because createTaskView adds items to them.
        /// </summary>
        public override void initialize()
        {
            hideWindow();

            initializeControls();
            createTaskControls();
            layout();
            base.initialize();
        }

        protected virtual void initializeControls()
        {
            this.findChildByNameAndTypeDeep<ButtonControl>("closeButton").setBubbleListener(EventDispatcher._leftClickEvent, click => { hideWindow(); });

            // Hierarchy names itemContainer1 to itemContainer4 map to all, collect, quest and
            // hidden, matching tab indexes 0 to 3; tab 0 is selected first.
            myAllTasksContainer = (ItemContainer<T>)findChildByHierarchyPath("itemContainer1");
            myCollectTasksContainer = (ItemContainer<T>)findChildByHierarchyPath("itemContainer2");
            myQuestTasksContainer = (ItemContainer<T>)findChildByHierarchyPath("itemContainer3");
            myHiddenTasksContainer = (ItemContainer<T>)findChildByHierarchyPath("itemContainer4");

            TabButtonContainer tabContainer = (TabButtonContainer)findChildByHierarchyPath("tabContainer");
            tabContainer.initializeItemByIndex(0, myAllTasksContainer, str_all);
            tabContainer.initializeItemByIndex(1, myCollectTasksContainer, str_collect);
            tabContainer.initializeItemByIndex(2, myQuestTasksContainer, str_quest);
            tabContainer.initializeItemByIndex(3, myHiddenTasksContainer, str_hidden);
            tabContainer.selectTabByIndex(0);
        }

        /// <summary>
        /// Reads the tasks for the current level, and a level without tasks leaves the window
        /// empty. Each control registers itself in TaskControl's static list when it is
        /// constructed.
        /// </summary>
        private void createTaskControls()
        {
            int levelNum = LevelObject.getLevelObject().getLevelNum();
            var levelTasks = GameContext.GetBootManager().getGameDataModel().getLevelTasks(levelNum);

            if (levelTasks != null)
            {
                for (var i = 0; i < levelTasks.Count; i++)
                {
                    var control = new TaskControl(levelTasks[i]);
                    createTaskView(control);
                }
            }
        }

        /// <summary>
        /// Each task gets two views attached to the same control, so completion and progress
        /// updates reach both the typed tab and the all-tasks tab.
        /// </summary>
        public virtual void createTaskView(TaskControl control)
        {
            var taskView = (LevelTaskView)getContainerByTaskType(control.Task.TaskType).addItem();
            var taskAllContainerView = (LevelTaskView)myAllTasksContainer.addItem();
            control.addAndInitializeView(taskView);
            control.addAndInitializeView(taskAllContainerView);
        }

        /// <summary>
        /// Gives the typed containers' items the all-tasks container's width, then lays the window
        /// out again.
        /// </summary>
        protected virtual void setContainersMinWidth()
        {
            var windowWidth = myAllTasksContainer.getWindowWidth();
            myCollectTasksContainer.setItemsMinWidth(windowWidth);
            myQuestTasksContainer.setItemsMinWidth(windowWidth);
            myHiddenTasksContainer.setItemsMinWidth(windowWidth);
            layout();
        }

        /// <summary>
        /// Types other than quest, collect and hidden throw ArgumentOutOfRangeException, so
        /// createTaskView fails for such a task.
        /// </summary>
        public ItemContainer<T> getContainerByTaskType(TaskType taskType)
        {
            switch (taskType)
            {
                case TaskType.quest:
                    return myQuestTasksContainer;
                case TaskType.collect:
                    return myCollectTasksContainer;
                case TaskType.hidden:
                    return myHiddenTasksContainer;
                default:
                    throw new ArgumentOutOfRangeException(nameof(taskType), taskType, null);
            }
        }
    }

    /// <summary>
    /// Carries a container through the global router; one shared instance is overwritten by each
    /// fire call.
    /// </summary>
    public class LayoutTaskWindowEvent : AbstractEvent
    {
        private readonly static LayoutTaskWindowEvent _event = new LayoutTaskWindowEvent();

        public BaseObject ItemContainer;

        public static void fire(BaseObject container)
        {
            _event.ItemContainer = container;
            GameContext.eventRouter.fireEvent(_event);
        }
    }
}
