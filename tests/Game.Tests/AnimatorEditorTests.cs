using System.IO;
using App;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The designer's animation tools: the tween test scene, whose immediate-mode panels pick an
    /// ease, play it on the cube, and save and load the tween.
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
    }
}
