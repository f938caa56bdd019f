using System;
using System.IO;
using App;
using Collections;
using Components;
using Core;
using Animation2;
using AnimatorPartsEditor;
using ni.game.based;
using ni.game.based.ui;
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
    /// The designer's jobs in the level editor, run as the host runs them: the game is started
    /// once to its main menu, the editor opened as the shortcuts open it, and the editor's own
    /// windows clicked through the Input stand-in. Files the editor saves are put back after.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class LevelEditorJobsTests : IClassFixture<LevelEditorJobsTests.StartedGame>
    {
        /// <summary>The game started to its main menu, once for the tests of this class; the editor closed and the game taken away after.</summary>
        public class StartedGame : EditorStoneSession
        {
            public StartedGame() : base(false)
            {
            }
        }

        private sealed class TargetEvent : IEvent
        {
            private readonly BaseObject myTarget;
            public TargetEvent(BaseObject target) { myTarget = target; }
            public BaseObject getTarget() { return myTarget; }
            public void setStopPropagation(bool stopPropagation) { }
        }

        private static Entity placed(string name)
        {
            BaseObject view = LevelObject.getLevelObject().findChildByNameDeep(Str.create(name));
            return view == null ? null : view.getEntity();
        }

        /// <summary>
        /// The editor opens, the palette's two decor objects are placed with Ctrl+click, and Properties
        /// on the new stone shows its camera, all without errors; the stone is dragged, the tree
        /// selected with a click and removed with Delete, and Save writes the stone alone to the
        /// level's file and loads it again, as level 71, on which a Ctrl+click places again; Reload, Yes
        /// drops it and leaves the level unchanged, a reload from the temporary copy counts as a
        /// change; Exit, Yes saves a new object too and opens level 71 to play as saved.
        /// </summary>
        [Fact]
        public void BaseLevelGetsTwoObjectsPlacedMovedAndSaved()
        {
            string file = Application.dataPath + "/Resources/Common/Data/Levels/level071.txt";
            string shipped = File.ReadAllText(file);
            // The log from the editor's start to the Properties of a new stone.
            System.Collections.Generic.List<string> log = new System.Collections.Generic.List<string>();
            Application.LogCallback listener = (message, stack, type) => log.Add(message);
            Application.logMessageReceived += listener;
            try
            {
                openEditor("71");
                Assert.Equal(71, LevelObject.getLevelObject().getLevelNum());
                // The palette's row shows its preview inside the row, beside its name (not left of the screen).
                BaseObject rows = mainPanel().findChildByNameDeep(Str.create("Content"));
                Bounds row = rows.findChildByNameAndTypeDeep<ButtonControl>("ObjectButton").getCollider().Bounds;
                float preview = rows.findChildByNameDeep(Str.create("ObjectAnimatorContainer")).transform.position.x;
                Assert.True(row.min.x < preview && preview < row.max.x, "preview at " + preview);

                click(paletteButton("decor.stone"));
                controlClick(835, 470);
                click(paletteButton("decor.tree"));
                controlClick(1000, 300);
                Entity stone = placed("decor.stone");
                Assert.NotNull(stone);
                Assert.NotNull(placed("decor.tree"));
                Assert.True(CheatManager.getLevelEditor().GetDirty());

                // Properties on the new stone: the camera spin shows the stone's camera, which its
                // sequences offer (a camera they lack is logged as an invalid sequence state); the
                // editor's windows found every font style they asked for.
                SelectionManager.SelectWithGroup(stone, CheatManager.getLevelEditor());
                LevelEditorController.levelEditorMainWindow.SetAdditionalWindowType(AdditionalWindowType.PROPERTIES);
                mainPanel().isAdditionalWindowVisible = true;
                LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
                run(3);
                Application.logMessageReceived -= listener;
                Assert.DoesNotContain(log, m => m.Contains("InvalidSequenceState"));
                Assert.DoesNotContain(log, m => m.Contains("Unknown fontStyle"));
                ni.animation.mesh.MeshAnimator animator = stone.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                BaseObject cameraSpin = panelOf<App.Editor.Transform.MeshAnimatorComponentPanel>("EditorPropertiesWindow").findChildByNameDeep(Str.create("mySpinCamerasControl"));
                Assert.Equal(animator.getCameraIndex().ToString(), cameraSpin.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("text").getText());

                // Selected, the stone is dragged 2 units right (the host's script has no drags yet).
                SelectionManager.SelectWithGroup(stone, CheatManager.getLevelEditor());
                BaseObject view = stone.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
                float before = view.TransformDataComponent.GetPosition2D().x;
                view.bubbleDDStartEvent(new TargetEvent(view));
                view.bubbleDDDragEvent(new Vector2(2f * LevelObject.levelScale, 0f), new TargetEvent(view));
                float moved = view.TransformDataComponent.GetPosition2D().x;
                Assert.Equal(before + 2f, moved, 2);

                // The tree, selected with a left click, is removed with Delete (the key's handler, which
                // the developer's settings register).
                click(1030, 320);
                CheatManager.getLevelEditor().HandleKeyDownShortcuts(new KeyDownEvent(KeyCode.Delete));
                run(3);

                // Save (the button saves, then reloads the level from the file), with layer 0 kept
                // unfrozen in the editor's settings, as the Layers window's freeze check keeps it.
                LevelEditorConfig.SetBool("Level71_FreezeLayer0", false);
                untilLoaded(() => click(mainPanel().findChildByNameAndTypeDeep<ButtonControl>("SaveButton")));
                run(30);
                Assert.False(CheatManager.getLevelEditor().GetDirty());
                // Reloaded, the level keeps its own number, not one with the digits of the working
                // folder (bin/Debug/net10.0), and so its layer 0 unfrozen: a Ctrl+click places.
                Assert.Equal(71, LevelObject.getLevelObject().getLevelNum());
                click(paletteButton("decor.tree"));
                controlClick(1000, 300);
                Assert.NotNull(placed("decor.tree"));
                string saved = File.ReadAllText(file);
                Assert.DoesNotContain("\"decor.tree\"", saved);
                // The stone's entry holds the place it was dragged to.
                JsonSerializer stoneEntry = null;
                JsonSerializer.Array objects = JsonSerializer.create(file).getJsonSerializerArray("layers").getItem(0).getJsonSerializerArray("objects");
                for (int i = 0; i < objects.size(); i++)
                {
                    if (objects.getItem(i).getString("name", "") == "decor.stone") stoneEntry = objects.getItem(i);
                }
                Assert.Equal(moved, stoneEntry.getFloat("x", 0f), 1);
                // Reload, Yes: the scene is the file's again, without the tree, and counts as unchanged.
                untilLoaded(() => answer("ReloadButton", "acceptButton"));
                Assert.Null(placed("decor.tree"));
                Assert.False(CheatManager.getLevelEditor().GetDirty());
                // A reload from the temporary copy (the globals window's Reset) still counts as a change.
                untilLoaded(() => LevelEditorController.levelEditorMainWindow.gameObject.GetComponentInChildren<LevelEditorPropertyPanels.ObjectPropertiesWindow>(true).SubscribeSceneLoaded());
                Assert.True(CheatManager.getLevelEditor().GetDirty());
                click(paletteButton("decor.tree"));
                controlClick(1000, 300);
                // Exit with that tree unsaved, Yes: it is saved, and level 71 opens to play (the
                // Save's reload had left its file's path as the level to go back to).
                untilLoaded(() => answer("ExitButton", "acceptButton"));
                Assert.Contains("\"decor.tree\"", File.ReadAllText(file));
                Assert.False(GameContext.EditorMode);
                Assert.Equal(71, LevelObject.getLevelObject().getLevelNum());
                Assert.NotNull(placed("mainbase"));
                // The level plays as saved, not as the level cache first read it.
                Assert.NotNull(placed("decor.stone"));
                Assert.NotNull(placed("decor.tree"));
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        private static BaseObject labelEnding(BaseObject root, string end)
        {
            foreach (ni.game.based.text.TextObjectTMP text in root.GetComponentsInChildren<ni.game.based.text.TextObjectTMP>())
            {
                if (text.getText().EndsWith(end)) return text;
            }
            return null;
        }

        /// <summary>
        /// On level 1 the Tools menu's ruler measures between two clicked points, the terrain tool
        /// opens (as the terrain panel's P key opens it) in the frame the ruler is closed, and the
        /// bounds report lists the animators without bounds, a row of which opens the bounds editor.
        /// </summary>
        [Fact]
        public void ToolsMeasureAndReportOnLevel1AndASecondToolOpensAfterOneIsClosed()
        {
            LevelEditorWindow main = openEditor("1");
            ButtonControl tools = main.findChildByNameAndTypeDeep<ButtonControl>("ToolsButton");
            click(tools);
            click(item(open<SceneOverlayMenu>(), "Линейка"));
            // The tools' backdrop (the white pixel scaled 100 times round the level's origin, the
            // middle of the screen) takes a click left of and below that origin too.
            Input.feedClick(520, 230);
            run(3);
            Input.feedClick(1200, 600);
            run(3);
            Input.feedMove(1200, 800);
            run(3);
            Assert.NotNull(labelEnding(LevelObject.getLevelObject(), " px"));
            bool pointLeftBelow = false;
            LevelObject.getLevelObject().forEachChildren<BaseObject>(o =>
            {
                if (o.name == "rubber square" && ((Vector2)Camera.main.WorldToScreenPoint(o.transform.position) - new Vector2(520, 230)).magnitude < 10) pointLeftBelow = true;
                return true;
            }, false);
            Assert.True(pointLeftBelow);

            EditorController.CloseEditor();
            EditorController.EditTerrainPolygons(null);
            run(3);
            Assert.True(EditorController.HasActiveEditor());
            EditorController.CloseEditor();
            run(3);
            Assert.False(EditorController.HasActiveEditor());

            click(tools);
            click(item(open<SceneOverlayMenu>(), "Отчет баундсы"));
            ReportPanel report = open<ReportPanel>();
            Assert.NotNull(report);
            run(3);
            App.Editor.Transform.ReportButtonItem row = open<App.Editor.Transform.ReportButtonItem>();
            Assert.True(row != null, "rows: " + ni.animation.AnimatorRegistry.getObjectsWithoutNewBounds().Count);
            click(row.GetButtonControl());
            Assert.True(EditorController.HasActiveEditor());
            EditorController.CloseEditor();
            run(3);
        }

        /// <summary>
        /// On a played level 1 a worker is selected, the editors' context menu offers its entity
        /// menu, and each of that menu's panels opens on it (the worker base's on its base).
        /// </summary>
        [Fact]
        public void TheEntityMenuOpensItsPanelsOnAWorkerOfLevel1()
        {
            playLevel1();
            System.Collections.Generic.List<Entity> workers = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("worker"));
            Assert.True(workers.Count > 0, "no workers on " + LevelObject.getLevelObject()?.getLevelNum());
            Entity worker = workers[0];
            Entity workerBase = null;
            LayerEntityList<Entity> entities0 = ((EELevelObject)LevelObject.getLevelObject()).getEntities(0);
            for (int i = 0; i < entities0.GetCount(); i++)
            {
                if (entities0.GetItem(i).getComponent<WorkerBaseComponent>(WorkerBaseComponent.index) != null) workerBase = entities0.GetItem(i);
            }

            string[][] panels = { new[] { "Blackboard", "Brain", "Path Follower", "Logs" }, new[] { "WorkerBase" } };
            Entity[] entities = { worker, workerBase };
            for (int e = 0; e < 2; e++)
            {
                SelectionManager.ClearSelection();
                SelectionManager.SelectWithGroup(entities[e], null, true);
                Input.feedMove(600, 500);
                run(1);
                EditorController.ShowContextMenu();
                run(2);
                // The menu opens under the mouse, left of the screen's middle, not at its right edge.
                Assert.True(open<SceneOverlayMenu>().transform.position.x < 0f);
                click(item(open<SceneOverlayMenu>(), "Entity"));
                ObjectContextMenu menu = open<ObjectContextMenu>();
                Assert.NotNull(menu);
                foreach (string caption in panels[e])
                {
                    ButtonControl button = item(menu, caption);
                    Assert.True(button != null, caption);
                    click(button);
                }
            }
            Assert.NotNull(open<BlackboardPanel>());
            Assert.NotNull(open<BrainPanel>());
            Assert.NotNull(open<BoundsEditing.PathFollowerPanel>());
            Assert.NotNull(open<DebugPanel>());
            Assert.NotNull(open<BoundsEditing.WorkerPanel>());
            SelectionManager.ClearSelection();
        }

        /// <summary>Level 1 played, from the editor or the main menu.</summary>
        private static void playLevel1()
        {
            if (GameContext.EditorMode) CheatManager.getLevelEditor().CloseLevelEditor();
            GameContext.SetEditorMode(false);
            if (GameContext.userProfile.GetUserCount() == 0)
            {
                GameContext.userProfile.CreateUser("Tester");
                GameContext.userProfile.SetCurrentUser(GameContext.userProfile.GetUserCount() - 1);
                GameContext.userProfile.UpdateGlobalResources();
                GameContext.userProfile.SaveProfile(false);
            }
            GameContext.GetBootManager().playLevel("1");
            // Level 1 starts with its briefing comic, paged through with Next.
            System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; waited.Elapsed.TotalSeconds < 60 && !(LevelObject.getLevelObject() is EELevelObject level && level.getLevelNum() == 1 && level.isLevelLoaded && !GameContext.IsLoading()); i++)
            {
                ComicsWindow comics = open<ComicsWindow>();
                if (comics != null && comics.isActiveDeeply() && i % 50 == 0) click(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
                EngineLoop.RunFrame();
            }
            Input.feedClick(835, 470);
            run(30);
        }

        /// <summary>
        /// A closed Path Follower panel is no longer called when its worker's path finding changes:
        /// the change logs no error from the panel's freed rows.
        /// </summary>
        [Fact]
        public void AClosedPathFollowerPanelIsNoLongerCalled()
        {
            playLevel1();
            Entity worker = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("worker"))[0];
            SelectionManager.SelectWithGroup(worker, null, true);
            Input.feedMove(600, 500);
            run(1);
            EditorController.ShowContextMenu();
            run(2);
            click(item(open<SceneOverlayMenu>(), "Entity"));
            click(item(open<ObjectContextMenu>(), "Path Follower"));
            SelectionManager.ClearSelection();
            open<BoundsEditing.PathFollowerPanel>().destroy();
            run(1);
            PathFollowerComponent follower = worker.getComponent<PathFollowerComponent>(PathFollowerComponent.index);
            System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
            Application.LogCallback listener = (message, stack, type) => { if (type != LogType.Log) errors.Add(message); };
            Application.logMessageReceived += listener;
            try
            {
                follower.SetFindingProcess(ni.algo.graph.PathFindingProcess.Finding);
                follower.SetFindingProcess(ni.algo.graph.PathFindingProcess.None);
            }
            finally
            {
                Application.logMessageReceived -= listener;
            }
            Assert.Empty(errors);
        }

        /// <summary>Text that is no level number is refused: the field shows the open level again.</summary>
        [Fact]
        public void AWrongLevelNumberIsRefused()
        {
            LevelEditorWindow main = LevelObject.getLevelObject() != null && GameContext.EditorMode && LevelEditorController.myLevelMode
                ? mainPanel() : openEditor("71");
            InputFieldObject field = main.findChildByNameAndTypeDeep<InputFieldObject>("LevelNumberInputField");
            int level = LevelObject.getLevelObject().getLevelNum();
            field.setText("abc");
            field.gameObject.GetComponentInChildren<TMPro.TMP_InputField>().onEndEdit.Invoke("abc");
            run(5);
            Assert.Equal(level.ToString(), field.getText());
            Assert.Equal(level, LevelObject.getLevelObject().getLevelNum());
        }

        /// <summary>The main panel's button (Reload, Exit), and the answer's button in the confirmation it opens.</summary>
        private static void answer(string panelButton, string button)
        {
            click(mainPanel().findChildByNameAndTypeDeep<ButtonControl>(panelButton));
            run(40);
            click(GameObject.Find("sys.confirmation.window").GetComponent<ConfirmationWindowBase>().findChildByNameAndTypeDeep<ButtonControl>(button));
        }

        /// <summary>
        /// The window editor opens on the empty window, an object placed there is saved into the
        /// window's file; a window panel placed there can't be dragged while its layer is frozen, and a
        /// Ctrl+click there is refused in the status line. Reload asks first (its confirmation's No and Yes).
        /// </summary>
        [Fact]
        public void WindowEditorBuildsAWindowAndSavesIt()
        {
            string file = Application.dataPath + "/Resources/Common/Data/Windows/Empty.txt";
            string shipped = File.ReadAllText(file);
            try
            {
                LevelEditorWindow main = openEditor(null);
                Assert.False(LevelEditorController.myLevelMode);

                BaseObject items = main.findChildByNameDeep(Str.create("Content"));
                ButtonControl button = items.findChildByNameAndTypeDeep<ButtonControl>("ObjectButton");
                click(button);
                controlClick(900, 400);

                // A window panel (a window-mode composite) on a frozen layer stays put when dragged; unfrozen, it follows.
                Input.feedMove(400, 700);
                run(1);
                BaseObject panel = CheatManager.getLevelEditor().createEntity(Str.create("win.panel")).getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
                Vector3 p = screenPoint(panel);
                Vector3 placed = panel.transform.position;
                LayerManager.SetLayerFrozen(0, true);
                // A Ctrl+click on the frozen layer places nothing and says why at the screen's bottom.
                controlClick(700, 200);
                ni.game.based.text.TextObjectTMP message = GameObject.Find("errorMessage").GetComponent<ni.game.based.text.TextObjectTMP>();
                Assert.Equal("Не выбран разрешенный слой", message.getText());
                Vector3 at = Camera.main.WorldToScreenPoint(message.transform.position);
                Assert.True(at.x > 0f && at.x < Screen.width && at.y > 0f && at.y < Screen.height / 4f, "message at " + at);
                drag(p.x, p.y, p.x + 100f, p.y - 80f, 10);
                Assert.Equal(placed.x, panel.transform.position.x, 2);
                LayerManager.SetLayerFrozen(0, false);
                drag(p.x, p.y, p.x + 100f, p.y - 80f, 10);
                Assert.True(panel.transform.position.x > placed.x + 0.5f);

                CheatManager.getLevelEditor().SaveLevel(null);

                Assert.Contains("\"decor.", File.ReadAllText(file));

                // Reload asks first: No keeps an object placed since the save, Yes reads the window again without it.
                BaseObject extra = CheatManager.getLevelEditor().createEntity(Str.create("arrowapply")).getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
                answer("ReloadButton", "cancelButton");
                Assert.True(extra.isActiveDeeply());
                untilLoaded(() => answer("ReloadButton", "acceptButton"));
                Assert.Null(LevelObject.getLevelObject().findChildByNameDeep(Str.create("arrowapply")));
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }
    }
}
