using System;
using System.Diagnostics;
using App;
using ni.core;
using ni.game.based;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The start that the mission test classes share: each test gets a camera and a Launcher of its
    /// own, as the host makes them, with the class's saves folder (the player made by its first test
    /// stays the current player for the next ones), and starts a level the way the map's start
    /// button does (BaseBootManager.playLevel).
    /// </summary>
    public abstract class MissionSession : IDisposable
    {
        private readonly string myPreviousSaves;
        private readonly BaseBootManager myPreviousBootManager;
        private readonly GameObject myCamera;
        private readonly GameObject myLauncher;

        protected MissionSession(string saves)
        {
            myPreviousSaves = GameContext.ApplicationSavesPath;
            myPreviousBootManager = GameContext.GetBootManager();
            GameContext.SetApplicationSavesPath(saves);
            myCamera = GameSession.newCamera();
            myLauncher = new GameObject("Launcher");
            myLauncher.AddComponent<Launcher>();
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(myLauncher);
            UnityEngine.Object.DestroyImmediate(myCamera);
            GameContext.SetBootManager(myPreviousBootManager);
            GameContext.SetApplicationSavesPath(myPreviousSaves);
            // A lost or won level leaves the gameplay paused, and the other tests' thoughts and
            // tweens stand still while it is.
            TimeManager.SetPauseByLevelLogic(false);
            TimeManager.SetPauseBySystemTopWindow(false);
            TimeManager.SetPauseByTutorial(false);
            TimeManager.SetPauseByPauseWindow(false);
        }

        protected static void frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds, at most the given number; a level load also waits
        /// 2 s of wall-clock time (the path finder's queue), so at least 60 s are given.
        /// </summary>
        protected static bool until(Func<bool> condition, int maxFrames)
        {
            Stopwatch waited = Stopwatch.StartNew();
            for (int i = 0; i < maxFrames || waited.Elapsed.TotalSeconds < 60; i++)
            {
                if (condition()) return true;
                EngineLoop.RunFrame();
            }
            return condition();
        }

        /// <summary>The first active object with the given component (and name, if one is given), or null.</summary>
        protected static T findActive<T>(string name = null) where T : Component
        {
            foreach (GameObject go in EngineLoop.allGameObjects())
            {
                if ((name == null || go.name == name) && go.activeInHierarchy && go.GetComponent<T>() != null) return go.GetComponent<T>();
            }
            return null;
        }

        /// <summary>
        /// A left click at the centre of the part of the object's collider that is on the screen,
        /// as a player (and the host) clicks.
        /// </summary>
        protected static void clickOn(BaseObject target)
        {
            Bounds bounds = target.getCollider().Bounds;
            Vector3 min = Camera.main.WorldToScreenPoint(bounds.min);
            Vector3 max = Camera.main.WorldToScreenPoint(bounds.max);
            float x = (Mathf.Max(min.x, 0f) + Mathf.Min(max.x, Screen.width)) / 2f;
            float y = (Mathf.Max(min.y, 0f) + Mathf.Min(max.y, Screen.height)) / 2f;
            Input.feedClick(x, y, 0);
            frames(5);
        }

        protected static float variable(string name)
        {
            return GameContext.logicManager.getVariable(Str.create(name)).getValue();
        }

        protected static bool isLevelReady(int levelNum)
        {
            LevelObject level = LevelObject.getLevelObject();
            return level != null && level.getLevelNum() == levelNum && !GameContext.IsLoading() && level is EELevelObject ee && ee.isLevelLoaded;
        }

        /// <summary>Boots to the main menu and makes a player where there is none.</summary>
        protected static void toMainMenu()
        {
            Assert.True(until(() => GameContext.GetBootManager() != null && GameObject.Find("mainmenu.window") != null, 3000), "the main menu did not open");
            // As the create-player window makes a player.
            if (GameContext.userProfile.GetUserCount() == 0)
            {
                Assert.True(GameContext.userProfile.CreateUser("Tester"));
                GameContext.userProfile.SetCurrentUser(GameContext.userProfile.GetUserCount() - 1);
                GameContext.userProfile.UpdateGlobalResources();
                GameContext.userProfile.SaveProfile(false);
            }
        }

        /// <summary>Level 1 opens with its briefing comic: Next on each of its two frames.</summary>
        protected static void clickThroughBriefingComic()
        {
            ComicsWindow comics = null;
            Assert.True(until(() => (comics = findActive<ComicsWindow>()) != null, 3000), "no briefing comic");
            frames(5);
            clickOn(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
            clickOn(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
        }

        /// <summary>
        /// Boots to the main menu, makes a player, starts the level and clicks past its start text
        /// (level 1: its briefing comic first, and its tutorial's window after).
        /// </summary>
        protected static void startLevel(int levelNum)
        {
            toMainMenu();
            GameContext.GetBootManager().playLevel(levelNum.ToString());
            if (levelNum == 1)
            {
                clickThroughBriefingComic();
            }
            Assert.True(until(() => isLevelReady(levelNum), 3000), "level " + levelNum + " did not load");
            rescueteam.ui.RescueTeamTutorialWindow tutorial = null;
            if (levelNum == 1)
            {
                // Then its tutorial: the hint, the arrow at the build button and the tutorial
                // window, which a click closes.
                Assert.True(until(() => (tutorial = findActive<rescueteam.ui.RescueTeamTutorialWindow>()) != null && tutorial.isActive(), 600), "no tutorial window");
                frames(30);
            }
            // The level waits for a first click before its time runs; the tutorial window waits
            // for the next.
            Input.feedClick(835, 470, 0);
            frames(30);
            if (tutorial != null) Input.feedClick(835, 470, 0);
            frames(5);
            Assert.True(tutorial == null || until(() => !tutorial.isActive(), 300), "the tutorial window stayed");
        }
    }
}
