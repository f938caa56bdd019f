/*
 * Shows fog-of-war properties for the single selected entity in a draggable property panel whose
 * position persists in the level editor config. One FogOfWarPanel child is created once and
 * reused. ResetProperties clears the list and adds that panel only when it binds to the selection.
 * Dragging clamps the mouse position and ResetPosition computes a default, and both store the
 * result under the same two config keys.
 */
namespace BoundsEditing
{
	public class FowPropertiesWindow: global::AnimatorPartsEditor.PropertyPanel
	{
        string xPositionConfigKey = "FOWWindowPositionX";
        string yPositionConfigKey = "FOWWindowPositionY";

        private global::App.Editor.Transform.FogOfWarPanel myFOWComponentPanel;
        
        public override void onObjectCreated()
		{
            base.onObjectCreated();
            // Saved coordinates take precedence. Otherwise the window goes two window widths right
            // of and half a window height below the camera's left-top corner; for example, corner
            // x -10 and width 2 give x -6.
            float xPos = global::Animation2.LevelEditorConfig.GetFloat(xPositionConfigKey, ni.camera.CameraUtils.getLeftTopPoint().x + getWindowSize().x * 2);
            float yPos = global::Animation2.LevelEditorConfig.GetFloat(yPositionConfigKey, ni.camera.CameraUtils.getLeftTopPoint().y - getWindowSize().y / 2);
            transform.position = new global::UnityEngine.Vector3(xPos, yPos, transform.position.z);
            // Writing the values back stores the default on first open, so later sessions load the
            // same spot.
            global::Animation2.LevelEditorConfig.SetFloat(xPositionConfigKey, xPos);
            global::Animation2.LevelEditorConfig.SetFloat(yPositionConfigKey, yPos);

            myFOWComponentPanel = ni.game.based.BaseObject.createObject<global::App.Editor.Transform.FogOfWarPanel>();
            addChild(myFOWComponentPanel, global::UnityEngine.Vector3.zero, false);
            myFOWComponentPanel.setActive(false);
        }

        public override void ClearProperties()
        {
            base.ClearProperties();
            // Each panel is deactivated before the list is emptied, so no stale panel stays
            // visible.
            for (int i = 0; i < myPropertyList.Count; i++)
            {
                var obj = myPropertyList[i];
                obj.setActive(false);
            }
            myPropertyList.Clear();
        }

        public override void ResetProperties()
        {
            ClearProperties();
            myCurrentComponentY = 2.5f;

            var component = global::App.SelectionManager.GetSingleSelected();
            if (component != null)
            {
                // With no selection, or when the bind fails, the window stays empty.
                if (myFOWComponentPanel.BindEntity(component))
                    AddProperty(myFOWComponentPanel);
            }
        }

        public override void bubbleDDDragEvent(global::UnityEngine.Vector2 _vector2, global::ni.ui.IEvent _event)
        {
            // Only drags aimed at this window itself move it; drags bubbling up from child
            // controls are ignored.
            if (_event.getTarget() != this)
            {
                return;
            }

            global::UnityEngine.Vector2 reverceDragPos = global::App.GameContext.MainCamera.ScreenToWorldPoint(global::ni.ui.WindowManager.getMousePoint());
            var x = reverceDragPos.x;
            // The mouse point is clamped to the camera's visible rectangle, with x between the
            // left and right edges and y between the bottom and top, so the window's position
            // stays within the view.
            if (x > ni.camera.CameraUtils.getRightTopPoint().x)
            {
                x = ni.camera.CameraUtils.getRightTopPoint().x;
            }
            else if (x < ni.camera.CameraUtils.getLeftTopPoint().x)
            {
                x = ni.camera.CameraUtils.getLeftTopPoint().x;
            }

            var y = reverceDragPos.y;
            if (y > ni.camera.CameraUtils.getRightTopPoint().y)
            {
                y = ni.camera.CameraUtils.getRightTopPoint().y;
            }
            else if (y < ni.camera.CameraUtils.getLeftBottomPoint().y)
            {
                y = ni.camera.CameraUtils.getLeftBottomPoint().y;
            }

            transform.position = new global::UnityEngine.Vector3(x, y, transform.position.z);
            // Both coordinates are saved on every drag event, and each SetFloat writes the config
            // file.
            global::Animation2.LevelEditorConfig.SetFloat(xPositionConfigKey, x);
            global::Animation2.LevelEditorConfig.SetFloat(yPositionConfigKey, y);
        }
        public void ResetPosition()
        {
            float xPos = ni.camera.CameraUtils.getLeftTopPoint().x + getWindowSize().x * 2;
            float yPos = ni.camera.CameraUtils.getLeftTopPoint().y - getWindowSize().y / 2;
            transform.position = new global::UnityEngine.Vector3(xPos, yPos, transform.position.z);
            global::Animation2.LevelEditorConfig.SetFloat(xPositionConfigKey, xPos);
            global::Animation2.LevelEditorConfig.SetFloat(yPositionConfigKey, yPos);
        }
	}
}
