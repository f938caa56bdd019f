/*
 * Ties a child task control to a parent control: construction adds it to the parent's SubControls,
 * and completing it also completes the parent once the parent's task reports complete.
 */
namespace ni.ui.window.tasks
{
    public class SubTaskControl : TaskControl
    {
        private readonly TaskControl myParentTaskControl;

        public SubTaskControl(TaskControl parentControl, Task task) : base(task)
        {
            myParentTaskControl = parentControl;
            myParentTaskControl.SubControls.add(this);
        }

        public override void completeTask()
        {
            base.completeTask();
            if (myParentTaskControl.Task.checkComplete())
            {
                myParentTaskControl.completeTask();
            }
        }

        public override void failTask()
        {
        }
    }
}
