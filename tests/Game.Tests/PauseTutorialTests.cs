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
    /// Issue 17: the pause menu's layout, and level 1's tutorial script with the ShowHints setting.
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
                // The screen is 10 units (940 pixels) high and the window's top is placed about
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
            for (int i = 0; i < scenarios.size(); i++)
            {
                if (scenarios.getItem(i).getString("level", "") == "1")
                {
                    levelOne = scenarios.getItem(i);
                }
            }
            Assert.NotNull(levelOne);

            ManuscriptEngine.removeAll();
            ManuscriptEngine.allowExecution(true);
            Manuscript script = ManuscriptEngine.loadScript(levelOne);
            Assert.Same(ni.game.logic.SystemStrings.str_tutorial, script.getType());
            var commands = new List<string>();
            for (int i = 0; i < levelOne.getJsonSerializerArray("script").size(); i++)
            {
                commands.Add(levelOne.getJsonSerializerArray("script").getItem(i).getString("cmd", ""));
            }
            Assert.Equal(new[] { "var", "dialogBox", "findByName", "addTutorialArrow", "tutorialBox", "waitForClick", "closeTutorialBox", "removeTutorialArrow" }, commands);

            bool hints = GameContext.userProfile.GetHintCheckboxState();
            GameContext.userProfile.SetHintCheckboxState(false);
            try
            {
                // With hints off, the holder that runs after each of a tutorial's commands ends
                // the script at once.
                int completed = 0;
                script.addCompletedListener(() => completed++);
                Manuscript.afterTutorialCommandExecuteHolder(script, null);
                EngineLoop.RunFrame();
                ManuscriptEngine.update();
                Assert.Equal(1, completed);
                Assert.Equal(0, ManuscriptEngine.getCount());
            }
            finally
            {
                GameContext.userProfile.SetHintCheckboxState(hints);
                ManuscriptEngine.removeAll();
            }
        }
    }
}
