/*
 * A draggable property window that stacks a renderer panel and a coloring panel for the current
 * selection. Its position is kept in the level editor config under two keys: read on creation,
 * written after every drag and reset by ResetPosition.
 */
using System.Collections.Generic;
using Animation2;
using AnimatorPartsEditor;
using App;
using App.Coloring;
using App.Editor.Transform;
using ni.camera;
using ni.ui;
using UnityEngine;
using Entity = Core.Entity;

namespace BoundsEditing {
    public class RenderingPositionWindow : PropertyPanel {
        private string xPositionConfigKey = "RenderingWindowPositionX";
        private string yPositionConfigKey = "RenderingWindowPositionY";
        private RendererComponentPanel myRendererComponentPanel;
        private ColoringEditorPanel myColoringPanel;

        public override void onObjectCreated() {
            base.onObjectCreated();
            // Uses the saved position if present. Otherwise it defaults to two window widths right
            // of the screen's left top point and half a window height below it. The result is
            // written back at once so both keys hold a value.
            float lvWindowPosX = LevelEditorConfig.GetFloat(xPositionConfigKey, CameraUtils.getLeftTopPoint().x + (getWindowSize().x * 2));
            float lvWindowPosY = LevelEditorConfig.GetFloat(yPositionConfigKey, CameraUtils.getLeftTopPoint().y - (getWindowSize().y / 2));
            transform.position = new Vector3(lvWindowPosX, lvWindowPosY, transform.position.z);
            LevelEditorConfig.SetFloat(xPositionConfigKey, lvWindowPosX, true);
            LevelEditorConfig.SetFloat(yPositionConfigKey, lvWindowPosY, true);

            // Both panels are created once and stay hidden until ResetProperties adds them.
            myRendererComponentPanel = createObject<RendererComponentPanel>();
            addChild(myRendererComponentPanel, default);
            myRendererComponentPanel.setActive(false);

            myColoringPanel = createObject<ColoringEditorPanel>();
            addChild(myColoringPanel, default);
            myColoringPanel.setActive(false);
        }

        public override void ClearProperties() {
            base.ClearProperties();
            foreach (FoldableComponent lvIterator in myPropertyList) {
                lvIterator.setActive(false);
            }
            myPropertyList.Clear();
        }

        /// <summary>
        /// Starts stacking at y 5.15. Each panel is added only when it reports it can handle the
        /// selected entities, and nothing is added for an empty selection.
        /// </summary>
        public override void ResetProperties() {
            ClearProperties();
            myCurrentComponentY = 5.15f;
            List<Core.Entity> lvSelectedEntity = SelectionManager.GetSelectedList();
            if (lvSelectedEntity.Count > 0) {
                if (myRendererComponentPanel.LoadFromObjects(lvSelectedEntity)) {
                    AddProperty(myRendererComponentPanel);
                }
                if (myColoringPanel.initEditorObject(lvSelectedEntity)) {
                    AddProperty(myColoringPanel);
                }
            }
        }

        public override void bubbleDDDragEvent(Vector2 i, IEvent k) {
            // Ignores drags whose target is a child control.
            if (k.getTarget() != this) {
                return;
            }
            // Follows the mouse converted to world space, clamped so x stays between the screen's
            // left and right edges and y between bottom and top; the clamped position is saved.
            Vector2 lvRelativePosition = GameContext.MainCamera.ScreenToWorldPoint(WindowManager.getMousePoint());
            float lvPosX = lvRelativePosition.x;
            if (lvPosX > CameraUtils.getRightTopPoint().x) {
                lvPosX = CameraUtils.getRightTopPoint().x;
            } else if (lvPosX < CameraUtils.getLeftTopPoint().x) {
                lvPosX = CameraUtils.getLeftTopPoint().x;
            }
            float lvPosY = lvRelativePosition.y;
            if (lvPosY > CameraUtils.getRightTopPoint().y) {
                lvPosY = CameraUtils.getRightTopPoint().y;
            } else if (lvPosY < CameraUtils.getLeftBottomPoint().y) {
                lvPosY = CameraUtils.getLeftBottomPoint().y;
            }
            transform.position = new Vector3(lvPosX, lvPosY, transform.position.z);
            LevelEditorConfig.SetFloat(xPositionConfigKey, lvPosX, true);
            LevelEditorConfig.SetFloat(yPositionConfigKey, lvPosY, true);
        }

        /// <summary>
        /// Returns to the creation default, ignoring and overwriting the saved keys, and passes the
        /// new local position to TransformDataComponent.SetPosition.
        /// </summary>
        public void ResetPosition() {
            float lvWindowPosX = CameraUtils.getLeftTopPoint().x + (getWindowSize().x * 2);
            float lvWindowPosY = CameraUtils.getLeftTopPoint().y - (getWindowSize().y / 2);
            transform.position = new Vector3(lvWindowPosX, lvWindowPosY, transform.position.z);
            TransformDataComponent.SetPosition(transform.localPosition);
            LevelEditorConfig.SetFloat(xPositionConfigKey, lvWindowPosX, true);
            LevelEditorConfig.SetFloat(yPositionConfigKey, lvWindowPosY, true);
        }
    }
}
