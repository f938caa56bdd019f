using System;
using System.Diagnostics;
using System.IO;
using App;
using ni.animation.mesh;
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
    /// and the Launcher, a player, the base level), the map is opened as its button does, and its level
    /// buttons, start window, briefing comic, missing-requirements popup, auto mission and archive
    /// are clicked where the player clicks them.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class MapMissionsTests : MissionSession
    {
        private static readonly string ourSaves = Path.Combine(Path.GetTempPath(), "map-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>Each test starts the game (MissionSession: the player made by the first test stays) and opens the base level.</summary>
        public MapMissionsTests() : base(ourSaves)
        {
            toMainMenu();
            GameContext.userProfile.SwitchToLastUser();
            LevelObject previous = LevelObject.getLevelObject();
            RescueTeamBootManager.openBaseLevel();
            waitForLevel(71, previous);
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

        private static bool inside(Rect view, Bounds list)
        {
            return view.x >= list.min.x && view.xMax <= list.max.x && view.y >= list.min.y && view.yMax <= list.max.y;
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
            clickOn(window.findChildByNameAndTypeDeep<BaseObject>("acceptButton"));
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
            waitFor(() => (comics = findActive<ComicsWindow>()) != null);
            Assert.Equal("%comics_briefing1_frame1%", text(comics, "ComicsText"));
            clickOn(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
            Assert.Equal("%comics_briefing1_frame2%", text(comics, "ComicsText"));
            clickOn(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
            waitForLevel(1, null);
        }

        private static void playLevelOneFromTheMap()
        {
            MapWindowNew map = openMap();
            clickOn(button<RescueTeamLevelButtonControl>(map, "levelButton1").Back);
            acceptAndReadTheComic(StartLevelWindowClass.getInstance());
        }

        /// <summary>
        /// Wins the level being played with the game's own completion (what cheat.levelCompleted
        /// runs) and goes back to the base level with the win popup's Finish: the popup keeps the
        /// level's stars and percent (level 1's afterword dialog comes first, its next button
        /// through its frames).
        /// </summary>
        private static void winAndGoBackToBase()
        {
            // The level starts on the player's first click.
            Input.feedClick(835, 470);
            frames(5);
            CheatManager.cheatLevelCompleted();
            LevelObject mission = LevelObject.getLevelObject();
            Assert.True(until(() => findActive<RescueTeamDialogWindow>("dialog.window") != null || findActive<LevelWinPopup>() != null, 600), "no win popup");
            RescueTeamDialogWindow dialog;
            while ((dialog = findActive<RescueTeamDialogWindow>("dialog.window")) != null)
            {
                ((ButtonControl)dialog.findChildByHierarchyPath("confirmationWindow/buttons/acceptButton/button")).createClickJob();
                frames(5);
            }
            Assert.True(until(() => findActive<LevelWinPopup>() != null, 600), "no win popup");
            ((ButtonControl)findActive<LevelWinPopup>().findChildByHierarchyPath("endItem/button")).createClickJob();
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
            // Each button's icon (LevelsParameters' icon; the auto mission's own one) fills the
            // button's back0.
            ni.core.DataModel data = GameContext.GetBootManager().getGameDataModel();
            Str[] icons = { data.getLevelData(1).Icon, data.getLevelData(2).Icon, Str.create("rtgamemapselectorico2") };
            StartLevelButtonControl[] buttons = { level1, level2, auto };
            for (int i = 0; i < buttons.Length; i++)
            {
                GameSession.assertIconFills(buttons[i].findChildByNameAndTypeDeep<BaseObject>("back0"), buttons[i].Back.getPart(Str.create("icon")), icons[i]);
            }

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
            clickOn(level1.Back);
            Assert.False(info.isActive());
            StartLevelWindow start = StartLevelWindowClass.getInstance();
            Assert.True(start.isActive());
            Assert.Equal(level1.Title.String, text(start, "title"));
            IconTextContainer profit = start.findChildByNameAndTypeDeep<BaseObject>("provide").findChildByNameAndTypeDeep<IconTextContainer>("itemsContainer");
            Assert.Equal(2, profit.getChildren().GetCount());

            acceptAndReadTheComic(start);
            Assert.IsType<RescueTeamLevel>(LevelObject.getLevelObject());
        }

        /// <summary> Where each part of the map's buttons (back, icon, selector, name) shows on the screen. </summary>
        private static string buttonParts(MapWindowNew map)
        {
            string parts = "";
            map.findChildByNameAndTypeDeep<BaseObject>("itemContainer").forEachChildren<BaseObject>(part =>
            {
                parts += part.name + Camera.main.WorldToScreenPoint(part.transform.position) + " ";
                return true;
            }, true);
            return parts;
        }

        [Fact]
        public void MapShowsItsButtonsAndTheirIconsInTheSamePlacesWhenOpenedAgain()
        {
            MapWindowNew map = openMap();
            string first = buttonParts(map);
            map.openWindow();
            frames(5);
            Assert.Equal(first, buttonParts(openMap()));
        }

        [Fact]
        public void LevelTwoNamesTheMissingTraineeUntilLevelOneIsWonAndOneIsHired()
        {
            MapWindowNew map = openMap();
            clickOn(button<RescueTeamLevelButtonControl>(map, "levelButton2").Back);
            RTMapMissingRequirementsPopup missing = RTMapMissingRequirementsPopupClass.getInstance();
            Assert.True(missing.isActive());
            Assert.False(StartLevelWindowClass.getInstance().isActive());
            IconTextDescriptionContainer items = missing.findChildByNameAndTypeDeep<IconTextDescriptionContainer>("itemsContainer");
            Assert.Equal(1, items.getChildren().GetCount());
            Assert.Equal("1", text(items, "text"));
            Assert.Equal("%firemantrainee%", text(items, "description"));
            GameSession.assertFills(items.findChildByNameAndTypeDeep<BaseObject>("iconcontainer"), items, Str.create("firemantrainee"));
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
            clickOn(button<RescueTeamLevelButtonControl>(map, "levelButton2").Back);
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
            clickOn(auto.Back);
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
            // The row's icon (the worker's icon2) fills its slot: the 0.3 x 0.3 that the slot keeps empty.
            NIContainer slot = workers.findChildByNameAndTypeDeep<NIContainer>("iconContainer");
            BaseObject icon = slot.getChildren().GetItem(0);
            GameSession.assertIconFills(slot, icon, LogicHelper.getIcon2Name(workers.WorkerRole));
            Rect drawn = GameSession.box(icon);
            Assert.True(Mathf.Abs(drawn.width - slot.myColliderWidth) < 0.01f && Mathf.Abs(drawn.height - slot.myColliderHeight) < 0.01f, "the worker's icon at " + drawn);
            ButtonControl inc = workers.findChildByNameAndTypeDeep<ButtonControl>("incButton");
            clickOn(inc);
            Assert.Equal(1, workers.SelectedWorkersCount);
            clickAccept(window);

            Assert.False(window.isActive());
            Assert.Equal(1, LogicHelper.getReservedWorkersCount(Str.create("worker")));
            Assert.NotNull(GameContext.userProfile.GetObject("autoMissions").getObject("101"));
            Assert.Equal("%missionIsRunning%", text(auto, "title"));

            // Ten seconds of the game's time, then the button collects the mission.
            frames(11 * 60);
            Assert.Equal("%missionCompleted%", text(auto, "title"));
            // Its "quest ready" marker (an animator that the atlases describe, not the missing-art
            // stand-in) shows on its back.
            Assert.True(ni.animation.AnimatorRegistry.isObjectExists(Str.create("moving.questready")));
            Vector3 marker = auto.findChildByNameAndTypeDeep<MeshAnimator>("moving.questready").transform.position;
            Rect back = GameSession.box(auto.Back);
            Assert.True(marker.x > back.x && marker.x < back.xMax && marker.y > back.y && marker.y < back.yMax);
            // The pointer over it shows the completed popup, its workers line with the worker's icon in its slot.
            Input.feedClick(point.x, point.y, 1);
            frames(60);
            CompletedMissionInfoPopup completed = CompletedMissionInfoPopupClass.getInstance();
            Assert.True(completed.gameObject.activeInHierarchy);
            IconTextControl sent = completed.findChildByNameAndTypeDeep<IconTextContainer>("workersContainer").findChildByNameAndTypeDeep<IconTextControl>("map.icontext.item");
            GameSession.assertFills(sent.getIconContainer(), sent, LogicHelper.getIconName(Str.create("worker")));
            clickOn(auto.Back);
            Assert.Equal(0, LogicHelper.getReservedWorkersCount(Str.create("worker")));
            Assert.True(LogicHelper.isLevelWasCompleted(101));
            Assert.Equal(1, GameContext.userProfile.GetInt("automissionsCompleted"));
            Assert.True(GameContext.userProfile.GetInt("GLOBAL_COINS") > coins);
            Assert.Null(GameContext.userProfile.GetObject("autoMissions").getObject("101"));
        }

        private const string StartDataFile = "Assets/DontCommit/Resources/Common/Config/LevelsStartData.txt";
        private const string ParametersFile = "Assets/DontCommit/Resources/Common/Config/LevelsParameters.txt";

        /// <summary> Reloads the game's data (the debug menu's Reload Data) with the given levels' parameters. </summary>
        private static void reloadWithParameters(string parameters)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ParametersFile));
            File.WriteAllText(ParametersFile, "{\"levelsParameters\": [" + parameters + "]}");
            CheatManager.updateGameData();
        }

        [Fact]
        public void LevelDataKeepsFractionalStartValuesOnACommaCultureAndSkipsAnUnknownProfit()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                Directory.CreateDirectory(Path.GetDirectoryName(StartDataFile));
                File.WriteAllText(StartDataFile, "1\t300\tworker\t2\tfood\t50.5\r\n2\t400\tworker\t1\tfood\t50\r\n");
                reloadWithParameters("{\"name\": 1, \"profit\": \"GLOBAL_COINS+100;GOLD+5\"}, {\"name\": 2, \"profit\": \"HONOR_POINTS+5\"}");
                ni.core.DataModel data = GameContext.GetBootManager().getGameDataModel();
                Assert.Equal(50.5f, data.getLevelData(1).getVariableValue(Str.create("food")));
                Assert.Equal(1, data.getLevelData(1).Profit.GetCount());
                Assert.Equal(1, data.getLevelData(2).Profit.GetCount());
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
                File.Delete(StartDataFile);
                File.Delete(ParametersFile);
            }
        }

        [Fact]
        public void ALevelShownOnlyOnItsConditionsStaysOffTheMapUntilTheyAreMet()
        {
            int honor = GameContext.userProfile.GetInt("HONOR_POINTS");
            try
            {
                GameContext.userProfile.SetInt("HONOR_POINTS", 0);
                reloadWithParameters("{\"name\": 1}, {\"name\": 2, \"showOnlyIfConditionCompleted\": true, \"conditions\": \"HONOR_POINTS=5\"}");
                MapWindowNew map = openMap();
                Assert.False(button<RescueTeamLevelButtonControl>(map, "levelButton2").isActive());
                map.openWindow();
                frames(5);
                GameContext.userProfile.SetInt("HONOR_POINTS", 5);
                Assert.True(button<RescueTeamLevelButtonControl>(openMap(), "levelButton2").isActive());
            }
            finally
            {
                GameContext.userProfile.SetInt("HONOR_POINTS", honor);
                File.Delete(ParametersFile);
            }
        }

        [Fact]
        public void ArchiveListsTheWonLevelsAndReplaysThem()
        {
            // The open archive lies over the level list: a click at level 1's place reaches no
            // level button, so no start window opens.
            MapWindowNew map = openMap();
            ButtonControl archiveButton = map.findChildByNameAndTypeDeep<BaseObject>("archiveButtonItem").findChildByNameAndTypeDeep<ButtonControl>("button");
            clickOn(archiveButton);
            clickOn(button<RescueTeamLevelButtonControl>(map, "levelButton1").Back);
            Assert.False(StartLevelWindowClass.getInstance().isActive(), "the click went through the archive to level 1");
            clickOn(archiveButton);
            map.openWindow();
            frames(5);

            playLevelOneFromTheMap();
            winAndGoBackToBase();
            // Level 2 won as well: its trainee hired, started from the map.
            BuyItemUtil.buyWorker(Str.create("firemantrainee"), 0);
            clickOn(button<RescueTeamLevelButtonControl>(openMap(), "levelButton2").Back);
            clickAccept(StartLevelWindowClass.getInstance());
            waitForLevel(2, null);
            winAndGoBackToBase();

            map = openMap();
            clickOn(map.findChildByNameAndTypeDeep<BaseObject>("archiveButtonItem").findChildByNameAndTypeDeep<ButtonControl>("button"));
            LevelArchiveWindow archive = map.findChildByNameAndTypeDeep<LevelArchiveWindow>("archiveWindow");
            Assert.True(archive.isActive());
            Bounds mask = archive.findChildByNameAndTypeDeep<BaseObject>("SliderMask").getCollider().Bounds;
            var items = new System.Collections.Generic.List<LevelItemControl>();
            archive.forEachChildren<LevelItemControl>(control =>
            {
                items.Add(control);
                // Each row's Replay shows inside the list's mask, across and down.
                Bounds replay = control.ReplayButton.findChildByNameAndTypeDeep<BaseObject>("back").getCollider().Bounds;
                Assert.True(replay.min.x >= mask.min.x && replay.max.x <= mask.max.x && replay.min.y >= mask.min.y && replay.max.y <= mask.max.y, "Replay outside the list");
                // Its stars show the level's count, and the stars, the percent and the name stand
                // apart, left to right, inside the list.
                MeshAnimator stars = control.findChildByNameAndTypeDeep<MeshAnimator>("stars");
                int level = control.LevelName.getText() == StringUtils.createLevelKey(1) ? 1 : 2;
                Assert.True(GameContext.userProfile.GetStarsOnLevel(level) > 0);
                Assert.Equal(GameContext.userProfile.GetStarsOnLevel(level), stars.getCurrentSequenceIndex());
                Rect starsBox = GameSession.box(stars), percent = GameSession.box(control.findChildByNameAndTypeDeep<TextObjectTMP>("completingPercent")), name = GameSession.box(control.LevelName);
                Assert.True(starsBox.xMax <= percent.x + 0.01f && percent.xMax < name.x, "the row's stars, percent and name overlap");
                Assert.True(inside(starsBox, mask) && inside(percent, mask) && inside(name, mask), "the row's stars or texts are outside the list");
                return true;
            }, true);
            Assert.Equal(2, items.Count);
            Assert.Contains(items, item => item.LevelName.getText() == StringUtils.createLevelKey(1));
            // Level 2's Replay, where the list showed no more than level 1's row.
            clickOn(items.Find(item => item.LevelName.getText() == StringUtils.createLevelKey(2)).ReplayButton);
            waitForLevel(2, null);
        }
    }
}
