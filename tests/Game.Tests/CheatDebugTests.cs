using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnimatorPartsEditor;
using App;
using ni.core;
using ni.game.based;
using ni.game.logic;
using ni.leveleditor;
using ni.ui;
using ni.ui.controls;
using ni.utils.calc;
using ni.utils.log.ui;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game started as the host starts it, at its main menu with a player, for the designer's tools.
    /// </summary>
    public class BootedGame : IDisposable
    {
        public BootedGame()
        {
            GameSession.newPlayer("Designer");
        }

        public void Dispose()
        {
            // The started game's pauses are lifted, as they were before it.
            TimeManager.SetPauseByTutorial(false);
            TimeManager.SetPauseBySystemTopWindow(false);
            TimeManager.SetPauseByLevelLogic(false);
            TimeManager.SetPauseByPauseWindow(false);
            TimeManager.SetPauseByCheatManager(false);
        }
    }

    /// <summary>
    /// The designer's cheats and debug tools: resources added by the cheat, the debug menu's
    /// layouts, the edit box and time control, the debug map, balance tuning and the debug
    /// panel's clicks.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class CheatDebugTests : IClassFixture<BootedGame>
    {
        private static void frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        private static T find<T>(BaseObject parent, string name) where T : BaseObject
        {
            return parent.findChildByNameAndTypeDeep<T>(name);
        }

            private static int items(BaseObject menu)
        {
            return menu.GetComponentsInChildren<CheckboxItem>().Length + menu.GetComponentsInChildren<ButtonItem>().Length;
        }

        [Fact]
        public void DebugMenuBuildsTheLayoutOfThePlaceItOpensIn()
        {
            // Outside a level: the terrain toggle alone.
            Assert.Equal(1, items(BaseObject.createObject<DebugMenu>()));

            LevelObject level = LevelObject.createLevelObject(typeof(rescueteam.RescueTeamBaseLevel));
            LevelManager.InLevel = true;
            try
            {
                // The base level: the town layout, ten toggles and four buttons.
                Assert.Equal(14, items(BaseObject.createObject<DebugMenu>()));
                UnityEngine.Object.DestroyImmediate(level.gameObject);

                // A mission: the terrain toggle and the balance panel.
                level = LevelObject.createLevelObject(typeof(rescueteam.RescueTeamLevel));
                Assert.Equal(2, items(BaseObject.createObject<DebugMenu>()));
            }
            finally
            {
                LevelManager.InLevel = false;
                UnityEngine.Object.DestroyImmediate(level.gameObject);
            }
        }

        [Fact]
        public void DebugMenuOpenedLowKeepsItsLastRowWholeOnScreen()
        {
            // Opened as Ctrl+F4 opens it, with the pointer low: the menu is kept on the screen.
            DebugMenu2 menu = BaseObject.createObject<DebugMenu2>();
            WindowManager.park(menu);
            menu.layout();
            GameContext.windowManager.addWindow(menu, WindowType.SystemTopNoModal);
            Input.feedMove(255, 100);
            frames(1);
            menu.setPositionUnderMouse();
            Bounds row = find<ButtonControl>(buttonItem(menu, "Time Control"), "button").gameObject.GetComponentInChildren<Collider>().bounds;
            Assert.InRange(Camera.main.WorldToScreenPoint(row.min).y, 0, Screen.height);
            Vector3 point = Camera.main.WorldToScreenPoint(row.center);
            Input.feedClick(point.x, point.y);
            frames(3);
            TimeControlWindow window = UnityEngine.Object.FindObjectsOfType(typeof(TimeControlWindow)).Cast<TimeControlWindow>().FirstOrDefault(w => w.isActiveDeeply());
            Assert.NotNull(window);
            window.destroy();
        }
            private static ButtonItem buttonItem(BaseObject menu, string text)
        {
            return menu.GetComponentsInChildren<ButtonItem>().First(item => item.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("text").getText() == text);
        }

        [Fact]
        public void TimeControlWindowSetsTheGameSpeedFromItsButtonsAndEditBox()
        {
            try
            {
                TimeControlWindow window = BaseObject.createObject<TimeControlWindow>();
                find<ButtonControl>(buttonItem(window, "0.5"), "button").createClickJob();
                Assert.Equal(0.5f, TimeManager.GetGameplayMultiplier());

                // The edit box's spin buttons (rsmallbtn3 up, rsmallbtn4 down) step it by 0.01.
                EditBoxControl box = find<EditBoxControl>(window, "myTime");
                find<ButtonControl>(box, "rsmallbtn3").createClickJob();
                Assert.Equal(0.51f, TimeManager.GetGameplayMultiplier(), 3);
                find<ButtonControl>(box, "rsmallbtn4").createClickJob();
                find<ButtonControl>(box, "rsmallbtn4").createClickJob();
                Assert.Equal(0.49f, TimeManager.GetGameplayMultiplier(), 3);
            }
            finally
            {
                TimeManager.SetGameplayMultiplier(1);
            }
        }

        [Fact]
        public void DebugMapListsTheLevelsAndStartsTheChosenOne()
        {
            BaseBootManager.openDebugMap();
            App.Coloring.LevelSelectWindow window = Animation2.DebugWindowProvider.GetWindow();
            Assert.True(window.isActiveDeeply());
            App.Editor.Transform.LevelItem[] levels = window.GetComponentsInChildren<App.Editor.Transform.LevelItem>();
            Assert.Equal(ConfigConstants.LevelsNumber(), levels.Length);
            Assert.Equal("1", find<ni.game.based.text.TextObjectTMP>(levels[0], "levelNumber").getText());
            window.hideWindow();
            Assert.False(window.isActiveDeeply());
        }
            [Fact]
        public void BalanceValueIsSavedAndInForceAfterDataReload()
        {
            string file = "Assets/Resources/Common/Config/BalanceData.txt";
            string saved = File.ReadAllText(file);
            Str worker = Str.create("cheatWorker");
            try
            {
                BalanceSettingsMenu.Toggle();
                BalanceSettingsMenu menu = UnityEngine.Object.FindObjectsOfType(typeof(BalanceSettingsMenu)).Cast<BalanceSettingsMenu>().First();
                Assert.True(menu.isActiveDeeply());
                // Run speed up by 3 %, saved.
                for (int i = 0; i < 3; i++)
                    find<ButtonControl>(find<EditBoxControl>(menu, "mySpinScaleXControl"), "rsmallbtn3").createClickJob();
                find<ButtonControl>(buttonItem(menu, "Сохранить"), "button").createClickJob();
                Assert.Contains("\"CharacterSpeed\" : 0.03", File.ReadAllText(file));

                // The debug menu's Reload Data reads it back: the speed is 3 % above its own.
                GameplayCoefficientsManager.resetBalanceCoefficients();
                CheatManager.updateGameData();
                Assert.Equal(1.03f, GameplayCoefficientsManager.getCharacterSpeedCoefficient(worker), 3);
                BalanceSettingsMenu.Toggle();
                Assert.False(menu.isActiveDeeply());
            }
            finally
            {
                File.WriteAllText(file, saved);
                GameplayCoefficientsManager.resetBalanceCoefficients();
            }
        }

        [Fact]
        public void DebugPanelPauseCheckboxTakesAClickWithTheMinimapShown()
        {
            rescueteam.ui.RescueTeamMiniMapClass.getInstance().setActive(true);
            MainMenuPanel panel = UnityEngine.Object.FindObjectsOfType(typeof(MainMenuPanel)).Cast<MainMenuPanel>().First();
            CheckboxItem pause = panel.GetComponentsInChildren<CheckboxItem>().First();
            Vector3 point = Camera.main.WorldToScreenPoint(pause.findChildByNameAndTypeDeep<CheckboxControl>("rcheck1").gameObject.GetComponentInChildren<Collider>().bounds.center);
            bool paused = TimeManager.PauseByCheatManager;
            try
            {
                Input.feedClick(point.x, point.y);
                frames(3);
                Assert.Equal(!paused, TimeManager.PauseByCheatManager);
            }
            finally
            {
                rescueteam.ui.RescueTeamMiniMapClass.getInstance().setActive(false);
                TimeManager.SetPauseByCheatManager(paused);
            }
        }
        [Fact]
        public void DebugPanelOpensTheErrorManagerPanelOnScreen()
        {
            MainMenuPanel panel = UnityEngine.Object.FindObjectsOfType(typeof(MainMenuPanel)).Cast<MainMenuPanel>().First();
            ButtonControl open = find<ButtonControl>(buttonItem(panel, "Open ErrorManager"), "button");
            Vector3 point = Camera.main.WorldToScreenPoint(open.gameObject.GetComponentInChildren<Collider>().bounds.center);
            Input.feedClick(point.x, point.y);
            frames(3);
            GameObject tools = GameObject.Find("ErrorManagerPanel");
            try
            {
                // Its editor checkboxes (rsmallbtn8/9) are built, and the whole panel is on the screen.
                Assert.NotNull(tools);
                Bounds bounds = tools.GetComponent<Collider>().bounds;
                Assert.InRange(Camera.main.WorldToScreenPoint(bounds.max).y, 0, Screen.height);
                Assert.InRange(Camera.main.WorldToScreenPoint(bounds.min).y, 0, Screen.height);
            }
            finally
            {
                tools?.SetActive(false);
            }
        }

        private static void backToMainMenu()
        {
            GameContext.GetBootManager().openMainMenuWindow();
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < 30 && GameObject.Find("mainmenu.window") == null)
                frames(1);
            frames(60);
        }

        private static void waitFor(Func<bool> done)
        {
            System.Diagnostics.Stopwatch wait = System.Diagnostics.Stopwatch.StartNew();
            while (wait.Elapsed.TotalSeconds < 30 && !done())
                frames(1);
        }

        [Fact]
        public void AddResourcesCheatAddsTwentyWorkersInLevelOneOnceEveryResourceHeldAThousand()
        {
            GameContext.levelManager.loadLevelAsync(BaseBootManager.getFilePathForLevel("1"), 0, true, false);
            try
            {
                waitFor(() => LevelObject.getLevelObject() != null && LevelObject.getLevelObject().getLevelNum() == 1 && GameObject.Find("workerstext") != null);
                frames(30);
                CalcVar food = GameContext.logicManager.getVariable(Str.create("food"));
                int workers = Components.UnitWorkComponent.CountWorkersAtBase(SystemStrings.str_worker);
                // The first press finds food under 1000: resources only.
                CheatManager.cheatAddResources();
                Assert.Equal(workers, Components.UnitWorkComponent.CountWorkersAtBase(SystemStrings.str_worker));
                // The second finds every resource at 1000 or more: 20 workers at the level's worker base.
                CheatManager.cheatAddResources();
                Assert.True(food.getValue() >= 2000);
                Assert.Equal(workers + 20, Components.UnitWorkComponent.CountWorkersAtBase(SystemStrings.str_worker));
                Assert.StartsWith((workers + 20) + "|", GameObject.Find("workerstext").GetComponent<ni.game.based.text.TextObjectTMP>().getText());
            }
            finally
            {
                backToMainMenu();
            }
        }

        [Fact]
        public void BotStartedFromTheMainMenuLoadsAndStartsTheFirstLevel()
        {
            LevelBot bot = new LevelBot();
            try
            {
                bot.Tick();
                // Its state is looked at every 3 s: the second look loads level 1, once the path
                // finder's thread has let the load go on (2 s of real time); a later one starts it
                // with a click once the level shows its ClickToStartText.
                waitFor(() => LevelObject.getLevelObject() != null && LevelObject.getLevelObject().getLevelNum() == 1);
                Assert.Equal(1, LevelObject.getLevelObject().getLevelNum());
                CalcVar started = GameContext.logicManager.getVariable(SystemStrings.str_IsGamePlayStarted);
                waitFor(() => started.getValue() == 1);
                Assert.Equal(1, started.getValue());
                // Then, every 3 s, it clicks the level's objects that its ray at each one's place (pivot)
                // finds: a worker reaches each rubbish pile before the next click (which would take it
                // off the queue) and clears it, and level 1 is won: its afterword dialog shows.
                waitFor(() => GameObject.Find("dialog.window") != null);
                Assert.Equal(2, GameContext.logicManager.getVariable(Str.create("rubbish.workcompleted")).getValue());
                Assert.NotNull(GameObject.Find("dialog.window"));
                // It presses the dialog's Next through to its end and the win popup's Finish, counts
                // level 1 as passed and loads and starts level 2, with no win popup left.
                waitFor(() => LevelObject.getLevelObject() != null && LevelObject.getLevelObject().getLevelNum() == 2);
                Assert.Equal(2, LevelObject.getLevelObject().getLevelNum());
                waitFor(() => GameContext.logicManager.getVariable(SystemStrings.str_IsGamePlayStarted).getValue() == 1);
                Assert.Equal(1, GameContext.logicManager.getVariable(SystemStrings.str_IsGamePlayStarted).getValue());
                Assert.Null(GameObject.Find("winScreen"));
            }
            finally
            {
                // A second toggle stops it; the game goes back to its main menu.
                bot.Tick();
                backToMainMenu();
            }
        }

        [Fact]
        public void ClickOnTheOpenBalancePanelDoesNotReachTheLevel()
        {
            CalcVar wood = GameContext.logicManager.addVariableInt(Str.create("panelWood"), SystemStrings.str_resource, 500);
            LevelManager.InLevel = true;
            int levelClicks = 0;
            ni.events.IListenerHolder listener = GameContext.eventRouter.registerListener<ni.ui.MouseClickEvent>(evt => levelClicks++);
            try
            {
                CheatManager.cheatLevelResourceBalance();
                Transform panel = GameObject.Find("ResourcesBalancePanel").transform;
                int row = Enumerable.Range(0, panel.childCount).First(i => panel.GetChild(i).GetComponent<UnityEngine.UI.Text>()?.text == "panelWood: 500");
                RectTransform plus = (RectTransform)panel.GetChild(row + 2);
                Input.feedClick(plus.position.x + plus.rect.x + plus.rect.width / 2, plus.position.y + plus.rect.y + plus.rect.height / 2);
                frames(3);
                // The row's "+" takes the click; the level under the panel gets none.
                Assert.Equal(500 + ConfigConstants.ResourceBalancePanelAmountStep(), wood.getValue());
                Assert.Equal(0, levelClicks);
                UnityEngine.Object.DestroyImmediate(panel.gameObject);
            }
            finally
            {
                listener.unlisten();
                LevelManager.InLevel = false;
                wood.setValue(0);
            }
        }
    }
}
