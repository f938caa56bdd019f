using System;
using System.IO;
using App;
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
        /// <summary>The game started to its main menu, once for the tests of this class.</summary>
        public class StartedGame : IDisposable
        {
            private readonly System.Collections.Generic.HashSet<GameObject> myRootsBefore = new System.Collections.Generic.HashSet<GameObject>(EngineLoop.rootObjects());

            public StartedGame()
            {
                // The editor's remembered settings (a developer's local file) start fresh, with
                // the palette on the decor category.
                File.Delete("Assets/DontCommit/Resources/Common/Config/levelEditorConfig.txt");
                GameObject camera = new GameObject("Main Camera");
                camera.tag = "MainCamera";
                camera.transform.position = new Vector3(0f, 0f, -10f);
                camera.AddComponent<Camera>();
                new GameObject("Launcher").AddComponent<ni.core.Launcher>();
                run(400);
                LevelEditorConfig.SetString("LastSelectedObjectCategory", "decor", true);
            }

            /// <summary>The editor is closed and the started game taken away, so other tests tick nothing of it.</summary>
            public void Dispose()
            {
                CheatManager.getLevelEditor()?.CloseLevelEditor();
                GameContext.SetEditorMode(false);
                // The started game's pauses (level logic, its windows) are not left to other tests.
                TimeManager.SetPauseByApplicationPause(false);
                TimeManager.SetPauseByApplicationFocus(false);
                TimeManager.SetPauseByTutorial(false);
                TimeManager.SetPauseBySystemTopWindow(false);
                TimeManager.SetPauseByLevelLogic(false);
                TimeManager.SetPauseByPauseWindow(false);
                TimeManager.SetPauseByCheatManager(false);
                foreach (GameObject root in EngineLoop.rootObjects())
                {
                    if (!myRootsBefore.Contains(root)) UnityEngine.Object.DestroyImmediate(root);
                }
                File.Delete("Assets/DontCommit/Resources/Common/Config/levelEditorConfig.txt");
            }
        }

        private sealed class TargetEvent : IEvent
        {
            private readonly BaseObject myTarget;
            public TargetEvent(BaseObject target) { myTarget = target; }
            public BaseObject getTarget() { return myTarget; }
            public void setStopPropagation(bool stopPropagation) { }
        }

        private static void run(int frames)
        {
            for (int i = 0; i < frames; i++) EngineLoop.RunFrame();
        }

        /// <summary>Opens the editor on a level (or, with null, on the empty window) and waits for its windows.</summary>
        private static LevelEditorWindow openEditor(string levelNum)
        {
            bool loaded = false;
            ni.events.IListenerHolder holder = GameContext.eventRouter.registerListener<SceneLoadedEvent>(e => loaded = true);
            if (levelNum == null) CheatManager.editMeshAnimator();
            else CheatManager.openEditor(levelNum, false);
            for (int i = 0; i < 3000 && !loaded; i++) EngineLoop.RunFrame();
            holder.unlisten();
            run(30);
            LayerManager.SetCurrentLayer(0, false);
            LayerManager.SetLayerFrozen(0, false);
            return panel("EditorMainPanel");
        }

        private static LevelEditorWindow panel(string name)
        {
            return LevelEditorController.levelEditorMainWindow.findChildByNameAndTypeDeep<LevelEditorWindow>("Data_Windows_" + name);
        }

        private static Vector3 screenPoint(BaseObject control)
        {
            return Camera.main.WorldToScreenPoint(control.getCollider().Bounds.center);
        }

        private static void click(BaseObject control)
        {
            Vector3 p = screenPoint(control);
            Input.feedClick(p.x, p.y);
            run(3);
        }

        /// <summary>Ctrl held a frame before the click and with it, as the host's script holds it.</summary>
        private static void controlClick(float x, float y)
        {
            Input.feedKey(KeyCode.LeftControl);
            EngineLoop.RunFrame();
            Input.feedKey(KeyCode.LeftControl);
            Input.feedClick(x, y);
            run(3);
        }

        private static Entity placed(string name)
        {
            BaseObject view = LevelObject.getLevelObject().findChildByNameDeep(Str.create(name));
            return view == null ? null : view.getEntity();
        }

        /// <summary>
        /// The palette's two decor objects are placed with Ctrl+click, one is selected and dragged,
        /// and Save writes them to the level's file and loads it again.
        /// </summary>
        [Fact]
        public void BaseLevelGetsTwoObjectsPlacedMovedAndSaved()
        {
            string file = Application.dataPath + "/Resources/Common/Data/Levels/level071.txt";
            string shipped = File.ReadAllText(file);
            try
            {
                LevelEditorWindow main = openEditor("71");
                Assert.Equal(71, LevelObject.getLevelObject().getLevelNum());

                BaseObject items = main.findChildByNameDeep(Str.create("Content"));
                ButtonControl stoneButton = null, treeButton = null;
                items.forEachChildren<BaseObject>(item =>
                {
                    var text = item.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("ObjectNameText");
                    if (text == null) return true;
                    if (text.getText() == "decor.stone") stoneButton = item.findChildByNameAndTypeDeep<ButtonControl>("ObjectButton");
                    if (text.getText() == "decor.tree") treeButton = item.findChildByNameAndTypeDeep<ButtonControl>("ObjectButton");
                    return true;
                }, true);

                click(stoneButton);
                controlClick(835, 470);
                click(treeButton);
                controlClick(1000, 300);
                Entity stone = placed("decor.stone");
                Assert.NotNull(stone);
                Assert.NotNull(placed("decor.tree"));
                Assert.True(CheatManager.getLevelEditor().GetDirty());

                // Selected, the stone is dragged 2 units right (the host's script has no drags yet).
                SelectionManager.SelectWithGroup(stone, CheatManager.getLevelEditor());
                BaseObject view = stone.B<EntityTransform>(EntityTransform.index).GetBaseObject();
                float before = view.TransformDataComponent.GetPosition2D().x;
                view.bubbleDDStartEvent(new TargetEvent(view));
                view.bubbleDDDragEvent(new Vector2(2f * LevelObject.levelScale, 0f), new TargetEvent(view));
                float moved = view.TransformDataComponent.GetPosition2D().x;
                Assert.Equal(before + 2f, moved, 2);

                // Save (the button saves, then reloads the level from the file).
                CheatManager.getLevelEditor().SaveLevel(null);
                Assert.False(CheatManager.getLevelEditor().GetDirty());
                string saved = File.ReadAllText(file);
                Assert.Contains("\"decor.tree\"", saved);
                // The stone's entry holds the place it was dragged to.
                JsonSerializer stoneEntry = null;
                JsonSerializer.Array objects = JsonSerializer.create(file).getJsonSerializerArray("layers").getItem(0).getJsonSerializerArray("objects");
                for (int i = 0; i < objects.size(); i++)
                {
                    if (objects.getItem(i).getString("name", "") == "decor.stone") stoneEntry = objects.getItem(i);
                }
                Assert.Equal(moved, stoneEntry.getFloat("x", 0f), 1);
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        /// <summary>Text that is no level number is refused: the field shows the open level again.</summary>
        [Fact]
        public void AWrongLevelNumberIsRefused()
        {
            LevelEditorWindow main = LevelObject.getLevelObject() != null && GameContext.EditorMode && LevelEditorController.myLevelMode
                ? panel("EditorMainPanel") : openEditor("71");
            InputFieldObject field = main.findChildByNameAndTypeDeep<InputFieldObject>("LevelNumberInputField");
            int level = LevelObject.getLevelObject().getLevelNum();
            field.setText("abc");
            field.gameObject.GetComponentInChildren<TMPro.TMP_InputField>().onEndEdit.Invoke("abc");
            run(5);
            Assert.Equal(level.ToString(), field.getText());
            Assert.Equal(level, LevelObject.getLevelObject().getLevelNum());
        }

        /// <summary>
        /// The window editor opens on the empty window, an object placed there is saved into the
        /// window's file.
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
                CheatManager.getLevelEditor().SaveLevel(null);

                Assert.Contains("\"decor.", File.ReadAllText(file));
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }
    }
}
