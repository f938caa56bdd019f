/*
 * Edits the transform of one selected entity: position, scale and angle spin controls, view-deform
 * and tween toggles, flip and center buttons, and a button that toggles the size panel.
 * onObjectCreated loads the layout and looks up every control by name; BindToEntity then points
 * the controls at the entity's EntityTransform and rewires their delegates on each bind. Scale and
 * angle are shown relative to the per-type registry entry: entity scale divided by registry scale,
 * and entity angle minus registry angle. A panel-local ClipboardData is shared by whole-panel,
 * position-only and scale-only copy and insert shortcuts.
 */
using UnityEngine;
using ni.ui;
using ni.game.based.ui;
using ni.game.based.text;
using ni.ui.controls;
using ni.utils.str;
using ni.camera;
using ni.serialization;
using ni.animation;


using App.Coloring;
using AnimatorPartsEditor;
using Animation2;
using Spots;
using Components;

namespace App.Editor.Transform
{
    public class TransformPropertiesPanel : FoldableComponent
    {
        private static readonly Str strEditorTransformPropertiesPanel = Str.create("Data/Windows/EditorTransformPropertiesPanel");
        private NISpinControl myPositionXControl;
        private NISpinControl myPositionYControl;
        private NISpinControl myScaleXControl;
        private NISpinControl myScaleYControl;
        private NISpinControl myXYAngleControl;
        private ButtonControl myFlipXButton;
        private ButtonControl myFlipYButton;
        private ButtonControl myCenterButton;
        /// <summary>
        /// Transform of the bound entity; set by BindToEntity and written by every control
        /// delegate.
        /// </summary>
        private EntityTransform myTransformDataComponentOfObject;
        /// <summary>
        /// Snapshot used by the panel's copy and insert shortcuts, created on the first copy.
        /// Partial copies overwrite only their own fields, so a later full insert can mix values
        /// from different copies.
        /// </summary>
        private class ClipboardData
        {
            public float x;
            public float y;
            public float scaleX;
            public float scaleY;
            public float angle;
            public bool viewDeform;
            public bool tween;
        }
        private ClipboardData myClipboardObject;
        private CheckboxControl myViewDeformCheckbox;
        private ButtonControl myViewDeformButton;
        private CheckboxControl myTweenCheckbox;
        private ButtonControl myTweenButton;
        private ButtonControl mySizeButton;

        /// <summary>
        /// Every control is found by name in the loaded layout file, so renaming a child in that
        /// file breaks its lookup here.
        /// </summary>
        public override void onObjectCreated()
        {
            myComponentPanelName = "TransformDataComponent";
            myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
            myPanel.loadFromFile(strEditorTransformPropertiesPanel);
            addChild(myPanel, default(Vector3), false);
            base.onObjectCreated();
            myPositionXControl = findChildByNameAndTypeDeep<NISpinControl>("PositionXSpin");
            myPositionYControl = findChildByNameAndTypeDeep<NISpinControl>("PositionYSpin");
            myScaleXControl = findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin");
            myScaleYControl = findChildByNameAndTypeDeep<NISpinControl>("ScaleYSpin");
            myXYAngleControl = findChildByNameAndTypeDeep<NISpinControl>("XYAngleSpin");
            myViewDeformCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("ViewDeformCheckbox");
            myViewDeformButton = findChildByNameAndTypeDeep<ButtonControl>("ViewDeformButton");
            myTweenCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("TweenCheckbox");
            myTweenButton = findChildByNameAndTypeDeep<ButtonControl>("TweenButton");
            mySizeButton = findChildByNameAndTypeDeep<ButtonControl>("SizeButton");

            myFlipXButton = findChildByNameAndTypeDeep<ButtonControl>("FlipXButton");
            myFlipYButton = findChildByNameAndTypeDeep<ButtonControl>("FlipYButton");
            myCenterButton = findChildByNameAndTypeDeep<ButtonControl>("CenterButton");
            // Whole-panel copy and insert go through the panel shortcuts. The position and scale
            // labels get their own containers, whose copy and insert touch only those fields.
            RegisterShortcuts(switchToClipboardPositionSizeCopy, switchToClipboardPositionSizeInsert);
            var posLabel = findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("PositionLabel");
            var dDHelper = CreateLabelContainer(posLabel);
            dDHelper.addShortcutDelegate(Clipboard.CLIPBOARD_COPY, positionCopy);
            dDHelper.addShortcutDelegate(Clipboard.CLIPBOARD_INSERT, positionInsert);
            var sizeLabel = findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("ScaleLabel");
            var dDHelper2 = CreateLabelContainer(sizeLabel);
            dDHelper2.addShortcutDelegate(Clipboard.CLIPBOARD_COPY, scaleCopy);
            dDHelper2.addShortcutDelegate(Clipboard.CLIPBOARD_INSERT, scaleInsert);
        }

        /// <summary>
        /// Stores the control values, so scale and angle are kept in their registry-relative form,
        /// not as the entity's absolute values.
        /// </summary>
        private void switchToClipboardPositionSizeCopy()
        {
            if (myClipboardObject == null)
            {
                myClipboardObject = new ClipboardData();
            }
            myClipboardObject.x = myPositionXControl.getValue();
            myClipboardObject.y = myPositionYControl.getValue();
            myClipboardObject.scaleX = myScaleXControl.getValue();
            myClipboardObject.scaleY = myScaleYControl.getValue();
            myClipboardObject.angle = myXYAngleControl.getValue();
            myClipboardObject.viewDeform = myViewDeformCheckbox.isChecked();
            myClipboardObject.tween = myTweenCheckbox.isChecked();
        }

        /// <summary>
        /// Does nothing before the first copy; otherwise restores position, scale, angle and the
        /// view-deform flag.
        /// </summary>
        private void switchToClipboardPositionSizeInsert()
        {
            if (myClipboardObject == null)
            {
                return;
            }
            myPositionXControl.setValue(myClipboardObject.x, true);
            myPositionYControl.setValue(myClipboardObject.y, true);
            myScaleXControl.setValue(myClipboardObject.scaleX, true);
            myScaleYControl.setValue(myClipboardObject.scaleY, true);
            myXYAngleControl.setValue(myClipboardObject.angle, true);
            myViewDeformCheckbox.setChecked(myClipboardObject.viewDeform);
        }

        /// <summary>
        /// While folded, the spin controls become read-only and the flip and center buttons are
        /// disabled.
        /// </summary>
        public override void OnFoldChanged(bool folded)
        {
            base.OnFoldChanged(folded);
            myPositionXControl.setReadOnly(folded);
            myPositionYControl.setReadOnly(folded);
            myScaleXControl.setReadOnly(folded);
            myScaleYControl.setReadOnly(folded);
            myXYAngleControl.setReadOnly(folded);
            myViewDeformCheckbox.setEnabled(folded);
            myViewDeformButton.setEnabled(folded);
            myTweenCheckbox.setEnabled(folded);
            myTweenButton.setEnabled(folded);
            mySizeButton.setEnabled(folded);
            myFlipXButton.setButtonEnabled(!folded, true);
            myFlipYButton.setButtonEnabled(!folded, true);
            myCenterButton.setButtonEnabled(!folded, true);
        }

        /// <summary>
        /// Returns true when ApplyFoldState handles the fold (binding nothing) or when the entity
        /// has an EntityTransform. Returns false only when there is no transform, and then no
        /// control is rebound. Position and center are wired for any entity with a transform.
        /// Terrain polygon meshes hide the scale, angle, deform, tween, size and flip controls;
        /// every other entity goes through switchToScaleDataComponent.
        /// </summary>
        public bool BindToEntity(Core.Entity pContainer)
        {
            if (ApplyFoldState())
            {
                return true;
            }

            EntityTransform transformDataComponent = pContainer.getComponent<EntityTransform>(EntityTransform.index);
            MeshAnimatorComponent tc;

            tc = pContainer.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);

            if (transformDataComponent != null)
            {
                myTransformDataComponentOfObject = transformDataComponent;
                myPositionXControl.setValue(myTransformDataComponentOfObject.GetX(), true);
                myPositionXControl.setOnValueChangeDelegate(setWindowX);

                myPositionYControl.setValue(myTransformDataComponentOfObject.GetY(), true);
                myPositionYControl.setOnValueChangeDelegate(setWindowY);

                if (tc != null)
                {
                    if (tc.GetMeshAnimator() is TerrainPolygons)
                    {
                        myScaleXControl.setActive(false);
                        myScaleYControl.setActive(false);
                        myXYAngleControl.setActive(false);
                        myViewDeformCheckbox.setActive(false);
                        myViewDeformButton.setActive(false);
                        myTweenCheckbox.setActive(false);
                        myTweenButton.setActive(false);
                        mySizeButton.setActive(false);
                        myFlipXButton.setActive(false);
                        myFlipYButton.setActive(false);
                    }
                    else
                    {
                        switchToScaleDataComponent(pContainer);
                    }
                }
                else
                {
                    switchToScaleDataComponent(pContainer);
                }
                // Listeners are cleared first, so repeated binds leave only one center listener.
                myCenterButton.removeAllListeners();
                myCenterButton.addListener(CenterListener);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the scale-related controls and rewires them for this entity. regItem is the
        /// registry entry for the entity's game object type and is captured by every delegate
        /// below, so all control values are relative to it.
        /// </summary>
        private void switchToScaleDataComponent(Core.Entity pContainer)
        {
            MeshAnimatorComponent mac = pContainer.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);

            var regItem = EntityTransform.GetRegistryEntry(pContainer.getComponent<BlackboardComponent>(BlackboardComponent.index)
                .GetGameObjectType());

            myScaleXControl.setActive(true);
            myScaleYControl.setActive(true);
            myXYAngleControl.setActive(true);
            myViewDeformCheckbox.setActive(true);
            myViewDeformButton.setActive(true);
            myTweenCheckbox.setActive(true);
            myTweenButton.setActive(true);
            mySizeButton.setActive(true);
            myFlipXButton.setActive(true);
            myFlipYButton.setActive(true);

            // Entity scale is the control value times the registry scale: 1.5 with a registry
            // scale of 2 sets 3. A tiled mesh animator is then retiled and its shader refreshed so
            // the tiling follows the new size.
            myScaleXControl.setOnValueChangeDelegate(
                delegate (float val)
                {
                    float scale = val * regItem.ScaleX;
                    myTransformDataComponentOfObject.SetScaleX(scale);
                    if (mac != null && mac.GetMeshAnimator().getAnimatorType() == ni.game.logic.SystemStrings.str_meshAnimator && mac.GetMeshAnimator().rendererHolder.isTiled())
                    {
                        mac.GetMeshAnimator().rendererHolder.tiling();
                        mac.GetMeshAnimator().updateShader();
                    }
                });
            // Displays entity scale over registry scale, the inverse of the delegate: an entity
            // scale of 3 with a registry scale of 2 shows 1.5.
            myScaleXControl.setValue(myTransformDataComponentOfObject.GetScaleX() / regItem.ScaleX, false);
            myScaleYControl.setOnValueChangeDelegate(
                delegate (float val)
                {
                    float scale = val * regItem.ScaleY;
                    myTransformDataComponentOfObject.SetScaleY(scale);
                    if (mac != null && mac.GetMeshAnimator().getAnimatorType() == ni.game.logic.SystemStrings.str_meshAnimator && mac.GetMeshAnimator().rendererHolder.isTiled())
                    {
                        mac.GetMeshAnimator().rendererHolder.tiling();
                        mac.GetMeshAnimator().updateShader();
                    }
                });
            myScaleYControl.setValue(myTransformDataComponentOfObject.GetScaleY() / regItem.ScaleY, false);

            // Displayed angle is entity angle minus registry angle, normalized and then rounded
            // for display: an entity angle of 100 with a registry angle of 30 shows 70.
            float angleDegree = EntityTransform.NormalizeAngle(
                myTransformDataComponentOfObject.GetXYAngle() - regItem.XYAngle
                );
            // Normalizes the typed angle, shows it, and writes it back with the registry angle
            // added, the inverse of the display above.
            myXYAngleControl.setOnValueUpdateDelegate(
                delegate (float val)
                {
                    val = EntityTransform.NormalizeAngle(val);
                    myXYAngleControl.setValue(val, false);
                    myTransformDataComponentOfObject.SetXYAngle(
                                val + regItem.XYAngle);
                    return val;
                });
            myXYAngleControl.setValue(Mathf.Round(angleDegree), false);

            // Ticking stores the flag, opens the view-deform panel and remembers that in config;
            // unticking only stores the flag. In both cases the view-deform panel is then
            // refreshed for the selection.
            myViewDeformCheckbox.addListener(
                delegate (ButtonBaseControl val)
                {
                    this.myTransformDataComponentOfObject.SetUseViewDeform(myViewDeformCheckbox.isChecked());
                    var vdp = ViewDeformPanel.getInstance();
                    if (myViewDeformCheckbox.isChecked())
                    {
                        vdp.setActive(true);
                        LevelEditorConfig.SetBool("ShowViewDeformPanel", true, true);
                    }
                    vdp.refreshFromSelection();
                });
            myViewDeformCheckbox.setChecked(myTransformDataComponentOfObject.IsUseViewDeform());

            // Toggles the view-deform panel's visibility and its config flag, refreshing the panel
            // only when opening it.
            myViewDeformButton.removeAllListeners();
            myViewDeformButton.addListener((ButtonBaseControl val) =>
            {
                ViewDeformPanel vdp = ViewDeformPanel.getInstance();
                if (vdp.isActive())
                {
                    vdp.setActive(false);
                    LevelEditorConfig.SetBool("ShowViewDeformPanel", false, true);
                }
                else
                {
                    vdp.setActive(true);
                    LevelEditorConfig.SetBool("ShowViewDeformPanel", true, true);
                    vdp.refreshFromSelection();
                }
            });

            // Same pattern as the view-deform checkbox, for the tween animation panel.
            myTweenCheckbox.addListener(
                (ButtonBaseControl val) =>
                {
                    this.myTransformDataComponentOfObject.SetUseTweenAnim(myTweenCheckbox.isChecked());
                    var vdp = TweenAnimationPanel.GetInstance();
                    if (myTweenCheckbox.isChecked())
                    {
                        vdp.setActive(true);
                        LevelEditorConfig.SetBool("ShowTweenAnimationPanel", true, true);
                    }
                    vdp.RefreshFromSelection();
                });
            myTweenCheckbox.setChecked(myTransformDataComponentOfObject.IsUseTweenAnim());

            // Same toggle as the view-deform button, for the tween animation panel.
            myTweenButton.removeAllListeners();
            myTweenButton.addListener((ButtonBaseControl val) =>
            {
                var vdp = TweenAnimationPanel.GetInstance();
                if (vdp.isActive())
                {
                    vdp.setActive(false);
                    LevelEditorConfig.SetBool("ShowTweenAnimationPanel", false, true);
                }
                else
                {
                    vdp.setActive(true);
                    LevelEditorConfig.SetBool("ShowTweenAnimationPanel", true, true);
                    vdp.RefreshFromSelection();
                }
            });

            // Same toggle for the size panel, using the config key that SizePanel's close button
            // also clears.
            mySizeButton.removeAllListeners();
            mySizeButton.addListener((ButtonBaseControl val) =>
            {
                var vdp = SizePanel.GetInstance();
                if (vdp.isActive())
                {
                    vdp.setActive(false);
                    LevelEditorConfig.SetBool("ShowSizePanel", false, true);
                }
                else
                {
                    vdp.setActive(true);
                    LevelEditorConfig.SetBool("ShowSizePanel", true, true);
                    vdp.RefreshForSelection(null);
                }
            });

            // Negates the relative X scale and mirrors the angle as 360 minus its value: relative
            // scale 1 at 30 degrees becomes -1 at 330. Child spots are then rebuilt against the
            // level editor.
            myFlipXButton.removeAllListeners();
            myFlipXButton.addListener(delegate (ButtonBaseControl val)
            {
                float value = myTransformDataComponentOfObject.GetScaleX() / regItem.ScaleX;
                value = -value;
                myScaleXControl.setValue(value, true);
                myXYAngleControl.setValue(360 - myXYAngleControl.getValue(), true);
                EntityHelpers.RebuildChildSpots(pContainer, (IDotSpotController)ni.leveleditor.CheatManager.getLevelEditor());
            });
            // Same flip on Y, with the same angle mirroring.
            myFlipYButton.removeAllListeners();
            myFlipYButton.addListener(delegate (ButtonBaseControl val)
            {
                float value = myTransformDataComponentOfObject.GetScaleY() / regItem.ScaleY;
                value = -value;
                myScaleYControl.setValue(value, true);
                myXYAngleControl.setValue(360 - myXYAngleControl.getValue(), true);
                EntityHelpers.RebuildChildSpots(pContainer, (IDotSpotController)ni.leveleditor.CheatManager.getLevelEditor());
            });
        }

        /// <summary>
        /// Reloads the position controls from the bound entity; does nothing before the first bind.
        /// </summary>
        public void updatePosition()
        {
            if (myTransformDataComponentOfObject != null)
            {
                myPositionXControl.setValue(myTransformDataComponentOfObject.GetX(), true);
                myPositionYControl.setValue(myTransformDataComponentOfObject.GetY(), true);
            }
        }

        /// <summary>
        /// Fills only x and y, creating the snapshot on first use.
        /// </summary>
        private void positionCopy()
        {
            if (myClipboardObject == null)
            {
                myClipboardObject = new ClipboardData();
            }
            myClipboardObject.x = myPositionXControl.getValue();
            myClipboardObject.y = myPositionYControl.getValue();
        }

        /// <summary>
        /// Ignored before any copy has been made.
        /// </summary>
        private void positionInsert()
        {
            if (myClipboardObject == null)
            {
                return;
            }
            myPositionXControl.setValue(myClipboardObject.x, true);
            myPositionYControl.setValue(myClipboardObject.y, true);
        }

        /// <summary>
        /// Copies only the registry-relative scale values.
        /// </summary>
        private void scaleCopy()
        {
            if (myClipboardObject == null)
            {
                myClipboardObject = new ClipboardData();
            }
            myClipboardObject.scaleX = myScaleXControl.getValue();
            myClipboardObject.scaleY = myScaleYControl.getValue();
        }

        private void scaleInsert()
        {
            if (myClipboardObject == null)
            {
                return;
            }
            myScaleXControl.setValue(myClipboardObject.scaleX, true);
            myScaleYControl.setValue(myClipboardObject.scaleY, true);
        }

        /// <summary>
        /// Position delegates write the value straight to the bound transform, with no registry
        /// adjustment.
        /// </summary>
        private void setWindowX(float value)
        {
            myTransformDataComponentOfObject.SetX(value);
        }

        private void setWindowY(float value)
        {
            myTransformDataComponentOfObject.SetY(value);
        }

        /// <summary>
        /// Moves the entity to the origin by going through the position controls.
        /// </summary>
        private void CenterListener(ButtonBaseControl bbc)
        {
            myPositionXControl.setValue(0.0f, true);
            myPositionYControl.setValue(0.0f, true);
        }
    }
}
