/*
 * Stacks child containers vertically and gives them one common width before the inherited layout
 * places them. VerticalLayoutPanelClass.build creates the panel, names and sizes it, then runs
 * onObjectCreated, which sets vertical stacking and the item offsets.
 */
using System.Collections.Generic;
using ni.game.based;

namespace ni.ui.controls
{

    public abstract class VerticalLayoutPanelClass : VerticalLayoutPanel
    {

        public static VerticalLayoutPanel build(string objectName, float width = 1f, float height = 1f)
        {
            VerticalLayoutPanel panel = BaseObject.startObjectCreation<VerticalLayoutPanel>();
            construct(panel, objectName, width, height);
            return panel;
        }

        public static void construct(VerticalLayoutPanel panel, string objectName, float width = 1f, float height = 1f)
        {
            panel.name = objectName;
            panel.setWindowWidth(width);
            panel.setWindowHeight(height);
            panel.onObjectCreated();
        }
    }

    public class VerticalLayoutPanel: LayoutPanel
    {

        /// <summary>
        /// Y offset of the first item, passed together with x 0.1 in onObjectCreated.
        /// </summary>
        protected float myFirstOffsetY = -0.2f;

        /// <summary>
        /// Y step between the following items.
        /// </summary>
        protected float myOffsetY = -0.1f;


        public override void onObjectCreated()
        {
            base.onObjectCreated();
            DispatchChildren = true;
            registerHoverCollider(getCollider());
            setAsVertical();
            setFirstItemOffset(0.1f, myFirstOffsetY);
            setItemOffset(0f, myOffsetY);
        }


        /// <summary>
        /// The width is the largest preferred width among the children, never below 2.2, and it is
        /// applied to every child before the base layout. Children wanting 1.5 and 3.0 both get
        /// 3.0; if all are below 2.2, all get 2.2.
        /// </summary>
        public override void layout()
        {
            float width = 2.2f;
            IReadOnlyList<NIContainer> children = getItems();
            int childrenCount = children.Count;
            for (int index = 0; index < childrenCount; index++)
            {
                NIContainer child = children[index];
                float childWidth = child.getPreferredWidth();
                if (width < childWidth)
                {
                    width = childWidth;
                }
            }
            for (int index = 0; index < childrenCount; index++)
            {
                NIContainer child = children[index];
                child.setWindowWidth(width);
            }
            base.layout();
        }
    }
}
