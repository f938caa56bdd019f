using System.IO;
using Animation2;
using AnimatorPartsEditor;
using App;
using App.Coloring;
using App.Processing;
using Collections;
using Components;
using Events;
using ni.core;
using ni.events;
using ni.game.based;
using ni.game.logic;
using ni.game.spots;
using ni.leveleditor;
using ni.serialization;
using ni.ui;
using ni.utils.math;
using ni.utils.str;
using Spots;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// The level editor: one at a time, made by CheatManager when a level (or, in window mode, the
    /// empty window scene) is opened for editing. It opens the editor windows over the scene, binds
    /// every level object to selection, dragging and the info popup, keeps the dirty flag, saves the
    /// level back to its file and reloads it, and shows the dots of the selected object as spots.
    /// </summary>
    public class LevelEditorController : IDotSpotController
    {
        /// <summary>
        /// Level mode edits a level file; window mode edits on the empty window scene.
        /// </summary>
        public static bool myLevelMode;
        public static LevelEditorMainWindow levelEditorMainWindow;
        public static GridObject myGizmoGrid;
        public static RubberBand myRubberBand;

        private static LevelEditorController ourLevelEditor;

        private const float ZOOM_STEP = 0.1f;
        private const float GRID_SIZE = 100f;
        private const int GRID_STEPS = 6;
        private const float DOT_SPOT_RADIUS = 0.1f;
        private static readonly Str str_notDecorMark = Str.create("notDecorMark");
        private static readonly Str str_dotSpot = Str.create("dot");

        /// <summary>
        /// Cleared by editor-only changes that the saved level must not keep (see CheatManager's
        /// building upgrade); the editor has to be reopened before saving again.
        /// </summary>
        public bool myIsSaveLevelAllowed = true;
        public Dot mySelectedDot;

        private bool myIsDirty;
        /// <summary>
        /// The resource path of the edited level ("Data/Levels/level007"), kept across reloads from
        /// the file or from the temporary copy, whose paths differ.
        /// </summary>
        private Str myLevelPath;
        /// <summary>
        /// The spots that show dots; mySpotDots[i] is the dot that mySpots[i] shows.
        /// </summary>
        private readonly ItemList<Spot> mySpots = new ItemList<Spot>(8);
        private readonly ItemList<Dot> mySpotDots = new ItemList<Dot>(8);
        private IListenerHolder mySelectionListener;
        private IListenerHolder myRubberBandListener;

        /// <summary>
        /// The current editor, made on first use; after CloseLevelEditor the next use makes a new
        /// one.
        /// </summary>
        public static LevelEditorController levelEditor
        {
            get
            {
                if (ourLevelEditor == null)
                    ourLevelEditor = new LevelEditorController();
                return ourLevelEditor;
            }
        }

        #region open, close, save, reload

        /// <summary>
        /// Runs on each scene load of the edited level: the objects of the new scene are bound, the
        /// grid and the rubber band are made again where the scene load destroyed them, and the
        /// editor windows are opened, or reset when they still exist.
        /// </summary>
        public void OpenLevelEditor()
        {
            LevelObject level = LevelObject.getLevelObject();
            if (myLevelPath == null && level != null)
                myLevelPath = level.getPath();

            // The grid comes first: the editor windows read it while they are created.
            if (myGizmoGrid == null)
            {
                myGizmoGrid = GridFactory.CreateGrid(GRID_SIZE, GRID_STEPS);
                if (level != null)
                    level.addChild(myGizmoGrid, Vector3.zero, true);
            }

            if (levelEditorMainWindow == null)
            {
                // The static is set before onObjectCreated, because the windows made there already
                // add children to the main window through it. Parked, the window outlives the
                // scene loads of a reload, which only unlist it.
                levelEditorMainWindow = BaseObject.startObjectCreation<LevelEditorMainWindow>();
                levelEditorMainWindow.name = "LevelEditorMainWindow";
                WindowManager.park(levelEditorMainWindow, Vector3.zero);
                levelEditorMainWindow.onObjectCreated();
            }
            else
            {
                levelEditorMainWindow.RefreshWindows();
            }
            GameContext.windowManager.addWindow(levelEditorMainWindow, WindowType.SystemTopNoModal);
            // The load's shade is not faded out in editor mode (hidePreloader skips it there), so the
            // editor takes it away, or it would cover the level and catch the clicks.
            GameContext.levelManager.getShadeWindow().setActive(false);

            if (myRubberBand == null)
                myRubberBand = levelEditorMainWindow.gameObject.AddComponent<RubberBand>();

            if (mySelectionListener == null)
                mySelectionListener = GameContext.eventRouter.registerListener<SelectionChangedEvent>(OnSelectionChanged);
            if (myRubberBandListener == null)
                myRubberBandListener = GameContext.eventRouter.registerListener<RubberBandSelectionEvent>(OnRubberBandSelection);

            UpdateGizmoGrid();
            forEachLevelEntity(BindEntity);
        }

        /// <summary>
        /// Closes the windows and drops the editor; the level stays as it is.
        /// </summary>
        public void CloseLevelEditor()
        {
            EditorController.CloseEditor();
            SelectionManager.DeselectAll(this, false);
            SelectionManager.ClearSelection();
            clearSpots();
            mySelectedDot = null;

            if (mySelectionListener != null)
            {
                mySelectionListener.unlisten();
                mySelectionListener = null;
            }
            if (myRubberBandListener != null)
            {
                myRubberBandListener.unlisten();
                myRubberBandListener = null;
            }

            if (levelEditorMainWindow != null)
            {
                GameContext.windowManager.removeWindow(levelEditorMainWindow);
                levelEditorMainWindow.destroy();
            }
            levelEditorMainWindow = null;
            if (myGizmoGrid != null)
                myGizmoGrid.destroy();
            myGizmoGrid = null;
            if (myRubberBand != null)
                Object.Destroy(myRubberBand);
            myRubberBand = null;

            GameContext.SetEditorMode(false);
            if (ourLevelEditor == this)
                ourLevelEditor = null;
        }

        public void MarkDirty(bool dirty)
        {
            myIsDirty = dirty;
        }

        public bool GetDirty()
        {
            return myIsDirty;
        }

        /// <summary>
        /// Writes the level to the text file that it is loaded from (path null: the edited level's
        /// own path), drops the level cache's copy of it, so that the next load reads what was
        /// saved, and clears the dirty flag.
        /// </summary>
        public void SaveLevel(Str path)
        {
            Str levelPath = path ?? myLevelPath;
            string filePath = getLevelFilePath(levelPath);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            LevelObject.getLevelObject().save(filePath);
            LevelObject.removeLoadedLevel(levelPath);
            GameContext.GetLogger(null)?.Log("Level saved: " + filePath);
            MarkDirty(false);
        }

        /// <summary>
        /// Loads the level again from its file, dropping unsaved changes; the editor reopens on the
        /// new scene.
        /// </summary>
        public void ReloadLevel()
        {
            loadForEditing(getLevelFilePath(myLevelPath));
        }

        /// <summary>
        /// Keeps the level as it is now, unsaved changes included, in the editor's temporary
        /// folder, so that ReloadTempLevel can rebuild the scene from it (after object definitions
        /// changed) without writing the level file.
        /// </summary>
        public void SaveTempLevel()
        {
            string filePath = getTempLevelFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            LevelObject.getLevelObject().save(filePath);
        }

        public void ReloadTempLevel()
        {
            loadForEditing(getTempLevelFilePath());
        }

        /// <summary>
        /// After a reload from the temporary copy the scene holds changes that the level file does
        /// not have.
        /// </summary>
        public void OnTempLevelLoaded()
        {
            MarkDirty(true);
        }

        /// <summary>
        /// The temporary copies that SaveTempLevel keeps are dropped; a new editing session starts
        /// from the level file.
        /// </summary>
        public static void ClearUndoHistory()
        {
            string folder = Path.GetDirectoryName(getTempLevelFilePath());
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        public static void EditPreviousLevel()
        {
            editLevelAt(-1);
        }

        public static void EditNextLevel()
        {
            editLevelAt(1);
        }

        /// <summary>
        /// Opens the level whose number is the current one plus offset, when its file exists.
        /// </summary>
        private static void editLevelAt(int offset)
        {
            int levelNum = LevelObject.getLevelObject().getLevelNum() + offset;
            if (levelNum <= 0)
                return;
            Str levelPath = BaseBootManager.getFilePathForLevel(levelNum.ToString());
            if (JsonSerializer.exists(JsonSerializer.str_Common.String, levelPath.String))
                CheatManager.editLevel(levelPath);
        }

        /// <summary>
        /// Loads the file directly, past the level cache, and opens the editor on the loaded scene.
        /// </summary>
        private void loadForEditing(string filePath)
        {
            IListenerHolder holder = null;
            holder = GameContext.eventRouter.registerListener<SceneLoadedEvent>(h =>
            {
                holder.unlisten();
                // The load pushed the file as a state, which Exit's Yes would read as a resource
                // path; the level's own state, pushed when it was opened for editing, is under it.
                GameContext.levelManager.getPreviousStatePath();
                OpenLevelEditor();
                // The scene is the file's; a reload from the temporary copy marks it dirty again
                // in its own listener, which runs after this one.
                MarkDirty(false);
            });
            // The scene load destroys the level's children: the grid, the spots and the selected
            // objects, so the selection goes with them, when the old scene goes (after the load's
            // wait, during which the designer may still select objects).
            IListenerHolder unloaded = null;
            unloaded = GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(h =>
            {
                unloaded.unlisten();
                clearSpots();
                mySelectedDot = null;
                SelectionManager.DeselectAll(this, false);
                SelectionManager.ClearSelection();
            });
            GameContext.levelManager.loadLevelAsync(Str.create(filePath), 0, true, true);
        }

        /// <summary>
        /// The file that JsonSerializer.createFromCommonTextFile reads for a resource path:
        /// "Data/Levels/level007" is "Assets/Resources/Common/Data/Levels/level007.txt", relative to
        /// the project's folder as there, so the reload gives LevelManager no digits of the
        /// project's own path to take the level's number from.
        /// </summary>
        private static string getLevelFilePath(Str levelPath)
        {
            return "Assets/Resources/" + JsonSerializer.str_Common.String + "/" + levelPath.String + ".txt";
        }

        /// <summary>
        /// Its folder name contains "tempLevel", so LevelManager keeps the number of the level it
        /// came from.
        /// </summary>
        private static string getTempLevelFilePath()
        {
            return GameContext.ApplicationSavesPath + "/editor/tempLevel/level.txt";
        }

        #endregion

        #region keys, grid, zoom

        /// <summary>
        /// Delete removes the selected objects from the level. While a tool (polygon, terrain,
        /// bounds editor) is open the key is left to it.
        /// </summary>
        public void HandleKeyDownShortcuts(KeyDownEvent keyEvent)
        {
            if (EditorController.HasActiveEditor())
                return;
            if (keyEvent.myKeyCode == KeyCode.Delete)
            {
                System.Collections.Generic.List<Entity> selected = SelectionManager.GetSelectedList();
                SelectionManager.DeselectAll(this);
                for (int i = selected.Count - 1; i >= 0; i--)
                    destroyObject(selected[i]);
            }
        }

        /// <summary>
        /// The grid is shown while the toolbar's "ShowGrid" setting is on.
        /// </summary>
        public void UpdateGizmoGrid()
        {
            if (myGizmoGrid != null)
                myGizmoGrid.setActive(LevelEditorConfig.GetBool("ShowGrid", false));
        }

        public static void ZoomInStep()
        {
            zoomBy(ZOOM_STEP);
        }

        public static void ZoomOutStep()
        {
            zoomBy(-ZOOM_STEP);
        }

        /// <summary>
        /// The level scale moves by delta within the level's minimum scale and 1, as the mouse
        /// wheel zoom of the level does, and the info panel shows the new scale.
        /// </summary>
        private static void zoomBy(float delta)
        {
            LevelObject level = LevelObject.getLevelObject();
            if (level == null)
                return;
            float scale = NIMathUtils.roundXdigits(Mathf.Clamp(level.TransformDataComponent.GetScaleX() + delta, level.MinScale, 1f), 2);
            level.setScale(scale);
            if (levelEditorMainWindow != null)
                levelEditorMainWindow.GetInfoPanel().UpdateZoomText(scale);
        }

        #endregion

        #region visibility of technical parts

        public static void SetHotzonesVisible(bool visible)
        {
            forEachLevelEntity(entity => EntityHelpers.SetHotzoneVisible(entity, visible));
        }

        /// <summary>
        /// The plain and game-logic bounds of every object (the "Show Bounds" option).
        /// </summary>
        public static void SetBlockerBoundsVisible(bool visible)
        {
            forEachLevelEntity(entity => EntityHelpers.SetBoundsVisibility(entity, visible));
        }

        /// <summary>
        /// The blocker bounds of every object (the "Show BlockerBounds" option).
        /// </summary>
        public static void SetPartsVisible(bool visible)
        {
            forEachLevelEntity(entity => EntityHelpers.SetBlockerBoundsVisibility(entity, visible));
        }

        public static void SetAllBoundsVisible(bool visible)
        {
            forEachLevelEntity(entity => EntityHelpers.ApplyBoundsVisibility(entity, visible));
        }

        /// <summary>
        /// The "mark non-decor without logic" option: an object that is not decor and has no game
        /// object descriptor (no game logic binds to it) gets a red mark; visible false removes it.
        /// </summary>
        public static void SetNotDecorMarkVisible(Entity entity, bool visible)
        {
            EntityTransform transform = entity.getComponent<EntityTransform>(EntityTransform.index);
            if (transform == null || transform.GetBaseObject() == null)
                return;
            BaseObject baseObject = transform.GetBaseObject();
            Spot mark = baseObject.findChildByNameAndTypeDeep<Spot>(str_notDecorMark.String);
            bool show = visible && !transform.IsDecor() && GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(entity) == null;
            if (show && mark == null)
            {
                mark = SpotClass.build(str_notDecorMark.String);
                mark.setup(0.26f, false);
                mark.setCustomColor("ff0000");
                baseObject.addChild(mark, Vector3.zero, true);
            }
            else if (!show && mark != null)
            {
                mark.destroy();
            }
        }

        private static void forEachLevelEntity(ValueCallback<Entity> action)
        {
            EELevelObject level = LevelObject.getLevelObject() as EELevelObject;
            if (level == null)
                return;
            for (int layer = ConfigConstants.LayersNumber() - 1; layer >= 0; layer--)
            {
                LayerEntityList<Entity> entities = level.getEntities(layer);
                for (int i = entities.GetCount() - 1; i >= 0; i--)
                    action(entities.GetItem(i));
            }
        }

        #endregion

        #region objects

        /// <summary>
        /// Places a new object of the palette's type under the mouse on the current layer: a spot
        /// for the spot types, an animator otherwise. New objects are decor while the toolbar's
        /// "DefaultDecor" option is on.
        /// </summary>
        public Entity createEntity(Str objectName)
        {
            EELevelObject level = (EELevelObject)LevelObject.getLevelObject();
            int layer = LayerManager.GetCurrentLayer();
            Vector3 position = level.transform.InverseTransformPoint(GameContext.MainCamera.ScreenToWorldPoint(Input.mousePosition));

            JsonSerializer json = new JsonSerializer();
            int spotType = EELevelObject.getSpotTypeNames().IndexOf(objectName);
            if (spotType != -1)
            {
                json.add("type", SystemStrings.str_spot);
                json.add("t", spotType);
            }
            else
            {
                json.add("type", SystemStrings.str_meshAnimator);
                json.add("name", objectName);
                // The default camera (6, any camera) that an animator made without saved data gets.
                json.add("camera", 6);
            }
            json.add("x", position.x);
            json.add("y", position.y);
            json.add("isDecor", LevelEditorConfig.GetBool("DefaultDecor", true));

            Entity entity = EELevelObject.createEntity(json, layer);
            level.addEntity(layer, entity);
            objectCreated(entity);
            return entity;
        }

        /// <summary>
        /// Shows the dots of the object as spots, replacing the spots shown before.
        /// </summary>
        public void createOrUpdateEntityPositionDots(Entity entity)
        {
            EntityHelpers.RebuildChildSpots(entity, this);
        }

        /// <summary>
        /// A tool put a new object in the level: it gets the editor's listeners and the level
        /// becomes dirty.
        /// </summary>
        public void objectCreated(Entity entity)
        {
            BindEntity(entity);
            MarkDirty(true);
        }

        public void destroyObject(Entity entity)
        {
            SelectionManager.Deselect(entity, this);
            EntityTransform transform = entity.getComponent<EntityTransform>(EntityTransform.index);
            ((EELevelObject)LevelObject.getLevelObject()).removeEntity(entity);
            if (transform != null && transform.GetBaseObject() != null)
                transform.GetBaseObject().destroy();
            MarkDirty(true);
        }

        /// <summary>
        /// Left click selects the object (with its group), right click selects it and opens the
        /// context menu, dragging moves the selection, hovering shows the object's info popup.
        /// </summary>
        public void BindEntity(Entity entity)
        {
            EntityHelpers.BindSpotListeners(entity,
                e => selectObject(entity),
                e =>
                {
                    if (!SelectionManager.IsSelected(entity))
                        selectObject(entity);
                    EditorController.ShowContextMenu();
                },
                null,
                (delta, controlled) => moveSelected(entity, delta),
                () => GameContext.eventRouter.fireEvent(new EditorEvent()),
                e => levelEditorMainWindow?.ShowObjectInfoPopup(entity),
                e => levelEditorMainWindow?.HideObjectInfoPopup());
        }

        /// <summary>
        /// Dragging an object that is not selected moves only that object.
        /// </summary>
        private void moveSelected(Entity dragged, Vector3 delta)
        {
            if (!SelectionManager.IsSelected(dragged))
            {
                moveEntity(dragged, delta);
            }
            else
            {
                System.Collections.Generic.List<Entity> selected = SelectionManager.GetSelectedList();
                for (int i = 0; i < selected.Count; i++)
                    moveEntity(selected[i], delta);
            }
            levelEditorMainWindow?.updateTransformProperty();
            MarkDirty(true);
        }

        private static void moveEntity(Entity entity, Vector3 delta)
        {
            EntityTransform transform = entity.getComponent<EntityTransform>(EntityTransform.index);
            if (transform == null)
                return;
            transform.SetPositionXY(transform.GetX() + delta.x, transform.GetY() + delta.y);
            transform.ApplyChanges();
        }

        /// <summary>
        /// The object alone becomes the selection; its dot is no longer the selected one.
        /// </summary>
        public void selectObject(Entity entity)
        {
            mySelectedDot = null;
            SelectionManager.DeselectAll(this, false);
            SelectionManager.SelectWithGroup(entity, this);
            GameContext.eventRouter.fireEvent(new SelectionChangedEvent(true));
        }

        private void OnSelectionChanged(SelectionChangedEvent e)
        {
            levelEditorMainWindow?.RefreshAllPanels();
        }

        /// <summary>
        /// The objects whose position lies in the dragged rectangle become the selection.
        /// </summary>
        private void OnRubberBandSelection(RubberBandSelectionEvent e)
        {
            mySelectedDot = null;
            SelectionManager.DeselectAll(this, false);
            Camera camera = GameContext.MainCamera;
            forEachLevelEntity(entity =>
            {
                EntityTransform transform = entity.getComponent<EntityTransform>(EntityTransform.index);
                if (transform == null || transform.GetBaseObject() == null)
                    return;
                Vector3 point = camera.ScreenToViewportPoint(camera.WorldToScreenPoint(transform.GetBaseObject().transform.position));
                if (point.x >= e.bounds.min.x && point.x <= e.bounds.max.x && point.y >= e.bounds.min.y && point.y <= e.bounds.max.y)
                    SelectionManager.SelectWithGroup(entity, this);
            });
            GameContext.eventRouter.fireEvent(new SelectionChangedEvent(true));
        }

        #endregion

        #region dots

        public static bool IsDotLocked(Dot dot)
        {
            return dot.myIsLockMovingInEditor;
        }

        public static void SetDotLocked(Dot dot, bool locked)
        {
            dot.myIsLockMovingInEditor = locked;
        }

        /// <summary>
        /// The dot becomes the selected one; the panels show it.
        /// </summary>
        public void selectDot(Dot dot)
        {
            mySelectedDot = dot;
            GameContext.eventRouter.fireEvent(new DotSelectedEvent(dot));
            levelEditorMainWindow?.RefreshAllPanels();
        }

        /// <summary>
        /// A dot of the selected object was changed in the panels: the level is dirty, the
        /// dot's spot shows its new state and the panels hear of the move.
        /// </summary>
        public void AddDot(Dot dot)
        {
            MarkDirty(true);
            updateSpotForDotColor(dot);
            GameContext.eventRouter.fireEvent(new DotMovedEvent(dot));
        }

        /// <summary>
        /// The dot's spot is dropped; a selected dot is no longer selected.
        /// </summary>
        public void RemoveDot(Dot dot)
        {
            int index = GetDotIndex(dot);
            if (index != -1)
            {
                Spot spot = mySpots.GetItem(index);
                mySpots.RemoveAt(index);
                mySpotDots.RemoveAt(index);
                if (spot != null)
                    spot.destroy();
            }
            if (mySelectedDot == dot)
                mySelectedDot = null;
        }

        public ItemList<Spot> GetSpots()
        {
            return mySpots;
        }

        /// <summary>
        /// Callers destroy and clear the spot list themselves; the dots of spots that are gone are
        /// dropped here so the two lists stay paired.
        /// </summary>
        public void Refresh()
        {
            for (int i = mySpotDots.GetCount() - 1; i >= 0; i--)
            {
                if (i >= mySpots.GetCount() || mySpots.GetItem(i) == null)
                    mySpotDots.RemoveAt(i);
            }
        }

        public int GetDotIndex(Dot dot)
        {
            for (int i = 0; i < mySpotDots.GetCount(); i++)
            {
                if (mySpotDots.GetItem(i) == dot)
                    return i;
            }
            return -1;
        }

        public Spot FindSpot(Dot dot)
        {
            int index = GetDotIndex(dot);
            return index != -1 && index < mySpots.GetCount() ? mySpots.GetItem(index) : null;
        }

        /// <summary>
        /// Shows the dot as a spot on the object, at the dot's position; a dot that has a spot
        /// already only has it moved there.
        /// </summary>
        public void AttachDotToEntity(Entity entity, Dot dot)
        {
            if (entity == null || dot == null)
                return;
            Spot spot = FindSpot(dot);
            if (spot == null)
            {
                spot = SpotClass.build(str_dotSpot.String);
                spot.setup(DOT_SPOT_RADIUS);
                EntityHelpers.AddSpotChild(entity, spot);
                CreateSpotLink(entity, dot, spot)();
            }
            spot.transform.localPosition = dot.myPosition;
            spot.setActive(dot.myIsVisibleInEditor);
            updateSpotForDotColor(dot);
        }

        public void AttachDot(Entity entity, Dot dot)
        {
            AttachDotToEntity(entity, dot);
        }

        /// <summary>
        /// Pairs the spot with the dot; clicking the spot selects the object and then the dot.
        /// </summary>
        public void LinkSpotDot(Entity entity, Spot spot, Dot dot)
        {
            mySpots.Add(spot);
            mySpotDots.Add(dot);
            spot.setBubbleListener(EventDispatcher._leftClickEvent, e =>
            {
                if (!SelectionManager.IsSelected(entity))
                    selectObject(entity);
                selectDot(dot);
            });
        }

        public ActionHandler CreateSpotLink(Entity entity, Dot dot, Spot spot)
        {
            return () => LinkSpotDot(entity, spot, dot);
        }

        /// <summary>
        /// Green for a global dot in its registered place, yellow for a global dot moved away from
        /// it, white for a local dot.
        /// </summary>
        public void updateSpotForDotColor(Dot dot)
        {
            Spot spot = FindSpot(dot);
            if (spot == null)
                return;
            if (!DotsComponent.IsRegistered(dot))
                spot.setCustomColor("ffffff");
            else if (DotsComponent.IsModified(dot))
                spot.setCustomColor("ffff00");
            else
                spot.setCustomColor("00ff00");
        }

        /// <summary>
        /// The selected dot was moved: its spot and the dot panel follow.
        /// </summary>
        public void updateSelectedDotPosition()
        {
            if (mySelectedDot == null)
                return;
            Spot spot = FindSpot(mySelectedDot);
            if (spot != null)
                spot.transform.localPosition = mySelectedDot.myPosition;
            levelEditorMainWindow?.updateSelectedDotPosition();
        }

        private void clearSpots()
        {
            for (int i = mySpots.GetCount() - 1; i >= 0; i--)
            {
                if (mySpots.GetItem(i) != null)
                    mySpots.GetItem(i).destroy();
            }
            mySpots.Clear();
            mySpotDots.Clear();
        }

        #endregion
    }
}
