using System;
using System.Diagnostics;
using System.IO;
using App;
using ni.core;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.leveleditor;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using rescueteam;
using rescueteam.ui;
using rescueteam.ui.components;
using rescueteam.utils;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The missions on the base level's map: the game is started as the host starts it (a camera
    /// and the Launcher, a new player, Play), the map is opened as its button does, and its level
    /// buttons, start window, briefing comic, missing-requirements popup, auto mission and archive
    /// are clicked where the player clicks them.
    /// </summary>
    [Collection("GameContext")]
    public class MapMissionsTests : IDisposable
    {
        private readonly string mySaves = Path.Combine(Path.GetTempPath(), "map-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string myPreviousSaves;
        private readonly GameObject myCamera;
        private readonly GameObject myLauncher;

        public MapMissionsTests()
        {
            myPreviousSaves = GameContext.ApplicationSavesPath;
            GameContext.SetApplicationSavesPath(mySaves);
            myCamera = new GameObject("Main Camera");
            myCamera.tag = "MainCamera";
            myCamera.transform.position = new Vector3(0f, 0f, -10f);
            myCamera.AddComponent<Camera>();
            myLauncher = new GameObject("Launcher");
            myLauncher.AddComponent<Launcher>();
            frames(250);
            Input.feedClick(342, 484);
            frames(2);
            Input.feedText(new string('\b', 17) + "Tester");
            frames(8);
            Input.feedClick(389, 604);
            frames(40);
            Input.feedClick(198, 796);
            waitFor(() => LevelObject.getLevelObject() is RescueTeamBaseLevel && LevelManager.InLevel);
        }

        public void Dispose()
        {
            foreach (GameObject root in EngineLoop.rootObjects())
            {
                UnityEngine.Object.DestroyImmediate(root);
            }
            // The game leaves its level paused; the other tests run with the time going.
            TimeManager.SetPauseByLevelLogic(false);
            TimeManager.SetPauseBySystemTopWindow(false);
            TimeManager.SetPauseByTutorial(false);
            TimeManager.SetPauseByPauseWindow(false);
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

        /// <summary>
        /// Runs frames until the condition holds. Saving and loading wait for the path finder's
        /// thread, which counts real time, so the limit is in seconds.
        /// </summary>
        private static void waitFor(Func<bool> condition, int seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                frames(10);
            }
            frames(10);
        }

        /// <summary> A left click at the screen centre of the object's collider. </summary>
        private static void click(BaseObject target)
        {
            Bounds bounds = target.getCollider().Bounds;
            Vector3 screen = Camera.main.WorldToScreenPoint(bounds.center);
            Input.feedClick(screen.x, screen.y);
            frames(5);
        }

        private static T find<T>() where T : Component
        {
            foreach (GameObject o in EngineLoop.allGameObjects())
            {
                T component = o.GetComponent<T>();
                if (component != null && o.activeInHierarchy)
                {
                    return component;
                }
            }
            return null;
        }

        private static MapWindowNew openMap()
        {
            // What the base level's map.button does.
            MapWindowNew map = MapWindowNewClass.getInstance();
            map.openWindow();
            frames(5);
            Assert.True(map.isActive());
            return map;
        }

        private static T button<T>(MapWindowNew map, string name) where T : StartLevelButtonControl
        {
            return map.findChildByNameAndTypeDeep<T>(name);
        }

        private static void clickAccept(BaseObject window)
        {
            click(window.findChildByNameAndTypeDeep<BaseObject>("acceptButton"));
        }

        private static string text(BaseObject parent, string name)
        {
            return parent.findChildByNameAndTypeDeep<TextObjectTMP>(name).getText();
        }

        /// <summary>
        /// Accepts level 1's start window, then goes through its briefing comic (Next on each
        /// frame) to the level.
        /// </summary>
        private static void acceptAndReadTheComic(StartLevelWindow start)
        {
            clickAccept(start);
            ComicsWindow comics = null;
            waitFor(() => (comics = find<ComicsWindow>()) != null);
            Assert.Equal("%comics_briefing1_frame1%", text(comics, "ComicsText"));
            click(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
            Assert.Equal("%comics_briefing1_frame2%", text(comics, "ComicsText"));
            click(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
            waitFor(() => LevelObject.getLevelObject() != null && LevelObject.getLevelObject().getLevelNum() == 1);
        }

        /// <summary>
        /// Wins the level being played with the game's own completion (what cheat.levelCompleted
        /// runs) and goes back to the base level as the win popup does.
        /// </summary>
        private static void winAndGoBackToBase()
        {
            // The level starts on the player's first click.
            Input.feedClick(835, 470);
            frames(5);
            CheatManager.cheatLevelCompleted();
            frames(10);
            RescueTeamBootManager.openBaseLevel();
            waitFor(() => LevelObject.getLevelObject() is RescueTeamBaseLevel && LevelManager.InLevel);
        }

        [Fact]
        public void MapListsTheMissionsAndLevelOneStartsAfterItsComic()
        {
            MapWindowNew map = openMap();
            RescueTeamLevelButtonControl level1 = button<RescueTeamLevelButtonControl>(map, "levelButton1");
            RescueTeamLevelButtonControl level2 = button<RescueTeamLevelButtonControl>(map, "levelButton2");
            RescueTeamAutoLevelButtonControl auto = button<RescueTeamAutoLevelButtonControl>(map, "autoMissionButton");
            Assert.True(level1.isActive() && level2.isActive() && auto.isActive());
            Assert.Equal(1, level1.CurrentLevel);
            Assert.Equal(2, level2.CurrentLevel);
            Assert.Equal(101, auto.CurrentLevel);

            // Level 1's start window shows its name and its reward, two resources.
            click(level1.Back);
            StartLevelWindow start = StartLevelWindowClass.getInstance();
            Assert.True(start.isActive());
            Assert.Equal(level1.Title.String, text(start, "title"));
            IconTextContainer profit = start.findChildByNameAndTypeDeep<BaseObject>("provide").findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");
            Assert.Equal(2, profit.getChildren().GetCount());

            acceptAndReadTheComic(start);
            Assert.IsType<RescueTeamLevel>(LevelObject.getLevelObject());
        }
    }
}
