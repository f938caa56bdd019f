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
using ni.game.spots;
using ni.leveleditor;
using ni.serialization;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using Xunit;
using static Game.Tests.EditorStoneSession;
using Entity = Core.Entity;

namespace Game.Tests
{
    /// <summary>
    /// The level editor's dot panels and the window editor's coloring property window, as a
    /// designer uses them. The editor is opened on the base level (as EditorPanelsTests does) and
    /// a stone of the palette, which has two dots in the dots registry, placed. Files saved are put
    /// back after.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class EditorDotsColoringTests : IClassFixture<EditorDotsColoringTests.EditorOnBaseLevel>
    {
        private const string DotsFolder = "Assets/Resources/Common/Config/dots/";
        private const string DotsRegistry = "Assets/Resources/Common/Config/do_not_commit_me_dotsConfig.txt";
        private const string DotsRegistryWritten = "Assets/DontCommit/Resources/Common/Config/do_not_commit_me_dotsConfig.txt";

        /// <summary>The editor with a placed stone, once for the class; the dots registry and the dot files are put back.</summary>
        public class EditorOnBaseLevel : EditorStoneSession
        {
            private readonly string myDotsRegistry = File.ReadAllText(DotsRegistry);
            private readonly string[] myDotFiles = Directory.GetFiles(DotsFolder);
            private readonly string[] myDotTexts;

            public EditorOnBaseLevel()
            {
                myDotTexts = Array.ConvertAll(myDotFiles, File.ReadAllText);
            }

            public override void Dispose()
            {
                base.Dispose();
                File.Delete(DotsRegistryWritten);
                File.WriteAllText(DotsRegistry, myDotsRegistry);
                for (int i = 0; i < myDotFiles.Length; i++) File.WriteAllText(myDotFiles[i], myDotTexts[i]);
            }
        }

        /// <summary>
        /// Properties window of the selected stone: the dots list picks its first dot (the panels
        /// stacked below stay on the screen), the local
        /// dot panel's X arrow moves it, the global dot panel locks it (the dot's registry file is written),
        /// and Save writes the moved dot into the stone's level entry.
        /// </summary>
        [Fact]
        public void DotPickedMovedLockedAndSaved()
        {
            string file = Application.dataPath + "/Resources/Common/Data/Levels/level071.txt";
            string shipped = File.ReadAllText(file);
            try
            {
                Entity stone = LevelObject.getLevelObject().findChildByNameDeep(Str.create("decor.stone")).getEntity();
                SelectionManager.SelectWithGroup(stone, CheatManager.getLevelEditor());
                LevelEditorController.levelEditorMainWindow.SetAdditionalWindowType(AdditionalWindowType.PROPERTIES);
                mainPanel().isAdditionalWindowVisible = true;
                LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
                run(3);

                // The list's next item picks the first dot, then the second; its previous item steps back to the first.
                NIDropDownList dots = panelOf<App.Coloring.DotsListPanel>("EditorPropertiesWindow").findChildByNameAndTypeDeep<NIDropDownList>("DotsList");
                dots.nextItem();
                dots.nextItem();
                run(3);
                Assert.Equal("interaction", CheatManager.getLevelEditor().mySelectedDot.myData.String);
                dots.prevItem();
                run(3);
                Dot dot = CheatManager.getLevelEditor().mySelectedDot;
                Assert.Equal("porch", dot.myData.String);
                // With the dot panels stacked too, the mesh animator panel, the stack's last, lies on the screen.
                foreach (ButtonBaseControl control in panelOf<App.Editor.Transform.MeshAnimatorComponentPanel>("EditorPropertiesWindow").GetComponentsInChildren<ButtonBaseControl>())
                {
                    Assert.InRange(screenPoint(control).y, 0f, 940f);
                }

                // The X spin's up arrow, step 0.1, twice: 0.3 -> 0.5; the global panel tells the dot moved.
                ButtonControl up = panelOf<App.Editor.Transform.LocalDotPropertiesPanel>("EditorPropertiesWindow").findChildByNameAndTypeDeep<NISpinControl>("PositionXSpin").findChildByNameAndTypeDeep<ButtonControl>("SpinButtonUp");
                click(up);
                click(up);
                Assert.Equal(0.5f, dot.myPosition.x, 2);
                Assert.Equal("Global dot (moved)", panelOf<App.Editor.Transform.GlobalDotPanel>("EditorPropertiesWindow").findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("GlobalDotLabel").getText());
                click(panelOf<App.Editor.Transform.GlobalDotPanel>("EditorPropertiesWindow").findChildByNameAndTypeDeep<CheckboxControl>("LockDotMovingCheckbox"));
                Assert.True(JsonSerializer.create(DotsFolder + dot.myId + ".txt").getBool("lockMovingInEditor", false));

                CheatManager.getLevelEditor().SaveLevel(null);
                JsonSerializer.Array objects = JsonSerializer.create(file).getJsonSerializerArray("layers").getItem(0).getJsonSerializerArray("objects");
                JsonSerializer entry = null;
                for (int i = 0; i < objects.size(); i++)
                {
                    if (objects.getItem(i).getString("name", "") == "decor.stone") entry = objects.getItem(i);
                }
                JsonSerializer saved = entry.getJsonSerializerArray("dots").getItem(0);
                Assert.Equal(dot.myId.ToString(), saved.getString("id", ""));
                Assert.Equal(0.5f, saved.getFloat("x", 0f), 2);
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }
    
        /// <summary>
        /// A window element's property window: a window-mode panel (an atlas file of its own, which
        /// the Save rewrites) is placed and right-clicked,
        /// "WindowMode" opens the object window; the tree's "back" row binds the layout window (its
        /// layout check: back's LeftBottom, the seventh of nine) and the property window to it; the
        /// "label" row binds the property window to that element, its Y offset spin is changed, and
        /// the window's Save writes the offset into the panel's file.
        /// </summary>
        [Fact]
        public void PropertyWindowChangesAnElementAndSavesTheWindowFile()
        {
            string file = "Assets/Resources/Common/Animation/win.panelMA.txt";
            string shipped = File.ReadAllText(file);
            // The side window hidden, as the host's script hides it: it lies over the object window's Save.
            CheckboxControl properties = mainPanel().findChildByNameAndTypeDeep<CheckboxControl>("ShowPropertiesCheckbox");
            click(properties);
            try
            {
                Entity panel = CheatManager.getLevelEditor().createEntity(Str.create("win.panel"));
                CheatManager.getLevelEditor().selectObject(panel);
                EditorController.ShowContextMenu();
                run(3);
                click(buttonBefore<AnimatorPartsEditor.SceneOverlayMenu>("WindowMode"));
                App.Coloring.PropertyWindow window = null;
                App.Coloring.LayoutWindow layoutWindow = null;
                foreach (GameObject root in EngineLoop.rootObjects())
                {
                    window = window ?? root.GetComponentInChildren<App.Coloring.PropertyWindow>();
                    layoutWindow = layoutWindow ?? root.GetComponentInChildren<App.Coloring.LayoutWindow>();
                }
                click(buttonBefore<App.Coloring.ObjectWindow>("back"));
                Assert.True(layoutWindow.findChildByNameAndTypeDeep<ni.ui.CheckBoxItemContainer>("layoutCheckBoxesContainer").getItems()[6].isChecked());
                Assert.Equal(1.5f, window.findChildByNameAndTypeDeep<ni.game.based.ui.NISpinControlNew>("widthSpinControl").getValue(), 2);
                click(buttonBefore<App.Coloring.ObjectWindow>("label"));
                window.findChildByNameAndTypeDeep<ni.game.based.ui.NISpinControlNew>("yOffsetSpinControl").setValue(-0.2f, true);
                // A locale key typed into the text window: the label shows its translation, the file keeps the key.
                ni.game.based.text.TextObjectTMP text = panel.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject().findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("label");
                App.Coloring.TextPropertyWindow textWindow = null;
                foreach (GameObject root in EngineLoop.rootObjects()) textWindow = textWindow ?? root.GetComponentInChildren<App.Coloring.TextPropertyWindow>();
                textWindow.findChildByNameAndTypeDeep<InputFieldObject>("inputField").setFocus();
                run(10);
                Input.feedText("%credits_1%");
                GameSession.waitFor(() => text.getText() != "");
                Assert.Equal("Game design and programming: the Rescue Team developers", text.getText());
                click(window.findChildByNameAndTypeDeep<ButtonControl>("button"));
                Assert.Equal("%credits_1%", JsonSerializer.create(file).getJsonSerializerArray("objects").getItem(0).getJsonSerializerArray("parts").getItem(0).getString("text", ""));
                JsonSerializer.Array layouts = JsonSerializer.create(file).getJsonSerializerArray("objects").getItem(0).getJsonSerializerArray("layouts");
                JsonSerializer label = null;
                for (int i = 0; i < layouts.size(); i++)
                {
                    if (layouts.getItem(i).getString("what", "") == "label") label = layouts.getItem(i);
                }
                Assert.Equal(-0.2f, label.getFloat("offsetY", 0f), 2);
            }
            finally
            {
                click(properties);
                File.WriteAllText(file, shipped);
            }
        }

        /// <summary>The button whose row shows the given text, inside the first T of the scene.</summary>
        private static ButtonControl buttonBefore<T>(string text) where T : Component
        {
            ButtonControl item = null;
            foreach (GameObject root in EngineLoop.rootObjects())
            {
                T holder = root.GetComponentInChildren<T>();
                if (holder == null) continue;
                ButtonControl last = null;
                foreach (var c in holder.GetComponentsInChildren<BaseObject>())
                {
                    if (c is ButtonControl button) last = button;
                    if (c is ni.game.based.text.TextObjectTMP t && t.getText().EndsWith(text)) item = item ?? last;
                }
            }
            return item;
        }
    }
}
