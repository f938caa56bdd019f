/*
 * Displays a path string in a non-modal bar at the bottom of the main app window. The bar hides
 * itself five seconds after each show. ShowPathWindowClass builds it once, parks it, anchors it
 * bottom-centre and leaves it inactive until showWindow is called.
 */
using App;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based.text;
using ni.utils;
using ni.utils.str;
using ni.ui;
using UnityEngine;
using ni.ui.alignment;
namespace rescueteam.ui.extra
{
    public abstract class ShowPathWindowClass
    {
        private static ShowPathWindow instance;
        public static ShowPathWindow getInstance()
        {
            if (instance == null)
            {
                instance = build();
                WindowManager.park(instance, Vector3.zero);
                instance.addTailLayout(new CenterBottomLayout(instance, GameContext.windowManager.MainAppWindow, Anchor.BOTTOM, 0, 0));
                instance.layout();
                instance.setActive(false);
            }
            return instance;
        }

        private static ShowPathWindow build()
        {
            return AnimatorRegistry.createFromJson<ShowPathWindow>(Str.create("show.path.window"));
        }
    }

    public class ShowPathWindow : MeshAnimator
    {
        TextObjectTMP myText;

        /// <summary>
        /// Id of the scheduled hide job, kept so a later show or a manual hide can cancel it.
        /// </summary>
        int myCancelShowTextBarMultilineJob;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            myText = findChildByNameAndTypeDeep<TextObjectTMP>("text");
        }

        public void setPath(string path)
        {
            myText.setText(path);
            layout();
        }

        protected override void onShowWindow()
        {
            GameContext.windowManager.addWindow(this, WindowType.SystemTopNoModal);
            setActive(true);

            // Cancelling before scheduling restarts the 5000 ms timer on every show, so a repeated
            // show keeps the window up for a full five seconds from that show.
            GameContext.jobProcessor.Cancel(myCancelShowTextBarMultilineJob);
            myCancelShowTextBarMultilineJob = GameContext.jobProcessor.Schedule(5000L, () =>
            {
                hideWindow();
            }, "HideJob", false, 0, null);
        }

        protected override void onHideWindow()
        {
            GameContext.windowManager.removeWindow(this);
            setActive(false);
            // Cancelled on hide so no hide job stays pending once the window is already hidden.
            GameContext.jobProcessor.Cancel(myCancelShowTextBarMultilineJob);
        }
    }
}
