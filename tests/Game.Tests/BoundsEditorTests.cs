using System.IO;
using App;
using Animation2;
using Core;
using AnimatorPartsEditor;
using ni.animation;
using ni.game.based;
using ni.leveleditor;
using ni.serialization;
using ni.ui.controls;
using UnityEngine;
using Xunit;
using static Game.Tests.EditorStoneSession;

namespace Game.Tests
{
    /// <summary>
    /// The bounds editor on level 1, opened as a designer opens it (Tools → "Отчет баундсы" → a
    /// row), given a polygon with its own Circle button and saved with its own save button into the
    /// test output's copy of Config/meshAnimatorRegistry.txt, which is put back after.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class BoundsEditorTests
    {
        private const string registryFile = "Assets/Resources/Common/Config/meshAnimatorRegistry.txt";

        /// <summary>The editor opened on level 1 (as EditorToolsTests opens it).</summary>
        private static LevelEditorWindow openEditor()
        {
            GameSession.newPlayer("Bounds");
            if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
            return EditorStoneSession.openEditor("1");
        }

        /// <summary>
        /// A row of the report opens the bounds editor on tech.well; Circle adds a hot zone of eight
        /// points, save writes it under tech.well's key in the registry file, and once the editor is
        /// closed (the registry read again from the file) the report no longer lists tech.well.
        /// </summary>
        [Fact]
        public void ABoundsPolygonAddedInTheEditorIsSavedAndLeavesTheReport()
        {
            string shipped = File.ReadAllText(registryFile);
            try
            {
                LevelEditorWindow main = openEditor();
                click(main.findChildByNameAndTypeDeep<ButtonControl>("ToolsButton"));
                click(item(open<SceneOverlayMenu>(), "Отчет баундсы"));
                run(3);
                App.Editor.Transform.ReportButtonItem row = null;
                foreach (App.Editor.Transform.ReportButtonItem r in UnityEngine.Object.FindObjectsOfType(typeof(App.Editor.Transform.ReportButtonItem)))
                {
                    if (r.gameObject.activeInHierarchy && r.myAnimatorName == "tech.well") row = r;
                }
                click(row.GetButtonControl());
                Assert.True(EditorController.HasActiveEditor());
                AnimatorPartsPanel panel = open<AnimatorPartsPanel>();
                click(item(panel, "Circle"));
                // The circle's leftmost handle (its point at x -0.5, left of the panel) dragged 40 px left.
                BaseObject handle = null;
                LevelObject.getLevelObject().forEachChildren<BaseObject>(o =>
                {
                    if (o.name == "rubber square" && (handle == null || screenPoint(o).x < screenPoint(handle).x)) handle = o;
                    return true;
                }, false);
                Vector3 p = screenPoint(handle);
                Input.feedMove(p.x, p.y);
                run(1);
                drag(p.x, p.y, p.x - 40, p.y, 4);
                click(panel.findChildByNameAndTypeDeep<ButtonControl>("rbtn2"));

                JsonSerializer.Array saved = JsonSerializer.create(registryFile).getJsonSerializerArray("BoundsRegistry");
                // Saved after the shipped entries (rubbish's hot zone).
                JsonSerializer well = saved.getItem(saved.size() - 1);
                Assert.Equal("tech.well", well.getString("key", ""));
                JsonSerializer polygon = well.getJsonSerializerArray("bounds").getItem(0);
                Assert.Equal("hotzone", polygon.getString("partType", ""));
                JsonSerializer.Array points = polygon.getJsonSerializerArray("points");
                Assert.Equal(8, points.size());
                float left = 0f;
                for (int i = 0; i < points.size(); i++) left = Mathf.Min(left, points.getItem(i).getFloat("x", 0f));
                Assert.True(left < -0.8f, "leftmost x " + left);

                click(panel.findChildByNameAndTypeDeep<ButtonControl>("rsmallbtn12"));
                Assert.False(EditorController.HasActiveEditor());
                Assert.DoesNotContain("tech.well", AnimatorRegistry.getObjectsWithoutNewBounds());
                Assert.Contains("tech.hut", AnimatorRegistry.getObjectsWithoutNewBounds());
            }
            finally
            {
                File.WriteAllText(registryFile, shipped);
                AnimatorRegistry.loadRegistry();
                if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
            }
        }
    }
}
