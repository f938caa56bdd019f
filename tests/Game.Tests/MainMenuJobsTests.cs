using System;
using System.Collections.Generic;
using System.IO;
using App;
using App.Processing;
using Core;
using ni.core;
using ni.game.achievements;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.animation.mesh;
using Events;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using rescueteam.ui;
using rescueteam.ui.achieveWindow;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The player's jobs from the main menu, started as the host starts them: the game is booted
    /// once for a new user (a folder of its own for saves and preferences), and each job clicks
    /// the screen points of the views it needs, as a player would.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class MainMenuJobsTests : IDisposable
    {
        private static string ourUserFolder;

        // The booted menu pauses the gameplay; other tests expect the clock running, so the pause
        // flags are given back as they were.
        private readonly bool myPausedByLevelLogic = TimeManager.PauseByLevelLogic;
        private readonly bool myPausedBySystemTopWindow = TimeManager.PauseBySystemTopWindow;
        private readonly bool myPausedByPauseWindow = TimeManager.PauseByPauseWindow;

        public void Dispose()
        {
            TimeManager.SetPauseByLevelLogic(myPausedByLevelLogic);
            TimeManager.SetPauseBySystemTopWindow(myPausedBySystemTopWindow);
            TimeManager.SetPauseByPauseWindow(myPausedByPauseWindow);
        }

        /// <summary>Boots the game to the main menu once for all the tests here.</summary>
        private static void boot()
        {
            GameSession.toMainMenu();
            ourUserFolder = GameSession.UserFolder;
        }

        private static void runFrames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.RunFrame();
        }

        private static T find<T>(string name) where T : BaseObject
        {
            foreach (GameObject go in EngineLoop.allGameObjects())
            {
                T found = go.GetComponent<T>();
                if (found != null && go.activeInHierarchy && go.name == name) return found;
            }
            return null;
        }

        private static List<T> findAll<T>() where T : BaseObject
        {
            List<T> result = new List<T>();
            foreach (GameObject go in EngineLoop.allGameObjects())
            {
                T found = go.GetComponent<T>();
                if (found != null && go.activeInHierarchy) result.Add(found);
            }
            return result;
        }

        private static Vector3 screenPoint(BaseObject target)
        {
            return Camera.main.WorldToScreenPoint(target.getCollider().Bounds.center);
        }

        /// <summary>A left click at the centre of the object's collider, as the host feeds one.</summary>
        private static void click(BaseObject target, int frames = 20)
        {
            Vector3 point = screenPoint(target);
            Input.feedClick(point.x, point.y);
            runFrames(frames);
        }

        private static bool onScreen(BaseObject target)
        {
            Vector3 point = screenPoint(target);
            return point.x > 0 && point.x < 1670 && point.y > 0 && point.y < 940;
        }

        /// <summary>Every active part of the view lies on the screen, where the hierarchy prints it.</summary>
        private static void wholeOnScreen(BaseObject view)
        {
            foreach (Transform part in view.GetComponentsInChildren<Transform>())
            {
                Vector3 point = Camera.main.WorldToScreenPoint(part.position);
                Assert.True(point.x >= 0 && point.x <= 1670 && point.y >= 0 && point.y <= 940, part.name + " is off the screen at " + point);
            }
        }

        /// <summary>Leaves only the named players, the first of them current.</summary>
        private static void playersAre(params string[] names)
        {
            UserProfileManager profiles = GameContext.userProfile;
            while (profiles.GetUserCount() > 0) profiles.DeleteUser(0);
            foreach (string name in names) Assert.True(profiles.CreateUser(name));
            if (names.Length > 0) BaseBootManager.tryToChangePlayer(0);
            // A create-player window opened at the start is closed as its Create button closes it.
            if (names.Length > 0) closeWindow("profile.window");
        }

        private static void closeWindow(string name)
        {
            BaseObject window = find<BaseObject>(name);
            if (window != null)
            {
                WindowManager.disableHideScreen(window);
                window.destroy();
            }
            runFrames(2);
        }

        [Fact]
        public void WithNoPlayerTheMenuStaysLockedUntilOneIsMade()
        {
            boot();
            playersAre();
            GameContext.GetBootManager().openMainMenuWindow();
            runFrames(60);
            MainMenuWindow menu = find<MainMenuWindow>("mainmenu.window");
            ButtonControl play = menu.findChildByNameAndTypeDeep<ButtonControl>("PlayButton");
            Assert.False(play.isButtonEnabled());
            Assert.False(menu.findChildByNameAndTypeDeep<ButtonControl>("OptionsButton").isButtonEnabled());
            // The standard edition has no extras.
            Assert.Null(menu.findChildByNameAndTypeDeep<ButtonControl>("ExtrasButton"));

            // The create-player window is open; a click at the middle of its name field's box
            // focuses the field, and the name typed there, drawn inside the box, makes the player.
            runFrames(60);
            RescueTeamProfileWindow window = find<RescueTeamProfileWindow>("profile.window");
            Assert.NotNull(window);
            BaseObject field = window.findChildByNameAndTypeDeep<BaseObject>("inputField");
            Rect back = GameSession.screenBox(field.findChildByNameAndTypeDeep<BaseObject>("back").gameObject);
            Input.feedClick(back.x + back.width / 2, back.y + back.height / 2);
            runFrames(20);
            Input.feedText(new string('\b', 17) + "Locked");
            runFrames(20);
            RectTransform text = field.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>().rectTransform;
            Rect name = new Rect(text.position.x + text.rect.x, text.position.y + text.rect.y, text.rect.width, text.rect.height);
            Assert.True(GameSession.within(name, new Rect(back.x - 0.5f, back.y - 0.5f, back.width + 1, back.height + 1)), "the name at " + name + ", its box at " + back);
            click(window.findChildByNameAndTypeDeep<BaseObject>("createPlayerButton").findChildByNameAndTypeDeep<ButtonControl>("button"));
            Assert.Equal("Locked", GameContext.userProfile.GetCurrentUserName());
            Assert.True(play.isButtonEnabled());
        }

        [Fact]
        public void FivePlayersAreListedPickedSelectedAndDeletedOnScreen()
        {
            boot();
            playersAre("P1", "P2", "P3", "P4", "P5");
            GameContext.GetBootManager().openChangePlayerWindow(true);
            runFrames(40);
            RescueTeamProfileWindow window = find<RescueTeamProfileWindow>("profile.window");
            BaseObject mask = window.findChildByNameAndTypeDeep<BaseObject>("SliderMask");
            Bounds list = mask.getCollider().Bounds;
            List<ProfileItemControl> rows = findAll<ProfileItemControl>();
            Assert.Equal(5, rows.Count);
            foreach (ProfileItemControl row in rows)
            {
                // Each row is inside the list's mask, so a click reaches it.
                float y = row.PlayerButton.getCollider().Bounds.center.y;
                Assert.True(y > list.min.y && y < list.max.y, row.PlayerName.getText() + " is outside the list");
                Assert.True(onScreen(row.PlayerButton));
                // Its name and its percent are drawn apart, the percent right of the name, both inside the list.
                Rect name = GameSession.box(row.PlayerName), percent = GameSession.box(row.CompletingPercent);
                Assert.True(name.xMax < percent.x, row.PlayerName.getText() + "'s name runs into its percent");
                Assert.True(GameSession.within(name, GameSession.box(mask)) && GameSession.within(percent, GameSession.box(mask)), row.PlayerName.getText() + "'s texts are outside the list");
            }
            // The list's scroll bar stands at its right edge, as high as the list.
            Rect bar = GameSession.box(window.findChildByNameAndTypeDeep<BaseObject>("vertical.scroll"));
            Assert.True(Mathf.Abs(bar.x - list.max.x) < 0.01f && Mathf.Abs(bar.yMax - list.max.y) < 0.01f && Mathf.Abs(bar.y - list.min.y) < 0.01f, "the scroll bar stands apart from the list at " + bar);
            ButtonControl select = (ButtonControl)window.findChildByHierarchyPath("changePlayerContent/selectPlayerButton/button");
            ButtonControl delete = (ButtonControl)window.findChildByHierarchyPath("changePlayerContent/deletePlayerButton/button");
            Assert.True(onScreen(select));
            Assert.True(onScreen(delete));
            // Select's caption lies on its back (alignment boxes: left x, top y, width, height).
            var back = select.findChildByNameAndTypeDeep<BaseObject>("back").getAlignmentHolder();
            var caption = select.findChildByNameAndTypeDeep<TextObjectTMP>("text").getAlignmentHolder();
            float left = caption.getAbsoluteX().asFloat() - back.getAbsoluteX().asFloat(), top = back.getAbsoluteY().asFloat() - caption.getAbsoluteY().asFloat();
            Assert.True(left >= 0 && top >= 0 && left + caption.getWidthCalcVar().asFloat() <= back.getWidthCalcVar().asFloat()
                && top + caption.getHeightCalcVar().asFloat() <= back.getHeightCalcVar().asFloat(), "Select's caption is off its back");

            // The last row is picked and selected: P5 is the current player.
            ProfileItemControl last = rows.Find(row => row.PlayerName.getText() == "P5");
            click(last.PlayerButton);
            click(select);
            Assert.Equal("P5", GameContext.userProfile.GetCurrentUserName());

            // Opened again, P2's row is picked and deleted after the confirmation.
            GameContext.GetBootManager().openChangePlayerWindow(true);
            runFrames(40);
            window = find<RescueTeamProfileWindow>("profile.window");
            click(findAll<ProfileItemControl>().Find(row => row.PlayerName.getText() == "P2").PlayerButton);
            click(window.findChildByHierarchyPath("changePlayerContent/deletePlayerButton/button"), 40);
            ConfirmationWindowBase confirmation = find<ConfirmationWindowBase>("confirmation.window");
            click(confirmation.findChildByHierarchyPath("buttons/acceptButton/button"));
            Assert.Equal(4, GameContext.userProfile.GetUserCount());
            Assert.Equal(4, findAll<ProfileItemControl>().Count);
            Assert.DoesNotContain(findAll<ProfileItemControl>(), row => row.PlayerName.getText() == "P2");
            // The first player is current now: the list marks its row and the menu names it.
            Assert.Equal("P1", GameContext.userProfile.GetCurrentUserName());
            Assert.Equal("P1", findAll<ProfileItemControl>().Find(row => row.IsSelectedCheckbox.isActive()).PlayerName.getText());
            Assert.Equal("P1", find<MainMenuWindow>("mainmenu.window").findChildByNameAndTypeDeep<TextObjectTMP>("userName").getText());
            closeWindow("profile.window");
        }

        [Fact]
        public void RestartResetsTheCurrentPlayerAndTheResetIsThereAfterARestart()
        {
            boot();
            playersAre("Anna", "Boris");
            GameContext.userProfile.SetInt("test_progress", 7);
            GameContext.userProfile.SaveProfile(true);
            MainMenuWindow menu = find<MainMenuWindow>("mainmenu.window");
            click(menu.findChildByNameAndTypeDeep<ButtonControl>("RestartButton"), 40);
            ConfirmationWindowBase confirmation = find<ConfirmationWindowBase>("confirmation.window");
            click(confirmation.findChildByHierarchyPath("buttons/acceptButton/button"));

            // A new start reads the players from the saves: Anna is still current, her progress
            // is gone and Boris is untouched.
            UserProfileManager restarted = new UserProfileManager();
            restarted.LoadUserProfilesInfo();
            Assert.Equal(2, restarted.GetUserCount());
            Assert.Equal("Anna", restarted.GetCurrentUserName());
            restarted.SetCurrentUser(restarted.GetCurrentUserIndex());
            Assert.False(restarted.isPropertyExist("test_progress"));
            Assert.Equal(GameConfig.StartCoinsCount(), restarted.GetInt(ni.ui.levelui.SpecialResource.GLOBAL_COINS.ToString()));
        }

        [Fact]
        public void OptionsChangeByClickAndDragAndAreKeptAfterReopeningAndRestarting()
        {
            boot();
            playersAre("Opti");
            MainMenuWindow menu = find<MainMenuWindow>("mainmenu.window");
            click(menu.findChildByNameAndTypeDeep<ButtonControl>("OptionsButton"), 40);
            RescueTeamOptionsContent options = find<RescueTeamOptionsContent>("settingsContent");
            wholeOnScreen(find<BaseObject>("settings.window"));
            // Each section's title stands right above its own group.
            foreach (string[] section in new[] { new[] { "volumeTitle", "SoundScroll" },
                new[] { "allCheckboxes/additionalTitle", "allCheckboxes/additionalCheckboxes" },
                new[] { "allCheckboxes/difficultiesTitle", "allCheckboxes/difficultiesCheckboxes" } })
            {
                Rect title = GameSession.box(options.findChildByHierarchyPath(section[0]));
                Rect group = GameSession.box(options.findChildByHierarchyPath(section[1]));
                Assert.True(Mathf.Abs(title.y - group.yMax) < 0.01f && title.x == group.x, section[0] + " is not above " + section[1]);
            }
            CheckboxControl cursor = (CheckboxControl)options.findChildByHierarchyPath("allCheckboxes/additionalCheckboxes/checkbox2/checkbox");
            CheckboxControl expert = (CheckboxControl)options.findChildByHierarchyPath("allCheckboxes/difficultiesCheckboxes/checkbox2/checkbox");
            bool cursorWas = GameContext.cursorManager.isCustomCursorPreffered();
            click(cursor);
            click(expert);
            Assert.Equal(!cursorWas, GameContext.cursorManager.isCustomCursorPreffered());
            Assert.Equal(SystemStrings.str_expert, GameContext.userProfile.GetChosenGameplayMode());

            // Fullscreen takes the monitor's size, and the screen mode is kept in the preferences
            // for the next start, as Unity keeps it; turned off, the screen is windowed again.
            string prefsFile = Path.Combine(ourUserFolder, "unity3d", "Program", "prefs");
            CheckboxControl fullscreen = (CheckboxControl)options.findChildByHierarchyPath("allCheckboxes/additionalCheckboxes/checkbox1/checkbox");
            click(fullscreen);
            Assert.Equal(1920, Screen.width);
            Assert.Contains("Screenmanager Is Fullscreen mode\tint\t1", File.ReadAllText(prefsFile));
            click(fullscreen);
            Assert.Equal(1669, Screen.width);
            Assert.Contains("Screenmanager Is Fullscreen mode\tint\t0", File.ReadAllText(prefsFile));

            // The sound bar's knob dragged to the left with the mouse, as the host's drag line
            // does: the volume follows the knob.
            ButtonControl knob = (ButtonControl)options.findChildByHierarchyPath("SoundScroll/button");
            Vector3 from = Camera.main.WorldToScreenPoint(knob.getCollider().Bounds.center);
            Input.feedDown(from.x, from.y);
            GameSession.frames(1);
            for (int i = 1; i <= 10; i++)
            {
                Input.feedMove(from.x - 4.7f * i, from.y);
                GameSession.frames(1);
            }
            Input.feedUp(from.x - 47f, from.y);
            GameSession.frames(2);
            float dragged = GameContext.audioManager.GetSoundVolume();
            Assert.InRange(dragged, 0.1f, 0.9f);
            Assert.Equal((int)(dragged * 100) + "%", ((TextObjectTMP)options.findChildByHierarchyPath("SoundScroll/countText")).getText());

            // Closed and opened again, the window shows what was chosen.
            click(find<BaseObject>("settings.window").findChildByHierarchyPath("backButtonItem/button"));
            Assert.Null(find<BaseObject>("settings.window"));
            click(menu.findChildByNameAndTypeDeep<ButtonControl>("OptionsButton"), 40);
            options = find<RescueTeamOptionsContent>("settingsContent");
            Assert.Equal(!cursorWas, ((CheckboxControl)options.findChildByHierarchyPath("allCheckboxes/additionalCheckboxes/checkbox2/checkbox")).isChecked());
            Assert.True(((CheckboxControl)options.findChildByHierarchyPath("allCheckboxes/difficultiesCheckboxes/checkbox2/checkbox")).isChecked());
            // The knob stands where the volume puts it on its bar.
            knob = (ButtonControl)options.findChildByHierarchyPath("SoundScroll/button");
            float travel = ((BaseObject)options.findChildByHierarchyPath("SoundScroll/back")).getWindowWidth() - knob.getWindowWidth();
            Assert.InRange(knob.getControlX() / travel, dragged - 0.02f, dragged + 0.02f);
            closeWindow("settings.window");

            // After a restart: the volume and cursor from the preferences file, the difficulty
            // from the profile.
            string prefs = File.ReadAllText(Path.Combine(ourUserFolder, "unity3d", "Program", "prefs"));
            Assert.Contains("SoundVolume\tfloat\t" + dragged.ToString("R", System.Globalization.CultureInfo.InvariantCulture), prefs);
            Assert.Contains("CUSTOM_CURSOR_CHECKBOX_STATE\tint\t" + (cursorWas ? 0 : 1), prefs);
            UserProfileManager restarted = new UserProfileManager();
            restarted.LoadUserProfilesInfo();
            restarted.SetCurrentUser(restarted.GetCurrentUserIndex());
            Assert.Equal(SystemStrings.str_expert, restarted.GetChosenGameplayMode());
        }

        [Fact]
        public void TheAuthorsTabListsTheCreditLines()
        {
            boot();
            playersAre("Reader");
            click(find<MainMenuWindow>("mainmenu.window").findChildByNameAndTypeDeep<ButtonControl>("OptionsButton"), 40);
            TabButtonControl authorsTab = (TabButtonControl)find<BaseObject>("settings.window").findChildByHierarchyPath("twoTabs/tab2");
            click(authorsTab);
            // The tab's caption lies on its back.
            Assert.True(GameSession.within(GameSession.box(authorsTab.Text), GameSession.box(authorsTab.Back)), "the authors tab's caption is off its back");
            List<AuthorsTextItem> lines = findAll<AuthorsTextItem>();
            Assert.Equal(2, lines.Count);
            // The lines show the credit texts, not their keys.
            Assert.StartsWith("Game design", lines[0].Text.getText());
            Assert.StartsWith("Art", lines[1].Text.getText());
            // One under the other, apart: the second starts below the first's line.
            Assert.True(lines[0].Text.transform.position.y - lines[1].Text.transform.position.y >= lines[0].Text.getPreferredHeight());
            // Each line lies whole inside the list's clip, and the list inside the window.
            BaseObject window = find<BaseObject>("settings.window");
            Rect list = GameSession.box(window.findChildByNameAndTypeDeep<BaseObject>("SliderMask"));
            Assert.True(GameSession.within(list, GameSession.box(window)));
            foreach (AuthorsTextItem line in lines)
            {
                Assert.True(GameSession.within(GameSession.box(line.Text), list), line.Text.getText() + " is outside the list");
            }
            wholeOnScreen(window);
            closeWindow("settings.window");
        }

        [Fact]
        public void BothAchievementsAreListedAndWinningTheFirstMissionEarnsOneWithItsPopup()
        {
            boot();
            playersAre("Winner");
            MainMenuWindow menu = find<MainMenuWindow>("mainmenu.window");
            click(menu.findChildByNameAndTypeDeep<ButtonControl>("AchievesButton"));
            List<AchieveItem> items = findAll<AchieveItem>();
            Assert.Equal(2, items.Count);
            Assert.All(items, item => Assert.True(item.findChildByNameAndTypeDeep<MeshAnimator>("lockIcon").isActive()));
            // The list lies inside the window, on the screen; each row's icon stands in its slot,
            // and its icon, name, checkbox and count lie inside the list's clip.
            AchievesWindow window = find<AchievesWindow>("achievesWindow");
            BaseObject list = window.findChildByNameAndTypeDeep<BaseObject>("sliderControl");
            Assert.True(GameSession.within(GameSession.box(list), GameSession.box(window)), "the list lies outside the window");
            wholeOnScreen(window);
            foreach (AchieveItem item in items)
            {
                NIContainer slot = item.findChildByNameAndTypeDeep<NIContainer>("iconContainer");
                BaseObject icon = slot.getChildren().GetItem(0);
                Assert.Equal(slot.getAlignmentHolder().getAbsoluteX().asFloat(), icon.getAlignmentHolder().getAbsoluteX().asFloat(), 2);
                Assert.Equal(slot.getAlignmentHolder().getAbsoluteY().asFloat(), icon.getAlignmentHolder().getAbsoluteY().asFloat(), 2);
                foreach (string part in new[] { "content/iconContainer", "content/description/title", "checkboxContainer/checkboxContainer/checkbox", "status/text" })
                    Assert.True(GameSession.within(GameSession.box((BaseObject)item.getItem().findChildByHierarchyPath(part)), GameSession.box(list)), part + " lies outside the list");
            }
            click(window.findChildByHierarchyPath("backButtonItem/button"));

            // Mission 1 is won: the win sets the level time, which the first achievement waits
            // for while the mission plays (unpaused).
            AchieveManager.startListen(1);
            TimeManager.SetPauseByLevelLogic(false);
            try
            {
                GameContext.logicManager.setVariableValue(SystemStrings.str_lastLevelTime, 61000);
                Trigger.syncCheckTriggers();
                Assert.True(AchieveManager.getAchieve(0).getCompleted());
                Assert.False(AchieveManager.getAchieve(1).getCompleted());
                // The popup shows within the show job's 2.5 s.
                AchieveFoundWindow popup = null;
                for (int i = 0; i < 200 && popup == null; i++)
                {
                    runFrames(1);
                    popup = find<AchieveFoundWindow>("achieve.infopopup");
                }
                Assert.NotNull(popup);
                Assert.Equal("%achieve_first_mission%", ((TextObjectTMP)popup.findChildByHierarchyPath("content/description/title")).getText());
                // A second later it is still shown, whole on the screen; it goes after its time.
                runFrames(60);
                Assert.Same(popup, find<AchieveFoundWindow>("achieve.infopopup"));
                wholeOnScreen(popup);
                runFrames(300);
                Assert.Null(find<AchieveFoundWindow>("achieve.infopopup"));
                // Earned, it is not earned again: a later change of the level time queues no popup.
                GameContext.logicManager.setVariableValue(SystemStrings.str_lastLevelTime, 62000);
                Trigger.syncCheckTriggers();
                Assert.True(AchieveManager.isShowQueueEmpty());
            }
            finally
            {
                AchieveManager.stopListen();
                TimeManager.SetPauseByLevelLogic(true);
                GameContext.logicManager.setVariableValue(SystemStrings.str_lastLevelTime, 0);
            }

            // The window shows it earned.
            click(menu.findChildByNameAndTypeDeep<ButtonControl>("AchievesButton"));
            Assert.Single(findAll<AchieveItem>(), item => !item.findChildByNameAndTypeDeep<MeshAnimator>("lockIcon").isActive());
            click(find<AchievesWindow>("achievesWindow").findChildByHierarchyPath("backButtonItem/button"));
        }
    }
}
