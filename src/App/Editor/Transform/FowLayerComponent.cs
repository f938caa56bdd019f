/*
 * Represents one fog-of-war layer row whose checkbox, color swatch, color-picker button and delete
 * button pass user actions to a FogOfWarPanel, identified by the row's index. Create builds the
 * control from its window layout and then calls Initialize, which stores the index, panel and
 * color. onObjectCreated looks up the child controls and wires their listeners. The callbacks
 * reach the panel through the reference Initialize stores, so a row is only usable after Create
 * has run Initialize.
 */
using ni.animation.mesh;
using ni.game.based.text;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;

namespace App.Editor.Transform
{
    public class FowLayerComponent : UIWindowBaseObject
    {
        private static readonly Str strEditorFOWLayerComponent = Str.create("Data/Windows/EditorFOWLayerComponent");

        private FogOfWarPanel myFOWComponentPanel;

        private TextObjectTMP myLayerLabel;

        private CheckboxControl myFOWLayerCheck;

        private CheckboxControl myEyeCheck;

        private MeshAnimator myColorIndicator;

        private ButtonControl myColorPickerButton;

        private ButtonControl myDeleteButton;

        /// <summary>
        /// Index passed to each panel call; Initialize also builds the label from it, so index 2
        /// shows "fow2".
        /// </summary>
        private int myIndex;

        /// <summary>
        /// Stays white until Initialize or a color pick replaces it.
        /// </summary>
        private Color myColor = Color.white;

        public int GetIndex()
        {
            return myIndex;
        }

        /// <summary>
        /// Changes only the index that later callbacks send to the panel; the label text written by
        /// Initialize is not rewritten.
        /// </summary>
        public void SetIndex(int index)
        {
            myIndex = index;
        }

        public Color GetColor()
        {
            return myColor;
        }

        public bool IsEyeChecked()
        {
            return myEyeCheck.isChecked();
        }

        /// <summary>
        /// The layout is loaded before Initialize, because Initialize writes to the label and the
        /// indicator, which are child controls of that layout.
        /// </summary>
        public static FowLayerComponent Create(int index, Color color, FogOfWarPanel panel)
        {
            FowLayerComponent layerComponent = global::App.GameContext.windowManager.createAsControl<FowLayerComponent>("FOWLayerComponent");
            layerComponent.loadFromFile(strEditorFOWLayerComponent);
            layerComponent.Initialize(index, color, panel);
            return layerComponent;
        }

        private void Initialize(int index, Color color, FogOfWarPanel panel)
        {
            myIndex = index;
            myFOWComponentPanel = panel;
            myLayerLabel.setTextAsIs("fow" + index);
            myColor = color;
            UpdateColorIndicator();
        }

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            myLayerLabel = findChildByNameAndTypeDeep<TextObjectTMP>("LayerLabel");
            myColorIndicator = findChildByNameAndTypeDeep<MeshAnimator>("ColorIndicator");
            myColorPickerButton = findChildByNameAndTypeDeep<ButtonControl>("ColorPickerButton");
            myDeleteButton = findChildByNameAndTypeDeep<ButtonControl>("DeleteButton");
            myFOWLayerCheck = findChildByNameAndTypeDeep<CheckboxControl>("FOWLayerCheckbox");
            myEyeCheck = findChildByNameAndTypeDeep<CheckboxControl>("EyeCheckbox");
            // The indicator is given a white-pixel texture, and UpdateColorIndicator then applies
            // myColor to its renderer; until Initialize runs, that color is the default white.
            global::Events.ResourceHandle<Texture> whitePixel = global::App.GameContext.resourceManager.Load<Texture>(ni.game.logic.SystemStrings.str_whitePixelPath);
            myColorIndicator.rendererHolder.setTexture(whitePixel.Asset());
            UpdateColorIndicator();
            // The checkbox size is set before initialize() is called on it.
            myFOWLayerCheck.setWindowWidth(2.3f);
            myFOWLayerCheck.setWindowHeight(0.4f);
            myFOWLayerCheck.initialize();
            myColorPickerButton.addListener(OnColorPickerPressed);
            myDeleteButton.addListener(OnDeletePressed);
            myFOWLayerCheck.addListener(OnLayerCheckPressed);
            myEyeCheck.addListener(OnEyeCheckPressed);
        }

        private void OnColorPickerPressed(ButtonBaseControl button)
        {
            ColorPickerWindow.create(myColor, OnColorPicked);
        }

        /// <summary>
        /// Stores the picked color, repaints the swatch, then tells the panel which layer index
        /// changed.
        /// </summary>
        private void OnColorPicked(Color color)
        {
            myColor = color;
            UpdateColorIndicator();
            myFOWComponentPanel.updateLayerColor(myIndex);
        }

        private void OnDeletePressed(ButtonBaseControl button)
        {
            myFOWComponentPanel.RemoveLayer(myIndex);
        }

        /// <summary>
        /// Behaves like a radio button. Clicking an unchecked box selects this layer in the panel.
        /// Clicking a checked box re-checks it, so the user cannot clear it from here; clearing
        /// goes through UncheckLayer.
        /// </summary>
        private void OnLayerCheckPressed(ButtonBaseControl button)
        {
            if (myFOWLayerCheck.isChecked())
            {
                myFOWComponentPanel.SelectLayer(myIndex);
            }
            else
            {
                myFOWLayerCheck.setChecked(true);
            }
        }

        private void OnEyeCheckPressed(ButtonBaseControl button)
        {
            myFOWComponentPanel.GetPanelHeight();
        }

        /// <summary>
        /// Pushes myColor to the renderer, refreshes the shader, then removes the indicator's
        /// collider.
        /// </summary>
        private void UpdateColorIndicator()
        {
            myColorIndicator.rendererHolder.setColor(myColor);
            myColorIndicator.updateShader();
            myColorIndicator.removeCollider();
        }

        /// <summary>
        /// UncheckLayer and CheckLayer differ only in the third HSBA component (0 versus -0.6) and
        /// the checked flag; updateShader makes the HSBA change show.
        /// </summary>
        public void UncheckLayer()
        {
            myFOWLayerCheck.HSBA = new Vector4(0f, 0f, 0f, 1f);
            myFOWLayerCheck.updateShader();
            myFOWLayerCheck.setChecked(false);
        }

        public void CheckLayer()
        {
            myFOWLayerCheck.HSBA = new Vector4(0f, 0f, -0.6f, 1f);
            myFOWLayerCheck.updateShader();
            myFOWLayerCheck.setChecked(true);
        }
    }
}
