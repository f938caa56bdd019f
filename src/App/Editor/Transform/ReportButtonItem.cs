/*
 * One row of ReportPanel: a button labelled with an animator name that, when clicked, closes the
 * panel it belongs to and opens bounds editing for that animator through EditorController.
 */
using AnimatorPartsEditor;
using ni.game.based;
using ni.ui.controls;
using ni.utils.str;

namespace App.Editor.Transform
{
    public class ReportButtonItem : ButtonItem
    {
        private ButtonControl myButtonControl;

        public string myAnimatorName;
        public ReportPanel myBoundsReportPanel;
        
        public ButtonControl GetButtonControl()
        {
            return this.myButtonControl;
        }

        public override void onObjectCreated()
        {
            ButtonBaseControl.onButtonPressed onClick = this.OnClicked;
            // Builds the button and stores it in myButtonControl before base.onObjectCreated runs;
            // the label stays empty until the panel's binder sets it.
            ButtonItemClass.construct(this, BaseObject.strButtonFont, "", 2.2f, 0.28f, onClick, out this.myButtonControl);
            this.myButtonControl.setWindowWidth(2f);
            this.myButtonControl.layout();
            this.layout();
            base.onObjectCreated();
        }
        
        private void OnClicked(ButtonBaseControl button)
        {
            // myBoundsReportPanel and myAnimatorName must already have been set by the panel's
            // binder when a click arrives.
            this.myBoundsReportPanel.destroy();
            EditorController.EditBounds(Str.create(myAnimatorName), 0, 0);
        }
    }
}
