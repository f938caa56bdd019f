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

        [Fact]
        public void AClickOnTheMiniMapMovesTheLevel()
        {
            GameSession.newPlayer("MiniMap");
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

            RescueTeamMiniMap minimap = RescueTeamMiniMapClass.getInstance();
            Assert.True(minimap.isActive());
            Transform mapArea = minimap.findChildByNameAndTypeDeep<NIContainer>("test").transform;
            Vector3 levelBefore = LevelObject.getLevelObject().transform.position;
            // Near the map area's bottom-left corner (its transform): the view goes towards the level's bottom.
            clickAt(mapArea.position + new Vector3(0.5f, 0.1f, 0));
            Assert.NotEqual(levelBefore, LevelObject.getLevelObject().transform.position);
        }
    }
}
