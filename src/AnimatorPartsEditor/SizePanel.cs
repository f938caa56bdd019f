/*
 * Provides a draggable single-instance editor window with Width and Height edit boxes that resize
 * the window dimensions of the selected entity's mesh animator, but only for meshes in Multiline
 * or Window mode. GetInstance creates the panel lazily. onObjectCreated builds the background and
 * controls, sizes the panel, restores its position from the level editor config, and hooks
 * dragging so the position is saved back. RefreshForSelection decides whether the boxes are live
 * and stores the target transform in myTDC, which both update delegates then write through. Box
 * values are hundredths of window units.
 */
using UnityEngine;

using ni.ui.controls;
using ni.utils.math;
using ni.animation.mesh;
using ni.animation;
using ni.serialization;
using ni.utils.str;
using ni.camera;
using ni.ui;
using ni;
using ni.game.based.text;

using App;
using Core;
using Components;
using Animation2;
using Entity = Core.Entity;

namespace AnimatorPartsEditor
{
    public class SizePanel : VerticalLayoutPanel
    {
        /// <summary>
        /// Config keys for the panel position: written while dragging and by PlaceAtTopLeft, read
        /// back when the panel is created.
        /// </summary>
        private static string xPositionConfigKey = "SizePanelPositionX";
        private static string yPositionConfigKey = "SizePanelPositionY";

        private EditBoxControl myHeightControl;
        private EditBoxControl myWidthControl;

        /// <summary>
        /// Transform of the entity being resized. It is set only while the selection has a
        /// Multiline or Window mesh and is null otherwise; when null, the update delegates only
        /// format the value and change nothing.
        /// </summary>
        private EntityTransform myTDC = null;

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            addBG();
            addContent();
            Vector3 offset = new Vector3();
            ni.ui.WindowManager.park(this, offset);
            setWindowWidth(2.4f);
            setWindowHeight(9.22f);
            layout();

            name = "SizePanel";
            setWindowX(0.0f);
            setWindowY(0.0f);
            enableDD(true);
            // Restores the last saved position, defaulting to 0 when nothing is stored;
            // ApplyChanges commits both coordinates together.
            float x = LevelEditorConfig.GetFloat(xPositionConfigKey, 0.0f);
            TransformDataComponent.SetX(x);
            float y = LevelEditorConfig.GetFloat(yPositionConfigKey, 0.0f);
            TransformDataComponent.SetY(y);
            TransformDataComponent.ApplyChanges();

            // Only the dragging callback is given, so the position is saved on each drag step
            // rather than once at the end.
            setDDListeners(null, null, DIsDragging);
        }

        private void addContent()
        {
            TextObjectTMP label;
            AddLabel(strTitleFont, "Size Panel", out label);

            AddLabel(strNormalFont, "Width", out label);
            // Both boxes stop at 1, which becomes 0.01 in window units after the division by 100
            // in the update delegates, and they step by whole units without wrapping.
            myWidthControl = EditBoxControlClass.build("myWidthControl", 2.2f, 0.28f, false, true);
            myWidthControl.setMinValue(1.0f, true);
            myWidthControl.IsCycled = false;
            myWidthControl.setStep(1.0f);
            addContainerItem(myWidthControl);

            AddLabel(strNormalFont, "Height", out label);
            myHeightControl = EditBoxControlClass.build("myHeightControl", 2.2f, 0.28f, false, true);
            myHeightControl.setMinValue(1.0f, true);
            myHeightControl.IsCycled = false;
            myHeightControl.setStep(1.0f);
            addContainerItem(myHeightControl);
        }

        private bool usesFramePivot()
        {
            return (myTDC != null && myTDC.IsUseFramePivot());
        }

        protected override void addCloseButton()
        {
            ButtonControl closeButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"), false, false);
            closeButton.addListener(CloseListener);
            closeButton.initialize();
            addChild(closeButton, new Vector3(0.0f, 0.0f, -0.001f), false);
            addLayout(new ni.ui.alignment.RightTopLayout(closeButton, this, ni.ui.alignment.Anchor.RIGHT_TOP));
        }

        void addBG()
        {
            MeshAnimator bg = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"), false, false);
            // Sets a uniform 0.5 tint on the background and refreshes the shader so it takes
            // effect.
            bg.RGBT = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
            bg.updateShader();
            bg.setSequence(0, SequenceSwitchType.Normal);
            addBack(bg);
        }
        public NIContainer AddLabel(Str font, string text, out ni.game.based.text.TextObjectTMP label)
        {
            return base.addTextItem(font, text, 2.2f, 0.28f, out label);
        }

        public void HideControls()
        {
            myHeightControl.setActive(false);
            myWidthControl.setActive(false);
        }

        /// <summary>
        /// With no argument, falls back to the single selected entity. The boxes become live only
        /// for a mesh animator in Multiline or Window mode; every other path, including no
        /// selection or a base object that is not a MeshAnimator, clears myTDC and hides the boxes.
        /// </summary>
        public void RefreshForSelection(Core.Entity object0 = null)
        {
            if (object0 == null)
            {
                object0 = SelectionManager.GetSingleSelected();
            }
            if (object0 != null)
            {
                EntityTransform tc = object0.getComponent<EntityTransform>(EntityTransform.index);
                MeshAnimator mesh = (tc.GetBaseObject() as MeshAnimator);
                if (mesh != null)
                {
                    if (mesh.getMode() == MeshAnimator.Mode.Multiline ||
                           mesh.getMode() == MeshAnimator.Mode.Window)
                    {
                        myTDC = tc;
                        myHeightControl.setActive(true);
                        myWidthControl.setActive(true);
                        myHeightControl.setOnValueUpdateDelegate(EBCHeightUpdate);
                        myWidthControl.setOnValueUpdateDelegate(EBCWidthUpdate);
                        // Window size is shown times 100: a height of 1.5 appears as 150.
                        myHeightControl.setValue(myTDC.GetBaseObject().getWindowHeight() * 100.0f, true);
                        myWidthControl.setValue(myTDC.GetBaseObject().getWindowWidth() * 100.0f, true);
                        return;
                    }
                }
            }
            myTDC = null;
            myHeightControl.setActive(false);
            myWidthControl.setActive(false);
        }

        public void PlaceAtTopLeft()
        {
            // Places the panel two panel widths right of the camera's top-left point and half its
            // height below the top edge, then saves that spot as the remembered position.
            float x = CameraUtils.getLeftTopPoint().x + getWindowWidth() * 2;
            float y = CameraUtils.getLeftTopPoint().y - getWindowHeight() / 2;
            transform.position = new Vector3(x, y, transform.position.z);
            LevelEditorConfig.SetFloat(xPositionConfigKey, x, true);
            LevelEditorConfig.SetFloat(yPositionConfigKey, y, true);
        }

        private static SizePanel myPanelInstance;

        /// <summary>
        /// Lazily creates the one shared panel; later calls return that same object.
        /// </summary>
        public static SizePanel GetInstance()
        {
            if (myPanelInstance == null)
            {
                myPanelInstance = ni.game.based.BaseObject.createObject<SizePanel>();
            }
            return myPanelInstance;
        }

        private void DIsDragging()
        {
            LevelEditorConfig.SetFloat(xPositionConfigKey, TransformDataComponent.GetX(), true);
            LevelEditorConfig.SetFloat(yPositionConfigKey, TransformDataComponent.GetY(), true);
        }

        private void CloseListener(ButtonBaseControl bbc)
        {
            // Closing is ignored while EditorController reports an active editor.
            if (EditorController.HasActiveEditor())
            {
                return;
            }
            HideControls();
            // Records the closed state under the same config key that the size button in
            // TransformPropertiesPanel toggles.
            LevelEditorConfig.SetBool("ShowSizePanel", false, true);
            setActive(false);
        }

        /// <summary>
        /// Rounds the typed value and the int cast drops any remaining fraction; the result is
        /// written back divided by 100, so 150 sets a height of 1.5. The returned string is the
        /// whole-number form of the value.
        /// </summary>
        string EBCHeightUpdate(float height)
        {
            int cutHeight = (int)NIMathUtils.roundXdigits(height, 2);
            if (myTDC != null)
            {
                myTDC.GetBaseObject().setWindowHeight(cutHeight / 100f);
                myTDC.GetBaseObject().applyModifications();
            }
            return cutHeight.ToString();
        }

        /// <summary>
        /// Same conversion as EBCHeightUpdate, applied to the width.
        /// </summary>
        string EBCWidthUpdate(float width)
        {
            int cutWidth = (int)NIMathUtils.roundXdigits(width, 2);
            if (myTDC != null)
            {
                myTDC.GetBaseObject().setWindowWidth(cutWidth / 100f);
                myTDC.GetBaseObject().applyModifications();
            }
            return cutWidth.ToString();
        }
    }
}
