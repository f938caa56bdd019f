using System;
using System.IO;
using App;
using Core;
using Animation2;
using AnimatorPartsEditor;
using ni.animation.mesh;
using ni.game.based;
using ni.leveleditor;
using ni.serialization;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using Xunit;
using static Game.Tests.EditorStoneSession;
using Entity = Core.Entity;

namespace Game.Tests
{
    /// <summary>
    /// The level editor's tools on level 1, opened as a designer opens them (the Tools button, the
    /// right click on a selected object) and driven through the Input stand-in; each edit is saved
    /// with the editor's Save into level001.txt, which is put back after.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class EditorToolsTests
    {
        private static string levelFile { get { return Application.dataPath + "/Resources/Common/Data/Levels/level001.txt"; } }

        /// <summary>
        /// The editor opened on level 1 with the palette on the tech category (once for the class:
        /// later tests go on in the open editor, whose Save has loaded the level again) and its
        /// main panel.
        /// </summary>
        private static LevelEditorWindow openEditor()
        {
            if (!GameContext.EditorMode || LevelObject.getLevelObject()?.getLevelNum() != 1 || !LevelEditorController.myLevelMode)
            {
                // A player (the new user's name window closed), as the designer has one.
                GameSession.newPlayer("Tools");
                // The editor's remembered settings (a developer's local file) start fresh.
                if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
                if (GameContext.EditorMode) CheatManager.getLevelEditor().CloseLevelEditor();
                LevelEditorConfig.SetString("LastSelectedObjectCategory", "tech", true);
                return EditorStoneSession.openEditor("1");
            }
            LayerManager.SetCurrentLayer(0, false);
            LayerManager.SetLayerFrozen(0, false);
            return mainPanel();
        }

        /// <summary>The palette's object picked and placed with Ctrl+click at the screen point.</summary>
        private static BaseObject place(string name, float x, float y)
        {
            click(paletteButton(name));
            controlClick(x, y);
            return LevelObject.getLevelObject().findChildByNameDeep(Str.create(name));
        }

        /// <summary>Right click on the object: it is selected and the tools' menu opens under the mouse.</summary>
        private static SceneOverlayMenu rightClick(BaseObject view)
        {
            click(view, 1);
            return open<SceneOverlayMenu>();
        }

        /// <summary>The editor's Save (the button saves, then loads the level again from the file).</summary>
        private static JsonSerializer saveAndFind(string name)
        {
            CheatManager.getLevelEditor().SaveLevel(null);
            run(30);
            JsonSerializer.Array layers = JsonSerializer.create(levelFile).getJsonSerializerArray("layers");
            for (int l = 0; l < layers.size(); l++)
            {
                JsonSerializer.Array objects = layers.getItem(l).getJsonSerializerArray("objects");
                for (int i = 0; i < objects.size(); i++)
                {
                    if (objects.getItem(i).getString("name", "") == name) return objects.getItem(i);
                }
            }
            return null;
        }

        private static void withLevelFile(Action job)
        {
            string shipped = File.ReadAllText(levelFile);
            try
            {
                job();
            }
            finally
            {
                File.WriteAllText(levelFile, shipped);
                if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
                EditorController.CloseEditor();
                SelectionManager.ClearSelection();
            }
        }

        /// <summary>
        /// Tools → "Создать террейн": the terrain panel (dragged down onto the screen, as its place
        /// is kept) takes the Pen tool, three clicks and a click on the first point close a shape,
        /// and Save writes a terrain with that shape into the level's file.
        /// </summary>
        [Fact]
        public void TerrainShapeDrawnWithThePenIsSaved()
        {
            withLevelFile(() =>
            {
                LevelEditorWindow main = openEditor();
                click(main.findChildByNameAndTypeDeep<ButtonControl>("ToolsButton"));
                click(item(open<SceneOverlayMenu>(), "Создать террейн"));
                TerrainEditorPanel panel = open<TerrainEditorPanel>();
                Assert.True(panel.isActiveDeeply());
                float y = Camera.main.WorldToScreenPoint(panel.transform.position).y;
                drag(1000, 700, 1000, 400, 10);
                Assert.True(Camera.main.WorldToScreenPoint(panel.transform.position).y < y - 250);
                click(item(panel, "Pen tool"));
                click(1150, 520);
                click(1400, 520);
                click(1275, 750);
                // The first point's handle (where the magnet put it) closes the shape.
                BaseObject first = null;
                LevelObject.getLevelObject().forEachChildren<BaseObject>(o =>
                {
                    if (o.name == "rubber square" && ((Vector2)Camera.main.WorldToScreenPoint(o.transform.position) - new Vector2(1150, 520)).magnitude < 30) first = o;
                    return true;
                }, false);
                click(first);

                JsonSerializer saved = saveAndFind("syswhitepixel");
                Assert.NotNull(saved);
                JsonSerializer shape = saved.getJsonSerializerArray("polygons").getItem(0);
                Assert.Equal("Single", shape.getString("mode", ""));
                Assert.Equal(3, shape.getJsonSerializerArray("points").size());
            });
        }

        /// <summary>
        /// The palette's polygon placed, then right click on it → "Редактировать полигон": a click
        /// on the backdrop adds a fifth point, a point's handle is dragged, another's is clicked and
        /// Delete removes its point; the Tools menu's "Выйти из редактора" closes the tool, and Save
        /// writes the polygon with its four points, the moved one where it was dragged, into the
        /// level's file and loads it again with them.
        /// </summary>
        [Fact]
        public void PolygonPointsAddedMovedDeletedAndSaved()
        {
            withLevelFile(() =>
            {
                LevelEditorWindow main = openEditor();
                BaseObject polygon = place("tech.polygon", 1000, 250);
                Assert.IsType<MeshPolygon>(polygon);
                SceneOverlayMenu menu = rightClick(polygon);
                click(item(menu, "Редактировать полигон"));
                Assert.True(EditorController.HasActiveEditor());
                click(1300, 850);
                MeshPolygon mesh = (MeshPolygon)polygon;
                Assert.Equal(5, mesh.getPointsCount());
                PolyPoint moved = mesh.getPoint(1);
                Vector2 before = moved.Position;
                Vector3 p = screenPoint(moved.RubberSquare);
                Input.feedMove(p.x, p.y);
                run(1);
                drag(p.x, p.y, p.x + 60, p.y - 40, 5);
                Assert.True(moved.Position.x > before.x + 0.3f && moved.Position.y < before.y - 0.2f);
                click(mesh.getPoint(3).RubberSquare);
                Input.feedKey(KeyCode.Delete);
                run(3);
                Assert.Equal(4, mesh.getPointsCount());
                click(main.findChildByNameAndTypeDeep<ButtonControl>("ToolsButton"));
                click(item(open<SceneOverlayMenu>(), "Выйти из редактора"));
                Assert.False(EditorController.HasActiveEditor());

                JsonSerializer saved = saveAndFind("tech.polygon");
                Assert.NotNull(saved);
                JsonSerializer.Array points = saved.getJsonSerializerArray("points");
                Assert.Equal(4, points.size());
                Assert.Equal(moved.Position.x, points.getItem(1).getFloat("x", 0f), 3);
                Assert.Equal(moved.Position.y, points.getItem(1).getFloat("y", 0f), 3);
                // The level loaded again from the file has it with the same four points.
                Assert.Equal(4, ((MeshPolygon)LevelObject.getLevelObject().findChildByNameDeep(Str.create("tech.polygon"))).getPointsCount());
            });
        }

        /// <summary>
        /// A palette board placed and selected; the Tools menu converts it to a multiline, its
        /// right-click menu opens the multiline editor, a split handle is dragged, "Применить и
        /// Выйти из редактора" applies it, and Save writes the new segment widths.
        /// </summary>
        [Fact]
        public void MultilineSplitMovedAppliedAndSaved()
        {
            withLevelFile(() =>
            {
                LevelEditorWindow main = openEditor();
                MeshAnimator board = (MeshAnimator)place("tech.board", 1300, 250);
                // Right click selects the board and opens the tools' menu, which offers the conversion.
                click(item(rightClick(board), "Конвертировать в мультилайн"));
                Assert.Equal(MeshAnimator.Mode.Multiline, board.getMode());
                string before = string.Join(",", board.myWidths);
                click(item(rightClick(board), "Редактировать мультилайн"));
                Assert.True(EditorController.HasActiveEditor());
                // The size panel (opened with the editor, not closable while it is open) lies over
                // the handles: it is dragged down by its top edge.
                SizePanel sizePanel = open<SizePanel>();
                Input.feedMove(950, 462);
                run(1);
                Assert.Same(sizePanel, GameContext.windowManager.HoveredObject);
                drag(950, 462, 950, 262, 10);
                // The first split's handle: of the two that move sideways (under the board, right
                // of the others), the upper one.
                BaseObject handle = null;
                LevelObject.getLevelObject().forEachChildren<BaseObject>(o =>
                {
                    if (o.name == "rubber square" && (handle == null || screenPoint(o).x > screenPoint(handle).x + 1f
                        || Mathf.Abs(screenPoint(o).x - screenPoint(handle).x) <= 1f && screenPoint(o).y > screenPoint(handle).y)) handle = o;
                    return true;
                }, false);
                Vector3 p = screenPoint(handle);
                Input.feedMove(p.x, p.y);
                run(1);
                drag(p.x, p.y, p.x - 30, p.y, 3);
                Assert.True(screenPoint(handle).x < p.x - 20);
                click(main.findChildByNameAndTypeDeep<ButtonControl>("ToolsButton"));
                click(item(open<SceneOverlayMenu>(), "Применить и Выйти из редактора"));
                Assert.False(EditorController.HasActiveEditor());
                Assert.NotEqual(before, string.Join(",", board.myWidths));

                JsonSerializer saved = saveAndFind("tech.board");
                Assert.True(saved.getBool("isMultiline"));
                Assert.Equal(string.Join(",", board.myWidths), saved.getString("myWidths", "").Replace(" ", ""));
            });
        }

        /// <summary>
        /// Save loads the level again after a wait (the shade, then 2 s of real time); an object
        /// selected in that wait is destroyed with the old scene: the
        /// selection is empty once the level is loaded (it held the destroyed object, and the next
        /// deselect, e.g. a click on an empty spot, failed).
        /// </summary>
        [Fact]
        public void SelectionMadeWhileSaveReloadsGoesWithTheOldScene()
        {
            withLevelFile(() =>
            {
                LevelEditorWindow main = openEditor();
                bool loaded = false;
                ni.events.IListenerHolder holder = GameContext.eventRouter.registerListener<SceneLoadedEvent>(e => loaded = true);
                BaseObject board = place("tech.board", 1300, 250);
                click(main.findChildByNameAndTypeDeep<ButtonControl>("SaveButton"));
                // The shade covers the screen through the wait: the editor's own selectObject
                // selects the board there.
                CheatManager.getLevelEditor().selectObject(board.getEntity());
                run(3);
                Assert.True(!loaded && SelectionManager.GetSelectedCount() > 0);
                System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
                while (!loaded && waited.Elapsed.TotalSeconds < 60) run(1);
                holder.unlisten();
                run(3);
                Assert.True(loaded);
                Assert.Equal(0, SelectionManager.GetSelectedCount());
            });
        }
    }
}
