/*
 * A tasks window with three tabs: all tasks, quest tasks and bonus (collect) tasks. Each tab is
 * tied to its own task view container and, when chosen, swaps that container into the vertical
 * slider. It also adds an overall progress widget centered on the scroll area. That widget is
 * updated from the completed and total quest counts on every UpdateTasksCountEvent. The controls
 * are found in initializeControls, but the slider is created later in initialize; the tab
 * callbacks only use it once a tab is selected there.
 */
using ni.animation;
using ni.animation.mesh;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.ui.window.tasks;
using ni.utils.str;
using rescueteam.utils;

namespace rescueteam.ui
{
    public class RescueTeamTaskWindow : TasksWindow<RescueTeamLevelTaskView>
    {
        /// <summary>
        /// Item template used to build the single item that holds all three task containers.
        /// </summary>
        private static readonly Str tasksContainer = Str.create("taskwindow.tasks.containers");

        private ProgressBarCompositeAnimator myTotalProgress;
        private TextObjectTMP myTotalPercent;
        private MeshAnimatorContainer myItemContainer;
        protected SliderControlNew mySlider;
        private TabButtonContainer tabButtonContainer;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            BuyItemUtil.setWindowName(this, "%taskWindow%");

            // Progress is the completed-to-total ratio, e.g. 3 of 12 gives 0.25. Both counts are
            // cast to float, so a total of zero gives NaN or infinity rather than an exception.
            listenEvents<UpdateTasksCountEvent>(evt => setProgressStatus((float)TaskControl.completedQuestTasksCount / (float)TaskControl.totalQuestTasksCount));
        }

        protected override void initializeControls()
        {
            myItemContainer = findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            myItemContainer.ItemName = tasksContainer;
            // Only one item is added; the three task containers are looked up inside it.
            MeshAnimator animator = myItemContainer.addItem();
            myAllTasksContainer = animator.findChildByNameAndTypeDeep<RescueTeamLevelTaskViewContainer>("allTasks");
            myQuestTasksContainer = animator.findChildByNameAndTypeDeep<RescueTeamLevelTaskViewContainer>("questTasks");
            myCollectTasksContainer = animator.findChildByNameAndTypeDeep<RescueTeamLevelTaskViewContainer>("bonusTasks");

            MeshAnimator tabs = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("three.tabs"));
            NIContainer tabCont = findChildByNameAndTypeDeep<NIContainer>("rightTopContainer");
            tabCont.addChild(tabs);
            // Pins the tab strip to the left-top of "rightTopContainer".
            tabs.addLayout(new ni.ui.alignment.LeftTopLayout(tabs, tabCont, ni.ui.alignment.Anchor.LEFT_TOP));
            tabButtonContainer = tabs.findChildByNameAndTypeDeep<TabButtonContainer>("tabContainer");

            TabButtonControl allTas = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("normal.tabcontrol"));
            TabButtonControl questTas = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("horizontal.tabcontrol"));
            TabButtonControl collectTas = AnimatorRegistry.createFromJson<TabButtonControl>(Str.create("fliped.tabcontrol"));

            // Insertion order fixes the tab indexes: 0 is all tasks, 1 is quest tasks and 2 is
            // bonus tasks. The initializeItemByIndex calls below depend on this order.
            tabButtonContainer.insertItem(allTas);
            tabButtonContainer.insertItem(questTas);
            tabButtonContainer.insertItem(collectTas);

            allTas.setContainer(myAllTasksContainer);
            questTas.setContainer(myQuestTasksContainer);
            collectTas.setContainer(myCollectTasksContainer);

            tabButtonContainer.initializeItemByIndex(0, () => {
                // These callbacks read mySlider when a tab is chosen, so they need the slider that
                // initialize creates.
                mySlider.changeContent(myAllTasksContainer); 
            }, str_all);
            tabButtonContainer.initializeItemByIndex(1, () => {
                mySlider.changeContent(myQuestTasksContainer);
            }, str_quest);
            tabButtonContainer.initializeItemByIndex(2, () => {
                mySlider.changeContent(myCollectTasksContainer);
            }, str_collect);

            
            BaseObject scrollContainer = findChildByNameAndTypeDeep<BaseObject>("horizontalScrollContainer");
            MeshAnimator animatorTotal;
            animatorTotal = MeshAnimatorClass.build(Str.create("tasks.completed.percent"));
            addChild(animatorTotal);
            // The percent widget is a child of this window but is laid out to the center of the
            // horizontal scroll container, as a tail layout.
            addTailLayout(new ni.ui.alignment.CenterLayout(animatorTotal, scrollContainer, ni.ui.alignment.Anchor.CENTER));
            myTotalProgress = animatorTotal.findChildByNameAndTypeDeep<ProgressBarCompositeAnimator>("progressBar");
            myTotalPercent = animatorTotal.findChildByNameAndTypeDeep<TextObjectTMP>("count");
        }

        private void setProgressStatus(float percent)
        {
            // These fields stay null until initializeControls has run, so an early count event
            // updates nothing.
            if (myTotalProgress != null)
            {
                myTotalProgress.setValue(percent);
            }
            if (myTotalPercent != null)
            {
                myTotalPercent.setText(StringUtils.floatToPercentString(percent));
            }
        }

        public override void initialize()
        {
            base.initialize();
            BuyItemUtil.recalculateMinWidthForItemBack(this);
            // The slider must exist before selectTabByIndex(0) runs, because selecting the tab
            // fires the callback that calls mySlider.changeContent.
            mySlider = BuyItemUtil.createVerticalSliderButton(this);
            mySlider.setContentStartPosition(0);
            tabButtonContainer.selectTabByIndex(0);
        }

        protected override void setContainersMinWidth()
        {
            // Uses the width of the all-tasks container as the minimum item width for the other
            // two tabs, so switching tabs keeps the item width the same.
            float miniumWith = myAllTasksContainer.getWindowWidth();
            myQuestTasksContainer.setItemsMinWidth(miniumWith);
            myCollectTasksContainer.setItemsMinWidth(miniumWith);
            layout();
        }
    }
}
