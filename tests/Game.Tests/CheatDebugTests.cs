using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnimatorPartsEditor;
using App;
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
    /// The game started as the host starts it, up to its main menu, for the designer's tools;
    /// what it made is destroyed afterwards, so other tests' frames don't run it.
    /// </summary>
    public class BootedGame : IDisposable
    {
        private readonly List<GameObject> myRoots;

        public BootedGame()
        {
            myRoots = EngineLoop.rootObjects().ToList();
            if (Camera.main == null)
            {
                GameObject camera = new GameObject("Main Camera");
                camera.tag = "MainCamera";
                camera.transform.position = new Vector3(0f, 0f, -10f);
                camera.AddComponent<Camera>();
            }
            new GameObject("Launcher").AddComponent(Type.GetType("ni.core.Launcher, Game"));
            for (int frame = 0; frame < 400; frame++)
            {
                EngineLoop.RunFrame();
            }
        }

        public void Dispose()
        {
            foreach (GameObject root in EngineLoop.rootObjects())
            {
                if (!myRoots.Contains(root))
                    UnityEngine.Object.DestroyImmediate(root);
            }
        }
    }

    /// <summary>
    /// The designer's cheats and debug tools: resources added by the cheat, the debug menu's
    /// layouts, the edit box and time control, the debug map, balance tuning, the log window and
    /// the debug panel's clicks.
    /// </summary>
    [Collection("GameContext")]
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

        [Fact]
        public void AddResourcesCheatRaisesEveryResourceOfTheLevel()
        {
            CalcVar food = GameContext.logicManager.addVariableInt(Str.create("cheatFood"), SystemStrings.str_resource, 5);
            LevelManager.InLevel = true;
            try
            {
                CheatManager.cheatAddResources();
                Assert.Equal(1005, food.getValue());
            }
            finally
            {
                LevelManager.InLevel = false;
                food.setValue(0);
            }
        }
            private static int items(BaseObject menu)
        {
            return menu.GetComponentsInChildren<CheckboxItem>().Length + menu.GetComponentsInChildren<ButtonItem>().Length;
        }

        [Fact]
        public void DebugMenuBuildsTheLayoutOfThePlaceItOpensIn()
        {
            Assert.NotNull(GameContext.GetBootManager());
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
    }
}
