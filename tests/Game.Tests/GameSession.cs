using System;
using System.IO;
using App;
using ni.game.based;
using ni.ui;
using ni.ui.controls;
using rescueteam.ui;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The game started once for the whole test run, as the host starts it: Unity runs one scene
    /// and the game's state is static, so the test classes that play it share this one start (for
    /// a user folder of its own), and each brings it to the place where its jobs begin.
    /// </summary>
    public static class GameSession
    {
        public static string UserFolder { get; private set; }

        public static void frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most 60 s of wall-clock time: a load waits
        /// 2 s of it (the path finder's queue), however few frames that is.
        /// </summary>
        public static void waitFor(Func<bool> condition)
        {
            System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && waited.Elapsed.TotalSeconds < 60)
            {
                EngineLoop.RunFrame();
            }
        }

        /// <summary>The scene's camera and the object with the launcher, run to the main menu.</summary>
        public static void boot()
        {
            if (UserFolder != null)
            {
                return;
            }
            UserFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserFolder);
            GameContext.SetApplicationSavesPath(null);
            if (Camera.main == null)
            {
                newCamera();
            }
            new GameObject("Launcher").AddComponent<ni.core.Launcher>();
            frames(250);
        }

        /// <summary>The scene's camera, as a new Unity scene has one (the host makes the same).</summary>
        public static GameObject newCamera()
        {
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, 0f, -10f);
            camera.AddComponent<Camera>();
            return camera;
        }

        private static MainMenuWindow mainMenu()
        {
            foreach (GameObject o in EngineLoop.allGameObjects())
            {
                MainMenuWindow menu = o.GetComponent<MainMenuWindow>();
                if (menu != null && o.activeInHierarchy)
                {
                    return menu;
                }
            }
            return null;
        }

        /// <summary>The main menu, loaded as the pause menu's main-menu button loads it.</summary>
        public static MainMenuWindow toMainMenu()
        {
            boot();
            if (mainMenu() == null)
            {
                GameContext.GetBootManager().openMainMenuWindow();
                waitFor(() => mainMenu() != null);
                frames(60);
            }
            return mainMenu();
        }

        /// <summary>
        /// A new current player, made as the create-player window's Create button makes one, which
        /// then closes that window.
        /// </summary>
        public static void newPlayer(string player)
        {
            toMainMenu();
            UserProfileManager profiles = GameContext.userProfile;
            if (profiles.GetUserCount() == ConfigConstants.MaxPlayerProfilesNumber())
            {
                profiles.DeleteUser(0);
            }
            profiles.CreateUser(player + profiles.GetUserCount());
            profiles.SetCurrentUser(profiles.GetUserCount() - 1);
            profiles.UpdateGlobalResources();
            profiles.SaveProfile(false);
            foreach (RescueTeamProfileWindow window in UnityEngine.Object.FindObjectsOfType(typeof(RescueTeamProfileWindow)))
            {
                WindowManager.disableHideScreen(window);
                window.destroy();
            }
            GameContext.GetBootManager().openMainMenuWindow();
            frames(120);
        }

        /// <summary>A new current player, then the main menu's Play button: the base level.</summary>
        public static void toBaseLevel(string player)
        {
            newPlayer(player);
            ButtonControl play = mainMenu().findChildByNameAndTypeDeep<ButtonControl>("PlayButton");
            Vector3 point = Camera.main.WorldToScreenPoint(play.getCollider().Bounds.center);
            Input.feedClick(point.x, point.y);
            // The load waits 2 s of wall-clock time after the fade (the path finder's queue), so the
            // wait is for the loaded level, not for a number of frames.
            System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
            while (!(LevelObject.getLevelObject() is EELevelObject level && level.getLevelNum() == 71 && level.isLevelLoaded && !GameContext.IsLoading()) && waited.Elapsed.TotalSeconds < 60)
            {
                frames(1);
            }
            frames(1200);
        }

        /// <summary>The view's box where its layouts put it (world units, y up), as the hierarchy prints it.</summary>
        public static Rect box(BaseObject view)
        {
            ni.ui.alignment.AlignmentHolder holder = view.getAlignmentHolder();
            float height = holder.getHeightCalcVar().asFloat();
            return new Rect(holder.getAbsoluteX().asFloat(), holder.getAbsoluteY().asFloat() - height, holder.getWidthCalcVar().asFloat(), height);
        }

        /// <summary>The object's box on the screen, in pixels.</summary>
        public static Rect screenBox(GameObject o)
        {
            Rect r = box(o.GetComponent<BaseObject>());
            Vector3 a = Camera.main.WorldToScreenPoint(new Vector3(r.x, r.yMax, 0));
            Vector3 b = Camera.main.WorldToScreenPoint(new Vector3(r.xMax, r.y, 0));
            return new Rect(a.x, b.y, b.x - a.x, a.y - b.y);
        }

        /// <summary>
        /// The icon that the data names (an animator that the atlases describe, not the missing-art
        /// stand-in of that name) lies in the slot and fills it.
        /// </summary>
        public static void assertFills(BaseObject slot, BaseObject view, ni.utils.str.Str iconName)
        {
            ni.animation.mesh.MeshAnimator icon = view.findChildByNameAndTypeDeep<ni.animation.mesh.MeshAnimator>(iconName);
            Xunit.Assert.True(icon != null, "no icon " + iconName + " in " + view.name);
            assertIconFills(slot, icon, iconName);
        }

        /// <summary>The same for an icon that its view keeps under a part name of its own.</summary>
        public static void assertIconFills(BaseObject slot, BaseObject icon, ni.utils.str.Str iconName)
        {
            Xunit.Assert.True(ni.animation.AnimatorRegistry.isObjectExists(iconName), "no animator describes " + iconName);
            Rect want = box(slot), got = box(icon);
            Xunit.Assert.True(Mathf.Abs(want.x - got.x) < 0.01f && Mathf.Abs(want.y - got.y) < 0.01f && Mathf.Abs(want.width - got.width) < 0.01f && Mathf.Abs(want.height - got.height) < 0.01f,
                iconName + " at " + got + ", its slot at " + want);
        }

        /// <summary>The inner box lies whole inside the outer one.</summary>
        public static bool within(Rect inner, Rect outer)
        {
            const float e = 0.001f;
            return inner.x >= outer.x - e && inner.xMax <= outer.xMax + e && inner.y >= outer.y - e && inner.yMax <= outer.yMax + e;
        }

        /// <summary>The object's box lies on the screen.</summary>
        public static void assertOnScreen(GameObject o)
        {
            Rect r = screenBox(o);
            Xunit.Assert.True(r.x > -0.5f && r.xMax < Screen.width + 0.5f && r.y > -0.5f && r.yMax < Screen.height + 0.5f, o.name + " at " + r);
        }
    }
}
