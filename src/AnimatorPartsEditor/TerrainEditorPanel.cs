/*
 * Runs a terrain polygon editing panel. Three buttons switch a TerrainPolygonEditor between pen,
 * add-point and remove-point modes, and a group of checkboxes picks the TerrainType passed to the
 * editor. A scrolling list shows one row per polygon of the current TerrainPolygons, and
 * updateData rebuilds it whenever the set, the selection or the membership changes. Row handlers
 * act on both the TerrainPolygons data and the editor's handles. myEditor is assigned only by
 * SetEditor, which must run before any mode, type, selection or close action.
 */
using System;
using System.Collections.Generic;
using App.Editor.Transform;
using Components;
using Core;
using ni.animation;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.based.text;
using ni.terrain;
using ni.ui;
using ni.ui.alignment;
using ni.ui.controls;
using ni.ui.controls.scroll;
using ni.utils.str;
using UnityEngine;
using ButtonBaseControl = ni.ui.controls.ButtonBaseControl;
using Entity = Core.Entity;

#pragma warning disable 0109
namespace AnimatorPartsEditor
{
    public class TerrainEditorPanel : VerticalLayoutPanel
    {
        public TerrainEditorPanel()
        {
        }

        /// <summary>
        /// Defaults to Single, matching the Single checkbox, which is created checked in
        /// onObjectCreated.
        /// </summary>
        private TerrainType myTerrainMode = TerrainType.Single;
        private TerrainPolygonEditor myEditor;
        private ButtonControl myPenModeButton;
        private ButtonControl myAddModeButton;
        private ButtonControl myRemoveModeButton;
        
        private CheckboxControl mySingleCheckbox;
        private CheckboxControl myBuildingCheckbox;
        private CheckboxControl myDecorBuildingCheckbox;
        private CheckboxControl myExcludeCheckbox;
        private CheckboxControl myWaterCheckbox;
        private CheckboxControl myWaterBuildingCheckbox;
        private CheckboxControl myConnectorCheckbox;
        private IGridLayoutControl myGridLayoutControl;
        private TerrainPolygons myTerrainPolygons;

        /// <summary>
        /// Index into getPolygons() of the highlighted row, or -1 for none; removals must keep it
        /// in step, because they shift later indices down.
        /// </summary>
        private int myCurrentSelectedItem = -1;
        
        private const float polygonWindowWidth = 2.2f;
        private const float polygonWindowHeight = 0.28f;

        public TerrainType GetTerrainMode()
        {
            return myTerrainMode;
        }

        public void SetTerrainMode(TerrainType value)
        {
            myTerrainMode = value;
            // Also recolors the editor's points for the chosen type, so myEditor must already be
            // set.
            myEditor.SetPointsColor(myTerrainMode);
        }

        public override void onObjectCreated()
        {
            base.onObjectCreated();
            NeedRepack = false;
            MeshAnimator back = AnimatorRegistry.createFromJson<MeshAnimator>(Str.create("rbg3"));
            back.RGBT = new Vector4(0.5f, 0.5f,0.5f, 0.5f);
            back.updateShader();
            back.setSequence(0,SequenceSwitchType.Normal);
            addBack(back);

            NIContainer container;
            TextObjectTMP text;
            AddTitleItem(BaseObject.strTitleFont, "Terrain", out text);
            
            AddTitleItem(BaseObject.strNormalFont, "Pen tool", out text);
            myPenModeButton = AddButtonItem(BaseObject.strButtonFont, "Pen tool", onPenModePressed );
            
            myAddModeButton = AddButtonItem(BaseObject.strButtonFont, "Add anchor point", onAddModePressed );
            myRemoveModeButton = AddButtonItem(BaseObject.strButtonFont, "Remove anchor point", onRemoveModePressed );
            
            AddTitleItem(BaseObject.strNormalFont, "Converter", out text);
            // Only the Single checkbox starts checked; each type row also gets a swatch in the
            // GetTypeColor colour, the same colour the list rows use for that type.
            mySingleCheckbox = addTerrainTypeCheckbox("Single shape", true, TerrainPolygonEditor.GetTypeColor(TerrainType.Single), onSinglePressed);
            myBuildingCheckbox = addTerrainTypeCheckbox("Building shape", false, TerrainPolygonEditor.GetTypeColor(TerrainType.Building), onBuildingPressed);
            myDecorBuildingCheckbox = addTerrainTypeCheckbox("DecBuild shape", false, TerrainPolygonEditor.GetTypeColor(TerrainType.DecorBuilding), onDecorBuildingPressed);
            
            myExcludeCheckbox = addTerrainTypeCheckbox("Exclude shape", false, TerrainPolygonEditor.GetTypeColor(TerrainType.Exclude), onExcludePressed);
            myWaterCheckbox = addTerrainTypeCheckbox("Water shape", false, TerrainPolygonEditor.GetTypeColor(TerrainType.Water), onWaterPressed);
            myWaterBuildingCheckbox = addTerrainTypeCheckbox("WBuild shape", false, TerrainPolygonEditor.GetTypeColor(TerrainType.WaterBuilding), onWaterBuildingPressed);
            myConnectorCheckbox = addTerrainTypeCheckbox("Connector", false, TerrainPolygonEditor.GetTypeColor(TerrainType.Connector), onConnectorPressed);

            container = AddTitleItem(BaseObject.strNormalFont, "Structure", out text);
            
            // The polygon list sits in a slider, which a CenterBottomLayout positions against the
            // Structure title container.
            SliderControl scroll = SliderControlClass.build("slider", 2.2f, 3.0f, false, new Vector3(2.14f, 3.0f  ));
            this.addChild(scroll, new Vector3(0,0,-0.001f));
            this.addLayout(new CenterBottomLayout(scroll, container, Anchor.TOP, 0f, 0f));
            myGridLayoutControl = scroll.getContentContainer();
            // Rows are built as TerrainPolygonItem, one per line, and start with zero items and a
            // no-op provider until updateData supplies the count and onProvideContent.
            myGridLayoutControl.setGridItemType(typeof(TerrainPolygonItem));
            myGridLayoutControl.setParameters(1, 0, 0, 0, new Vector2());
            myGridLayoutControl.setup(0, (index, control) => { }, null);
            
            // The listener is global, so onKeyDown uses isActiveDeeply to choose between the
            // Delete and P behaviours.
            global::App.GameContext.eventRouter.registerListener<KeyDownEvent>(onKeyDown);
        }

        private static readonly Vector4 myModeColor = StringUtils.vector4ColorFromHex("598FBF");

        private void onPenModePressed(ButtonBaseControl control)
        {
            onModePressed(TerrainPolygonEditor.Mode.Pen, control);
        }

        private void onAddModePressed(ButtonBaseControl control)
        {
            onModePressed(TerrainPolygonEditor.Mode.AddPoint, control);
        }
        
        private void onRemoveModePressed(ButtonBaseControl control)
        {
            onModePressed(TerrainPolygonEditor.Mode.RemovePoint, control);
        }

        /// <summary>
        /// Rebuilds the whole list so the highlight moves to the new row, then has the editor
        /// select the same polygon index.
        /// </summary>
        public void SelectItem(int value)
        {
            myCurrentSelectedItem = value;
            updateData(myTerrainPolygons);
            myEditor.SelectPolygon(value);
        }

        public void ClearSelection()
        {
            // Only clears the index; the list keeps its old highlight until the next updateData.
            myCurrentSelectedItem = -1;
        }

        public int GetSelectedItem()
        {
            return myCurrentSelectedItem;
        }

        void onKeyDown(KeyDownEvent e)
        {
            if (isActiveDeeply())
            {
                if (e.myKeyCode == KeyCode.Delete)
                {
                    // Delete acts only when a row is selected, polygons are loaded and that
                    // polygon is not locked; it removes the polygon, rebuilds the list and clears
                    // the selection.
                    if (myCurrentSelectedItem != -1)
                    {
                        if (myTerrainPolygons != null && myTerrainPolygons.isLocked(myCurrentSelectedItem) == false)
                        {
                            myTerrainPolygons.removePolygon(myCurrentSelectedItem);
                            updateData(myTerrainPolygons);
                            myCurrentSelectedItem = -1;
                        }
                    }
                }
            }
            else
            {
                if (e.myKeyCode == KeyCode.P)
                {
                    // With exactly one entity selected, its transform's base object is tried as
                    // TerrainPolygons; zero or several selected entities, or a different object
                    // type, pass null to EditTerrainPolygons.
                    TerrainPolygons tp = null;
                    List<Entity> list = global::App.SelectionManager.GetSelectedList();
                    if (list.Count == 1)
                    {
                        tp = list[0].getExistingFeature<EntityTransform>(EntityTransform.index).GetBaseObject() as TerrainPolygons;
                    }
                    global::App.EditorController.EditTerrainPolygons(tp);
                }
            }

        }

        private void onCloseButtonPressed(ButtonBaseControl button)
        {
            myEditor.Hide();
        }

        public void updateData(TerrainPolygons terrainPolygons)
        {
            // A null set gives zero rows, so the list empties without calling into
            // myTerrainPolygons.
            uint itemsCount = 0;
            myTerrainPolygons = terrainPolygons;
            if (myTerrainPolygons != null)
                itemsCount = (uint)(myTerrainPolygons.getPolygons().Count);

            // The content is reset before setup runs with the new count and onProvideContent as
            // the row filler.
            myGridLayoutControl.resetContent();
            myGridLayoutControl.setup(itemsCount, onProvideContent, null);
        }

        /// <summary>
        /// Fills list row index from the polygon at the same index in getPolygons(); the handlers
        /// below capture this polygon and index at fill time, and every removal path rebuilds the
        /// list through updateData.
        /// </summary>
        void onProvideContent(int index, IWindowControl windowControl)
        {
            BaseObject polygon = myTerrainPolygons.getPolygons()[index];
            
            TerrainPolygonItem gridItem = (TerrainPolygonItem) windowControl;
            // lock button
            CheckboxControl lockCheckbox = gridItem.findChildByNameAndTypeDeep<CheckboxControl>("lockCheckbox");
            lockCheckbox.setChecked(myTerrainPolygons.isLocked(polygon));
            // When the toggled row is the selected one, locking clears the editor's handles and
            // unlocking selects the polygon again.
            lockCheckbox.setBubbleListener(EventDispatcher._leftClickEvent, ev =>
            {
                myTerrainPolygons.setLocked(polygon, lockCheckbox.isChecked());
                if (myCurrentSelectedItem == index)
                {
                    if (myTerrainPolygons.isLocked(polygon))
                    {
                        myEditor.ClearRubberSquares();
                    }
                    else
                    {
                        myEditor.SelectPolygon(index);
                    }
                }
            });
            
            // hidden button
            CheckboxControl hiddenCheckbox = gridItem.findChildByNameAndTypeDeep<CheckboxControl>("hiddenCheckbox");
            hiddenCheckbox.setChecked(myTerrainPolygons.isHidden(polygon));
            // Hiding deactivates the polygon and removes its handles and gizmo; showing
            // reactivates it, reselects it if this row is selected and restores the gizmo;
            // applyModifications runs in both cases.
            hiddenCheckbox.setBubbleListener(EventDispatcher._leftClickEvent, ev =>
            {
                myTerrainPolygons.setHidden(polygon, hiddenCheckbox.isChecked());
                polygon.setActive(myTerrainPolygons.isHidden(polygon) == false);
                if (myTerrainPolygons.isHidden(polygon))
                {
                    myEditor.RemoveRubberSquares(polygon);
                }
                else
                {
                    if (myCurrentSelectedItem == index)
                    {
                        myEditor.SelectPolygon(index);
                    }
                }
                myEditor.SetShowGizmo(polygon, myTerrainPolygons.isHidden(polygon) == false);
                polygon.applyModifications();

            });
            
            ButtonControl color = gridItem.findChildByNameAndTypeDeep<ButtonControl>("color");
            color.RGBT = TerrainPolygonEditor.GetTypeColor(myTerrainPolygons.getTerrainType(polygon));
            color.updateShader();
            
            ButtonControl destroyButton = gridItem.findChildByNameAndTypeDeep<ButtonControl>("destroyButton");
            // Locked rows ignore removal. Otherwise the selection is cleared if it was this row,
            // or moved down one if it came after it. Example: with row 3 selected, destroying row
            // 1 moves that polygon to index 2, so the selection becomes 2; destroying row 5 leaves
            // it at 3.
            if (destroyButton != null)
            {
                int _id = index;
                destroyButton.setBubbleListener(EventDispatcher._leftClickEvent, ev =>
                {
                    if (lockCheckbox.isChecked())
                        return;
                    myTerrainPolygons.removePolygon(_id);
                    if (myCurrentSelectedItem == _id)
                        myCurrentSelectedItem = -1;
                    else if (myCurrentSelectedItem > _id)
                        myCurrentSelectedItem--;
                    updateData(myTerrainPolygons);
                });
            }
            
            TextObjectTMP text = gridItem.findChildByNameAndTypeDeep<TextObjectTMP>("txt");
            text.setTextAsIs(index.ToString());
            
            ButtonControl img = gridItem.GetButton();
            img.setBubbleListener(EventDispatcher._leftClickEvent, ev => { SelectItem(index); });
            // The selected row gets the mode highlight colour and every other row the default
            // tint.
            if (myCurrentSelectedItem == index)
            {
                img.RGBT = myModeColor;
            }
            else
            {
                img.RGBT = RendererHolder.DefaultRGBT;
            }

            img.updateShader();
        }

        /// <summary>
        /// All three mode buttons are reset first. Pressing the button of the editor's current mode
        /// stops editing and leaves none highlighted; otherwise the pressed button is highlighted
        /// and the editor switches to its mode.
        /// </summary>
        private void onModePressed(TerrainPolygonEditor.Mode mode, ButtonBaseControl control)
        {
            ResetModeButtons();
            if (myEditor.GetMode() == mode)
            {
                myEditor.StopEditing();
                return;
            }
            control.RGBT = myModeColor;
            control.updateShader();
            myEditor.SetMode(mode);

        }
        
        public void ResetModeButtons()
        {
            myPenModeButton.RGBT = RendererHolder.DefaultRGBT;
            myPenModeButton.updateShader();
            myAddModeButton.RGBT = RendererHolder.DefaultRGBT;
            myAddModeButton.updateShader();
            myRemoveModeButton.RGBT = RendererHolder.DefaultRGBT;
            myRemoveModeButton.updateShader();
        }

        /// <summary>
        /// Re-entry guard for the type handlers: any type handler called while one is already
        /// running returns at once, so checkbox changes made inside onTerrainTypeModePressed cannot
        /// start a second type change.
        /// </summary>
        private bool mySetModeLock = false;  
        void onSinglePressed(ButtonBaseControl button)
        {
            if (mySetModeLock)
                return;
            mySetModeLock = true;
            onTerrainTypeModePressed((CheckboxControl) button, TerrainType.Single);
            mySetModeLock = false;
        }

        void onBuildingPressed(ButtonBaseControl button)
        {
            if (mySetModeLock)
                return;
            mySetModeLock = true;
            onTerrainTypeModePressed((CheckboxControl) button, TerrainType.Building);
            mySetModeLock = false;
        }

        void onDecorBuildingPressed(ButtonBaseControl button)
        {
            if (mySetModeLock)
                return;
            mySetModeLock = true;
            onTerrainTypeModePressed((CheckboxControl) button, TerrainType.DecorBuilding);
            mySetModeLock = false;
        }

        void onExcludePressed(ButtonBaseControl button)
        {
            if (mySetModeLock)
                return;
            mySetModeLock = true;
            onTerrainTypeModePressed((CheckboxControl) button, TerrainType.Exclude);
            mySetModeLock = false;
        }

        void onWaterPressed(ButtonBaseControl button)
        {
            if (mySetModeLock)
                return;
            mySetModeLock = true;
            onTerrainTypeModePressed((CheckboxControl) button, TerrainType.Water);
            mySetModeLock = false;
        }
        
        void onWaterBuildingPressed(ButtonBaseControl button)
        {
            if (mySetModeLock)
                return;
            mySetModeLock = true;
            onTerrainTypeModePressed((CheckboxControl) button, TerrainType.WaterBuilding);
            mySetModeLock = false;
        }

        void onConnectorPressed(ButtonBaseControl button)
        {
            if (mySetModeLock)
                return;
            mySetModeLock = true;
            onTerrainTypeModePressed((CheckboxControl) button, TerrainType.Connector);
            mySetModeLock = false;
        }

        /// <summary>
        /// Works as a radio group: every type box is unchecked, then the pressed one is checked
        /// again, so pressing an already-checked box keeps it checked rather than leaving none.
        /// Finally the editor's type is set.
        /// </summary>
        void onTerrainTypeModePressed(CheckboxControl button, TerrainType terrain)
        {
            mySingleCheckbox.setChecked(false);
            myBuildingCheckbox.setChecked(false);
            myDecorBuildingCheckbox.setChecked(false);
            myExcludeCheckbox.setChecked(false);
            myWaterCheckbox.setChecked(false);
            myWaterBuildingCheckbox.setChecked(false);
            myConnectorCheckbox.setChecked(false);

            if (button.isChecked() == false)
            {
                button.setChecked(true);
            }
            SetTerrainMode(terrain);
        }
        
        /// <summary>
        /// Replaces the base close button with one anchored top-right whose press hides the editor
        /// through onCloseButtonPressed.
        /// </summary>
        protected override void addCloseButton()
        {
            ButtonControl but = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn12"));
            but.addListener(onCloseButtonPressed);
            but.initialize();
            this.addChild(but, new Vector3(0,0,-0.001f));
            this.addLayout(new RightTopLayout(but, this, Anchor.RIGHT_TOP, 0, 0));
        }
        
        public ButtonControl AddButtonItem(Str bk, string str, ButtonBaseControl.onButtonPressed listener)
        {
           return addButtonItem(bk, str, polygonWindowWidth, polygonWindowHeight, listener);
        }
        public NIContainer AddTitleItem(Str back, string str, out TextObjectTMP textructure)
        {
           return addTextItem(back, str, polygonWindowWidth, polygonWindowHeight, out textructure);
        }
    
        /// <summary>
        /// Adds a checkbox row at the panel's item size and puts a 0.24-wide colour swatch at its
        /// right edge; only the checkbox is returned, for the type group.
        /// </summary>
        private CheckboxControl addTerrainTypeCheckbox(string str, bool state, Vector4 color, ButtonBaseControl.onButtonPressed listener)        {
            NIContainer con = addCheckboxItem(BaseObject.strButtonFont, str, polygonWindowWidth, polygonWindowHeight, state, listener, out CheckboxControl check);

            ButtonControl color2 = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rbtn1"));
            color2.initialize();
            color2.setWindowWidth(0.24f);
            color2.RGBT = color;
            color2.updateShader();
            con.addChild(color2, new Vector3(0,0,-0.001f));
            color2.setBubbleListener(EventDispatcher._leftClickEvent, ev => { });
            con.addLayout(new RightCenterLayout(color2,con, Anchor.RIGHT, -0.1f, 0f));
            return check;
        }

        public void SetEditor(TerrainPolygonEditor terrainEditor)
        {
            myEditor = terrainEditor;
        }
    }
} // namespace AnimatorPartsEditor
#pragma warning restore 0109
