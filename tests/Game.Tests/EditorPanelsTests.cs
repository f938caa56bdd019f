using System;
using System.IO;
using App;
using Core;
using Animation2;
using AnimatorPartsEditor;
using ni.game.based;
using ni.game.based.ui;
using ni.leveleditor;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using Xunit;
using Entity = Core.Entity;

namespace Game.Tests
{
    /// <summary>
    /// The level editor's property panels, as a designer uses them: an object of the base level
    /// is placed and selected, a panel's value changed, and Apply saves the panel's registry.
    /// The tests write the copy of Assets in the test's output folder, and put it back after.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class EditorPanelsTests : IDisposable
    {
        private const string ConfigFile = "Assets/DontCommit/Resources/Common/Config/levelEditorConfig.txt";
        private const string SelectorRegistry = "Assets/Resources/Common/Config/objectSelectorRegistry.txt";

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

        public EditorPanelsTests()
        {
            File.Delete(ConfigFile);
            File.Delete(SelectorRegistry);
        }

        public void Dispose()
        {
            CheatManager.getLevelEditor()?.CloseLevelEditor();
            GameContext.SetEditorMode(false);
            File.Delete(ConfigFile);
            File.Delete(SelectorRegistry);
        }

        /// <summary>
        /// Globals panel: the placed stone's selector scale is raised in its spin control and
        /// Apply writes it to the object selector registry, which loads it back.
        /// </summary>
        [Fact]
        public void GlobalsPanelSavesTheSelectedObjectsScale()
        {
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
            for (int i = 0; i < 3000 && !loaded; i++) EngineLoop.RunFrame();
            holder.unlisten();
            run(30);
            LayerManager.SetCurrentLayer(0, false);
            LayerManager.SetLayerFrozen(0, false);

            // A stone of the palette is placed with Ctrl+click and selected.
            LevelEditorWindow main = LevelEditorController.levelEditorMainWindow.findChildByNameAndTypeDeep<LevelEditorWindow>("Data_Windows_EditorMainPanel");
            ButtonControl stoneButton = null;
            main.findChildByNameDeep(Str.create("Content")).forEachChildren<BaseObject>(item =>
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
            Entity stone = LevelObject.getLevelObject().findChildByNameDeep(Str.create("decor.stone")).getEntity();
            SelectionManager.SelectWithGroup(stone, CheatManager.getLevelEditor());

            // The side window shows the globals panel of the selection.
            LevelEditorController.levelEditorMainWindow.SetAdditionalWindowType(AdditionalWindowType.GLOBALS);
            main.isAdditionalWindowVisible = true;
            LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
            run(3);
            var globals = LevelEditorController.levelEditorMainWindow.findChildByNameAndTypeDeep<LevelEditorPropertyPanels.ObjectPropertiesWindow>("Data_Windows_EditorGlobalsWindow");
            NISpinControl scaleX = globals.gameObject.GetComponentInChildren<App.Editor.Transform.ObjectSelectorPanel>().findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin");
            Str type = stone.B<Spots.BlackboardComponent>(Spots.BlackboardComponent.index).GetGameObjectType();
            scaleX.setValue(1.5f);
            Assert.Equal(1.5f, ni.game.logic.ObjectSelector.getObjectSelectorRegistryItem(type).ScaleX, 2);
            click(globals.findChildByNameAndTypeDeep<ButtonControl>("ApplyButton"));

            Assert.Contains("\"" + type + "\"", File.ReadAllText(SelectorRegistry));
            ni.game.logic.ObjectSelector.loadRegistry();
            Assert.Equal(1.5f, ni.game.logic.ObjectSelector.getObjectSelectorRegistryItem(type).ScaleX, 2);
        }
    }
}
