using System;
using App;
using ni.game.based;
using ni.ui;
using ni.ui.controls;
using rescueteam.ui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Level 1's minimap at the top right: a click on its map area moves the level (the view).</summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class MiniMapTests
    {
        private static bool until(Func<bool> condition, int maxFrames)
        {
            // A level load also waits 2 s of wall-clock time (the path finder's queue): at least 60 s are given.
            System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; (i < maxFrames || waited.Elapsed.TotalSeconds < 60) && !condition(); i++)
            {
                EngineLoop.RunFrame();
            }
            return condition();
        }

        private static T findAny<T>() where T : Component
        {
            foreach (GameObject go in EngineLoop.allGameObjects())
            {
                if (go.activeInHierarchy && go.GetComponent<T>() != null) return go.GetComponent<T>();
            }
            return null;
        }

        private static void clickAt(Vector3 world)
        {
            Vector3 point = Camera.main.WorldToScreenPoint(world);
            Input.feedClick(point.x, point.y, 0);
            GameSession.frames(5);
        }

        /// <summary>Starts level 1 as the map's start button does, through its comic, first click and tutorial.</summary>
        private static void startLevelOne(string player)
        {
            GameSession.newPlayer(player);
            GameContext.GetBootManager().playLevel("1");
            ComicsWindow comics = null;
            Assert.True(until(() => (comics = findAny<ComicsWindow>()) != null, 3000), "no briefing comic");
            GameSession.frames(5);
            clickAt(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton").getCollider().Bounds.center);
            clickAt(comics.findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton").getCollider().Bounds.center);
            Assert.True(until(() => LevelObject.getLevelObject() is EELevelObject ee && ee.getLevelNum() == 1 && !GameContext.IsLoading() && ee.isLevelLoaded && findAny<RescueTeamTutorialWindow>() != null, 3000), "level 1 did not load");
            GameSession.frames(30);
            Input.feedClick(835, 470, 0);
            GameSession.frames(30);
            Input.feedClick(835, 470, 0);
            GameSession.frames(30);
        }

        [Fact]
        public void AClickOnTheMiniMapMovesTheLevel()
        {
            startLevelOne("MiniMap");
            RescueTeamMiniMap minimap = RescueTeamMiniMapClass.getInstance();
            Assert.True(minimap.isActive());
            Transform mapArea = minimap.findChildByNameAndTypeDeep<NIContainer>("test").transform;
            Vector3 levelBefore = LevelObject.getLevelObject().transform.position;
            // Near the map area's bottom-left corner (its transform): the view goes towards the level's bottom.
            clickAt(mapArea.position + new Vector3(0.5f, 0.1f, 0));
            Assert.NotEqual(levelBefore, LevelObject.getLevelObject().transform.position);
        }

        [Fact]
        public void TheMiniMapPinsTheBaseAndTheWorkbenchWithinItsMapArea()
        {
            startLevelOne("Pins");
            // Level 1's syslevelbounds gives the level bounds the pins are scaled against: the main
            // worker base's pin (rtminimapico0) and the workbench's (labelled baseForPin, workbenchico).
            Assert.NotNull(((EELevelObject)LevelObject.getLevelObject()).sysLevelBounds);
            RescueTeamMiniMap minimap = RescueTeamMiniMapClass.getInstance();
            Bounds area = minimap.findChildByNameAndTypeDeep<NIContainer>("test").getCollider().Bounds;
            Vector3 basePin = minimap.getChildByName("rtminimapico0").transform.position;
            Vector3 workbenchPin = minimap.getChildByName("workbenchico").transform.position;
            foreach (Vector3 pin in new[] { basePin, workbenchPin })
            {
                Assert.True(pin.x >= area.min.x && pin.x <= area.max.x && pin.y >= area.min.y && pin.y <= area.max.y, "pin " + pin + " outside the map area " + area);
            }
            // The base (-0.6, -0.3) lies left of and below the workbench (-0.45, 0.1), on the map as in the level.
            Assert.True(basePin.x < workbenchPin.x && basePin.y < workbenchPin.y, "base " + basePin + ", workbench " + workbenchPin);
        }
    }
}
