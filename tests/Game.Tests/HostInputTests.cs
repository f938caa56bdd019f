using System;
using System.Collections.Generic;
using App;
using Collections;
using ni.animation;
using ni.animation.mesh;
using ni.game.based;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using rescueteam.ui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game's jobs that the host's input reaches, fed as the host feeds them, a frame at a
    /// time: the mouse moved over a button puts it in its hover state, and a chord pressed as a
    /// player presses it runs the shortcut that the shipped shortcuts file binds to it. Also the
    /// dispatch that such input makes: a listener may dispatch another event while it runs.
    /// </summary>
    [Collection("GameContext")]
    public class HostInputTests
    {
        /// <summary>One frame as the game runs it: the window manager reads the input, the jobs run, the frame ends.</summary>
        private static void frame()
        {
            GameContext.windowManager._tick();
            GameContext.jobProcessor.Update();
            EngineLoop.RunFrame();
        }

        /// <summary>The scene's camera and the options window, with the views read as the boot reads them.</summary>
        private static void withOptionsWindow(Action<RescueTeamOptionsWindow> job)
        {
            if (GameContext.locale.GetValue() == null) GameContext.locale.SetKey(Str.create("en"));
            if (!AnimatorRegistry.isObjectExists(Str.create("settings.window"))) GameContext.LoadData();
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.AddComponent<Camera>();
            RescueTeamOptionsWindow window = AnimatorRegistry.createFromJson<RescueTeamOptionsWindow>(Str.create("settings.window"));
            try
            {
                job(window);
            }
            finally
            {
                window.destroy();
                UnityEngine.Object.DestroyImmediate(camera);
                // Nothing stays held for the next test.
                Input.feedUp(0f, 0f);
                EngineLoop.RunFrame();
            }
        }

        /// <summary>A point inside the control, a little right of and below its left-top corner.</summary>
        private static Vector3 inside(Component control)
        {
            return Camera.main.WorldToScreenPoint(control.transform.position) + new Vector3(8f, -8f, 0f);
        }

        [Fact]
        public void MovingTheMouseOverAButtonShowsItsHover()
        {
            withOptionsWindow(window =>
            {
                ButtonControl back = window.findChildByNameAndTypeDeep<MeshAnimator>("backButtonItem")
                    .findChildByNameAndTypeDeep<ButtonControl>("button");
                Vector3 over = inside(back);
                Input.feedMove(over.x, over.y);
                frame();
                Assert.True(back.isHovered());
                // The pointer stays where it was put, so the hover holds on the next frame.
                frame();
                Assert.True(back.isHovered());
                Input.feedMove(1f, 1f);
                frame();
                Assert.False(back.isHovered());
            });
        }

        [Fact]
        public void AChordRunsTheShortcutBoundToIt()
        {
            // The shipped shortcuts file binds Ctrl+F2 to completing the level.
            Str action = Str.create("cheat.levelCompleted");
            int runs = 0;
            bool active = true;
            GameContext.shortcutManager.registerShortcutAction(action, () => runs++, () => active);
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            try
            {
                // A player's chord: the modifier goes down first, the key while it is held.
                Input.feedKey(KeyCode.LeftControl);
                frame();
                Input.feedKey(KeyCode.LeftControl);
                Input.feedKey(KeyCode.F2);
                frame();
                Assert.Equal(1, runs);
                // F2 alone is not the chord.
                frame();
                Input.feedKey(KeyCode.F2);
                frame();
                Assert.Equal(1, runs);
            }
            finally
            {
                // Left disabled, so that no other test runs it.
                active = false;
                frame();
                UnityEngine.Object.DestroyImmediate(camera);
            }
        }

        [Fact]
        public void AListenerThatDispatchesAnotherEventLetsTheNextListenerRun()
        {
            BaseObject a = BaseObject.createObject<BaseObject>();
            BaseObject b = BaseObject.createObject<BaseObject>();
            try
            {
                List<string> calls = new List<string>();
                ItemList<BaseObject> toA = new ItemList<BaseObject>(1);
                toA.add(a);
                ItemList<BaseObject> toB = new ItemList<BaseObject>(1);
                toB.add(b);
                b.addCaptureListener(EventDispatcher._hoverEnterEvent, evt => calls.Add("b"));
                a.addCaptureListener(EventDispatcher._leftClickEvent, evt =>
                {
                    calls.Add("a1");
                    EventDispatcher.dispatch(toB, EventDispatcher.hoverEnterEvent(), false);
                });
                a.addCaptureListener(EventDispatcher._leftClickEvent, evt => calls.Add("a2"));
                EventDispatcher.dispatch(toA, EventDispatcher.leftClickEvent(), false);
                Assert.Equal(new[] { "a1", "b", "a2" }, calls);
            }
            finally
            {
                a.destroy();
                b.destroy();
            }
        }
    }
}
