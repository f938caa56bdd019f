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
using static Game.Tests.EditorStoneSession;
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
        private const string SelectorRegistry = "Assets/Resources/Common/Config/objectSelectorRegistry.txt";
        private const string TransformRegistry = "Assets/Resources/Common/Config/transformDataRegistry.txt";
        private const string AnimatorRegistryFile = "Assets/Resources/Common/Config/meshAnimatorRegistry.txt";

        /// <summary>The editor with a placed stone, once for the class; the registries its tests write are put back.</summary>
        public class EditorOnBaseLevel : EditorStoneSession
        {
            private readonly string myAnimatorRegistry = File.ReadAllText(AnimatorRegistryFile);

            public override void Dispose()
            {
                base.Dispose();
                File.Delete(SelectorRegistry);
                File.Delete(TransformRegistry);
                File.WriteAllText(AnimatorRegistryFile, myAnimatorRegistry);
            }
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

        /// <summary>
        /// Typed into a spin as a designer types: a click on its box left of its up arrow opens its
        /// input field, a second click there focuses it, the text replaces the value, Return ends the edit.
        /// </summary>
        private static void type(NISpinControl spin, string text)
        {
            Bounds back = spin.findChildByNameAndTypeDeep<MeshAnimator>("SpinBack").getCollider().Bounds;
            Bounds up = spin.findChildByNameAndTypeDeep<ButtonControl>("SpinButtonUp").getCollider().Bounds;
            Vector3 p = Camera.main.WorldToScreenPoint(new Vector3((back.min.x + up.min.x) / 2f, back.center.y, back.center.z));
            click(p.x, p.y);
            click(p.x, p.y);
            Input.feedText(new string('\b', 12) + text);
            run(3);
            Input.feedKey(KeyCode.Return);
            run(3);
        }

        /// <summary>
        /// The name box of the selected stone with an update delegate that trims: a padded name is
        /// stored and shown trimmed.
        /// </summary>
        [Fact]
        public void AnEditBoxShowsTheValueItsUpdateDelegateRewrote()
        {
            selectStone(AdditionalWindowType.PROPERTIES);
            NIEditBox name = panelOf<App.Editor.Transform.NameComponentPanel>("EditorPropertiesWindow").findChildByNameAndTypeDeep<NIEditBox>("NameInputField");
            string stored = name.getValue();
            name.setOnValueUpdateDelegate(value => value.Trim());
            try
            {
                name.setValue("  " + stored + " ");
                Assert.Equal(stored, name.getValue());
                Assert.Equal(stored, name.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("Text").getText());
            }
            finally
            {
                name.setOnValueUpdateDelegate(null);
            }
        }

        /// <summary>
        /// Globals window: the stone type's selector scale, its transform registry scale and its
        /// animator's ground flag are changed in the window's three panels (whose controls lie on the
        /// screen), and Apply writes the object selector, transform and animator registries.
        /// </summary>
        [Fact]
        public void GlobalsPanelsSaveTheirRegistries()
        {
            Entity stone = selectStone(AdditionalWindowType.GLOBALS);
            Str type = stone.getComponent<Spots.BlackboardComponent>(Spots.BlackboardComponent.index).GetGameObjectType();
            panelOf<App.Editor.Transform.ObjectSelectorPanel>("EditorGlobalsWindow").findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin").setValue(1.5f);
            panelOf<App.Editor.Transform.GlobalTransformPanel>("EditorGlobalsWindow").findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin").setValue(2f);
            Assert.Equal(2f, stone.getComponent<EntityTransform>(EntityTransform.index).GetScaleX(), 2);
            CheckboxControl ground = panelOf<App.Editor.Transform.MeshAnimatorGlobalsPanel>("EditorGlobalsWindow").findChildByNameAndTypeDeep<CheckboxControl>("GroundCheckbox");
            bool wasGround = AnimatorRegistry.getGroundToRegistry("decor.stone");
            click(ground);
            Assert.Equal(!wasGround, AnimatorRegistry.getGroundToRegistry("decor.stone"));
            // The move-to-category drop-down's button lies on the screen.
            BaseObject moveTo = panelOf<App.Editor.Transform.MeshAnimatorGlobalsPanel>("EditorGlobalsWindow").findChildByNameDeep(Str.create("MoveToCategoryDropDownList"));
            Assert.InRange(screenPoint(moveTo.findChildByNameAndTypeDeep<ButtonControl>("DropdownButton")).x, 0f, 1670f);

            click(LevelEditorController.levelEditorMainWindow.findChildByNameDeep(Str.create("Data_Windows_EditorGlobalsWindow")).findChildByNameAndTypeDeep<ButtonControl>("ApplyButton"));

            Assert.Contains("\"" + type + "\"", File.ReadAllText(SelectorRegistry));
            ni.game.logic.ObjectSelector.loadRegistry();
            Assert.Equal(1.5f, ni.game.logic.ObjectSelector.getObjectSelectorRegistryItem(type).ScaleX, 2);
            Assert.Contains("\"" + type + "\"", File.ReadAllText(TransformRegistry));
            Assert.Equal(!wasGround, File.ReadAllText(AnimatorRegistryFile).Contains("\"decor.stone\""));
        }

        /// <summary>
        /// Properties, rendering and fog windows change the selected stone itself: its x, and its y
        /// and scale typed (transform panel), its hue and a new coloring (rendering window), its fog
        /// mode (fog window), and the fog brush size, which the editor's settings file keeps. Save
        /// writes the stone so into the level.
        /// </summary>
        [Fact]
        public void ObjectPanelsChangeTheStoneAndSaveWithTheLevel()
        {
            string file = Application.dataPath + "/Resources/Common/Data/Levels/level071.txt";
            string shipped = File.ReadAllText(file);
            try
            {
                LevelEditorController.levelEditorMainWindow.SetRenderingWindowActive(true);
                Entity stone = selectStone(AdditionalWindowType.PROPERTIES);
                EntityTransform transform = stone.getComponent<EntityTransform>(EntityTransform.index);
                MeshAnimator view = (MeshAnimator)transform.GetBaseObject();

                App.Editor.Transform.TransformPropertiesPanel transformPanel = panelOf<App.Editor.Transform.TransformPropertiesPanel>("EditorPropertiesWindow");
                transformPanel.findChildByNameAndTypeDeep<NISpinControl>("PositionXSpin").setValue(3f);
                Assert.Equal(3f, transform.GetX(), 2);
                // A negative and a decimal number typed into spins keep their sign and dot.
                type(transformPanel.findChildByNameAndTypeDeep<NISpinControl>("PositionYSpin"), "-2");
                Assert.Equal(-2f, transform.GetY(), 2);
                type(transformPanel.findChildByNameAndTypeDeep<NISpinControl>("ScaleXSpin"), "1.5");
                float typedScaleX = 1.5f * EntityTransform.GetRegistryEntry(stone.getComponent<Spots.BlackboardComponent>(Spots.BlackboardComponent.index).GetGameObjectType()).ScaleX;
                Assert.Equal(typedScaleX, transform.GetScaleX(), 3);
                // Scale Y's down arrow, beside Scale X's up arrow, changes Scale Y only; its up arrow puts it back.
                float scaleX = transform.GetScaleX(), scaleY = transform.GetScaleY();
                NISpinControl scaleYSpin = transformPanel.findChildByNameAndTypeDeep<NISpinControl>("ScaleYSpin");
                click(scaleYSpin.findChildByNameAndTypeDeep<ButtonControl>("SpinButtonDown"));
                Assert.Equal(scaleX, transform.GetScaleX(), 3);
                Assert.True(transform.GetScaleY() < scaleY);
                click(scaleYSpin.findChildByNameAndTypeDeep<ButtonControl>("SpinButtonUp"));
                Assert.Equal(scaleY, transform.GetScaleY(), 3);

                // The descriptor panel's swatches lie inside the side window, under its title row.
                BaseObject side = LevelEditorController.levelEditorMainWindow.findChildByNameDeep(Str.create("Data_Windows_EditorPropertiesWindow"));
                Bounds window = side.getCollider().Bounds;
                float titleRow = side.findChildByNameAndTypeDeep<ButtonControl>("PropertiesButton").getCollider().Bounds.min.y;
                foreach (string swatch in new[] { "DescriptorIndicatorName", "DescriptorIndicatorSequence", "DescriptorIndicatorObjName" })
                {
                    Bounds box = side.findChildByNameAndTypeDeep<MeshAnimator>(swatch).getCollider().Bounds;
                    Assert.InRange(box.min.x, window.min.x, window.max.x);
                    Assert.InRange(box.max.x, window.min.x, window.max.x);
                    Assert.InRange(box.max.y, window.min.y, titleRow);
                }

                App.Editor.Transform.RendererComponentPanel renderer = panelOf<App.Editor.Transform.RendererComponentPanel>("EditorRenderingWindow");
                renderer.findChildByNameAndTypeDeep<NISpinControl>("HueSpinControl").setValue(90f);
                float hue = view.HSBA.x;
                Assert.NotEqual(0f, hue);
                // The tiling spins' up arrows, below the blend lists, change their values.
                foreach (string name in new[] { "TilingScaleXSpinControl", "TilingScaleYSpinControl" })
                {
                    NISpinControl tiling = renderer.findChildByNameAndTypeDeep<NISpinControl>(name);
                    float before = tiling.getValue();
                    click(tiling.findChildByNameAndTypeDeep<ButtonControl>("SpinButtonUp"));
                    Assert.True(tiling.getValue() > before, name);
                }
                // Tiling 4 x 3, as a level loads it, keeps its Y when the stone is selected.
                view.rendererHolder.tiling(4f, 3f);
                selectStone(AdditionalWindowType.PROPERTIES);
                Assert.Equal(3f, view.rendererHolder.getTilingScaleY());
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
                Assert.Equal(-2f, entry.getFloat("y", 0f), 1);
                Assert.Equal(typedScaleX, entry.getFloat("scaleX", 0f), 2);
                Assert.Contains("isFOW", entry.serialize());
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        /// <summary>
        /// A spin whose text is cleared before Return keeps its value: the stone stays where it was.
        /// </summary>
        [Fact]
        public void AClearedSpinKeepsItsValue()
        {
            Entity stone = selectStone(AdditionalWindowType.PROPERTIES);
            EntityTransform transform = stone.getComponent<EntityTransform>(EntityTransform.index);
            NISpinControl y = panelOf<App.Editor.Transform.TransformPropertiesPanel>("EditorPropertiesWindow").findChildByNameAndTypeDeep<NISpinControl>("PositionYSpin");
            float before = transform.GetY();
            try
            {
                type(y, "-1");
                type(y, "");
                Assert.Equal(-1f, transform.GetY(), 2);
            }
            finally
            {
                y.setValue(before);
            }
        }

        /// <summary>
        /// Selecting a stone turned by a fraction of a degree shows its angle rounded in the
        /// transform panel and leaves the stone's own angle as it was.
        /// </summary>
        [Fact]
        public void SelectingATurnedStoneKeepsItsAngle()
        {
            Entity stone = selectStone(AdditionalWindowType.PROPERTIES);
            EntityTransform transform = stone.getComponent<EntityTransform>(EntityTransform.index);
            float angle = transform.GetXYAngle();
            try
            {
                transform.SetXYAngle(angle + 12.4f);
                selectStone(AdditionalWindowType.PROPERTIES);
                Assert.Equal(angle + 12.4f, transform.GetXYAngle(), 3);
            }
            finally
            {
                transform.SetXYAngle(angle);
            }
        }

        /// <summary>
        /// Rendering window: its back lies behind its panels, and it leaves the screen's middle to
        /// the level: a click on the stone there, below the panels, selects it.
        /// </summary>
        [Fact]
        public void RenderingWindowLeavesTheLevelBesideItsPanelsToClicks()
        {
            LevelEditorController.levelEditorMainWindow.SetRenderingWindowActive(true);
            Entity stone = selectStone(AdditionalWindowType.PROPERTIES);
            EntityTransform transform = stone.getComponent<EntityTransform>(EntityTransform.index);
            MeshAnimator view = (MeshAnimator)transform.GetBaseObject();
            try
            {
                BaseObject window = LevelEditorController.levelEditorMainWindow.findChildByNameDeep(Str.create("Data_Windows_EditorRenderingWindow"));
                Bounds back = window.findChildByNameAndTypeDeep<MeshAnimator>("Back").calculateMaxAABB();
                foreach (string panel in new[] { "EditorRendererComponentPanel", "EditorColoringPanel" })
                {
                    Bounds box = window.findChildByNameDeep(Str.create(panel)).findChildByNameAndTypeDeep<MeshAnimator>("Back").calculateMaxAABB();
                    Assert.InRange(box.min.y, back.min.y, back.max.y);
                    Assert.InRange(box.max.y, back.min.y, back.max.y);
                }
                // The stone moved to (835, 350) (another test may have moved it), unselected, then
                // clicked on its right half (fogged, should the fog test have cleared its left half).
                Vector3 shift = Camera.main.ScreenToWorldPoint(new Vector3(835f, 350f, 0f)) - Camera.main.ScreenToWorldPoint(screenPoint(view));
                transform.SetPositionXY(transform.GetX() + shift.x, transform.GetY() + shift.y);
                transform.ApplyChanges();
                SelectionManager.DeselectAll(CheatManager.getLevelEditor());
                Bounds stoneBox = view.getCollider().Bounds;
                Vector3 p = Camera.main.WorldToScreenPoint(stoneBox.center + new Vector3(stoneBox.extents.x / 2f, 0f, 0f));
                click(p.x, p.y);
                Assert.True(SelectionManager.IsSelected(stone));
            }
            finally
            {
                LevelEditorController.levelEditorMainWindow.SetRenderingWindowActive(false);
            }
        }

        /// <summary>
        /// Rendering window: the blend list's drop-down, opened a second time, lists each blend
        /// factor once.
        /// </summary>
        [Fact]
        public void RenderingWindowsBlendListListsEachFactorOnceWhenOpenedAgain()
        {
            LevelEditorController.levelEditorMainWindow.SetRenderingWindowActive(true);
            MeshAnimator view = (MeshAnimator)selectStone(AdditionalWindowType.PROPERTIES).getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
            int srcMode = view.SrcMode;
            try
            {
                EditBoxControl list = panelOf<App.Editor.Transform.RendererComponentPanel>("EditorRenderingWindow").findChildByNameAndTypeDeep<EditBoxControl>("mySrcModeList");
                ButtonControl open = list.findChildByNameAndTypeDeep<ButtonControl>("rsmallbtn1");
                // Opened and closed twice: its first row lies over the button, a click there picks it.
                for (int i = 0; i < 4; i++) click(open);
                Assert.False(list.findChildByNameAndTypeDeep<ni.ui.controls.scroll.SliderControl>("mySlider").isActive());
                Assert.Equal(App.Editor.Transform.BlendingFactors.Factors.Length,
                    list.GetComponentsInChildren<EditBoxControl.DropdownMenuItem>(true).Length);
            }
            finally
            {
                view.SrcMode = srcMode;
                view.updateShader();
                LevelEditorController.levelEditorMainWindow.SetRenderingWindowActive(false);
            }
        }

        /// <summary>
        /// Properties window's layer panel: its spin's down arrow at layer 0 leaves the stone there
        /// (in layer 0's list); its up arrow moves the stone to layer 1 (frozen, as
        /// layer 1 is); the Layers window's freeze check of layer 1 unfreezes it, which the editor's
        /// settings file keeps; Save writes the stone into the level's second layer.
        /// </summary>
        [Fact]
        public void LayerPanelMovesTheStoneAndLayersWindowKeepsTheLayerState()
        {
            string file = Application.dataPath + "/Resources/Common/Data/Levels/level071.txt";
            string shipped = File.ReadAllText(file);
            Entity stone = selectStone(AdditionalWindowType.PROPERTIES);
            NISpinControl layer = panelOf<App.Editor.Transform.LayerComponentPanel>("EditorPropertiesWindow").findChildByNameAndTypeDeep<NISpinControl>("LayerSpinControl");
            try
            {
                click(layer.findChildByNameAndTypeDeep<ButtonControl>("SpinButtonDown"));
                Assert.Equal(0f, layer.getValue());
                Collections.LayerEntityList<Entity> layer0 = ((EELevelObject)LevelObject.getLevelObject()).getEntities(0);
                bool kept = false;
                for (int i = 0; i < layer0.size(); i++) kept |= layer0.get(i) == stone;
                Assert.True(kept);

                click(layer.findChildByNameAndTypeDeep<ButtonControl>("SpinButtonUp"));
                Assert.Equal(1, stone.getComponent<EntityTransform>(EntityTransform.index).GetLayer());
                Assert.Equal(1, LayerManager.GetCurrentLayer());

                selectStone(AdditionalWindowType.LAYERS);
                click(LevelEditorController.levelEditorMainWindow.findChildByNameDeep(Str.create("Data_Windows_EditorLayersWindow")).findChildByNameAndTypeDeep<CheckboxControl>("layer1FreezeCheck"));
                Assert.False(LayerManager.IsLayerFrozen(1));
                Assert.Contains("\"Level71_FreezeLayer1\" : false", File.ReadAllText(ConfigFile));

                CheatManager.getLevelEditor().SaveLevel(null);
                Assert.Contains("decor.stone", JsonSerializer.create(file).getJsonSerializerArray("layers").getItem(1).serialize());
            }
            finally
            {
                File.WriteAllText(file, shipped);
                layer.setValue(0f);
                LayerManager.SetLayerFrozen(1, true);
            }
        }

        /// <summary>
        /// Fog window: a tree put in fog mode gets one fog layer, whose row's delete button removes
        /// it, and the window lists no layer.
        /// </summary>
        [Fact]
        public void FogWindowRemovesTheOnlyLayer()
        {
            Entity tree = CheatManager.getLevelEditor().createEntity(Str.create("decor.tree"));
            try
            {
                SelectionManager.DeselectAll(CheatManager.getLevelEditor());
                SelectionManager.SelectWithGroup(tree, CheatManager.getLevelEditor());
                LevelEditorController.levelEditorMainWindow.SetFowWindowActive(true);
                LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
                run(3);
                App.Editor.Transform.FogOfWarPanel fog = panelOf<App.Editor.Transform.FogOfWarPanel>("EditorFOWWindow");
                fog.findChildByNameAndTypeDeep<CheckboxControl>("EnableFOWCheckbox").createClickJob();
                App.Editor.Transform.FowLayerComponent layer = fog.gameObject.GetComponentInChildren<App.Editor.Transform.FowLayerComponent>();
                layer.findChildByNameAndTypeDeep<ButtonControl>("DeleteButton").createClickJob();
                run(3);
                Assert.Null(fog.gameObject.GetComponentInChildren<App.Editor.Transform.FowLayerComponent>());
            }
            finally
            {
                LevelEditorController.levelEditorMainWindow.SetFowWindowActive(false);
                CheatManager.getLevelEditor().destroyObject(tree);
            }
        }

        /// <summary>
        /// Fog window: the stone in fog mode, its fog layer cleared on the left half as a level saved
        /// so loads it. The editor's hit test reads the alpha of the hit triangle's vertices: a click
        /// over the clear half passes through the stone (a rubber band, nothing selected), a click over
        /// the fogged half selects it.
        /// </summary>
        [Fact]
        public void FogTakesClicksOnlyOverItsFoggedPart()
        {
            Entity stone = selectStone(AdditionalWindowType.PROPERTIES);
            MeshAnimator view = (MeshAnimator)stone.getComponent<EntityTransform>(EntityTransform.index).GetBaseObject();
            LevelEditorController.levelEditorMainWindow.SetFowWindowActive(true);
            LevelEditorController.levelEditorMainWindow.RefreshAllPanels();
            run(3);
            panelOf<App.Editor.Transform.FogOfWarPanel>("EditorFOWWindow").findChildByNameAndTypeDeep<CheckboxControl>("EnableFOWCheckbox").createClickJob();
            // The fog window lies over the level's middle, where the stone may be.
            LevelEditorController.levelEditorMainWindow.SetFowWindowActive(false);
            run(3);
            // The grid has 251 vertices a row, left to right.
            float[] alphas = new float[view.getMesh().vertexCount];
            for (int i = 0; i < alphas.Length; i++) alphas[i] = i % 251 < 125 ? 0f : 1f;
            view.processFOW(alphas);

            Bounds fog = view.getCollider().Bounds;
            Vector3 clear = Camera.main.WorldToScreenPoint(fog.center - new Vector3(fog.extents.x / 2f, 0f, 0f));
            Vector3 fogged = Camera.main.WorldToScreenPoint(fog.center + new Vector3(fog.extents.x / 2f, 0f, 0f));
            click(clear.x, clear.y);
            Assert.False(SelectionManager.IsSelected(stone));
            click(fogged.x, fogged.y);
            Assert.True(SelectionManager.IsSelected(stone));
        }

        /// <summary>
        /// The editors' context menus close on a press in the main window and stop it there, once: the
        /// scene menu gives way to the entity menu, whose Blackboard opens its panel in the main
        /// window, and a press in the level closes the entity menu; the next press, on the panel's
        /// close button, reaches that button.
        /// </summary>
        [Fact]
        public void APressAfterTheContextMenusCloseReachesAPanelsButton()
        {
            selectStone(AdditionalWindowType.PROPERTIES);
            EditorController.ShowContextMenu();
            run(2);
            click(item(open<SceneOverlayMenu>(), "Entity"));
            click(item(open<ObjectContextMenu>(), "Blackboard"));
            BlackboardPanel panel = open<BlackboardPanel>();
            click(600, 500);
            Assert.Null(open<ObjectContextMenu>());
            ButtonControl close = panel.findChildByNameAndTypeDeep<ButtonControl>("rsmallbtn12");
            Vector3 p = screenPoint(close);
            Input.feedDown(p.x, p.y);
            run(1);
            Assert.True(close.isPressed());
            Input.feedUp(p.x, p.y);
            run(3);
        }
    }
}
