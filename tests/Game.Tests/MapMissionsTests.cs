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
    [Collection("GameContext"), Trait("Start", "Game")]
    public class MapMissionsTests : IDisposable
    {
        /// <summary>
        /// The game is started once for these tests (its statics live as long as the process);
        /// between tests it is put to sleep, and each test starts on the base level with its
        /// player's progress reset as the game's own reset does.
        /// </summary>
        private static GameObject ourCamera;
        private static GameObject ourLauncher;
        private static readonly string ourSaves = Path.Combine(Path.GetTempPath(), "map-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string myPreviousSaves;

        public MapMissionsTests()
        {
            myPreviousSaves = GameContext.ApplicationSavesPath;
            GameContext.SetApplicationSavesPath(ourSaves);
            if (ourLauncher == null)
            {
                ourCamera = new GameObject("Main Camera");
                ourCamera.tag = "MainCamera";
                ourCamera.transform.position = new Vector3(0f, 0f, -10f);
                ourCamera.AddComponent<Camera>();
                ourLauncher = new GameObject("Launcher");
                ourLauncher.AddComponent<Launcher>();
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
            else
            {
                ourCamera.SetActive(true);
                ourLauncher.SetActive(true);
            }
            GameContext.userProfile.SwitchToLastUser();
            LevelObject previous = LevelObject.getLevelObject();
            RescueTeamBootManager.openBaseLevel();
            waitForLevel(71, previous);
        }

        public void Dispose()
        {
            ourLauncher.SetActive(false);
            ourCamera.SetActive(false);
            // The game leaves its level paused; the other tests run with the time going.
            TimeManager.SetPauseByLevelLogic(false);
            TimeManager.SetPauseBySystemTopWindow(false);
            TimeManager.SetPauseByTutorial(false);
            TimeManager.SetPauseByPauseWindow(false);
            GameContext.SetApplicationSavesPath(myPreviousSaves);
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
        /// thread, which counts real time, so the limit is in seconds, and wide: a loaded machine
        /// (CI's) makes a level's first frames take many of them.
        /// </summary>
        private static void waitFor(Func<bool> condition, int seconds = 90)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                frames(10);
            }
            frames(10);
        }

        /// <summary> Waits until a level other than the given one has loaded and has that number. </summary>
        private static void waitForLevel(int levelNum, LevelObject previous)
        {
            waitFor(() => LevelObject.getLevelObject() != null && LevelObject.getLevelObject() != previous
                          && LevelObject.getLevelObject().getLevelNum() == levelNum && LevelManager.InLevel);
            // The screen's shade fades out in half a second and takes the clicks until then.
            frames(60);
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
            readTheComic();
        }

        private static void readTheComic()
        {
            ComicsWindow comics = null;
            waitFor(() => (comics = find<ComicsWindow>()) != null);
            Assert.Equal("%comics_briefing1_frame1%", text(comics, "ComicsText"));
            click(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
            Assert.Equal("%comics_briefing1_frame2%", text(comics, "ComicsText"));
            click(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
            waitForLevel(1, null);
        }

        private static void playLevelOneFromTheMap()
        {
            MapWindowNew map = openMap();
            click(button<RescueTeamLevelButtonControl>(map, "levelButton1").Back);
            acceptAndReadTheComic(StartLevelWindowClass.getInstance());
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
            LevelObject mission = LevelObject.getLevelObject();
            RescueTeamBootManager.openBaseLevel();
            waitForLevel(71, mission);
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

            // The pointer over level 1 shows its info popup (a right click only moves the pointer
            // there, the stand-in's input has no bare move).
            Bounds back = level1.Back.getCollider().Bounds;
            Vector3 point = Camera.main.WorldToScreenPoint(back.center);
            Input.feedClick(point.x, point.y, 1);
            frames(5);
            RescueTeamLevelInfoPopup info = LevelInfoPopupClass<RescueTeamLevelInfoPopup>.getInstance();
            Assert.True(info.gameObject.activeInHierarchy);
            Assert.Equal(level1.Title.String, text(info, "title"));

            // Level 1's start window shows its name and its reward, two resources.
            click(level1.Back);
            Assert.False(info.isActive());
            StartLevelWindow start = StartLevelWindowClass.getInstance();
            Assert.True(start.isActive());
            Assert.Equal(level1.Title.String, text(start, "title"));
            IconTextContainer profit = start.findChildByNameAndTypeDeep<BaseObject>("provide").findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");
            Assert.Equal(2, profit.getChildren().GetCount());

            acceptAndReadTheComic(start);
            Assert.IsType<RescueTeamLevel>(LevelObject.getLevelObject());
        }

        [Fact]
        public void LevelTwoNamesTheMissingTraineeUntilLevelOneIsWonAndOneIsHired()
        {
            MapWindowNew map = openMap();
            click(button<RescueTeamLevelButtonControl>(map, "levelButton2").Back);
            RTMapMissingRequirementsPopup missing = RTMapMissingRequirementsPopupClass.getInstance();
            Assert.True(missing.isActive());
            Assert.False(StartLevelWindowClass.getInstance().isActive());
            IconTextDescriptionContainer items = missing.findChildByNameAndTypeDeep<IconTextDescriptionContainer>("itemsContainer");
            Assert.Equal(1, items.getChildren().GetCount());
            Assert.Equal("1", text(items, "text"));
            Assert.Equal("%firemantrainee%", text(items, "description"));
            map.openWindow();
            frames(5);

            // Level 1's first win lets the base train a fireman trainee.
            Assert.Equal(0, LogicHelper.getBoughtWorkersLimit(Str.create("firemantrainee")));
            playLevelOneFromTheMap();
            winAndGoBackToBase();
            Assert.True(LogicHelper.isLevelWasCompleted(1));
            Assert.Equal(1, LogicHelper.getBoughtWorkersLimit(Str.create("firemantrainee")));
            // What the training center's hire button does.
            BuyItemUtil.buyWorker(Str.create("firemantrainee"), 0);

            map = openMap();
            Assert.False(button<RescueTeamLevelButtonControl>(map, "levelButton1").isActive());
            click(button<RescueTeamLevelButtonControl>(map, "levelButton2").Back);
            StartLevelWindow start = StartLevelWindowClass.getInstance();
            Assert.True(start.isActive());
            Assert.True(start.findChildByNameAndTypeDeep<ButtonControl>("acceptButton").isButtonEnabled());
            clickAccept(start);
            waitForLevel(2, null);
        }

        [Fact]
        public void AutoMissionSentWithAWorkerPaysItsRewardAfterItsTime()
        {
            // Two workers hired at the base, as the training center hires them.
            BuyItemUtil.buyWorker(Str.create("worker"), 0);
            BuyItemUtil.buyWorker(Str.create("worker"), 0);
            int coins = GameContext.userProfile.GetInt("GLOBAL_COINS");

            MapWindowNew map = openMap();
            RescueTeamAutoLevelButtonControl auto = button<RescueTeamAutoLevelButtonControl>(map, "autoMissionButton");
            // The pointer over the button shows the mission's info popup (a right click moves it).
            Vector3 point = Camera.main.WorldToScreenPoint(auto.Back.getCollider().Bounds.center);
            Input.feedClick(point.x, point.y, 1);
            frames(60);
            AutoMissionInfoPopup info = AutoMissionInfoPopupClass.getInstance();
            Assert.True(info.gameObject.activeInHierarchy);
            Assert.Equal("00:10", text(info.findChildByNameAndTypeDeep<BaseObject>("timer"), "text"));
            click(auto.Back);
            AutoMissionWindow window = AutoMissionWindowClass.getInstance();
            Assert.True(window.isActive());
            Assert.Equal("00:10", text(window.findChildByNameAndTypeDeep<BaseObject>("timer"), "text"));
            WorkerCountControl workers = null;
            window.forEachChildren<WorkerCountControl>(control =>
            {
                if (control.WorkerRole.String == "worker")
                {
                    workers = control;
                }
                return true;
            }, true);
            ButtonControl inc = workers.findChildByNameAndTypeDeep<ButtonControl>("incButton");
            click(inc);
            Assert.Equal(1, workers.SelectedWorkersCount);
            clickAccept(window);

            Assert.False(window.isActive());
            Assert.Equal(1, LogicHelper.getReservedWorkersCount(Str.create("worker")));
            Assert.NotNull(GameContext.userProfile.GetObject("autoMissions").getObject("101"));
            Assert.Equal("%missionIsRunning%", text(auto, "title"));

            // Ten seconds of the game's time, then the button collects the mission.
            frames(11 * 60);
            Assert.Equal("%missionCompleted%", text(auto, "title"));
            click(auto.Back);
            Assert.Equal(0, LogicHelper.getReservedWorkersCount(Str.create("worker")));
            Assert.True(LogicHelper.isLevelWasCompleted(101));
            Assert.Equal(1, GameContext.userProfile.GetInt("automissionsCompleted"));
            Assert.True(GameContext.userProfile.GetInt("GLOBAL_COINS") > coins);
            Assert.Null(GameContext.userProfile.GetObject("autoMissions").getObject("101"));
        }

        [Fact]
        public void ArchiveListsLevelOneOnceWonAndReplaysIt()
        {
            playLevelOneFromTheMap();
            winAndGoBackToBase();

            MapWindowNew map = openMap();
            click(map.findChildByNameAndTypeDeep<BaseObject>("archiveButtonItem").findChildByNameAndTypeDeep<ButtonControl>("button"));
            LevelArchiveWindow archive = map.findChildByNameAndTypeDeep<LevelArchiveWindow>("archiveWindow");
            Assert.True(archive.isActive());
            LevelItemControl item = null;
            int items = 0;
            archive.forEachChildren<LevelItemControl>(control =>
            {
                item = control;
                items++;
                return true;
            }, true);
            Assert.Equal(1, items);
            Assert.Equal(StringUtils.createLevelKey(1), item.LevelName.getText());

            click(item.ReplayButton);
            readTheComic();
            Assert.True(LogicHelper.isLevelWasCompleted(1));
        }
    }
}
