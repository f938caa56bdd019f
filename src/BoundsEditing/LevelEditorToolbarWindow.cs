/*
 * Connects a toolbar panel's named child buttons to the level editor's main window and lets the
 * toolbar be dragged horizontally. The Properties, Globals and Layers buttons each switch the main
 * window's additional window type and then refresh every panel. The copy button puts the title
 * text on the clipboard. The dragged x position is stored in the config under
 * AdditionalWindowPositionX.
 */
namespace BoundsEditing
{
	public class LevelEditorToolbarWindow: global::AnimatorPartsEditor.PropertyPanel
	{
		public override void onObjectCreated()
        {
            base.onObjectCreated();
            global::ni.ui.controls.ButtonControl buttonControl = this.findChildByNameAndTypeDeep<global::ni.ui.controls.ButtonControl>("PropertiesButton");
            // Each button is looked up by child name and wired only if present, so a layout
            // without a given button simply lacks that action.
            if (buttonControl != null)
            {
                global::ni.ui.controls.ButtonBaseControl.onButtonPressed onButtonPressed;
                onButtonPressed = delegate(global::ni.ui.controls.ButtonBaseControl obj)
                {
                    // The type is set first, so the refresh that follows already sees the new
                    // type.
                    global::Core.LevelEditorController.levelEditorMainWindow.SetAdditionalWindowType(global::ni.leveleditor.AdditionalWindowType.PROPERTIES);
                    global::Core.LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
                };
                buttonControl.addListener(onButtonPressed);
            }
            global::ni.ui.controls.ButtonControl buttonControl2 = this.findChildByNameAndTypeDeep<global::ni.ui.controls.ButtonControl>("GlobalsButton");
            if (buttonControl2 != null)
            {
                global::ni.ui.controls.ButtonBaseControl.onButtonPressed onButtonPressed2;
                onButtonPressed2 = delegate(global::ni.ui.controls.ButtonBaseControl obj)
                {
                    global::Core.LevelEditorController.levelEditorMainWindow.SetAdditionalWindowType(global::ni.leveleditor.AdditionalWindowType.GLOBALS);
                    global::Core.LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
                };
                buttonControl2.addListener(onButtonPressed2);
            }
            global::ni.ui.controls.ButtonControl buttonControl3 = this.findChildByNameAndTypeDeep<global::ni.ui.controls.ButtonControl>("LayersButton");
            if (buttonControl3 != null)
            {
                global::ni.ui.controls.ButtonBaseControl.onButtonPressed onButtonPressed3;
                onButtonPressed3 = delegate(global::ni.ui.controls.ButtonBaseControl obj)
                {
                    global::Core.LevelEditorController.levelEditorMainWindow.SetAdditionalWindowType(global::ni.leveleditor.AdditionalWindowType.LAYERS);
                    global::Core.LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
                };
                buttonControl3.addListener(onButtonPressed3);
            }
            global::ni.ui.controls.ButtonControl buttonControl4 = this.findChildByNameAndTypeDeep<global::ni.ui.controls.ButtonControl>("CopyToClipboardButton");
            if (buttonControl4 != null)
            {
                global::ni.ui.controls.ButtonBaseControl.onButtonPressed onButtonPressed4;
                // This button gets a method group rather than an inline delegate, so its behaviour
                // lives in OnCopyToClipboardPressed.
                onButtonPressed4 = new global::ni.ui.controls.ButtonBaseControl.onButtonPressed(OnCopyToClipboardPressed);
                buttonControl4.addListener(onButtonPressed4);
            }
        }

        public override void bubbleDDDragEvent(global::UnityEngine.Vector2 _vector2, global::ni.ui.IEvent _event)
        {
            // Drags from child controls bubble up here but are ignored; only a drag on the toolbar
            // itself moves it.
            if (_event.getTarget() != this)
            {
                return;
            }

            // Only the mouse x is used, clamped between the camera's left and right edges; no
            // vertical position is computed here.
            var x = global::App.GameContext.MainCamera.ScreenToWorldPoint(ni.ui.WindowManager.getMousePoint()).x;
            if (x > ni.camera.CameraUtils.getRightTopPoint().x)
            {
                x = ni.camera.CameraUtils.getRightTopPoint().x;
            }
            else if (x < ni.camera.CameraUtils.getLeftTopPoint().x)
            {
                x = ni.camera.CameraUtils.getLeftTopPoint().x;
            }

            transform.position = global::App.PositionUtils.WithX(transform.position, x);
            // Saved on every drag event, which writes the config file each time.
            global::Animation2.LevelEditorConfig.SetFloat("AdditionalWindowPositionX", x);
        }

        private void OnCopyToClipboardPressed(global::ni.ui.controls.ButtonBaseControl _)
        {
            // If no TitleText child exists, the clipboard is left unchanged.
            var titleText = this.findChildByNameAndTypeDeep<global::ni.game.based.text.TextObjectTMP>("TitleText");
            if (titleText != null)
            {
                global::ni.ui.Clipboard.String = titleText.getText();
            }
        }
	}
}
