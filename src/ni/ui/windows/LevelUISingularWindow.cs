/*
 * Toggles a level UI window through LevelUIBase, and registers it with the window manager as a
 * Form while it is shown.
 */
using ni.animation.mesh;
using ni.ui.levelui;
using App;

namespace ni.ui.windows
{
    public class LevelUISingularWindow : MeshAnimator
    {
        public virtual void initialize()
        {

        }

        public virtual void openWindow()
        {
            // Acts as a toggle: when the window is already active, this closes the current window
            // instead of opening it again.
            if (isActive()) LevelUIBase.closeCurrentWindow();
            else LevelUIBase.setCurrentWindow(this);
        }

        protected override void onShowWindow()
        {
            GameContext.windowManager.addWindow(this, WindowType.Form);
            setActive(true);
        }

        protected override void onHideWindow()
        {
            GameContext.windowManager.removeWindow(this);
            setActive(false);
        }
    }
}
