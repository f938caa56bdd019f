using System.IO;
using App;
using Components;
using ni.animation;
using ni.game.based;
using ni.utils.str;
using Spots;
using UnityEngine;
using Xunit;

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
        /// The composite animator editor's job: a plain animator loaded becomes a composite with
        /// it as a part, a part is added and moved, the composite is saved under a new name (which
        /// exports the animators: the index lists the saved file), the animators are reloaded as
        /// cheat.reloadAnimators does, and the saved composite loads with the part where it was moved.
        /// </summary>
        [Fact]
        public void ComposedAnimatorIsSavedAndLoadsWithItsMovedPart()
        {
            if (GameContext.locale.GetValue() == null) GameContext.locale.SetKey(Str.create("en"));
            if (!AnimatorRegistry.isObjectExists(Str.create("_sys_"))) GameContext.LoadData();
            string index = "Assets/Resources/Common/Animation/meshAnimator.txt";
            string indexText = File.ReadAllText(index);
            string saved = MeshAnimatorEditor.GetCustomAnimationPath("testcomposite");
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            MeshAnimatorEditor editor = new MeshAnimatorEditor(null);
            try
            {
                editor.LoadAnimator(Str.create("rbg3"));
                Core.Entity part = editor.AddPart(Str.create("rcheck1"), Str.create("rcheck1"), PartTypeEnum.normal, false);
                editor.SelectOnly(part);
                EntityTransform transform = part.getComponent<EntityTransform>(EntityTransform.index);
                transform.SetX(1.5f);
                transform.SetY(-0.5f);
                // The frame's transform step puts the move on the part.
                transform.ApplyChanges();
                editor.SaveAnimator(Str.create("testcomposite"));
                Assert.Contains("\"Animation/custom/testcomposite\"", File.ReadAllText(index));
                // The plain animator's sequences are the composite's, each written once.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(File.ReadAllText(saved), "\"name\" : \"new\""));

                AnimatorRegistry.loadRegistry();
                AnimatorRegistry.loadObjectsData();
                editor.LoadAnimator(Str.create("testcomposite"));
                Assert.Equal(new[] { "Main", "rbg3", "rcheck1" }, editor.PartNames.ConvertAll(name => name.String));
                Vector3 moved = editor.GetPartEntity(Str.create("rcheck1")).getComponent<EntityTransform>(EntityTransform.index)
                    .GetBaseObject().transform.localPosition;
                Assert.Equal(1.5f, moved.x, 3);
                Assert.Equal(-0.5f, moved.y, 3);
            }
            finally
            {
                editor.ResetEditor();
                editor.destroy();
                Object.DestroyImmediate(camera);
                File.Delete(saved);
                File.WriteAllText(index, indexText);
                AnimatorRegistry.loadObjectsData();
            }
        }
    }
}
