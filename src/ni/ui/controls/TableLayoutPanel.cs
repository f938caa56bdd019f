/*
 * A scrolling table built on a slider whose content container is a grid of Row items. It starts
 * with no rows; updateData sets up the grid again with a count and a view provider that fills each
 * row.
 */
using ni.game.based;
using ni.animation.mesh;
using ni.ui.controls.scroll;
using ni.game.logic;
using ni.utils.str;
using ni.ui.alignment;

namespace ni.ui.controls
{
    public abstract class TableLayoutPanelClass : TableLayoutPanel
    {
        public static TableLayoutPanel build(string objectName, float width, float height)
        {
            var panel = BaseObject.startObjectCreation<TableLayoutPanel>();
            construct(panel, objectName, width, height);
            return panel;
        }

        public static void construct(TableLayoutPanel panel, string objectName, float width, float height)
        {
            // Delegates all construction to the slider factory, with false and a fixed vector.
            SliderControlClass.construct(panel, objectName, width, height, false, new UnityEngine.Vector3(3.14f, 6f, 0f));
        }
    }


    public class TableLayoutPanel : scroll.SliderControl
    {
        private IGridLayoutControl myGridControl;

        public override void onObjectCreated()
        {
            base.onObjectCreated();

            myGridControl = getContentContainer();
            myGridControl.setGridItemType(typeof(TableLayoutPanel.Row));
            myGridControl.setParameters(1, 0, 0.0f, 0.0f);
            // Starts with zero items and a no-op provider until updateData supplies real data.
            myGridControl.setup(0, (id, control) => { });
        }

        public void updateData(uint count, OnProvideViewDelegate onProvideView)
        {
            myGridControl.setup(count, onProvideView);
        }

        /// <summary>
        /// Each row is a row panel holding one button item with an empty click handler. layout runs
        /// after adding the button, so the button is placed.
        /// </summary>
        public class Row : RowLayoutPanel
        {
            public ButtonItem buttonControl;

            public override void onObjectCreated()
            {
                base.onObjectCreated();

                ButtonControl b;
                buttonControl = addButtonItem(Str.create("EditorFont2"), "button", 2.2f, 0.28f, (ButtonBaseControl sender) => { }, out b);

                layout();
            }
        }
    }
}
