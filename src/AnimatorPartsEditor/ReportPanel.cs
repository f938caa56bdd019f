/*
 * Builds a closable, scrolling report window that shows animator names as clickable rows. On
 * creation it adds a grey background, a top-right close button, a "Report" title and a slider
 * whose content container is a grid of ReportButtonItem rows, starting empty. updateData and
 * SetItems then reset the grid to a list of names, bind each row to this panel and to its name,
 * and scroll back to the start. A click on a row is handled by ReportButtonItem.
 */
using System.Collections.Generic;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.ui;
using ni.utils.str;
using App.Editor.Transform;

namespace AnimatorPartsEditor
{
    public class ReportPanel : VerticalLayoutPanel
    {
        private IGridLayoutControl myGridLayoutControl;
        private SliderControl mySlider;
        private static readonly Str str_sysSequenceName = Str.create("system_all");
        private static readonly UnityEngine.Vector4 myModeColor = StringUtils.vector4ColorFromHex("598FBF");

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            this.NeedRepack = false;
            
            MeshAnimator backHolder = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"), false, false);
            backHolder.RGBT = new UnityEngine.Vector4(0.5f, 0.5f, 0.5f, 0.5f);
            backHolder.updateShader();
            backHolder.setSequence(0);
            this.addBack(backHolder);
            
            ButtonBaseControl.onButtonPressed onClick = OnCloseClicked;
            ButtonControl closeButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"), false, false);
            closeButton.addListener(onClick);
            closeButton.initialize();
            this.addChild(closeButton, new UnityEngine.Vector3(0f, 0.0f, -0.001f));
            this.addLayout(new RightTopLayout(closeButton, this, Anchor.RIGHT_TOP, 0.0f, 0.0f));
            
            NIContainer title = this.addTextItem(BaseObject.strTitleFont, "Report", 2.2f, 0.28f, out TextObjectTMP _);

            // The slider is anchored to the title by CenterBottomLayout, and its content container
            // becomes the grid that holds the rows.
            this.mySlider = SliderControlClass.build("mySlider", 2.2f, 8.8f, false, new UnityEngine.Vector3(2.14f, 8.8f, 0f));
            this.addChild(mySlider, new UnityEngine.Vector3(0.0f, 0.0f, -0.001f));
            this.addLayout(new CenterBottomLayout(mySlider, title, Anchor.TOP, 0f, 0f));

            myGridLayoutControl = mySlider.getContentContainer();
            myGridLayoutControl.setGridItemType(typeof(ReportButtonItem));
            myGridLayoutControl.setParameters(1, 0, 0f, 0f, default(UnityEngine.Vector2));

            // With zero items and a binder that does nothing, the list stays empty until
            // updateData or SetItems is called.
            myGridLayoutControl.setup(0, (OnProvideViewDelegate) ((int index, IWindowControl control) => { }));
            mySlider.setContentPosition(0f);
        }
        
        public void updateData()
        {
            List<string> list = AnimatorRegistry.getObjectsWithoutNewBounds();
            // The binder is called per row index and captures list, so each row reads its name
            // from that list by index when it is bound.
            myGridLayoutControl.setup((uint) list.Count, (OnProvideViewDelegate) ((int i, IWindowControl w) =>
            {
                var item = (ReportButtonItem) w;
                item.myBoundsReportPanel = this;
                item.myAnimatorName = list[i];
                item.setText("text", list[i], "");
            }));
            // Resets the scroll position to the start for the new list.
            mySlider.setContentPosition(0f);
        }
        
        public void SetItems(List<string> list)
        {
            this.myGridLayoutControl.setup((uint) list.Count, (OnProvideViewDelegate) ((int i, IWindowControl w) =>
            {
                var item = (ReportButtonItem) w;
                // Unlike updateData, this removes any left-click listeners bubbling from the row's
                // button before the row is rebound.
                item.GetButtonControl().clearBubbleListeners(EventDispatcher._leftClickEvent);
                item.myBoundsReportPanel = this;
                item.myAnimatorName = list[i];
                
                item.setText("text", list[i], "");
            }));
            this.mySlider.setContentPosition(0f);
        }
        
        private void OnCloseClicked(ButtonBaseControl button)
        {
            this.destroy();
        }
    }
}
