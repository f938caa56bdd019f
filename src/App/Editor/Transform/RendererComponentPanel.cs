/*
 * Edits how the selected entities' base objects are rendered: an HSBA color adjustment, an RGB
 * tint, blending with source and destination factors, and texture tiling. LoadFromObjects collects
 * base objects into a static list and shows the first one's values. Each control handler then
 * writes to every object in that list and calls updateShader. LoadFromObjects only appends, so the
 * shared list must be emptied through reset before a new load. Copy and paste shortcuts move all
 * control values through a static snapshot, and a color picker window can set the tint.
 */
using UnityEngine;

using System.Collections.Generic;
using ni.game.based;
using ni.game.based.ui;
using ni.ui;
using ni.ui.controls;
using ni.utils.color;
using ni.utils.str;
using ni.animation;

using App.Coloring;
using App.Processing;
using Collections;
using Components;


namespace App.Editor.Transform
{
    public class RendererComponentPanel : FoldableComponent
    {
        /// <summary>
        /// The RGB and tint spins hold display values: red, green and blue show 255 times the
        /// renderer's channel, and tint shows 100 times its w value. The HSBA spins use ColorUtil's
        /// editor units.
        /// </summary>
        private NISpinControl myHueSpinControl,
            mySaturationSpinControl,
            myLightnessSpinControl,
            myAlphaSpinControl,
            myRedSpinControl,
            myGreenSpinControl,
            myBlueSpinControl,
            myRGBTintSpinControl;

        private ButtonControl myColorPickerButton;
        private CheckboxControl myBlendingCheckbox;

        private EditBoxControl mySrcModeList,
            myDstModeList;

        private CheckboxControl myEnableTilingCheckbox;
        private NISpinControl myTilingScaleXSpinControl,
            myTilingScaleYSpinControl;

        /// <summary>
        /// This list is static and shared by all instances of the panel. readonly fixes only the
        /// reference; the contents change through LoadFromObjects and reset.
        /// </summary>
        private readonly static List<BaseObject> myCurrentBaseObjects = new List<BaseObject>();

        private static readonly Str strEditorMeshAnimatorComponentPanelPath = Str.create("Data/Windows/EditorRendererComponentPanel");

        public override void onObjectCreated()
        {
            myComponentPanelName = "RendererComponent";
            myPanel = GameContext.windowManager.createAsControl<UIWindowBaseObject>(myComponentPanelName);
            myPanel.loadFromFile(strEditorMeshAnimatorComponentPanelPath);
            this.addChild(myPanel);
            base.onObjectCreated();

            myHueSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("HueSpinControl");
            mySaturationSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("SaturationSpinControl");
            myLightnessSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("LightnessSpinControl");
            myAlphaSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("AlphaSpinControl");

            myRedSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("RedSpinControl");
            myGreenSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("GreenSpinControl");
            myBlueSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("BlueSpinControl");
            // The tint spin is found under the name RGBAlphaSpinControl in the layout.
            myRGBTintSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("RGBAlphaSpinControl");

            myColorPickerButton = this.findChildByNameAndTypeDeep<ButtonControl>("ColorPickerButton");
            myBlendingCheckbox = this.findChildByNameAndTypeDeep<CheckboxControl>("BlendingCheckbox");
            // The two blending factor selectors are built in code rather than read from the
            // layout, so they are created here before their handlers are needed.
            this.CreateBlendingModeLists();

            myEnableTilingCheckbox = this.findChildByNameAndTypeDeep<CheckboxControl>("EnableTilingCheckbox");
            myTilingScaleXSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("TilingScaleXSpinControl");
            myTilingScaleYSpinControl = this.findChildByNameAndTypeDeep<NISpinControl>("TilingScaleYSpinControl");

            myHueSpinControl.setOnValueChangeDelegate(this.OnHueChanged);
            mySaturationSpinControl.setOnValueChangeDelegate(this.OnSaturationChanged);
            myLightnessSpinControl.setOnValueChangeDelegate(this.OnLightnessChanged);
            myAlphaSpinControl.setOnValueChangeDelegate(this.OnAlphaChanged);

            myRedSpinControl.setOnValueChangeDelegate(this.OnRedChanged);
            myGreenSpinControl.setOnValueChangeDelegate(this.OnGreenChanged);
            myBlueSpinControl.setOnValueChangeDelegate(this.OnBlueChanged);
            myRGBTintSpinControl.setOnValueChangeDelegate(this.OnTintChanged);

            // Clearing listeners first leaves OnColorPickerPressed as the button's only listener,
            // whatever the layout attached.
            myColorPickerButton.removeAllListeners();
            myColorPickerButton.addListener(this.OnColorPickerPressed);

            myBlendingCheckbox.addListener(this.OnBlendingToggled);

            myEnableTilingCheckbox.addListener(this.OnTilingToggled);
            myTilingScaleXSpinControl.setOnValueChangeDelegate(this.OnTilingScaleXChanged);
            myTilingScaleYSpinControl.setOnValueChangeDelegate(this.OnTilingScaleYChanged);

            // Copy and paste are bound twice: on the hotzone container, after its collider is
            // registered for hover, and again through RegisterShortcuts. Both bindings call the
            // same two handlers.
            ni.ui.NIContainer hotzone = this.findChildByNameAndTypeDeep<ni.ui.NIContainer>("hotzone");
            hotzone.registerHoverCollider(hotzone.getCollider(), null);
            hotzone.addShortcutDelegate(ni.ui.Clipboard.CLIPBOARD_COPY, new ActionHandler(this.CopyToClipboard));
            hotzone.addShortcutDelegate(ni.ui.Clipboard.CLIPBOARD_INSERT, new ActionHandler(this.PasteFromClipboard));

            RegisterShortcuts(new ActionHandler(this.CopyToClipboard), new ActionHandler(this.PasteFromClipboard));
        }

        /// <summary>
        /// Builds the source and destination factor selectors. Each is a cycling edit box with no
        /// text input, and its float value is an index into BlendingFactors.Factors ranging from 0
        /// to Length - 1. With 11 factors, for example, the range would be 0 to 10.
        /// </summary>
        private void CreateBlendingModeLists()
        {
            mySrcModeList = EditBoxControlClass.build("mySrcModeList", 2.2f, 0.28f, true, true);
            mySrcModeList.HasInputField = false;

            mySrcModeList.setMinValue(0f, true);
            mySrcModeList.setMaxValue(BlendingFactors.Factors.Length - 1, true);

            mySrcModeList.IsCycled = true;
            // The source selector starts at index 0 until LoadFromObjects or a paste sets it.
            mySrcModeList.setValue(0f, false);

            // On each update the value is cast to int, which truncates, and is stored as SrcMode
            // on every current base object before its shader is refreshed. The delegate returns
            // that factor's name.
            mySrcModeList.setOnValueUpdateDelegate((value) =>
            {
                for (int i = 0; i < myCurrentBaseObjects.Count; i++)
                {
                    myCurrentBaseObjects[i].SrcMode = (int) value;
                    myCurrentBaseObjects[i].updateShader();
                }
                return BlendingFactors.Factors[(int) value].String;
            });

            // The dropdown takes its item count from the factor array and labels item index with
            // that factor's name. List position therefore matches the index stored in SrcMode.
            mySrcModeList.setOnProvideDropdownMenuItemView(() => {
                return BlendingFactors.Factors.Length;
             }, (int index, ni.ui.IWindowControl view) =>
            {
                ((EditBoxControl.DropdownMenuItem) view).setText("text", BlendingFactors.Factors[index].String, string.Empty);
            });

            // The two selectors sit at fixed local offsets, with the destination list 0.3 below
            // the source list.
            addChild(mySrcModeList, new Vector3(-1f, -3f, -0.4f));

            myDstModeList = EditBoxControlClass.build("myDstModeList", 2.2f, 0.28f, true, true);
            myDstModeList.HasInputField = false;

            myDstModeList.setMinValue(0f, true);
            myDstModeList.setMaxValue(BlendingFactors.Factors.Length - 1, true);

            myDstModeList.IsCycled = true;

            myDstModeList.setValue(0, false);

            // Mirrors the source handler but writes DstMode.
            myDstModeList.setOnValueUpdateDelegate((value) =>
            {
                for (int i = 0; i < myCurrentBaseObjects.Count; i++)
                {
                    myCurrentBaseObjects[i].DstMode = (int) value;
                    myCurrentBaseObjects[i].updateShader();
                }
                return BlendingFactors.Factors[(int) value].String;
            });

            myDstModeList.setOnProvideDropdownMenuItemView(() => {
                return BlendingFactors.Factors.Length;
             }, (int index, ni.ui.IWindowControl view) =>
            {
                ((EditBoxControl.DropdownMenuItem) view).setText("text", BlendingFactors.Factors[index].String, string.Empty);
            });

            addChild(myDstModeList, new Vector3(-1f, -3.3f, -0.4f));
        }

        /// <summary>
        /// Snapshot of every control's value in the controls' own units, not the converted renderer
        /// values. Pasting feeds them straight back into the controls.
        /// </summary>
        public class RendererClipboard
        {
            public float hue, saturation, lightness, alpha;
            public float red, green, blue, tint;

            public bool blending;
            public int srcMode, dstMode;

            public bool enableTiling;
            public float tilingScaleX, tilingScaleY;
        }

        /// <summary>
        /// This field is static, so a copy made in one panel instance can be pasted in another.
        /// reset does not clear it.
        /// </summary>
        private static RendererClipboard myClipboardObject;

        /// <summary>
        /// Creates the snapshot on first use and overwrites every field on each later copy. The
        /// mode indices are truncated to int.
        /// </summary>
        private void CopyToClipboard()
        {
            if (myClipboardObject == null)
            {
                myClipboardObject = new RendererClipboard();
            }
            myClipboardObject.hue = myHueSpinControl.getValue();
            myClipboardObject.saturation = mySaturationSpinControl.getValue();
            myClipboardObject.lightness = myLightnessSpinControl.getValue();
            myClipboardObject.alpha = myAlphaSpinControl.getValue();

            myClipboardObject.red = myRedSpinControl.getValue();
            myClipboardObject.green = myGreenSpinControl.getValue();
            myClipboardObject.blue = myBlueSpinControl.getValue();
            myClipboardObject.tint = myRGBTintSpinControl.getValue();

            myClipboardObject.blending = myBlendingCheckbox.isChecked();
            myClipboardObject.srcMode = (int) mySrcModeList.getValue();
            myClipboardObject.dstMode = (int) myDstModeList.getValue();

            myClipboardObject.enableTiling = myEnableTilingCheckbox.isChecked();
            myClipboardObject.tilingScaleX = myTilingScaleXSpinControl.getValue();
            myClipboardObject.tilingScaleY = myTilingScaleYSpinControl.getValue();
        }

        /// <summary>
        /// Does nothing until something has been copied. Values are restored through the controls
        /// rather than written directly to the base objects.
        /// </summary>
        private void PasteFromClipboard()
        {
            if (myClipboardObject == null)
            {
                return;
            }

            myHueSpinControl.setValue(myClipboardObject.hue, true);
            mySaturationSpinControl.setValue(myClipboardObject.saturation, true);
            myLightnessSpinControl.setValue(myClipboardObject.lightness, true);
            myAlphaSpinControl.setValue(myClipboardObject.alpha, true);

            myRedSpinControl.setValue(myClipboardObject.red, true);
            myGreenSpinControl.setValue(myClipboardObject.green, true);
            myBlueSpinControl.setValue(myClipboardObject.blue, true);
            myRGBTintSpinControl.setValue(myClipboardObject.tint, true);

            myBlendingCheckbox.setChecked(myClipboardObject.blending);
            mySrcModeList.setValue(myClipboardObject.srcMode, true);
            myDstModeList.setValue(myClipboardObject.dstMode, true);

            myEnableTilingCheckbox.setChecked(myClipboardObject.enableTiling);
            myTilingScaleXSpinControl.setValue(myClipboardObject.tilingScaleX, true);
            myTilingScaleYSpinControl.setValue(myClipboardObject.tilingScaleY, true);
        }

        /// <summary>
        /// Kept static so that reset can destroy an open picker window regardless of which instance
        /// opened it.
        /// </summary>
        private static PrefabObject myColorPicker;

        /// <summary>
        /// Empties the shared object list so the next LoadFromObjects starts fresh, and closes any
        /// open color picker.
        /// </summary>
        public override void reset()
        {
            base.reset();
            myCurrentBaseObjects.Clear();

            if (myColorPicker != null)
            {
                myColorPicker.destroyPrefabInstance();
                myColorPicker = null;
            }
        }

        /// <summary>
        /// Appends the base object of each entity that has a valid RendererComponent and an
        /// EntityTransform carrying a base object; other entities are skipped. Collection happens
        /// before the fold check, so the handlers still have targets while the panel is folded.
        /// Returns true when ApplyFoldState reports true or at least one base object was found.
        /// With no objects, the controls keep their old values and the method returns false.
        /// </summary>
        public bool LoadFromObjects(List<Core.Entity> entities)
        {
            for (int k = 0; k < entities.Count; k++)
            {
                RendererComponent rendererComponent = entities[k].GetComponentByIndex<RendererComponent>(RendererComponent.index);
                EntityTransform entityTransform = entities[k].GetComponentByIndex<EntityTransform>(EntityTransform.index);
                if (RendererComponent.IsValid(rendererComponent) && EntityTransform.HasBaseObject(entityTransform))
                {
                    myCurrentBaseObjects.Add(entityTransform.GetBaseObject());
                }
            }

            if (base.ApplyFoldState())
            {
                return true;
            }

            // Only the first object's values are shown. Each handler writes a full vector built
            // from all the spins, so after one edit on a mixed selection every object takes the
            // first object's other channels.
            if (myCurrentBaseObjects.Count > 0)
            {
                UnityEngine.Vector4 hsba = myCurrentBaseObjects[0].HSBA;
                myHueSpinControl.setValue(ColorUtil.unityHueToEditorHue(hsba.x));
                mySaturationSpinControl.setValue(ColorUtil.unitySaturationToEditorSaturation(hsba.y));
                myLightnessSpinControl.setValue(ColorUtil.unityLightnessToEditorLightness(hsba.z));
                myAlphaSpinControl.setValue(ColorUtil.unityAlphaToEditorAlpha(hsba.w));

                // Values are scaled for display: x of 0.5 shows as red 127.5, and w of 0.25 shows
                // as tint 25. The RGB handlers divide by the same factors.
                Vector4 rgba = myCurrentBaseObjects[0].RGBT;
                myRedSpinControl.setValue(rgba.x * 255f);
                myGreenSpinControl.setValue(rgba.y * 255f);
                myBlueSpinControl.setValue(rgba.z * 255f);
                myRGBTintSpinControl.setValue(rgba.w * 100f);

                // Blending, both factor indices and tiling settings are also taken from the first
                // object only.
                myBlendingCheckbox.setChecked(myCurrentBaseObjects[0].isBlending);
                mySrcModeList.setValue(myCurrentBaseObjects[0].SrcMode);
                myDstModeList.setValue(myCurrentBaseObjects[0].DstMode);

                myEnableTilingCheckbox.setChecked(myCurrentBaseObjects[0].rendererHolder.isTiled());
                myTilingScaleXSpinControl.setValue(myCurrentBaseObjects[0].rendererHolder.getTilingScaleX(), false);
                myTilingScaleYSpinControl.setValue(myCurrentBaseObjects[0].rendererHolder.getTilingScaleY());

                return true;
            }

            return false;
        }

        /// <summary>
        /// Folding makes the color and tiling spins read-only and disables the picker button and
        /// the tiling checkbox; unfolding reverses this.
        /// </summary>
        public override void OnFoldChanged(bool folded)
        {
            base.OnFoldChanged(folded);

            myHueSpinControl.setReadOnly(folded);
            mySaturationSpinControl.setReadOnly(folded);
            myLightnessSpinControl.setReadOnly(folded);
            myAlphaSpinControl.setReadOnly(folded);

            myRedSpinControl.setReadOnly(folded);
            myGreenSpinControl.setReadOnly(folded);
            myBlueSpinControl.setReadOnly(folded);
            myRGBTintSpinControl.setReadOnly(folded);

            myColorPickerButton.setButtonEnabled(!folded);

            myEnableTilingCheckbox.setButtonEnabled(!folded);

            myTilingScaleXSpinControl.setReadOnly(folded);
            myTilingScaleYSpinControl.setReadOnly(folded);
        }

        /// <summary>
        /// Does nothing when no base objects are loaded. With tiling checked, the current scale
        /// pair is applied to every object. With tiling unchecked, tiling is reset, so scale edits
        /// made while unchecked also reset tiling.
        /// </summary>
        public void ApplyTiling()
        {
            if (myCurrentBaseObjects.Count > 0)
            {
                if (myEnableTilingCheckbox.isChecked())
                {
                    this.SetTiling(myTilingScaleXSpinControl.getValue(), myTilingScaleYSpinControl.getValue());
                }
                else
                {
                    this.ResetTiling();
                }
            }
        }

        /// <summary>
        /// Each object's renderer holder receives the same scale pair, and its shader is then
        /// refreshed.
        /// </summary>
        private void SetTiling(float scaleX, float scaleY)
        {
            for (int i = 0; i < myCurrentBaseObjects.Count; i++)
            {
                myCurrentBaseObjects[i].rendererHolder.tiling(scaleX, scaleY);
                myCurrentBaseObjects[i].updateShader();
            }
        }

        /// <summary>
        /// Resets tiling on every object and refreshes each shader so the change shows immediately.
        /// </summary>
        private void ResetTiling()
        {
            for (int i = 0; i < myCurrentBaseObjects.Count; i++)
            {
                myCurrentBaseObjects[i].rendererHolder.resetTiling();
                myCurrentBaseObjects[i].updateShader();
            }
        }

        /// <summary>
        /// All four components are overwritten on every object, which is why each HSBA handler
        /// rebuilds the full vector from the other spins.
        /// </summary>
        private void SetHsba(float hue, float saturation, float lightness, float alpha)
        {
            for (int i = 0; i < myCurrentBaseObjects.Count; i++)
            {
                myCurrentBaseObjects[i].HSBA = new Vector4(hue, saturation, lightness, alpha);
                myCurrentBaseObjects[i].updateShader();
            }
        }

        private void SetRgbt(float red, float green, float blue, float tint)
        {
            for (int i = 0; i < myCurrentBaseObjects.Count; i++)
            {
                myCurrentBaseObjects[i].RGBT = new Vector4(red, green, blue, tint);
                myCurrentBaseObjects[i].updateShader();
            }
        }



        /// <summary>
        /// Combines the new hue with the current saturation, lightness and alpha spins, each cast
        /// to int before ColorUtil converts it, so a spin value of 12.7 is taken as 12. Nothing
        /// happens when no objects are loaded.
        /// </summary>
        private void OnHueChanged(float value)
        {
            if (myCurrentBaseObjects.Count > 0)
            {
                float hue = ColorUtil.editorHueToUnityHue((int) value);
                float saturation = ColorUtil.editorSaturationToUnitySaturation((int) mySaturationSpinControl.getValue());
                float lightness = ColorUtil.editorLightnessToUnityLightness((int) myLightnessSpinControl.getValue());
                float alpha = ColorUtil.editorAlphaToUnityAlpha((int) myAlphaSpinControl.getValue());
                this.SetHsba(hue, saturation, lightness, alpha);
            }
        }

        /// <summary>
        /// Follows the same pattern as OnHueChanged, with saturation taken from the new value and
        /// the other three channels from the spins.
        /// </summary>
        private void OnSaturationChanged(float value)
        {
            if (myCurrentBaseObjects.Count > 0)
            {
                float hue = ColorUtil.editorHueToUnityHue((int) myHueSpinControl.getValue());
                float saturation = ColorUtil.editorSaturationToUnitySaturation((int) value);
                float lightness = ColorUtil.editorLightnessToUnityLightness((int) myLightnessSpinControl.getValue());
                float alpha = ColorUtil.editorAlphaToUnityAlpha((int) myAlphaSpinControl.getValue());
                this.SetHsba(hue, saturation, lightness, alpha);
            }
        }

        /// <summary>
        /// Follows the same pattern, with lightness taken from the new value.
        /// </summary>
        private void OnLightnessChanged(float value)
        {
            if (myCurrentBaseObjects.Count > 0)
            {
                float hue = ColorUtil.editorHueToUnityHue((int) myHueSpinControl.getValue());
                float saturation = ColorUtil.editorSaturationToUnitySaturation((int) mySaturationSpinControl.getValue());
                float lightness = ColorUtil.editorLightnessToUnityLightness((int) value);
                float alpha = ColorUtil.editorAlphaToUnityAlpha((int) myAlphaSpinControl.getValue());
                this.SetHsba(hue, saturation, lightness, alpha);
            }
        }

        /// <summary>
        /// Follows the same pattern, with alpha taken from the new value.
        /// </summary>
        private void OnAlphaChanged(float value)
        {
            if (myCurrentBaseObjects.Count > 0)
            {
                float hue = ColorUtil.editorHueToUnityHue((int) myHueSpinControl.getValue());
                float saturation = ColorUtil.editorSaturationToUnitySaturation((int) mySaturationSpinControl.getValue());
                float lightness = ColorUtil.editorLightnessToUnityLightness((int) myLightnessSpinControl.getValue());
                float alpha = ColorUtil.editorAlphaToUnityAlpha((int) value);
                this.SetHsba(hue, saturation, lightness, alpha);
            }
        }




        /// <summary>
        /// Color channels are divided by 255 and tint by 100, the inverse of the scaling in
        /// LoadFromObjects, so red 255 becomes 1 and tint 50 becomes 0.5. Unlike the HSBA handlers,
        /// there is no int cast, so fractional spin values pass through unchanged.
        /// </summary>
        private void OnRedChanged(float value)
        {
            if (myCurrentBaseObjects.Count > 0)
            {
                float red = value / 255f;
                float green = myGreenSpinControl.getValue() / 255f;
                float blue = myBlueSpinControl.getValue() / 255f;
                float tint = myRGBTintSpinControl.getValue() / 100f;
                this.SetRgbt(red, green, blue, tint);
            }
        }

        /// <summary>
        /// Follows the same pattern as OnRedChanged, with green taken from the new value.
        /// </summary>
        private void OnGreenChanged(float value)
        {
            if (myCurrentBaseObjects.Count > 0)
            {
                float red = myRedSpinControl.getValue() / 255f;
                float green = value / 255f;
                float blue = myBlueSpinControl.getValue() / 255f;
                float tint = myRGBTintSpinControl.getValue() / 100f;
                this.SetRgbt(red, green, blue, tint);
            }
        }

        /// <summary>
        /// Follows the same pattern, with blue taken from the new value.
        /// </summary>
        private void OnBlueChanged(float value)
        {
            if (myCurrentBaseObjects.Count > 0)
            {
                float red = myRedSpinControl.getValue() / 255f;
                float green = myGreenSpinControl.getValue() / 255f;
                float blue = value / 255f;
                float tint = myRGBTintSpinControl.getValue() / 100f;
                this.SetRgbt(red, green, blue, tint);
            }
        }

        /// <summary>
        /// Follows the same pattern, with tint taken from the new value and divided by 100.
        /// </summary>
        private void OnTintChanged(float value)
        {
            if (myCurrentBaseObjects.Count > 0)
            {
                float red = myRedSpinControl.getValue() / 255f;
                float green = myGreenSpinControl.getValue() / 255f;
                float blue = myBlueSpinControl.getValue() / 255f;
                float tint = value / 100f;
                this.SetRgbt(red, green, blue, tint);
            }
        }

        /// <summary>
        /// Opens a picker seeded with the spin values normalized the same way as OnRedChanged, with
        /// tint becoming the color's alpha. The returned instance is kept so that reset can destroy
        /// it.
        /// </summary>
        private void OnColorPickerPressed(ButtonBaseControl button)
        {
            myColorPicker = ColorPickerWindow.create(new UnityEngine.Color(myRedSpinControl.getValue() / 255f, myGreenSpinControl.getValue() / 255f, myBlueSpinControl.getValue() / 255f, myRGBTintSpinControl.getValue() / 100f), new ValueCallback<UnityEngine.Color>(this.OnColorPicked));
        }

        /// <summary>
        /// Writes the picked color directly to every object, with its alpha becoming tint. It then
        /// mirrors the color back into the spins, so r of 0.2 shows as 51 and alpha 0.5 as tint 50.
        /// </summary>
        private void OnColorPicked(UnityEngine.Color color)
        {
            for (int i = 0; i < myCurrentBaseObjects.Count; i++)
            {
                myCurrentBaseObjects[i].RGBT = new Vector4(color.r, color.g, color.b, color.a);
                myCurrentBaseObjects[i].updateShader();
            }

            myRedSpinControl.setValue(color.r * 255f, false);
            myGreenSpinControl.setValue(color.g * 255f, false);
            myBlueSpinControl.setValue(color.b * 255f, false);
            myRGBTintSpinControl.setValue(color.a * 100f, false);
        }

        /// <summary>
        /// Every object takes the checkbox's current state, so a selection with mixed blending
        /// becomes uniform on the first toggle.
        /// </summary>
        private void OnBlendingToggled(ButtonBaseControl button)
        {
            for (int k = 0; k < myCurrentBaseObjects.Count; k++)
            {
                myCurrentBaseObjects[k].isBlending = myBlendingCheckbox.isChecked();
                myCurrentBaseObjects[k].updateShader();
            }
        }

        /// <summary>
        /// After tiling is applied or reset, each object's collider is refreshed. The scale
        /// handlers below do not refresh colliders.
        /// </summary>
        private void OnTilingToggled(ButtonBaseControl button)
        {
            this.ApplyTiling();
            if (myCurrentBaseObjects.Count > 0)
            {
                for (int k = 0; k < myCurrentBaseObjects.Count; k++)
                {
                    myCurrentBaseObjects[k].updateCollider();
                }
            }
        }

        /// <summary>
        /// The value is ignored; ApplyTiling rereads both spins, so X and Y are always applied
        /// together.
        /// </summary>
        private void OnTilingScaleXChanged(float value)
        {
            this.ApplyTiling();
        }

        private void OnTilingScaleYChanged(float value)
        {
            this.ApplyTiling();
        }
    }
}
