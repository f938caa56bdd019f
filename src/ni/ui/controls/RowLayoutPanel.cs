/*
 * Factory for row panels: it starts creation, names and sizes the panel, then runs
 * onObjectCreated. Creation makes the panel dispatch to its children and registers its collider
 * for hover.
 */
using ni.game.based;
using ni.animation.mesh;
using ni.ui.controls.scroll;
using ni.game.logic;
using ni.utils.str;
using ni.ui.alignment;
using ni.events;

namespace ni.ui.controls
{
    public abstract class RowLayoutPanelClass : RowLayoutPanel
    {
        public static RowLayoutPanel build(string objectName, float width = 1.0f, float height = 1.0f)
        {
            var panel = BaseObject.startObjectCreation<RowLayoutPanel>();
            construct(panel, objectName, width, height);
            return panel;
        }

        public static void construct(RowLayoutPanel panel, string objectName, float width = 1.0f, float height = 1.0f)
        {
            // Name and size are set before onObjectCreated, so creation runs with them in place.
            panel.name = objectName;

            panel.setWindowWidth(width);
            panel.setWindowHeight(height);

            panel.onObjectCreated();
        }
    }


    public class RowLayoutPanel : LayoutPanel
    {
        public override void onObjectCreated()
        {
            base.onObjectCreated();

            // Children receive dispatched events, and the panel's own collider is registered for
            // hover.
            DispatchChildren = true;
            registerHoverCollider(getCollider());
        }
    }
}
