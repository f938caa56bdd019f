using System;
using System.IO;
using App;
using ni.core;
using ni.game.based;
using ni.ui.controls;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Playing a mission: the game is started as the host starts it (a camera and the Launcher,
    /// frames of the stand-in), a player is made, and level 1 is started the way the map's button
    /// starts it (BaseBootManager.playLevel).
    /// </summary>
    [Collection("GameContext")]
    public class MissionPlayTests : IDisposable
    {
        private readonly string mySaves = Path.Combine(Path.GetTempPath(), "mission-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string myPreviousSaves;
        private readonly GameObject myCamera;
        private readonly GameObject myLauncher;

        public MissionPlayTests()
        {
            myPreviousSaves = GameContext.ApplicationSavesPath;
            GameContext.SetApplicationSavesPath(mySaves);
            myCamera = new GameObject("Main Camera");
            myCamera.tag = "MainCamera";
            myCamera.transform.position = new Vector3(0f, 0f, -10f);
            myCamera.AddComponent<Camera>();
            myLauncher = new GameObject("Launcher");
            myLauncher.AddComponent<Launcher>();
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(myLauncher);
            UnityEngine.Object.DestroyImmediate(myCamera);
            GameContext.SetApplicationSavesPath(myPreviousSaves);
            if (Directory.Exists(mySaves))
            {
                Directory.Delete(mySaves, true);
            }
        }

        private static void frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        /// <summary>Runs frames until the condition holds, at most the given number.</summary>
        private static bool until(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                EngineLoop.RunFrame();
            }
            return condition();
        }

        private static bool isLevelReady(int levelNum)
        {
            LevelObject level = LevelObject.getLevelObject();
            return level != null && level.getLevelNum() == levelNum && !GameContext.IsLoading() && level is EELevelObject ee && ee.isLevelLoaded;
        }

        /// <summary>Boots to the main menu, makes a player, starts the level and clicks past its start text.</summary>
        private static void startLevel(int levelNum)
        {
            Assert.True(until(() => GameContext.GetBootManager() != null && GameObject.Find("mainmenu.window") != null, 3000), "the main menu did not open");
            if (!GameContext.userProfile.HasUsers())
            {
                Assert.True(GameContext.userProfile.CreateUser("Tester"));
                GameContext.userProfile.SetCurrentUser(0);
            }
            GameContext.GetBootManager().playLevel(levelNum.ToString());
            Assert.True(until(() => isLevelReady(levelNum), 3000), "level " + levelNum + " did not load");
            // The level waits for a first click before its time runs.
            Input.feedClick(835, 470, 0);
            frames(5);
        }

        private static GameObject find(string path)
        {
            return GameObject.Find(path);
        }

        [Fact]
        public void TheMissionHudShowsItsPanelsButtonsAndTasks()
        {
            startLevel(1);
            Assert.NotNull(find("levelui.panel.leftbottom"));
            foreach (string button in new[] { "levelui.button.buildwindow", "levelui.button.hirecats", "levelui.button.demolish", "levelui.button.craftwindow", "map.button", "levelui.button.taskswindow" })
            {
                Assert.True(find(button) != null, button);
            }
            Assert.NotNull(find("inventory.panel"));
            Assert.NotNull(find("levelui.panel.lefttop"));
        }
    }
}
