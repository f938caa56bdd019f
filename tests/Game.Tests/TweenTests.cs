/*
 * Tests the ease curves looked up by name through EaseFunctions, and tweens that
 * TweenEngine.update advances on TimeManager's clock, alone, chained, repeating or started partway
 * through. ourClock is a static fake real-time clock that only moves forward: startClock hands it
 * to TimeManager, and each runFrame advances it by 0.25 s before the engine updates. The engine is
 * static, so every test either lets its tween complete and drop out or removes it. The scene test
 * drives the host's GameObjects with EngineLoop frames and the GUILayout fields.
 */
using System.Collections.Generic;
using System.IO;
using App;
using ni.tween;
using ni.tween.ease;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The tweens: the ease curves, and tweens that the tween engine advances frame by frame on
    /// the time manager's clock, alone or one after another in a chain.
    /// </summary>
    [Collection("GameContext")]
    public class TweenTests
    {
        /// <summary>
        /// The clock is never reset between tests, so each engine test calls startClock to line
        /// TimeManager up with it before adding a tween.
        /// </summary>
        private static float ourClock = 1000f;

        /// <summary>A frame of 0.25 s on the real-time clock, then the engine's update.</summary>
        private static void runFrame()
        {
            ourClock += 0.25f;
            // Every expected value below assumes the engine sees a step of 0.25 s per frame.
            TimeManager.UpdateDeltaTime(ourClock);
            TweenEngine.update();
        }

        private static void startClock()
        {
            TimeManager.SetRealtimeSinceStartup(ourClock);
        }

        private static void assertValues(float[] expected, List<float> actual)
        {
            Assert.Equal(expected.Length, actual.Count);
            for (int i = 0; i < expected.Length; i++)
            {
                // The values are compared to 4 decimal places because the eases' float arithmetic
                // leaves small rounding errors.
                Assert.Equal(expected[i], actual[i], 4);
            }
        }

        public static IEnumerable<object[]> RegisteredEases()
        {
            for (int i = 0; i < EaseFunctions.getTweenEaseFuncCount(); i++)
            {
                string name = EaseFunctions.getTweenEaseFuncString(i).String;
                // punch starts and ends at 0 rather than at the start and finish values, so it
                // gets its own test.
                if (name != "EaseElastic.punch")
                {
                    yield return new object[] { name };
                }
            }
        }

        [Theory]
        [MemberData(nameof(RegisteredEases))]
        public void EveryEaseRunsFromTheStartValueToTheFinishValue(string name)
        {
            TweenEaseFunc ease = EaseFunctions.getTweenEaseFuncFromString(ni.utils.str.Str.create(name));

            // The arguments are (time, duration, start, change): at time 0 the result is the
            // start, 10, and at time 2, the full duration, it is 10 + 5 = 15.
            Assert.Equal(10f, ease(0f, 2f, 10f, 5f), 4);
            Assert.Equal(15f, ease(2f, 2f, 10f, 5f), 4);
        }

        [Theory]
        [InlineData("EaseLinear.easeNone", 12.5f)]
        [InlineData("EaseQuadratic.easeIn", 11.25f)]
        [InlineData("EaseQuadratic.easeOut", 13.75f)]
        [InlineData("EaseCubic.easeIn", 10.625f)]
        [InlineData("EaseCubic.easeOut", 14.375f)]
        [InlineData("EaseBounce.easeOut", 13.828125f)]
        [InlineData("EaseQuadratic.easeInOut", 12.5f)]
        public void AnEaseIsAtItsCurveInTheMiddle(string name, float middle)
        {
            TweenEaseFunc ease = EaseFunctions.getTweenEaseFuncFromString(ni.utils.str.Str.create(name));

            // At time 1 of 2, t is 0.5. Linear gives 10 + 5 * 0.5 = 12.5, quadratic in gives 10 +
            // 5 * 0.25 = 11.25, quadratic out gives 10 + 5 * 0.75 = 13.75, and cubic in and out
            // give 10 + 5 * 0.125 and 10 + 5 * 0.875.
            Assert.Equal(middle, ease(1f, 2f, 10f, 5f), 4);
        }

        [Fact]
        public void PunchShakesAroundZeroAndComesBackToIt()
        {
            Assert.Equal(0f, EaseElastic.punch(0f, 2f, 10f, 5f));
            Assert.Equal(0f, EaseElastic.punch(2f, 2f, 10f, 5f));
            Assert.NotEqual(0f, EaseElastic.punch(1f, 2f, 10f, 5f));
        }

        [Fact]
        public void AnEaseIsFoundByTheNameMadeFromIt()
        {
            TweenEaseFunc ease = EaseQuadratic.easeOut;
            // The representation is the "Class.method" form that getTweenEaseFuncFromString
            // accepts.
            string name = EaseFunctions.getTweenEaseFuncRepresentation(ease);

            Assert.Equal("EaseQuadratic.easeOut", name);
            Assert.Equal(13.75f, EaseFunctions.getTweenEaseFuncFromString(ni.utils.str.Str.create(name))(1f, 2f, 10f, 5f), 4);
        }

        [Fact]
        public void TheEngineRunsAChainToItsEndTweenAfterTween()
        {
            startClock();
            List<float> values = new List<float>();
            int completed = 0;
            // The tween runs for 1 s from 0 to 10, so each 0.25 s frame adds 2.5.
            TweenChain chain = new TweenChain(new Tween(1f, 0f, 10f, EaseLinear.easeNone, value => values.Add(value)));
            // The second tween goes on from the first one's finish value, 10, down to 4.
            chain.chain(1f, 4f);
            chain.setTweenCompletedDelegate(() => completed++);
            TweenEngine.addTween(chain);

            for (int frame = 0; frame < 7; frame++)
            {
                runFrame();
            }

            assertValues(new float[] { 2.5f, 5f, 7.5f, 10f, 8.5f, 7f, 5.5f, 4f }, values);
            Assert.True(chain.isCompleted());
            // The chain's delegate fires once, at the end of the whole chain, not after each
            // tween.
            Assert.Equal(1, completed);

            // The engine drops a finished tween on its next update.
            Assert.True(TweenEngine.contains(chain));
            runFrame();
            Assert.False(TweenEngine.contains(chain));
            Assert.Equal(8, values.Count);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void ATweenThatOverrunsItsDurationEndsExactlyOnItsFinishValue()
        {
            startClock();
            List<float> values = new List<float>();
            // The tween runs for 0.6 s from 0 to 6, at 10 per second. The third frame reaches 0.75
            // s, past the end, so the value is held at 6.
            Tween tween = new Tween(0.6f, 0f, 6f, EaseLinear.easeNone, value => values.Add(value));
            TweenEngine.addTween(tween);

            runFrame();
            runFrame();
            runFrame();

            assertValues(new float[] { 2.5f, 5f, 6f }, values);
            Assert.True(tween.isCompleted());
            // 0.75 - 0.6 leaves 0.15 s beyond the duration.
            Assert.Equal(0.15f, tween.remainingTime(), 4);
            runFrame();
            Assert.False(TweenEngine.contains(tween));
        }

        [Fact]
        public void ATweenSetToAStartTimeGoesOnFromThere()
        {
            startClock();
            List<float> values = new List<float>();
            // The tween runs at 1 per second, so after 1 s the frames give 1.25 and then 1.5.
            Tween tween = new Tween(2f, 0f, 2f, EaseLinear.easeNone, value => values.Add(value));
            // As an animation with a random start offset sets it: 1 s into its 2 s.
            tween.setCurrentTime(1f, true);
            TweenEngine.addTween(tween);

            runFrame();
            runFrame();

            assertValues(new float[] { 1.25f, 1.5f }, values);
            Assert.False(tween.isCompleted());
            // The tween is not complete, so it has to be removed or it would stay in the static
            // engine.
            TweenEngine.removeTween(tween);
        }

        [Fact]
        public void ARepeatableTweenStartsOverInsteadOfCompleting()
        {
            startClock();
            List<float> values = new List<float>();
            int completed = 0;
            // At 2 per second, each 0.5 s run takes two frames, 0.5 then 1, and then starts over.
            Tween tween = new Tween(0.5f, 0f, 1f, EaseLinear.easeNone, value => values.Add(value));
            tween.repeatable(true);
            tween.setTweenCompletedDelegate(() => completed++);
            TweenEngine.addTween(tween);

            for (int frame = 0; frame < 4; frame++)
            {
                runFrame();
            }

            assertValues(new float[] { 0.5f, 1f, 0.5f, 1f }, values);
            Assert.False(tween.isCompleted());
            Assert.Equal(0, completed);
            Assert.True(TweenEngine.contains(tween));
            TweenEngine.removeTween(tween);
        }

        /// <summary>
        /// The host's tween scene: the values panel's fields, typed into as the host's field lines
        /// do, name the tween and set its duration and values; it plays with them (x from -4 to 6
        /// in 1 s), is saved under its name, and loads again over other typed values.
        /// </summary>
        [Fact]
        public void ATweenTypedIntoTheSceneFieldsPlaysAndIsSavedAndLoadedUnderItsName()
        {
            // The scene's camera, cube and controller, as the host makes them.
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            GameObject cube = new GameObject("Cube");
            cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            TweenController controller = new GameObject("TweenController").AddComponent<TweenController>();
            controller.cube = cube.transform;
            try
            {
                EngineLoop.RunFrame();
                GUILayout.type("Name:", "Slide");
                GUILayout.type("duration:", "1");
                GUILayout.type("startValue:", "-4");
                GUILayout.type("endValue:", "6");
                GUILayout.press("play current tween");
                GUILayout.press("Save Tween");
                for (int i = 0; i <= 30; i++) EngineLoop.RunFrame();
                // x = 1 is halfway from -4 to 6.
                Assert.Equal(1f, cube.transform.position.x, 2);
                // The file is named from the Name field and written in JsonSerializer's indented
                // form, with " : " between key and value.
                Assert.Contains("\"finishValue\" : 6", File.ReadAllText("Assets/Resources/Tweens/Slide.txt"));

                GUILayout.type("duration:", "3");
                GUILayout.type("startValue:", "0");
                GUILayout.press("Load File");
                EngineLoop.RunFrame();
                GUILayout.press("play current tween");
                for (int i = 0; i <= 45; i++) EngineLoop.RunFrame();
                // 3.5 is three quarters of the way along the saved -4 to 6.
                Assert.Equal(3.5f, cube.transform.position.x, 2);
            }
            finally
            {
                // The chain is cleared and a frame is run before the objects are destroyed, and
                // the saved file is deleted so the next run starts without Slide.txt.
                GUILayout.press("clear chain");
                EngineLoop.RunFrame();
                Object.DestroyImmediate(controller.gameObject);
                Object.DestroyImmediate(cube);
                Object.DestroyImmediate(camera);
                File.Delete("Assets/Resources/Tweens/Slide.txt");
            }
        }

        [Fact]
        public void DestroyingATweenCallsItsCompletedDelegateOnce()
        {
            int completed = 0;
            Tween tween = new Tween(1f, 0f, 1f, EaseLinear.easeNone, value => { });
            tween.setTweenCompletedDelegate(() => completed++);

            tween.destroy();
            // A second destroy must not call the delegate again, so completed stays at 1.
            tween.destroy();

            Assert.True(tween.isCompleted());
            Assert.Equal(1, completed);
        }
    }
}
