/*
 * Creates a single task panel from JSON on first request. When initialized, the panel makes its
 * task buttons container the shared SmallTaskButton container and fills it with five buttons
 * pushed into the pool. onObjectCreated must have found taskButtonsContainer before initialize
 * runs.
 */
using ni.animation;
using ni.animation.mesh;
using ni.ui;
using ni.ui.window.tasks;
using ni.utils.str;

namespace rescueteam.ui
{
    public abstract class RescueTeamTaskPanelClass
    {
        private static RescueTeamTaskPanel instance;

        public static RescueTeamTaskPanel getInstance()
        {
            if (instance == null)
            {
                instance = build();
            }

            return instance;
        }

        private static RescueTeamTaskPanel build()
        {
            return AnimatorRegistry.createFromJson<RescueTeamTaskPanel>(Str.create("levelui.panel.taskbuttonscontainer"));
        }
    }

    public class RescueTeamTaskPanel : MeshAnimator
    {
        private SmallTaskButtonContainer myTasksButtonsContainer;
        private const int maxVisiableSmallTasks = 5;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            myTasksButtonsContainer = findChildByNameAndTypeDeep<SmallTaskButtonContainer>("taskButtonsContainer");
        }

        public void initialize()
        {
            // Static, so every SmallTaskButton uses this panel's container; each initialize call
            // adds five more pooled buttons.
            SmallTaskButton.ButtonsContainer = myTasksButtonsContainer;

            for (int i = 0; i < maxVisiableSmallTasks; i++)
            {
                SmallTaskButton taskButton = myTasksButtonsContainer.addItem();
                taskButton.pushSmallTaskButtonToPool();
            }
        }
    }
}
