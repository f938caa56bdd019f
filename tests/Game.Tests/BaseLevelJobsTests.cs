using System;
using System.IO;
using App;
using ni.game.based;
using ni.game.based.text;
using ni.ui.controls;
using ni.ui.levelui;
using rescueteam.ui.components;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The base level's jobs as a new player starts them from the host: the game is booted once
    /// (a player made, the base level opened, as host/play.txt does) and each test clicks the HUD
    /// and its windows at the screen points the hierarchy shows, then checks the profile and the
    /// texts the player sees.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class BaseLevelJobsTests
    {
        private static bool myBooted;

        private static void frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        private static void click(float x, float y)
        {
            Input.feedClick(x, y);
            frames(30);
        }

        /// <summary>
        /// Boots the game in a fresh saves folder, makes a player and opens the base level.
        /// </summary>
        private static void boot()
        {
            if (myBooted)
            {
                return;
            }
            myBooted = true;
            GameSession.toBaseLevel("Tester");
        }

        private static int profileInt(string name)
        {
            return GameContext.userProfile.GetInt(name);
        }

        /// <summary>
        /// Leaves the base level's save block the way leaving the base does (its check point),
        /// then reads the value back from the player's file as a restart would.
        /// </summary>
        private static int savedInt(string name)
        {
            ni.game.based.LevelObject.getLevelObject().saveCheckPoint();
            frames(30);
            UserProfileManager saved = new UserProfileManager();
            saved.LoadUserProfilesInfo();
            saved.SetCurrentUser(GameContext.userProfile.GetCurrentUserIndex());
            return saved.GetInt(name);
        }

        private static GameObject find(string name)
        {
            foreach (GameObject o in EngineLoop.allGameObjects())
            {
                if (o.name == name && o.activeInHierarchy)
                {
                    return o;
                }
            }
            return null;
        }

        /// <summary>
        /// Clicks the middle of the object's collider, where the hierarchy shows it on screen.
        /// </summary>
        private static void clickOn(GameObject o)
        {
            Bounds b = o.transform.GetChild(0).GetComponent<Collider>().bounds;
            Vector3 p = Camera.main.WorldToScreenPoint(b.center);
            click(p.x, p.y);
        }

        /// <summary>
        /// Every text the window shows lies on the screen, apart from the others (boxes may touch).
        /// </summary>
        private static void assertTextsApart(GameObject window)
        {
            System.Collections.Generic.List<GameObject> texts = new System.Collections.Generic.List<GameObject>();
            foreach (TextObjectTMP t in window.GetComponentsInChildren<TextObjectTMP>())
            {
                if (t.gameObject.activeInHierarchy && t.getText() != "")
                {
                    texts.Add(t.gameObject);
                }
            }
            assertApart(texts);
        }

        /// <summary>Each view lies on the screen, apart from the others (boxes may touch).</summary>
        private static void assertApart(System.Collections.Generic.List<GameObject> views)
        {
            views.ForEach(GameSession.assertOnScreen);
            for (int i = 0; i < views.Count; i++)
            {
                for (int j = i + 1; j < views.Count; j++)
                {
                    Rect a = GameSession.screenBox(views[i]), b = GameSession.screenBox(views[j]);
                    Assert.False(a.x < b.xMax - 0.5f && b.x < a.xMax - 0.5f && a.y < b.yMax - 0.5f && b.y < a.yMax - 0.5f,
                        describe(views[i]) + " at " + a + " over " + describe(views[j]) + " at " + b);
                }
            }
        }

        /// <summary>A text by its text, another view by its name.</summary>
        private static string describe(GameObject view)
        {
            TextObjectTMP text = view.GetComponent<TextObjectTMP>();
            return text != null ? "\"" + text.getText() + "\"" : view.name;
        }

        private static bool under(Transform t, Transform root)
        {
            for (; t != null; t = t.parent)
            {
                if (t == root)
                {
                    return true;
                }
            }
            return false;
        }

        private static System.Collections.Generic.List<GameObject> named(GameObject root, string name)
        {
            System.Collections.Generic.List<GameObject> found = new System.Collections.Generic.List<GameObject>();
            foreach (GameObject o in EngineLoop.allGameObjects())
            {
                if (o.name == name && o.activeInHierarchy && under(o.transform, root.transform))
                {
                    found.Add(o);
                }
            }
            return found;
        }

        private static System.Collections.Generic.List<GameObject> buyButtons(GameObject window)
        {
            return named(window, "generic.component.buttonbuy");
        }

        [Fact]
        public void HiringAWorkerTakesItsPriceAndCountsIt()
        {
            boot();
            int coins = profileInt("GLOBAL_COINS");
            int hired = profileInt("worker_HIRED");
            click(126, 41);
            Assert.NotNull(find("recruitWindow"));

            // Every item's buy button is on the screen, where the player can click it.
            foreach (GameObject buy in buyButtons(find("recruitWindow")))
            {
                Bounds b = buy.transform.GetChild(0).GetComponent<Collider>().bounds;
                Assert.InRange(Camera.main.WorldToScreenPoint(b.min).y, 0, 940);
                Assert.InRange(Camera.main.WorldToScreenPoint(b.max).x, 0, 1670);
            }
            clickOn(buyButtons(find("recruitWindow"))[0]);
            Assert.Equal(hired + 1, profileInt("worker_HIRED"));
            Assert.Equal(coins - 100, profileInt("GLOBAL_COINS"));
            Assert.Equal(hired + 1, savedInt("worker_HIRED"));
        }
    
        [Fact]
        public void BuyingAVehicleTakesItsPriceAndCountsIt()
        {
            boot();
            int coins = profileInt("GLOBAL_COINS");
            int bought = profileInt("firemachine_HIRED");
            click(1542, 41);
            GameObject window = find("technicWindow ");
            Assert.NotNull(window);
            // Both vehicles' items fit the window, on the screen.
            System.Collections.Generic.List<GameObject> items = named(window, "shop.item");
            Assert.Equal(2, items.Count);
            items.ForEach(GameSession.assertOnScreen);
            clickOn(buyButtons(window)[0]);
            // Its texts, the medic car's requirement among them while it is locked, stand apart.
            assertTextsApart(window);
            Assert.Equal(bought + 1, profileInt("firemachine_HIRED"));
            Assert.Equal(coins - 250, profileInt("GLOBAL_COINS"));
            Assert.Equal(coins - 250, savedInt("GLOBAL_COINS"));
        }
    
        [Fact]
        public void BuyingAScienceItemSpendsResearchPointsAndMarksItBought()
        {
            boot();
            int points = profileInt("RESEARCH_POINTS");
            click(222, 41);
            GameObject window = find("scienceWindow");
            Assert.NotNull(window);
            clickOn(named(named(window, "science1")[0], "button")[0]);
            Assert.Equal(1, profileInt("science_firstaid_LEVEL"));
            Assert.Equal(points - 10, profileInt("RESEARCH_POINTS"));
            Assert.Equal(1, savedInt("science_firstaid_LEVEL"));
            // The bought item is checked; the one that needed it is open to buy now.
            Assert.Equal(ScienceItemButton.State.Bought, named(window, "science1")[0].GetComponent<ScienceItemButton>().getState());
            Assert.Equal(ScienceItemButton.State.ReadyToBuy, named(window, "science2")[0].GetComponent<ScienceItemButton>().getState());
            // The bought title, grown in its new font, and the researched count stand apart, on the screen.
            assertTextsApart(window);
        }
    
        [Fact]
        public void ResearchingAVaccineSpendsItsCostAndOpensTheAntidote()
        {
            boot();
            int points = profileInt("RESEARCH_POINTS");
            int coins = profileInt("GLOBAL_COINS");
            click(1447, 41);
            GameObject window = null;
            foreach (GameObject o in EngineLoop.allGameObjects())
            {
                if (o.activeInHierarchy && o.GetComponent<rescueteam.ui.ResearchWindow>() != null)
                {
                    window = o;
                }
            }
            Assert.NotNull(window);
            // The antidote needs the vaccine researched first.
            ButtonControl antidote = buyButtons(window)[1].GetComponent<ButtonControl>();
            Assert.False(antidote.isButtonEnabled());
            clickOn(buyButtons(window)[0]);
            Assert.True(antidote.isButtonEnabled());
            // The vaccine's "already researched" stands apart from its title.
            assertTextsApart(window);
            Assert.Equal(1, profileInt("vaccine_LEVEL"));
            Assert.Equal(points - 5, profileInt("RESEARCH_POINTS"));
            Assert.Equal(coins - 50, profileInt("GLOBAL_COINS"));
            Assert.Equal(1, savedInt("vaccine_LEVEL"));
        }
    
        [Fact]
        public void EscapeOpensThePauseMenuWhoseHelpOpensTheBaseGuide()
        {
            boot();
            Input.feedKey(KeyCode.Escape);
            frames(30);
            Assert.NotNull(find("standart.pausewindow"));
            click(124, 610);
            Assert.NotNull(find("window.guide.for.base"));
            click(1058, 662);
            Assert.Null(find("window.guide.for.base"));
            Input.feedKey(KeyCode.Escape);
            frames(30);
            Assert.Null(find("standart.pausewindow"));
        }

        [Fact]
        public void TheBottomPanelsButtonsLieOnTheScreen()
        {
            boot();
            foreach (string button in new[] { "levelui.button.buildwindow", "levelui.button.hirecats", "mainbase.button.sciencebutton", "researchButton", "mainbase.button.technickwindow", "map.button" })
            {
                GameSession.assertOnScreen(find(button));
            }
        }

        [Fact]
        public void TheStatusPanelShowsTheGlobalResourcesOnScreen()
        {
            boot();
            GameObject panel = find("levelui.panel.statuspanel");
            // The panel's top is pinned to MainAppWindow's, which is the screen's top only with the
            // camera that sysConfig's AdjustCamera sets.
            Assert.InRange(Camera.main.WorldToScreenPoint(panel.transform.position).y, 0, 940);
            System.Collections.Generic.List<GameObject> items = named(panel, "statuspanel.component.rescount");
            // Coins, research points and honor points, in the order the panel registers them.
            Assert.Equal(3, items.Count);
            string[] resources = { "GLOBAL_COINS", "RESEARCH_POINTS", "HONOR_POINTS" };
            for (int i = 0; i < items.Count; i++)
            {
                GameObject text = named(items[i], "text")[0];
                Vector3 p = Camera.main.WorldToScreenPoint(text.transform.position);
                Assert.InRange(p.y, 0, 940);
                Assert.Equal(profileInt(resources[i]).ToString(), text.GetComponent<TextObjectTMP>().getText());
            }
            // A four-digit count (1000 coins, as a new player has) stands apart from the next
            // icon and count, all on the screen.
            int coins = profileInt("GLOBAL_COINS");
            GameContext.userProfile.SetInt("GLOBAL_COINS", 1000);
            GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.GLOBAL_COINS));
            frames(2);
            Assert.Equal("1000", named(items[0], "text")[0].GetComponent<TextObjectTMP>().getText());
            System.Collections.Generic.List<GameObject> parts = new System.Collections.Generic.List<GameObject>();
            items.ForEach(item => { parts.Add(named(item, "text")[0]); parts.Add(named(item, "icoContainer")[0]); });
            assertApart(parts);
            GameContext.userProfile.SetInt("GLOBAL_COINS", coins);
            GameContext.eventRouter.fireEvent(new GlobalResourceUpdateEvent(SpecialResource.GLOBAL_COINS));
        }
    
        [Fact]
        public void BuildingTheAffordableBaseTakesItsPriceAndTheCostlyOneIsRefused()
        {
            boot();
            int coins = profileInt("GLOBAL_COINS");
            click(37, 41);
            GameObject window = null;
            foreach (GameObject o in EngineLoop.allGameObjects())
            {
                if (o.activeInHierarchy && o.GetComponent<rescueteam.ui.RescueTeamMainBaseBuildingWindow>() != null)
                {
                    window = o;
                }
            }
            Assert.NotNull(window);
            System.Collections.Generic.List<GameObject> buttons = buyButtons(window);
            Assert.False(buttons[1].GetComponent<ButtonControl>().isButtonEnabled());
            clickOn(buttons[0]);
            Assert.Equal(coins - 200, profileInt("GLOBAL_COINS"));
            Assert.NotNull(ni.game.logic.BuildingCreationManager.getCreatedEntity());
            // A right click cancels the placement: the coins come back and no error is logged
            // when the preview's block area would have faded out (a quarter second later).
            System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
            Application.LogCallback log = (message, stack, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error) errors.Add(message);
            };
            Application.logMessageReceived += log;
            Input.feedClick(800, 500, 1);
            frames(30);
            Application.logMessageReceived -= log;
            Assert.Null(ni.game.logic.BuildingCreationManager.getCreatedEntity());
            Assert.Equal(coins, profileInt("GLOBAL_COINS"));
            Assert.DoesNotContain(errors, e => e.Contains("NullReferenceException"));
            click(37, 41);
            foreach (GameObject o in EngineLoop.allGameObjects())
            {
                if (o.activeInHierarchy && o.GetComponent<rescueteam.ui.RescueTeamMainBaseBuildingWindow>() != null)
                {
                    window = o;
                }
            }
            clickOn(buyButtons(window)[0]);
            Assert.Equal(coins - 200, profileInt("GLOBAL_COINS"));
            // The base follows the mouse; a left click on the base's ground places it there.
            Input.feedMove(900, 450);
            frames(10);
            click(900, 450);
            Assert.Null(ni.game.logic.BuildingCreationManager.getCreatedEntity());
            Assert.Equal(1, profileInt("medicbase_built"));
            Assert.NotNull(find("medicbase"));
            // Both the spent coins and the base stand in the player's file for the next start.
            Assert.Equal(1, savedInt("medicbase_built"));
            Assert.Equal(coins - 200, savedInt("GLOBAL_COINS"));
            // The level itself is written once the path finder is idle, two seconds (of wall-clock time) later.
            UserProfileManager saved = new UserProfileManager();
            saved.LoadUserProfilesInfo();
            saved.SetCurrentUser(GameContext.userProfile.GetCurrentUserIndex());
            System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
            while (!(saved.LoadLevelData(ni.game.based.LevelObject.getLevelObject().getLevelNum()) ?? "").Contains("medicbase") && waited.Elapsed.TotalSeconds < 60) frames(10);
            Assert.Contains("medicbase", saved.LoadLevelData(ni.game.based.LevelObject.getLevelObject().getLevelNum()));
        }
    }
}
