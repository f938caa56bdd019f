using System.IO;
using Animation2;
using App;
using App.Processing;
using ni.ui;
using ni.ui.shortcuts;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Keyboard shortcuts: a combination is written as "Ctrl+Shift+F5" (modifiers in any order,
    /// the key last, by its KeyCode name), an action may list several separated by ';', and a
    /// pressed key runs every enabled shortcut whose modifiers match exactly the ones held.
    /// </summary>
    [Collection("GameContext")]
    public class ShortcutTests
    {
        private const string CustomShortcutsFile = "Assets/Resources/Common/Config/customshortcuts.txt";

        private static void press(KeyCode key)
        {
            GameContext.eventRouter.fireEvent(new KeyDownEvent(key));
        }

        [Fact]
        public void CombinationTextGivesTheKeyAndTheModifierGroup()
        {
            Assert.Equal(KeyCode.F5, ShortcutManager.getKeyCode(Str.create("Ctrl+Shift+F5")));
            // Ctrl, Alt and Shift are the bits 4, 2 and 1, whatever their order in the text.
            Assert.Equal(5, ShortcutManager.calculateGroup(Str.create("Ctrl+Shift+F5")));
            Assert.Equal(5, ShortcutManager.calculateGroup(Str.create("Shift+Ctrl+F5")));
            Assert.Equal(7, ShortcutManager.calculateGroup(Str.create("Alt+Shift+Ctrl+A")));
            Assert.Equal(0, ShortcutManager.calculateGroup(Str.create("F6")));
            Assert.Equal(KeyCode.F6, ShortcutManager.getKeyCode(Str.create("F6")));
            Assert.Equal(2, ShortcutManager.calculateGroup(false, true, false));
        }

        [Fact]
        public void AShortcutWithoutAnActionIsRefused()
        {
            Assert.Throws<GameDataException>(() => new Shortcut(Str.create("F1"), Str.create("test.none"), null, null));
        }

        [Fact]
        public void AnActionRunsOnlyOnceItsCombinationsAreKnown()
        {
            ShortcutManager manager = new ShortcutManager();
            Str action = Str.create("test.unknown");
            int runs = 0;
            // Nothing is bound to an action without combinations.
            manager.registerShortcutAction(action, () => runs++);
            press(KeyCode.F9);
            Assert.Equal(0, runs);

            manager.registerShortcutCombination(KeyCode.F9, action);
            manager.registerShortcutAction(action, () => runs++);
            press(KeyCode.F9);
            Assert.Equal(1, runs);

            // Unregistering removes the bound shortcuts but keeps the combination for a rebind.
            manager.unRegisterShortcutAction(action);
            press(KeyCode.F9);
            Assert.Equal(1, runs);
            manager.registerShortcutAction(action, () => runs += 10);
            press(KeyCode.F9);
            Assert.Equal(11, runs);
        }

        [Fact]
        public void ConfiguredCombinationsRunTheActionWhenPressed()
        {
            // The game's shared manager is made first, so that only the manager below reads the
            // file written here.
            _ = GameContext.shortcutManager;
            File.WriteAllText(CustomShortcutsFile,
                "{\"shortcuts\":[{\"shortcut\":\"Ctrl+Shift+F5;F6\",\"shortcutAction\":\"test.refresh\"}]}");
            ShortcutManager manager;
            try
            {
                manager = new ShortcutManager();
            }
            finally
            {
                File.Delete(CustomShortcutsFile);
            }

            Str action = Str.create("test.refresh");
            int runs = 0;
            bool enabled = true;
            manager.registerShortcutAction(action, () => runs++, () => enabled);
            // The window manager's tick records the held modifiers that the lookup reads; it
            // needs the scene's camera.
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            try
            {
                press(KeyCode.F6);
                Assert.Equal(1, runs);
                // F5 alone is not one of the combinations.
                press(KeyCode.F5);
                Assert.Equal(1, runs);

                Input.feedKey(KeyCode.LeftControl);
                Input.feedKey(KeyCode.RightShift);
                GameContext.windowManager._tick();
                press(KeyCode.F5);
                Assert.Equal(2, runs);
                // With the modifiers held, F6 is another combination.
                press(KeyCode.F6);
                Assert.Equal(2, runs);
                // A disabled shortcut does not run.
                enabled = false;
                press(KeyCode.F5);
                Assert.Equal(2, runs);
            }
            finally
            {
                // The keys fed to the stand-in are released when the frame ends, and the next
                // tick records the release.
                EngineLoop.RunFrame();
                GameContext.windowManager._tick();
                UnityEngine.Object.DestroyImmediate(camera);
            }

            enabled = true;
            press(KeyCode.F6);
            Assert.Equal(3, runs);
        }

        [Fact]
        public void AnActionListedTwiceInTheConfigurationRunsOncePerPress()
        {
            _ = GameContext.shortcutManager;
            File.WriteAllText(CustomShortcutsFile,
                "{\"shortcuts\":[{\"shortcut\":\"F7\",\"shortcutAction\":\"test.twice\"},{\"shortcut\":\"F8\",\"shortcutAction\":\"test.twice\"}]}");
            try
            {
                new ShortcutManager();
            }
            finally
            {
                File.Delete(CustomShortcutsFile);
            }

            // A configured combination sends the action's shortcut event, which the focused
            // window takes on the window manager's tick.
            NIContainer focus = NIContainerClass.build("focus", 1f, 1f);
            int runs = 0;
            ActionHandler count = () => runs++;
            focus.addShortcutDelegate(Str.create("test.twice"), count);
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            try
            {
                GameContext.windowManager.setFocus(focus);
                press(KeyCode.F7);
                GameContext.windowManager._tick();
                Assert.Equal(1, runs);
                press(KeyCode.F8);
                GameContext.windowManager._tick();
                Assert.Equal(2, runs);
            }
            finally
            {
                GameContext.windowManager.setFocus(null);
                focus.destroy();
                UnityEngine.Object.DestroyImmediate(camera);
            }
        }
    }
}
