using System.Collections.Generic;
using App;
using ni.animation;
using ni.game.based;
using ni.manuscript;
using ni.serialization;
using ni.ui;
using ni.ui.shortcuts;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The pause menu's layout, and level 1's tutorial script with the ShowHints setting.
    /// </summary>
    [Collection("GameContext")]
    public class PauseTutorialTests
    {
        [Fact]
        public void PauseMenuButtonsLieWithinAScreenBelowTheWindowsTop()
        {
            GameContext.locale.SetKey(Str.create("en"));
            AnimatorRegistry.loadObjectsData();
            BaseObject window = AnimatorRegistry.createFromJson<rescueteam.ui.RescueTeamPauseWindow>(Str.create("standart.pausewindow"));
            try
            {
                float top = window.transform.position.y;
                // The screen is 10.8 units (940 pixels) high and the window's top is placed about
                // 1.2 below the screen's; every button of both contents must reach the screen.
                foreach (string path in new[] { "baseGameContent/helpButton/button", "baseGameContent/exitButton/button",
                             "baseGameContent/returnToBaseButton/button", "extraGameContent/progressButtons/saveCheckpointButton/button",
                             "extraGameContent/progressButtons/loadCheckpointButton/button", "extraGameContent/progressButtons/replayButton/button",
                             "extraGameContent/returnToBaseButton/button", "backButtonItem/button" })
                {
                    BaseObject button = window.findChildByHierarchyPath(path);
                    Assert.NotNull(button);
                    Assert.InRange(top - button.transform.position.y, 0f, 8f);
                }
            }
            finally
            {
                window.destroy();
            }
        }

        [Fact]
        public void LevelOnesTutorialIsReadForLevelOneAndEndsAtOnceWithHintsOff()
        {
            JsonSerializer.Array scenarios = JsonSerializer.createFromCommonTextFile(Str.create("Config/scenarios"))
                .getJsonSerializerArray("allScenarios");
            JsonSerializer levelOne = null;
            JsonSerializer endPart = null;
            for (int i = 0; i < scenarios.size(); i++)
            {
                string name = scenarios.getItem(i).getString("name", "");
                if (name == "tutorial_level1")
                {
                    levelOne = scenarios.getItem(i);
                }
                if (name == "library_end_tutorial")
                {
                    endPart = scenarios.getItem(i);
                }
            }
            Assert.Equal("1", levelOne.getString("level", ""));
            Assert.Equal("1", endPart.getString("level", ""));

            ManuscriptEngine.removeAll();
            ManuscriptEngine.allowExecution(true);
            ManuscriptEngine.loadScript(endPart);
            Manuscript script = ManuscriptEngine.loadScript(levelOne);
            Assert.Same(ni.game.logic.SystemStrings.str_tutorial, script.getType());
            var commands = new List<string>();
            for (int i = 0; i < levelOne.getJsonSerializerArray("script").size(); i++)
            {
                commands.Add(levelOne.getJsonSerializerArray("script").getItem(i).getString("cmd", ""));
            }
            Assert.Equal(new[] { "var", "dialogBox", "findByName", "addTutorialArrow", "tutorialBox", "waitForClick", "script" }, commands);

            bool hints = GameContext.userProfile.GetHintCheckboxState();
            GameContext.userProfile.SetHintCheckboxState(false);
            try
            {
                // With hints off, the holder that the level runs after each of a tutorial's
                // commands skips to its library_end_tutorial part (it closes the box and removes
                // the arrow), and the script ends after it.
                int completed = 0;
                script.addCompletedListener(() => completed++);
                script.addAfterCommandExecuteDelegate(Manuscript.afterTutorialCommandExecuteHolder);
                for (int i = 0; i < 10 && completed == 0; i++)
                {
                    EngineLoop.RunFrame();
                    ManuscriptEngine.update();
                }
                Assert.Equal(1, completed);
                Assert.Equal(0, ManuscriptEngine.getCount());
            }
            finally
            {
                GameContext.userProfile.SetHintCheckboxState(hints);
                ManuscriptEngine.removeAll();
            }
        }

        /// <summary>Level 1 played from the main menu, and its pause menu.</summary>
        [Collection("GameContext"), Trait("Start", "Game")]
        public class InLevelOne : MissionSession
        {
            public InLevelOne() : base(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pause-tests-" + System.Guid.NewGuid().ToString("N")))
            {
            }

            /// <summary>Escape, the pause menu's button at the path, and Yes in its confirmation.</summary>
            private static void pauseMenuButton(string path, bool confirm = true)
            {
                Input.feedKey(KeyCode.Escape);
                frames(30);
                clickOn(findActive<rescueteam.ui.RescueTeamPauseWindow>("standart.pausewindow").findChildByHierarchyPath(path));
                frames(30);
                if (confirm) clickOn(findActive<ConfirmationWindowBase>("confirmation.window").findChildByHierarchyPath("buttons/acceptButton/button"));
            }

            /// <summary>
            /// A worker clears the upper pile (food 70), Save, Load: the checkpoint, whose worker
            /// keeps the pile in its blackboard, loads. Then Restart, and back to base before the
            /// restarted level's first click: the level is saved (its workers' thoughts have not
            /// thought yet) and the base level opens.
            /// </summary>
            [Fact]
            public void BackToBaseAfterARestartSavesTheLevelAndOpensTheBase()
            {
                startLevel(1);
                Input.feedClick(1160, 878, 0);
                Assert.True(until(() => variable("food") == 70f, 3000), "no worker cleared the pile");
                frames(30);
                pauseMenuButton("extraGameContent/progressButtons/saveCheckpointButton/button", false);
                Assert.True(until(() => GameContext.userProfile.HasLevelData(1) && !GameContext.levelManager.getShadeWindow().isActive(), 3000), "not saved");
                LevelObject played = LevelObject.getLevelObject();
                clickOn(findActive<rescueteam.ui.RescueTeamPauseWindow>("standart.pausewindow").findChildByHierarchyPath("extraGameContent/progressButtons/loadCheckpointButton/button"));
                clickThroughBriefingComic();
                Assert.True(until(() => LevelObject.getLevelObject() != played && isLevelReady(1), 3000), "the checkpoint did not load");
                Assert.Equal(70f, variable("food"));
                played = LevelObject.getLevelObject();
                pauseMenuButton("extraGameContent/progressButtons/replayButton/button");
                clickThroughBriefingComic();
                Assert.True(until(() => LevelObject.getLevelObject() != played && isLevelReady(1), 3000), "level 1 did not restart");
                frames(60);
                pauseMenuButton("extraGameContent/returnToBaseButton/button");
                Assert.True(until(() => isLevelReady(71), 3000), "the base level did not open");
                Assert.NotNull(GameContext.userProfile.LoadLevelData(1));
            }
        }
    }
}
