/*
 * Hover tooltip for a task button. RescueTeamTaskInfoPopupClass builds the popup lazily and hides
 * it on each getInstance call. The popup listens for task hover events: on enter it attaches its
 * task view to the hovered button's TaskControl, sets the title and shows, with the arrow under
 * the button; on leave, or when there is no control, it hides. Only one control holds the view at
 * a time; it is removed from the previous control before it is added to the next.
 */
using App;
using App.Processing;
using Spots;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.ui.alignment;
using ni.ui.window.tasks;
using ni.utils.str;
using UnityEngine;
namespace rescueteam.ui.panel;

public abstract class RescueTeamTaskInfoPopupClass
{
    public static readonly Str windowName = Str.create("task.infopopup");
    
    private static RescueTeamTaskInfoPopup windowInstance;

    public static RescueTeamTaskInfoPopup getInstance()
    {
        if (windowInstance == null)
        {
            windowInstance = build();
        }
        // Every call hides the popup, so callers always get it hidden.
        windowInstance.hideWindow();
        return windowInstance;
    }

    private static RescueTeamTaskInfoPopup build()
    {
        var window = AnimatorRegistry.createFromJson<RescueTeamTaskInfoPopup>(windowName, false, false, null, null,
            null, false, false);
        return window;
    }
}

public class RescueTeamTaskInfoPopup : MeshAnimator
{
    private RescueTeamLevelTaskView myTaskView;
    private TextObjectTMP myTitle;
    private TextObjectTMP myTaskTame;
    private MeshAnimator myArrow;

    private TaskControl myCurrentTaskControl;

    public override void onObjectCreated()
    {
        base.onObjectCreated();
        myTaskView = findChildByNameAndTypeDeep<RescueTeamLevelTaskView>("taskView");
        myTaskTame = myTaskView.TaskName;
        // The view's own task name is hidden; the name is shown in myTitle instead.
        myTaskTame.setActive(false);
        
        BaseObject w = myTaskView.getWinContainer();
        BaseObject t = findChildByNameAndTypeDeep<BaseObject>("titleBack");
        // The view's win container is tied by a Right layout to titleBack, 0.12 apart.
        myTaskView.addTailLayout(new Right(w, t, Anchor.LEFT, 0.12f, 0));
        myTitle = (TextObjectTMP)findChildByHierarchyPath("titleBack/title");
        myArrow = findChildByNameAndTypeDeep<MeshAnimator>("arrow");
        
        listenEvents<TaskHoverEnterEvent>(delegate(TaskHoverEnterEvent evt)
        {
            SmallTaskButton taskButton = evt.TaskButton;
            if (initialize(taskButton.Control))
            {
                showWindow();
                setArrowPosition(taskButton);
            }
            else
            {
                hideWindow();
            }
        });
        listenEvents<TaskHoverLeaveEvent>(delegate
        {
            hideWindow();
        });
        
        // The popup's collider is disabled.
        getCollider().Enabled = false;
    }

    private bool initialize(TaskControl taskControl)
    {
        // When the hovered control changes, the view is first removed from the old one.
        if (myCurrentTaskControl != null && taskControl != myCurrentTaskControl)
        {
            myCurrentTaskControl.removeView(myTaskView);
        }
        // A null control clears the current one, logs an error and returns false, so the caller
        // hides the popup.
        if (taskControl == null)
        {
            myCurrentTaskControl = null;
            GameContext.GetLogger(LogLevel.error)?.Log("red", "taskControl = null");
            return false;
        }
        myCurrentTaskControl = taskControl;
        myCurrentTaskControl.addAndInitializeView(myTaskView);
        string taskName = taskControl.Task.Name.String;
        myTaskTame.setText(taskName, "");
        myTaskTame.Parent.layout();
        
        myTitle.setText(taskName, "");
        layout();
        layout();
        
        return true;
    }

    private void setArrowPosition(BaseObject button)
    {
        Transform tmp = myArrow.transform;
        // Arrow x is the button's centre: a button at x 3 that is 1 wide puts it at 3.5.
        PositionUtils.SetX(tmp, button.transform.position.x + button.getWindowWidth() / 2);
    }

    protected override void onShowWindow()
    {
        // Registered as a tooltip while shown and removed on hide.
        GameContext.windowManager.addWindow(this, WindowType.Tooltip);
        setActive(true);
    }

    protected override void onHideWindow()
    {
        GameContext.windowManager.removeWindow(this);
        setActive(false);
    }
}
