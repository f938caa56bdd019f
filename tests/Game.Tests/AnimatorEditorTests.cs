using System.IO;
using App;
using Components;
using ni.utils.str;
using Spots;
using UnityEngine;
using Xunit;
using static Game.Tests.EditorStoneSession;

namespace Game.Tests
{
    /// <summary>
    /// The designer's animation tools: the tween test scene, whose immediate-mode panels pick an
    /// ease, play it on the cube, and save and load the tween; the composite animator editor, whose
    /// save exports the animators.
    /// </summary>
    [Collection("GameContext")]
    public class AnimatorEditorTests
    {
        /// <summary>The host's tween scene: a camera, a cube with a renderer, and the controller holding the cube.</summary>
        [Fact]
        public void TweenScenePlaysTheChosenEaseAndLoadsTheSavedTween()
        {
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            GameObject cube = new GameObject("Cube");
            cube.AddComponent<MeshFilter>();
            cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            TweenController controller = new GameObject("TweenController").AddComponent<TweenController>();
            controller.cube = cube.transform;
            string saved = "Assets/Resources/Tweens/Test.txt";
            try
            {
                GUILayout.press("EaseQuadratic");
                EngineLoop.RunFrame();
                GUILayout.press("easeIn");
                EngineLoop.RunFrame();
                // Playing starts from the fixed pose, x -10, towards 10 over 2 s.
                for (int i = 0; i < 60; i++) EngineLoop.RunFrame();
                float x = cube.transform.position.x;
                Assert.InRange(x, -9.9f, 9.9f);

                GUILayout.press("Save Tween");
                EngineLoop.RunFrame();
                Assert.Contains("\"easeIn\"", File.ReadAllText(saved));
                Assert.Contains("\"EaseQuadratic\"", File.ReadAllText(saved));

                // Another ease plays from the start again; the loaded tween brings the first back.
                GUILayout.press("EaseElastic");
                EngineLoop.RunFrame();
                GUILayout.press("easeOut");
                EngineLoop.RunFrame();
                for (int i = 0; i < 60; i++) EngineLoop.RunFrame();
                Assert.NotEqual(x, cube.transform.position.x);
                GUILayout.press("Load File");
                EngineLoop.RunFrame();
                GUILayout.press("play current tween");
                EngineLoop.RunFrame();
                for (int i = 0; i < 60; i++) EngineLoop.RunFrame();
                Assert.Equal(x, cube.transform.position.x, 2);
            }
            finally
            {
                // Clearing stops the playing tween, so that it outlives neither the cube nor the test.
                GUILayout.press("clear chain");
                EngineLoop.RunFrame();
                Object.DestroyImmediate(controller.gameObject);
                Object.DestroyImmediate(cube);
                Object.DestroyImmediate(camera);
                File.Delete(saved);
            }
        }

            /// <summary>
        /// The composite animator editor as the designer reaches it: the game started to its main
        /// menu, the window editor opened, and its own controls driven through the Input stand-in.
        /// </summary>
        [Collection("GameContext"), Trait("Start", "Game")]
        public class FromTheWindowEditor
        {
            /// <summary>The field names the animator: Enter on an existing name loads it.</summary>
            private static void enterName(ni.game.based.ui.InputFieldObject field, string name)
            {
                field.setText(name);
                field.gameObject.GetComponentInChildren<TMPro.TMP_InputField>().onEndEdit.Invoke(name);
                run(3);
            }

            /// <summary>
            /// rbg3 is loaded by its name, the palette's decor.stone Ctrl+clicked in as a part and
            /// dragged, Save writes the composite under the field's new name, Ctrl+R reloads the
            /// animators, and the composite loads with the stone where it was dragged.
            /// </summary>
            [Fact]
            public void AnimatorLoadedGetsAPartDraggedAndIsSavedUnderANewName()
            {
                string index = "Assets/Resources/Common/Animation/meshAnimator.txt";
                string indexText = File.ReadAllText(index);
                string saved = MeshAnimatorEditor.GetCustomAnimationPath("windowcomposite");
                try
                {
                    startGame();
                    var main = openEditor(null);
                    var field = main.findChildByNameAndTypeDeep<ni.game.based.ui.InputFieldObject>("LevelNumberInputField");
                    MeshAnimatorEditor editor = ni.leveleditor.CheatManager.getMeshAnimatorEditor();

                    enterName(field, "rbg3");
                    Assert.True(GameContext.isMeshAnimatorEditor());
                    Assert.Equal(new[] { "Main", "rbg3" }, editor.PartNames.ConvertAll(name => name.String));

                    click(paletteButton("decor.stone"));
                    controlClick(1100, 300);
                    Transform stone = editor.GetPartEntity(Str.create("decor.stone")).getComponent<EntityTransform>(EntityTransform.index).GetBaseObject().transform;
                    Vector3 placed = stone.localPosition;

                    // Dragged 100 px right and 50 px down, as the host's drag line does.
                    drag(1105, 305, 1205, 255, 10);
                    Vector3 moved = stone.localPosition;
                    Assert.True(moved.x > placed.x + 0.5f && moved.y < placed.y - 0.2f, "dragged from " + placed + " to " + moved);

                    field.setText("windowcomposite");
                    click(main.findChildByNameAndTypeDeep<ni.ui.controls.ButtonControl>("SaveButton"));
                    Assert.True(File.Exists(saved));
                    Assert.Contains("\"Animation/custom/windowcomposite\"", File.ReadAllText(index));
                    // The plain animator's sequences are the composite's, each written once.
                    Assert.Single(System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(saved), "\"name\" : \"new\""));

                    Input.feedKey(KeyCode.LeftControl);
                    EngineLoop.RunFrame();
                    Input.feedKey(KeyCode.LeftControl);
                    Input.feedKey(KeyCode.R);
                    run(3);
                    enterName(field, "windowcomposite");
                    Assert.Equal(new[] { "Main", "rbg3", "decor.stone" }, editor.PartNames.ConvertAll(name => name.String));
                    Vector3 reloaded = editor.GetPartEntity(Str.create("decor.stone")).getComponent<EntityTransform>(EntityTransform.index)
                        .GetBaseObject().transform.localPosition;
                    Assert.Equal(moved.x, reloaded.x, 3);
                    Assert.Equal(moved.y, reloaded.y, 3);
                }
                finally
                {
                    File.Delete(saved);
                    File.WriteAllText(index, indexText);
                    File.Delete(ConfigFile);
                }
            }
        }
    }
}
