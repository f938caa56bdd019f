using System;
using System.IO;
using App;
using Core;
using Components;
using Animation2;
using AnimatorPartsEditor;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.ui;
using ni.leveleditor;
using ni.serialization;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using Xunit;
using Entity = Core.Entity;

namespace Game.Tests
{
    /// <summary>
    /// The level editor's property panels, as a designer uses them: the editor is opened on the
    /// base level, a stone of the palette placed and selected, a panel's value changed, and the
    /// panel's Apply (or the editor's Save) writes its registry (or the level). The registries are
    /// written into the copy of Assets in the test's output folder, the level into the project's
    /// Assets; each is put back after.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class EditorPanelsTests : IClassFixture<EditorPanelsTests.EditorOnBaseLevel>
    {
        private const string ConfigFile = "Assets/DontCommit/Resources/Common/Config/levelEditorConfig.txt";
        private const string SelectorRegistry = "Assets/Resources/Common/Config/objectSelectorRegistry.txt";
        private const string TransformRegistry = "Assets/Resources/Common/Config/transformDataRegistry.txt";
        private const string AnimatorRegistryFile = "Assets/Resources/Common/Config/meshAnimatorRegistry.txt";

        /// <summary>The game started, the editor opened on level 71 and a stone placed, once for the class.</summary>
        public class EditorOnBaseLevel : IDisposable
        {
            private readonly System.Collections.Generic.HashSet<GameObject> myRootsBefore = new System.Collections.Generic.HashSet<GameObject>(EngineLoop.rootObjects());
            private readonly string myAnimatorRegistry = File.ReadAllText(AnimatorRegistryFile);

            public EditorOnBaseLevel()
            {
                File.Delete(ConfigFile);
                GameObject camera = new GameObject("Main Camera");
                camera.tag = "MainCamera";
                camera.transform.position = new Vector3(0f, 0f, -10f);
                camera.AddComponent<Camera>();
                new GameObject("Launcher").AddComponent<ni.core.Launcher>();
                run(400);
                LevelEditorConfig.SetString("LastSelectedObjectCategory", "decor", true);

                bool loaded = false;
                ni.events.IListenerHolder holder = GameContext.eventRouter.registerListener<SceneLoadedEvent>(e => loaded = true);
                CheatManager.openEditor("71", false);
                GameSession.waitFor(() => loaded);
                holder.unlisten();
                run(30);
                LayerManager.SetCurrentLayer(0, false);
                LayerManager.SetLayerFrozen(0, false);

                // A stone of the palette is placed with Ctrl+click.
                ButtonControl stoneButton = null;
                mainPanel().findChildByNameDeep(Str.create("Content")).forEachChildren<BaseObject>(item =>
                {
                    var text = item.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("ObjectNameText");
                    if (text != null && text.getText() == "decor.stone") stoneButton = item.findChildByNameAndTypeDeep<ButtonControl>("ObjectButton");
                    return true;
                }, true);
                click(stoneButton);
                Input.feedKey(KeyCode.LeftControl);
                EngineLoop.RunFrame();
                Input.feedKey(KeyCode.LeftControl);
                Input.feedClick(835, 470);
                run(3);
            }

            public void Dispose()
            {
                CheatManager.getLevelEditor()?.CloseLevelEditor();
                GameContext.SetEditorMode(false);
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
                File.Delete(ConfigFile);
                File.Delete(SelectorRegistry);
                File.Delete(TransformRegistry);
                File.WriteAllText(AnimatorRegistryFile, myAnimatorRegistry);
            }
        }

        private static void run(int frames)
        {
            for (int i = 0; i < frames; i++) EngineLoop.RunFrame();
        }

        private static void click(BaseObject control)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(control.getCollider().Bounds.center);
            Input.feedClick(p.x, p.y);
            run(3);
        }

        private static LevelEditorWindow mainPanel()
        {
            return LevelEditorController.levelEditorMainWindow.findChildByNameAndTypeDeep<LevelEditorWindow>("Data_Windows_EditorMainPanel");
        }

        /// <summary>The placed stone, selected, with the side window showing the given window.</summary>
        private static Entity selectStone(AdditionalWindowType window)
        {
            Entity stone = LevelObject.getLevelObject().findChildByNameDeep(Str.create("decor.stone")).getEntity();
            SelectionManager.SelectWithGroup(stone, CheatManager.getLevelEditor());
            LevelEditorController.levelEditorMainWindow.SetAdditionalWindowType(window);
            mainPanel().isAdditionalWindowVisible = true;
            LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
            run(3);
            return stone;
        }

        private static T panelOf<T>(string window) where T : Component
        {
            return LevelEditorController.levelEditorMainWindow.findChildByNameDeep(Str.create("Data_Windows_" + window)).gameObject.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Globals window: the stone type's selector scale, its transform registry scale and its
        /// animator's ground flag are changed in the window's three panels, and Apply writes the
        /// object selector, transform and animator registries.
        /// </summary>
        [Fact]
        public void GlobalsPanelsSaveTheirRegistries()
        {
            Entity stone = selectStone(AdditionalWindowType.GLOBALS);
            Str type = stone.B<Spots.BlackboardComponent>(Spots.BlackboardComponent.index).GetGameObjectType();
            panelOf<App.Editor.Transform.ObjectSelectorPanel>("EditorGlobalsWindow").findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin").setValue(1.5f);
            panelOf<App.Editor.Transform.GlobalTransformPanel>("EditorGlobalsWindow").findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin").setValue(2f);
            Assert.Equal(2f, stone.B<EntityTransform>(EntityTransform.index).GetScaleX(), 2);
            CheckboxControl ground = panelOf<App.Editor.Transform.MeshAnimatorGlobalsPanel>("EditorGlobalsWindow").findChildByNameAndTypeDeep<CheckboxControl>("GroundCheckbox");
            bool wasGround = AnimatorRegistry.getGroundToRegistry("decor.stone");
            click(ground);
            Assert.Equal(!wasGround, AnimatorRegistry.getGroundToRegistry("decor.stone"));

            click(LevelEditorController.levelEditorMainWindow.findChildByNameDeep(Str.create("Data_Windows_EditorGlobalsWindow")).findChildByNameAndTypeDeep<ButtonControl>("ApplyButton"));

            Assert.Contains("\"" + type + "\"", File.ReadAllText(SelectorRegistry));
            ni.game.logic.ObjectSelector.loadRegistry();
            Assert.Equal(1.5f, ni.game.logic.ObjectSelector.getObjectSelectorRegistryItem(type).ScaleX, 2);
            Assert.Contains("\"" + type + "\"", File.ReadAllText(TransformRegistry));
            Assert.Equal(!wasGround, File.ReadAllText(AnimatorRegistryFile).Contains("\"decor.stone\""));
        }

        /// <summary>
        /// Properties, rendering and fog windows change the selected stone itself: its x (transform
        /// panel), its hue and a new coloring (rendering window), its fog mode (fog window), and the
        /// fog brush size, which the editor's settings file keeps. Save writes the stone so into the level.
        /// </summary>
        [Fact]
        public void ObjectPanelsChangeTheStoneAndSaveWithTheLevel()
        {
            string file = Application.dataPath + "/Resources/Common/Data/Levels/level071.txt";
            string shipped = File.ReadAllText(file);
            try
            {
                // The rendering and fog windows open in the same place: one at a time.
                LevelEditorController.levelEditorMainWindow.SetRenderingWindowActive(true);
                Entity stone = selectStone(AdditionalWindowType.PROPERTIES);
                EntityTransform transform = stone.B<EntityTransform>(EntityTransform.index);
                MeshAnimator view = (MeshAnimator)transform.GetBaseObject();

                panelOf<App.Editor.Transform.TransformPropertiesPanel>("EditorPropertiesWindow").findChildByNameAndTypeDeep<NISpinControl>("PositionXSpin").setValue(3f);
                Assert.Equal(3f, transform.GetX(), 2);

                panelOf<App.Editor.Transform.RendererComponentPanel>("EditorRenderingWindow").findChildByNameAndTypeDeep<NISpinControl>("HueSpinControl").setValue(90f);
                float hue = view.HSBA.x;
                Assert.NotEqual(0f, hue);
                App.Coloring.ColoringEditorPanel coloring = panelOf<App.Coloring.ColoringEditorPanel>("EditorRenderingWindow");
                click(coloring.findChildByNameAndTypeDeep<ButtonControl>("AddColoringButton"));
                Assert.Single(view.HueChangeList);

                LevelEditorController.levelEditorMainWindow.SetRenderingWindowActive(false);
                LevelEditorController.levelEditorMainWindow.SetFowWindowActive(true);
                LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
                run(3);
                App.Editor.Transform.FogOfWarPanel fog = panelOf<App.Editor.Transform.FogOfWarPanel>("EditorFOWWindow");
                // The fog check is pressed through its own click job (the fog window opens over the level's middle).
                fog.findChildByNameAndTypeDeep<CheckboxControl>("EnableFOWCheckbox").createClickJob();
                Assert.Equal(MeshAnimator.Mode.FOW, view.getMode());
                fog.findChildByNameAndTypeDeep<NISpinControl>("BrushSizeSpinControl").setValue(20f);
                Assert.Contains("FOWBrushSize", File.ReadAllText(ConfigFile));

                CheatManager.getLevelEditor().SaveLevel(null);
                JsonSerializer.Array objects = JsonSerializer.create(file).getJsonSerializerArray("layers").getItem(0).getJsonSerializerArray("objects");
                JsonSerializer entry = null;
                for (int i = 0; i < objects.size(); i++)
                {
                    if (objects.getItem(i).getString("name", "") == "decor.stone") entry = objects.getItem(i);
                }
                Assert.Equal(3f, entry.getFloat("x", 0f), 1);
                Assert.Contains("isFOW", entry.serialize());
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }
    }
}
