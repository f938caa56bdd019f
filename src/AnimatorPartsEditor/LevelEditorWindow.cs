/*
 * Runs the level editor's side panel. On creation it looks up its child controls by name, restores
 * each one's state from LevelEditorConfig, and attaches listeners that write changes back and act
 * on the level editor, the main window or the composite animator editor. RefreshObjectList fills
 * the object palette from the selected category, the search text and the per-category tile mode. A
 * separate properties toolbar is attached with SetAdditionalWindow and shown or hidden through
 * ShowProperties and HideProperties, which keep isAdditionalWindowVisible and the properties
 * checkbox in step. LevelEditorController.myLevelMode switches Exit, Save and the number field
 * between level editing and animator editing.
 */
using System;
using System.Collections.Generic;
using ni.utils.math;
using ni.utils.str;
using ni.ui;
using ni.ui.controls;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.ui;
using ni.camera;
using ni.events;
using ni.serialization;
using App;
using App.Editor.Transform;
using Animation2;
using BoundsEditing;
using Components;
using Core;
using Events;

namespace AnimatorPartsEditor
{
    /// <summary>
    /// Its controls are found by name in onObjectCreated, so until that runs most fields are null
    /// and the public methods that touch them cannot be used.
    /// </summary>
    public class LevelEditorWindow : UIWindowBase
    {
        /// <summary>
        /// Tells what happened in the editor through the status message event.
        /// </summary>
        public void publishEvent(string message)
        {
            GameContext.PostStatusMessage(message);
        }

        /// <summary>
        /// These are filled by name lookups in onObjectCreated, and only some of the lookups are
        /// null-checked. Listeners on unchecked controls are attached directly, so the window's
        /// layout must contain those children.
        /// </summary>
        private ButtonControl myExitButton;
        private ButtonControl mySaveButton;
        private ButtonControl myReloadButton;
        private ButtonControl myMoveToolbarButton;
        private ButtonControl myDefaultPositionToolbarButton;
        /// <summary>
        /// Unlike the others, this button is created in SetMainWindow and added to the main window.
        /// The hide button moves it onto its own spot and activates it so the panel can be brought
        /// back.
        /// </summary>
        private ButtonControl myShowUIButton;
        private ButtonControl myPreviousLevelButton;
        private ButtonControl myNextLevelButton;
        private ButtonControl myHideButton;
        private ButtonControl myClearSearchButton;
        private CheckboxControl myShowPropertiesCheckbox;
        private CheckboxControl myShowRenderingWindowCheckbox;
        private CheckboxControl myShowFOWWindowCheckbox;
        private CheckboxControl myShowTechnicalUICheckbox;
        private CheckboxControl myShowGridCheckbox;
        private CheckboxControl myGlobalShowSpotsCheckbox;
        private CheckboxControl myShowObjectsInfoCheckbox;
        private CheckboxControl myDefaultDecorCheckbox;
        private CheckboxControl myTileModeCheckbox;
        /// <summary>
        /// Its first item is always the pseudo-category Spots, followed by the registry's non-empty
        /// categories.
        /// </summary>
        private NIDropDownList myCategoriesDropDownList;
        private ObjectPalette myObjectsSlideArea;
        /// <summary>
        /// In level mode it holds the current level number. Otherwise it holds the animator name
        /// that Save writes and that end-of-edit loads.
        /// </summary>
        private InputFieldObject myLevelNumberInputField;
        private NIEditBox mySearchField;

        /// <summary>
        /// This is set by SetMainWindow. The rendering, FOW and default-position listeners call
        /// into it when clicked.
        /// </summary>
        private LevelEditorMainWindow myMainWindow;
        
        /// <summary>
        /// The properties toolbar is replaced through SetAdditionalWindow. Its shown state follows
        /// isAdditionalWindowVisible rather than being tracked separately.
        /// </summary>
        private LevelEditorToolbarWindow myAdditionalWindow;

        /// <summary>
        /// ShowProperties sets this and HideProperties clears it. While it is false,
        /// RefreshAdditionalWindow and ResetAdditionalWindow do nothing, and SetAdditionalWindow
        /// does not show a new window.
        /// </summary>
        public bool isAdditionalWindowVisible;

        /// <summary>
        /// This overlay is created lazily on the first SetTechnicalUiVisible call.
        /// </summary>
        private MeshAnimator myTechnicalUI;

        private ButtonControl mySettingsButton;
        private ButtonControl myToolsButton;

        /// <summary>
        /// The settings menu is created once in onObjectCreated and stays inactive until the
        /// settings button opens it.
        /// </summary>
        private LevelEditorContextMenu myEditorSettingsMenu;

        /// <summary>
        /// Rebuilds the palette in four steps. It picks the names for the selected category,
        /// replaces them with search results when the search text is non-empty, sorts them, and
        /// passes them to the palette. It does nothing while either the palette or the dropdown is
        /// missing.
        /// </summary>
        public void RefreshObjectList()
        {
            if (myObjectsSlideArea != null && myCategoriesDropDownList != null)
            {
                // Tile mode is stored per category under a key built from the category name. For
                // example, category Walls reads TileModeCategoryWalls and defaults to false.
                myObjectsSlideArea.SetTileMode(LevelEditorConfig.GetBool("TileModeCategory" + myCategoriesDropDownList.getSelectedItem().String, false));
                List<Str> spotTypes;
                // Spots lists the spot type names and turns on spot display in the palette. Any
                // other category lists the registry's types for that category.
                if (myCategoriesDropDownList.getSelectedItem() == Str.create("Spots"))
                {
                    spotTypes = EELevelObject.getSpotTypeNames();
                    myObjectsSlideArea.myShowSpots = true;
                }
                else
                {
                    spotTypes = AnimatorRegistry.getTypesForCategory(myCategoriesDropDownList.getSelectedItem().String);
                    myObjectsSlideArea.myShowSpots = false;
                }
                string searchString = mySearchField.getValue();
                // A non-empty search discards the category list and queries by name without
                // passing the category. ShowPartsInSearch decides whether parts are included, and
                // under Spots the results are shown with spot display off.
                if (!string.IsNullOrEmpty(searchString))
                {
                    spotTypes = AnimatorRegistry.getObjectsWithNameContains(searchString, LevelEditorConfig.GetBool("ShowPartsInSearch", false));
                    if (myCategoriesDropDownList.getSelectedItem() == Str.create("Spots"))
                    {
                        myObjectsSlideArea.myShowSpots = false;
                    }
                }
                // A null list leaves the palette untouched. An empty list is passed on without
                // sorting.
                if (spotTypes != null)
                {
                    if (spotTypes.Count > 0)
                    {
                        spotTypes.Sort();
                    }
                    myObjectsSlideArea.SetObjects(spotTypes);
                }
            }
        }

        /// <summary>
        /// Swaps the properties toolbar. The previous instance is hidden at once unless the same
        /// window is passed again, and a null argument just detaches it. The new window is shown
        /// only when properties are visible, then placed horizontally.
        /// </summary>
        public void SetAdditionalWindow(LevelEditorToolbarWindow inWindow)
        {
            if (myAdditionalWindow != null && myAdditionalWindow != inWindow)
            {
                myAdditionalWindow.hideNow();
            }
            myAdditionalWindow = inWindow;
            if (myAdditionalWindow != null)
            {
                if (isAdditionalWindowVisible && myAdditionalWindow != null)
                {
                    myAdditionalWindow.show();
                }
                // The saved X wins. Without one, the window's centre is set half its width left of
                // the camera's right edge: a right edge at 10 and a width of 4 give 8, so its
                // right side touches the edge.
                float targetX = LevelEditorConfig.GetFloat("AdditionalWindowPositionX", CameraUtils.getRightTopPoint().x - myAdditionalWindow.getWindowSize().x / 2f);
                myAdditionalWindow.transform.position = PositionUtils.WithX(myAdditionalWindow.transform.position, targetX);
                // The entity transform takes the new place too, or its next apply puts the window back.
                myAdditionalWindow.TransformDataComponent.SetPosition(myAdditionalWindow.transform.localPosition);
                // The default is stored too, so later windows reuse the same X.
                LevelEditorConfig.SetFloat("AdditionalWindowPositionX", targetX, true);
            }
        }

        /// <summary>
        /// Stores the main window and creates the restore button on it. The button starts inactive
        /// until the hide button moves it onto its own position and activates it.
        /// </summary>
        public void SetMainWindow(LevelEditorMainWindow inWindow)
        {
            myMainWindow = inWindow;
            myShowUIButton = AnimatorRegistry.createFromJson<ButtonControl>(Str.create("rsmallbtn5"));
            myShowUIButton.initialize();
            myShowUIButton.setButtonEnabled(true, true);
            myMainWindow.addChild(myShowUIButton, new UnityEngine.Vector3());
            myShowUIButton.setActive(false);
            // Clicking the restore button reopens the panel and deactivates the button again.
            myShowUIButton.addListener(delegate (ButtonBaseControl _)
             {
                 ShowWindow();
                 myShowUIButton.setActive(false);
             });
        }

        /// <summary>
        /// Passing false leaves the properties checkbox alone. It stays checked while the panel is
        /// hidden, so it is what carries the user's choice from HideWindow to the next ShowWindow.
        /// </summary>
        public void ShowWindow()
        {
            show();
            if (myShowPropertiesCheckbox.isChecked())
            {
                ShowProperties(false);
                RefreshAdditionalWindow();
            }
        }
        /// <summary>
        /// HideProperties clears isAdditionalWindowVisible here, so ShowWindow's ShowProperties
        /// call can show the toolbar again.
        /// </summary>
        public void HideWindow()
        {
            hide();
            if (myShowPropertiesCheckbox.isChecked())
            {
                HideProperties(false);
            }
        }

        /// <summary>
        /// Wires the whole panel once on creation, and order matters here. The dropdown is set up
        /// before the tile-mode checkbox reads its selected item, and the search field is found
        /// before the first RefreshObjectList.
        /// </summary>
        public override void onObjectCreated()
        {
            base.onObjectCreated();
            myObjectsSlideArea = findChildByNameAndTypeDeep<ObjectPalette>("ObjectsSlideArea");
            myCategoriesDropDownList = findChildByNameAndTypeDeep<NIDropDownList>("CategoriesDropDownList");
            if (myCategoriesDropDownList != null)
            {
                // The last chosen category is restored, defaulting to Spots.
                List<string> categories = new List<string> { "Spots" };
                categories.AddRange(AnimatorRegistry.getNotEmptyCategories());
                myCategoriesDropDownList.initialize(categories);
                myCategoriesDropDownList.setSelectedItem(Str.create(LevelEditorConfig.GetStringOrDefault("LastSelectedObjectCategory", "Spots")));
                // On selection, the handler loads that category's tile mode into the checkbox,
                // rebuilds the list, reactivates the palette and remembers the category.
                myCategoriesDropDownList.setOnSelectItemDelegate(delegate
                {
                    myTileModeCheckbox.setChecked(LevelEditorConfig.GetBool("TileModeCategory" + myCategoriesDropDownList.getSelectedItem().String, false));
                    RefreshObjectList();
                    myObjectsSlideArea.setActive(true);
                    LevelEditorConfig.SetString("LastSelectedObjectCategory", myCategoriesDropDownList.getSelectedItem().String, true);
                });
                myCategoriesDropDownList.setListOpenedDelegate(delegate
                {
                    myObjectsSlideArea.setActive(false);
                });
                myCategoriesDropDownList.setListClosedDelegate(delegate
                {
                    myObjectsSlideArea.setActive(true);
                });
            }
            // The editor instance is fetched once here, and every listener below captures it.
            var levelEditor = ni.leveleditor.CheatManager.getLevelEditor();
            myExitButton = findChildByNameAndTypeDeep<ButtonControl>("ExitButton");
            // In animator mode, Exit closes the editor, then closes the composite animator editor
            // or, outside it, opens the debug map. In level mode, unsaved changes that may be
            // saved prompt first; otherwise the editor closes and loads the previous state.
            myExitButton.addListener(delegate (ButtonBaseControl _)
            {
                if (!LevelEditorController.myLevelMode)
                {
                    levelEditor.CloseLevelEditor();
                    if (GameContext.isMeshAnimatorEditor())
                    {
                        ni.leveleditor.CheatManager.getMeshAnimatorEditor().CloseEditor();
                        return;
                    }
                    ni.core.BaseBootManager.openDebugMap();
                    return;
                }
                if (levelEditor.GetDirty() && levelEditor.myIsSaveLevelAllowed)
                {
                    // The accept action saves, closes and loads the previous state. The closed
                    // delegate, unlike the accept action, first pushes the current level's path as
                    // a state.
                    var confirmationWindow = ConfirmationWindowClass<ConfirmationWindowBase>.create(ni.game.logic.SystemStrings.str_sysConfirmationWindow);
                    confirmationWindow.setDescription("%SAVE_LEVEL_CHANGES?%");
                    confirmationWindow.setAcceptButtonText("%YES_BTN%");
                    confirmationWindow.setCancelButtonText("%NO_BTN%");
                    confirmationWindow.setActionDelegate(delegate
                     {
                         levelEditor.SaveLevel(null);
                         levelEditor.CloseLevelEditor();
                         GameContext.levelManager.loadLevelOrWindow(GameContext.levelManager.getPreviousStatePath(), 0);
                     });
                    confirmationWindow.setClosedDelegate(delegate
                     {
                         levelEditor.CloseLevelEditor();
                         GameContext.levelManager.addState(Str.create("Data/Levels/level" + ni.game.based.LevelObject.getLevelObject().getLevelNum().ToString("D3")));
                         GameContext.levelManager.loadLevelOrWindow(GameContext.levelManager.getPreviousStatePath(), 0);
                     });
                    return;
                }
                levelEditor.CloseLevelEditor();
                // D3 pads the number to at least three digits: level 7 gives Data/Levels/level007,
                // while level 1234 stays level1234.
                GameContext.levelManager.addState(Str.create("Data/Levels/level" + ni.game.based.LevelObject.getLevelObject().getLevelNum().ToString("D3")));
                GameContext.levelManager.loadLevelOrWindow(GameContext.levelManager.getPreviousStatePath(), 0);
            });
            mySaveButton = findChildByNameAndTypeDeep<ButtonControl>("SaveButton");
            mySaveButton.addListener(delegate (ButtonBaseControl _)
            {
                // The composite animator editor saves the composite under the name in the field.
                if (GameContext.isMeshAnimatorEditor())
                {
                    ni.leveleditor.CheatManager.getMeshAnimatorEditor().SaveAnimator(Str.create(myLevelNumberInputField.getText()));
                    return;
                }
                // Level mode saves, then reloads. When saving is not allowed, an info window is
                // shown instead and nothing is written.
                if (levelEditor.myIsSaveLevelAllowed)
                {
                    levelEditor.SaveLevel(null);
                    levelEditor.ReloadLevel();
                }
                else
                {
                    var infoWindow = GameContext.GetBootManager().createInfoWindow();
                    infoWindow.setTitleText("Уровень не может быть сохранен!");
                    infoWindow.setDescription("Необходимо перезагрузить уровень или заново зайти в редактор");
                }
            });
            myReloadButton = findChildByNameAndTypeDeep<ButtonControl>("ReloadButton");
            myReloadButton.addListener(delegate (ButtonBaseControl _)
            {
                // Reload asks for confirmation first. The accept action destroys the dialog before
                // reloading.
                var confirmationWindow = ConfirmationWindowClass<ConfirmationWindowBase>.create(ni.game.logic.SystemStrings.str_sysConfirmationWindow);
                confirmationWindow.setDescription("%RELOAD_LEVEL?%");
                confirmationWindow.setAcceptButtonText("%YES_BTN%");
                confirmationWindow.setCancelButtonText("%NO_BTN%");
                confirmationWindow.setActionDelegate(delegate
                {
                    confirmationWindow.destroy();
                    levelEditor.ReloadLevel();
                });
            });
            myClearSearchButton = findChildByNameAndTypeDeep<ButtonControl>("ClearSearch");
            // This listener reads mySearchField only when clicked, by which point the lookup below
            // has assigned it.
            myClearSearchButton.addListener(delegate (ButtonBaseControl _)
            {
                mySearchField.setValue("", true);
                RefreshObjectList();
            });
            mySearchField = findChildByNameAndTypeDeep<NIEditBox>("SearchField");
            if (mySearchField != null)
            {
                mySearchField.setValue(LevelEditorConfig.GetStringOrDefault("LastSearchString", ""), true);
                // The text is read from the native field, copied back into the control, stored as
                // LastSearchString and used to rebuild the list.
                mySearchField.setOnValueChangedDelegate(delegate
                {
                    string currentValue = mySearchField.getValueFromNativeField();
                    mySearchField.setValue(currentValue, true);
                    LevelEditorConfig.SetString("LastSearchString", currentValue, true);
                    RefreshObjectList();
                });
            }
            myTileModeCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("TileModeCheckbox");
            myTileModeCheckbox.initialize();
            // This reads the category restored above. Its listener stores the checkbox under that
            // category's key and rebuilds the palette.
            myTileModeCheckbox.setChecked(LevelEditorConfig.GetBool("TileModeCategory" + myCategoriesDropDownList.getSelectedItem().String, false));
            myTileModeCheckbox.addListener(delegate (ButtonBaseControl _)
            {
                LevelEditorConfig.SetBool("TileModeCategory" + myCategoriesDropDownList.getSelectedItem().String, myTileModeCheckbox.isChecked(), true);
                RefreshObjectList();
            });
            // The first fill of the palette comes after the category, search text and tile mode
            // are all restored.
            RefreshObjectList();
            myShowGridCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("ShowGridCheckbox");
            if (myShowGridCheckbox != null)
            {
                myShowGridCheckbox.initialize();
                myShowGridCheckbox.setChecked(LevelEditorConfig.GetBool("ShowGrid", false));
                // The grid is updated after the ShowGrid value, default false, is restored. Every
                // toggle stores the value and updates the grid again.
                levelEditor.UpdateGizmoGrid();
                myShowGridCheckbox.addListener(delegate(ButtonBaseControl _)
                {
                    LevelEditorConfig.SetBool("ShowGrid", myShowGridCheckbox.isChecked(), true);
                    levelEditor.UpdateGizmoGrid();
                });
            }
            myShowTechnicalUICheckbox = findChildByNameAndTypeDeep<CheckboxControl>("ShowTechnicalUICheckbox");
            if (myShowTechnicalUICheckbox != null)
            {
                myShowTechnicalUICheckbox.initialize();
                myShowTechnicalUICheckbox.setChecked(LevelEditorConfig.GetBool("ShowTechnicalUI", true));
                // The technical UI defaults to shown. The overlay is created or toggled to match
                // the restored value.
                SetTechnicalUiVisible(myShowTechnicalUICheckbox.isChecked());
                myShowTechnicalUICheckbox.addListener(delegate (ButtonBaseControl _)
                {
                    SetTechnicalUiVisible(myShowTechnicalUICheckbox.isChecked());
                    LevelEditorConfig.SetBool("ShowTechnicalUI", myShowTechnicalUICheckbox.isChecked(), true);
                });
            }
            // Spot entities are queried once here, and the listener below walks the result
            // captured here.
            var spots = GameContext.entityEngine.getNodesByTypes(GameContext.entityEngine.createTypesRequest(new[] { typeof(SpotTypeComponent) }).generateTypesArray());
            myGlobalShowSpotsCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("GlobalShowSpotsCheckbox");
            if (myGlobalShowSpotsCheckbox != null)
            {
                myGlobalShowSpotsCheckbox.initialize();
                myGlobalShowSpotsCheckbox.setChecked(LevelEditorConfig.GetBool("GlobalShowSpotsCheckbox", true));
                myGlobalShowSpotsCheckbox.addListener(delegate (ButtonBaseControl _)
                {
                    bool showSpots = myGlobalShowSpotsCheckbox.isChecked();
                    LevelEditorConfig.SetBool("GlobalShowSpotsCheckbox", showSpots, true);
                    // A spot is visible only if the global checkbox is on and its own layer is
                    // visible. Turning spots on therefore keeps spots on hidden layers hidden.
                    for (int i = spots.GetCount() - 1; i >= 0; i--)
                    {
                        var spot = spots.GetItem(i).getEntityNodeObject();
                        var entityTransform = spot.GetComponent<EntityTransform>(EntityTransform.index);
                        LayerManager.SetEntityVisible(spot, showSpots && LayerManager.IsLayerVisible(entityTransform.GetLayer()));
                    }
                });
            }
            myShowPropertiesCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("ShowPropertiesCheckbox");
            // Restoring the properties state, default shown, is handed to the job processor under
            // InitShowPropertiesCheckboxJob. The listener below is attached right away.
            GameContext.jobProcessor.Schedule(0, delegate
            {
                myShowPropertiesCheckbox.initialize();
                if (LevelEditorConfig.GetBool("ShowAdditionalWindow", true))
                {
                    myShowPropertiesCheckbox.setChecked(true);
                    ShowProperties(false);
                    RefreshAdditionalWindow();
                }
                else
                {
                    myShowPropertiesCheckbox.setChecked(false);
                    HideProperties(false);
                }
            }, "InitShowPropertiesCheckboxJob");
            // Passes false because the checkbox already holds the new state, then stores it as
            // ShowAdditionalWindow.
            myShowPropertiesCheckbox.addListener(delegate (ButtonBaseControl _)
            {
                if (myShowPropertiesCheckbox.isChecked())
                {
                    ShowProperties(false);
                    RefreshAdditionalWindow();
                }
                else
                {
                    HideProperties(false);
                }
                LevelEditorConfig.SetBool("ShowAdditionalWindow", myShowPropertiesCheckbox.isChecked(), true);
            });
            // The rendering and FOW checkboxes restore their config values. Their listeners only
            // switch the main window's panels.
            myShowRenderingWindowCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("RenderingWindowCheckbox");
            myShowRenderingWindowCheckbox.initialize();
            myShowRenderingWindowCheckbox.setChecked(LevelEditorConfig.GetBool("ShowRenderingWindow", false));
            myShowRenderingWindowCheckbox.addListener(delegate (ButtonBaseControl _)
            {
                myMainWindow.SetRenderingWindowActive(myShowRenderingWindowCheckbox.isChecked());
            });
            myShowFOWWindowCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("FOWWindowCheckbox");
            myShowFOWWindowCheckbox.initialize();
            myShowFOWWindowCheckbox.setChecked(LevelEditorConfig.GetBool("ShowFOWWindow", false));
            myShowFOWWindowCheckbox.addListener(delegate (ButtonBaseControl _)
            {
                myMainWindow.SetFowWindowActive(myShowFOWWindowCheckbox.isChecked());
            });
            // Objects info only stores its flag, default true. Nothing in this window reads it.
            myShowObjectsInfoCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("ShowObjectsInfoCheckbox");
            myShowObjectsInfoCheckbox.initialize();
            myShowObjectsInfoCheckbox.setChecked(LevelEditorConfig.GetBool("ShowObjectsInfo", true));
            myShowObjectsInfoCheckbox.addListener(delegate (ButtonBaseControl _)
            {
                LevelEditorConfig.SetBool("ShowObjectsInfo", myShowObjectsInfoCheckbox.isChecked(), true);
            });
            myHideButton = findChildByNameAndTypeDeep<ButtonControl>("HideButton");
            // The restore button is placed where the hide button sits before the panel hides, so
            // it appears under the user's click.
            myHideButton.addListener(delegate(ButtonBaseControl _)
            {
                if (myShowUIButton != null)
                {
                    myShowUIButton.transform.position = myHideButton.transform.position;
                    myShowUIButton.setActive(true);
                }
                HideWindow();
            });
            myDefaultDecorCheckbox = findChildByNameAndTypeDeep<CheckboxControl>("DefaultDecorCheckbox");
            myDefaultDecorCheckbox.initialize();
            // The DefaultDecor value, default true, is applied in a job, while initialize runs
            // now.
            GameContext.jobProcessor.Schedule(0, delegate
            {
                myDefaultDecorCheckbox.setChecked(LevelEditorConfig.GetBool("DefaultDecor", true));
            }, "InitDefaultDecorCheckboxJob");
            myDefaultDecorCheckbox.addListener(delegate (ButtonBaseControl _)
            {
                LevelEditorConfig.SetBool("DefaultDecor", myDefaultDecorCheckbox.isChecked(), true);
            });
            myMoveToolbarButton = findChildByNameAndTypeDeep<ButtonControl>("MoveToolbarButton");
            // Mirrors the panel across x = 0 to switch sides. For example, x 6 becomes -6.
            myMoveToolbarButton.addListener(delegate (ButtonBaseControl _)
            {
                var pos = transform.position;
                transform.position = PositionUtils.WithX(pos, -pos.x);
            });

            myLevelNumberInputField = findChildByNameAndTypeDeep<InputFieldObject>("LevelNumberInputField");
            myLevelNumberInputField.setText(LevelObject.getLevelObject().getLevelNum().ToString());
            // After every scene load the field shows the current level number, or stays empty when
            // there is no level object.
            GameContext.eventRouter.registerListener<SceneLoadedEvent>(delegate (SceneLoadedEvent _)
            {
                string levelNumber = string.Empty;
                var levelObject = LevelObject.getLevelObject();
                if (levelObject != null)
                {
                    levelNumber = levelObject.getLevelNum().ToString();
                }
                myLevelNumberInputField.setText(levelNumber);
            });
            // In window mode the field names the animator: an existing one is loaded into the
            // composite animator editor, any other name is the one that its Save writes.
            myLevelNumberInputField.setNumbersOnly(LevelEditorController.myLevelMode);
            myLevelNumberInputField.setOnEndEditDelegate(delegate
            {
                if (!LevelEditorController.myLevelMode)
                {
                    if (AnimatorRegistry.isObjectExists(Str.create(myLevelNumberInputField.getText())))
                        ni.leveleditor.CheatManager.loadMeshAnimator(Str.create(myLevelNumberInputField.getText()));
                    return;
                }
                // Input is handled in three ways. A positive number other than the current level
                // opens that level if its file exists in Common. A valid number without a file,
                // such as 5, stays as typed. Anything else is reset to the current number.
                int levelIndex;
                if (NIMathUtils.TryParse(myLevelNumberInputField.getText(), out levelIndex) && levelIndex != LevelObject.getLevelObject().getLevelNum() && levelIndex > 0)
                {
                    // For example, 12 gives Data/Levels/level012.
                    Str levelPath = Str.create("Data/Levels/level" + levelIndex.ToString("D3"));
                    if (JsonSerializer.exists(JsonSerializer.str_Common.String, levelPath.String))
                    {
                        ni.leveleditor.CheatManager.editLevel(levelPath);
                    }
                }
                else
                {
                    myLevelNumberInputField.setText(LevelObject.getLevelObject().getLevelNum().ToString() ?? "");
                }
            });
            myLevelNumberInputField.setActive(false);
            myLevelNumberInputField.setActive(true);

            // The settings menu is created detached, parked, then added to this window as an
            // inactive child.
            myEditorSettingsMenu = BaseObject.createObject<LevelEditorContextMenu>(null);
#pragma warning disable CS0618 // Тип или член устарел
            WindowManager.park(myEditorSettingsMenu, default);
#pragma warning restore CS0618 // Тип или член устарел
            addChild(myEditorSettingsMenu, new UnityEngine.Vector3(), false);
            myEditorSettingsMenu.setActive(false);

            mySettingsButton = findChildByNameAndTypeDeep<ButtonControl>("SettingsButton");
            mySettingsButton.addListener(delegate (ButtonBaseControl _)
            {
                // The menu is placed at the button's position minus half of its AABB max corner. A
                // button at (4, 2) with max (1, 0.5) gives (3.5, 1.75).
                var targetPos = (UnityEngine.Vector2)mySettingsButton.transform.position;
                var aabb = mySettingsButton.calculateMaxAABB();
                var pos = targetPos - (UnityEngine.Vector2)aabb.max / 2f;

                myEditorSettingsMenu.ShowAt(pos);
                myEditorSettingsMenu.setActive(true);
            });

            myToolsButton = findChildByNameAndTypeDeep<ButtonControl>("ToolsButton");
            myToolsButton.addListener(delegate (ButtonBaseControl _)
            {
                // The tools menu uses the same offset as the settings menu but is opened through
                // EditorController.
                var targetPos = (UnityEngine.Vector2)myToolsButton.transform.position;
                var aabb = myToolsButton.calculateMaxAABB();
                var pos = targetPos - (UnityEngine.Vector2)aabb.max / 2f;

                EditorController.ShowContextMenu(pos);
            });

                myDefaultPositionToolbarButton = findChildByNameAndTypeDeep<ButtonControl>("DefaultPositionToolbarButton");
            myDefaultPositionToolbarButton.addListener(delegate (ButtonBaseControl _)
            {
                myMainWindow.PositionWindowsToRightEdge();
            });

            myPreviousLevelButton = findChildByNameAndTypeDeep<ButtonControl>("PreviousLevelButton");
            // Previous uses the same prompt as Exit. The accept action saves before moving, and
            // the closed delegate only moves; with nothing to save, it moves at once.
            myPreviousLevelButton.addListener(delegate (ButtonBaseControl _)
            {
                if (levelEditor.GetDirty() && levelEditor.myIsSaveLevelAllowed)
                {
                    var confirmationWindow = ConfirmationWindowClass<ConfirmationWindowBase>.create(ni.game.logic.SystemStrings.str_sysConfirmationWindow);
                    confirmationWindow.setDescription("%SAVE_LEVEL_CHANGES?%");
                    confirmationWindow.setAcceptButtonText("%YES_BTN%");
                    confirmationWindow.setCancelButtonText("%NO_BTN%");
                    confirmationWindow.setActionDelegate(delegate
                    {
                        levelEditor.SaveLevel(null);
                        LevelEditorController.EditPreviousLevel();
                    });
                    confirmationWindow.setClosedDelegate(delegate
                    {
                        LevelEditorController.EditPreviousLevel();
                    });
                    return;
                }
                LevelEditorController.EditPreviousLevel();
            });

            myNextLevelButton = findChildByNameAndTypeDeep<ButtonControl>("NextLevelButton");
            // Next follows the same flow as Previous but moves forward.
            myNextLevelButton.addListener(delegate (ButtonBaseControl _)
            {
                if (levelEditor.GetDirty() && levelEditor.myIsSaveLevelAllowed)
                {
                    var confirmationWindow = ConfirmationWindowClass<ConfirmationWindowBase>.create(ni.game.logic.SystemStrings.str_sysConfirmationWindow);
                    confirmationWindow.setDescription("%SAVE_LEVEL_CHANGES?%");
                    confirmationWindow.setAcceptButtonText("%YES_BTN%");
                    confirmationWindow.setCancelButtonText("%NO_BTN%");
                    confirmationWindow.setActionDelegate(delegate
                    {
                        levelEditor.SaveLevel(null);
                        LevelEditorController.EditNextLevel();
                    });
                    confirmationWindow.setClosedDelegate(delegate
                    {
                        LevelEditorController.EditNextLevel();
                    });
                    return;
                }
                LevelEditorController.EditNextLevel();
            });

            // The panel is re-clamped on every SerializerEventOne and once now, so it starts at a
            // screen edge.
            listenEvents<SerializerEventOne>(delegate(SerializerEventOne _)
            {
                ClampToScreen();
            });
            ClampToScreen();
        }

        /// <summary>
        /// Returns the object name selected in the palette, not the dropdown's category.
        /// </summary>
        public Str GetSelectedCategory()
        {
            return myObjectsSlideArea.GetSelectedObjectName();
        }

        /// <summary>
        /// Snaps the panel flush to the screen edge on the side of x = 0 its centre is on, with x ≤
        /// 0 going left. A left edge at -10 and a width of 4 give x -8.
        /// </summary>
        public void ClampToScreen()
        {
            var pos = transform.position;
            if (pos.x <= 0)
            {
                transform.position = PositionUtils.WithX(pos, CameraUtils.getLeftBottomPoint().x + getWindowSize().x / 2f);
            }
            else
            {
                transform.position = PositionUtils.WithX(pos, CameraUtils.getRightTopPoint().x - getWindowSize().x / 2f);
            }
            TransformDataComponent.SetPosition(transform.localPosition);
        }

        /// <summary>
        /// Reloads the toolbar's properties, but only while it is visible.
        /// </summary>
        public void RefreshAdditionalWindow()
        {
            if (!isAdditionalWindowVisible)
            {
                return;
            }
            if (myAdditionalWindow != null)
            {
                myAdditionalWindow.ResetProperties();
            }
        }

        /// <summary>
        /// Clears the toolbar's properties, but only while it is visible.
        /// </summary>
        public void ResetAdditionalWindow()
        {
            if (!isAdditionalWindowVisible)
            {
                return;
            }
            if (myAdditionalWindow != null)
            {
                myAdditionalWindow.ClearProperties();
            }
        }

        /// <summary>
        /// Shows the toolbar only when it was hidden, so repeated calls do nothing more. The
        /// default true also checks the box, for callers outside its listener.
        /// </summary>
        public void ShowProperties(bool updateCheckbox = true)
        {
            if (!isAdditionalWindowVisible)
            {
                isAdditionalWindowVisible = true;
                if (myAdditionalWindow != null)
                {
                    myAdditionalWindow.show();
                }
            }
            if (updateCheckbox)
            {
                myShowPropertiesCheckbox.setChecked(true);
            }
        }

        /// <summary>
        /// Mirrors ShowProperties, but hides the toolbar immediately with hideNow.
        /// </summary>
        public void HideProperties(bool updateCheckbox = true)
        {
            if (isAdditionalWindowVisible)
            {
                isAdditionalWindowVisible = false;
                if (myAdditionalWindow != null)
                {
                    myAdditionalWindow.hideNow();
                }
            }
            if (updateCheckbox)
            {
                myShowPropertiesCheckbox.setChecked(false);
            }
        }

        /// <summary>
        /// The first call builds the overlay from the configured sprite at 0.3 alpha, on the
        /// controller's main window, at Z 30. The default false hides it.
        /// </summary>
        public void SetTechnicalUiVisible(bool show = false)
        {
            if (myTechnicalUI == null)
            {
                myTechnicalUI = AnimatorRegistry.createFromJson<MeshAnimator>(
                    ConfigConstants.DebugTechnicalUiSprite());
                myTechnicalUI.name = "TechnicalUI";
                myTechnicalUI.setAlpha(0.3f);
                myTechnicalUI.updateShader();
                myTechnicalUI.setSequence(0, SequenceSwitchType.Normal);
#pragma warning disable CS0618 // Тип или член устарел
                WindowManager.park(myTechnicalUI, default);
#pragma warning restore CS0618 // Тип или член устарел
                LevelEditorController.levelEditorMainWindow.addChild(myTechnicalUI, new UnityEngine.Vector3());
                myTechnicalUI.TransformDataComponent.SetZ(30f);
                myTechnicalUI.TransformDataComponent.ApplyChanges();
            }
            myTechnicalUI.setActive(show);
        }

        /// <summary>
        /// Hiding the panel also destroys the technical UI overlay.
        /// </summary>
        protected override void onHide()
        {
            base.onHide();
            myTechnicalUI.destroy();
        }

        /// <summary>
        /// The overlay is turned on only when the technical UI checkbox is checked.
        /// </summary>
        protected override void onShow()
        {
            base.onShow();
            if (myShowTechnicalUICheckbox.isChecked())
            {
                SetTechnicalUiVisible(true);
            }
        }
    }
}
