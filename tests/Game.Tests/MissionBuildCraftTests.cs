using System;
using System.IO;
using App;
using ni.core;
using ni.game.based;
using ni.game.based.text;
using ni.game.logic;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Building and crafting in a mission, and the level's notification: the game is started as the
    /// host starts it (a camera and the Launcher), a player is made, level 1 is started the way the
    /// map's button starts it (BaseBootManager.playLevel), its comic and tutorial are clicked
    /// through, and the HUD's buttons are clicked where the player clicks them.
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class MissionBuildCraftTests : IDisposable
    {
        private static readonly string mySaves = Path.Combine(Path.GetTempPath(), "buildcraft-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string myPreviousSaves;
        private readonly BaseBootManager myPreviousBootManager;
        private readonly GameObject myCamera;
        private readonly GameObject myLauncher;

        public MissionBuildCraftTests()
        {
            myPreviousSaves = GameContext.ApplicationSavesPath;
            myPreviousBootManager = GameContext.GetBootManager();
            GameContext.SetApplicationSavesPath(mySaves);
            myCamera = new GameObject("Main Camera");
            myCamera.tag = "MainCamera";
            myCamera.transform.position = new Vector3(0f, 0f, -10f);
            myCamera.AddComponent<Camera>();
            myLauncher = new GameObject("Launcher");
            myLauncher.AddComponent<Launcher>();
        }

        public void Dispose()
        {
            UnityEngine.Object.DestroyImmediate(myLauncher);
            UnityEngine.Object.DestroyImmediate(myCamera);
            GameContext.SetBootManager(myPreviousBootManager);
            GameContext.SetApplicationSavesPath(myPreviousSaves);
            TimeManager.SetPauseByLevelLogic(false);
            TimeManager.SetPauseBySystemTopWindow(false);
            TimeManager.SetPauseByTutorial(false);
            TimeManager.SetPauseByPauseWindow(false);
        }

        private static void frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.RunFrame();
            }
        }

        private static bool until(Func<bool> condition, int maxFrames)
        {
            // A level load also waits 2 s of wall-clock time (the path finder's queue): at least 60 s are given.
            System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; i < maxFrames || waited.Elapsed.TotalSeconds < 60; i++)
            {
                if (condition()) return true;
                EngineLoop.RunFrame();
            }
            return condition();
        }

        private static T findActive<T>(string name = null) where T : Component
        {
            foreach (GameObject go in EngineLoop.allGameObjects())
            {
                if ((name == null || go.name == name) && go.activeInHierarchy && go.GetComponent<T>() != null) return go.GetComponent<T>();
            }
            return null;
        }

        /// <summary>A left click at the screen centre of the object's collider.</summary>
        private static void clickAt(BaseObject target)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(target.getCollider().Bounds.center);
            Input.feedClick(screen.x, screen.y);
            frames(5);
        }

        private static float variable(string name)
        {
            return GameContext.logicManager.getVariable(Str.create(name)).getValue();
        }

        /// <summary>
        /// Boots to the main menu, makes a player, starts level 1 as the map's start button does,
        /// goes through its briefing comic, clicks the level's first click and the tutorial's window.
        /// </summary>
        private static void startLevelOne()
        {
            Assert.True(until(() => GameContext.GetBootManager() != null && GameObject.Find("mainmenu.window") != null, 3000), "the main menu did not open");
            if (GameContext.userProfile.GetUserCount() == 0)
            {
                Assert.True(GameContext.userProfile.CreateUser("Tester"));
                GameContext.userProfile.SetCurrentUser(GameContext.userProfile.GetUserCount() - 1);
                GameContext.userProfile.UpdateGlobalResources();
                GameContext.userProfile.SaveProfile(false);
            }
            GameContext.GetBootManager().playLevel("1");
            Assert.True(until(() => findActive<ComicsWindow>() != null, 3000), "no comic");
            clickAt(findActive<ComicsWindow>().findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
            clickAt(findActive<ComicsWindow>().findChildByNameAndTypeDeep<ButtonControl>("NextComicsButton"));
            Assert.True(until(() => LevelObject.getLevelObject() is EELevelObject ee && ee.getLevelNum() == 1 && ee.isLevelLoaded && !GameContext.IsLoading(), 3000), "level 1 did not load");
            frames(60);
            // The level waits for a first click before its time runs; then the tutorial's hint
            // and its window, which a click closes.
            Input.feedClick(835, 470);
            Assert.True(until(() => findActive<rescueteam.ui.RescueTeamTutorialWindow>() != null, 600), "no tutorial window");
            // Its wait for a click takes clicks after 0.75 s.
            frames(60);
            Input.feedClick(835, 300);
            Assert.True(until(() => findActive<rescueteam.ui.RescueTeamTutorialWindow>() == null, 60), "the tutorial window stayed");
        }

        /// <summary>The screen point of a point of the level, in the level's own coordinates.</summary>
        private static Vector3 levelPoint(float x, float y)
        {
            return Camera.main.WorldToScreenPoint(LevelObject.getLevelObject().transform.TransformPoint(new Vector3(x, y, 0f)));
        }

        [Fact]
        public void TheBuildWindowBuildsAFieldKitchenOnTheFreeGroundForItsFood()
        {
            startLevelOne();
            float food = variable("food");
            clickAt(GameObject.Find("levelui.button.buildwindow").GetComponent<ButtonControl>());
            rescueteam.ui.RescueTeamCreateBuildingWindow window = rescueteam.ui.RescueTeamCreateBuildingWindowClass.getInstance();
            Assert.True(window.isActive());
            // The mission's buildings (BuildingData's production entries), each with its buy button.
            MeshAnimatorContainer items = window.findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            Assert.Equal(2, items.getChildren().GetCount());
            ButtonControl buy = items.getChildren().GetItem(0).findChildByNameAndTypeDeep<ButtonControl>("generic.component.buttonbuy");
            clickAt(buy);
            Assert.Equal(food - 20, variable("food"));
            Assert.NotNull(BuildingCreationManager.getCreatedEntity());

            // The building follows the pointer over the free ground, and a left click sets it there.
            Vector3 ground = levelPoint(0.03f, -0.30f);
            Input.feedMove(ground.x, ground.y);
            frames(10);
            Input.feedClick(ground.x, ground.y);
            frames(10);
            Assert.Null(BuildingCreationManager.getCreatedEntity());
            Core.Entity kitchen = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("fieldkitchen"))[0];
            Assert.True(kitchen.isAlive());
            Assert.Equal(food - 20, variable("food"));
        }

        /// <summary>A left click on a level object, as the window manager sends it to the object under the pointer.</summary>
        private static void clickObject(Core.Entity entity)
        {
            ni.animation.mesh.MeshAnimator animator = entity.getComponent<Components.MeshAnimatorComponent>(Components.MeshAnimatorComponent.index).GetMeshAnimator();
            Collections.ItemList<BaseObject> stack = new Collections.ItemList<BaseObject>(2);
            stack.push(animator);
            EventDispatcher.dispatch(stack, EventDispatcher.leftClickEvent(), true);
            frames(5);
        }

        [Fact]
        public void TheCraftWindowMakesAMedkitAndTheWorkbenchsCraftShowsThePopup()
        {
            startLevelOne();
            float food = variable("food");
            clickAt(GameObject.Find("levelui.button.craftwindow").GetComponent<ButtonControl>());
            rescueteam.ui.CraftWindow window = rescueteam.ui.CraftWindowClass.getInstance();
            Assert.True(window.isActive());
            // The recipes (descriptors/craft): a medkit for food, a bandage for wood, which level 1 has none of.
            MeshAnimatorContainer items = window.findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            Assert.Equal(2, items.getChildren().GetCount());
            ButtonControl medkit = items.getChildren().GetItem(0).findChildByNameAndTypeDeep<ButtonControl>("generic.component.buttonbuy");
            ButtonControl bandage = items.getChildren().GetItem(1).findChildByNameAndTypeDeep<ButtonControl>("generic.component.buttonbuy");
            Assert.False(bandage.isButtonEnabled());
            clickAt(medkit);
            Assert.Equal(food - 10, variable("food"));
            Assert.Equal(1, variable("medkit"));
            // The inventory panel shows it.
            Assert.NotNull(findActive<ni.ui.windows.inventory.InventoryComponent>());
            // The craft button again closes the window, and the gameplay it held goes on.
            clickAt(GameObject.Find("levelui.button.craftwindow").GetComponent<ButtonControl>());
            Assert.False(window.isActive());
            Assert.False(TimeManager.IsPaused);

            // The workbench crafts one more by its checkCraft action, and the craft popup shows
            // what was made; the gameplay waits until its button closes it.
            Core.Entity workbench = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("workbench"))[0];
            clickObject(workbench);
            rescueteam.ui.CraftCompleteWindow popup = null;
            Assert.True(until(() => (popup = findActive<rescueteam.ui.CraftCompleteWindow>()) != null, 120), "no craft popup");
            Assert.Equal("%medkit_crafted_label%", popup.findChildByNameAndTypeDeep<TextObjectTMP>("TitleText").getText());
            Assert.Equal(food - 20, variable("food"));
            Assert.Equal(2, variable("medkit"));
            Assert.True(TimeManager.PauseBySystemTopWindow);
            clickAt(popup.findChildByNameAndTypeDeep<ButtonControl>("OkButton"));
            Assert.Null(findActive<rescueteam.ui.CraftCompleteWindow>());
            Assert.False(TimeManager.PauseBySystemTopWindow);
        }

        [Fact]
        public void LevelOnesNotificationShowsInTheNotificationContainer()
        {
            startLevelOne();
            // Level 1's scenario raises its notification (NotificationData, levelNum 1), and the
            // notification manager's next turn shows it in the container at the screen's left.
            NotificationWindowContainer container = GameObject.Find("notificationWindowContainer").GetComponent<NotificationWindowContainer>();
            ni.ui.windows.notification.NotificationWindow shown = null;
            Assert.True(until(() => (shown = findActive<ni.ui.windows.notification.NotificationWindow>()) != null, 600), "no notification");
            Assert.Equal("level1_workbench", shown.NotificationData.myKey.String);
            Assert.Contains(shown, container.getItems());
            Vector3 screen = Camera.main.WorldToScreenPoint(shown.transform.position);
            Assert.True(screen.x >= 0 && screen.x < 1670 && screen.y >= 0 && screen.y < 940, "off screen at " + screen);

            // Its accept button opens the message with the notification's text.
            clickAt(shown.findChildByNameAndTypeDeep<ButtonControl>("acceptButton"));
            rescueteam.ui.RescueTeamNotificationMessageWindow message = findActive<rescueteam.ui.RescueTeamNotificationMessageWindow>();
            Assert.NotNull(message);
            Assert.Equal("%level1_workbench%", message.findChildByNameAndTypeDeep<TextObjectTMP>("text").getText());
        }

        [Fact]
        public void TheDemolishButtonThenAClickOnTheRuinDemolishesItForItsCost()
        {
            startLevelOne();
            float food = variable("food");
            clickAt(GameObject.Find("levelui.button.demolish").GetComponent<ButtonControl>());
            Assert.True(((EELevelObject)LevelObject.getLevelObject()).isDemolishMode);
            // A real click on the ruin's on-screen part (it reaches over the screen's top edge).
            Core.Entity ruin = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("ruin"))[0];
            Bounds bounds = ruin.getComponent<Components.MeshAnimatorComponent>(Components.MeshAnimatorComponent.index).GetMeshAnimator().getCollider().Bounds;
            Vector3 min = Camera.main.WorldToScreenPoint(bounds.min), max = Camera.main.WorldToScreenPoint(bounds.max);
            Input.feedClick((Mathf.Max(min.x, 0f) + Mathf.Min(max.x, 1670f)) / 2f, (Mathf.Max(min.y, 0f) + Mathf.Min(max.y, 940f)) / 2f);
            frames(10);
            Assert.False(ruin.isAlive());
            Assert.Equal(food - 10, variable("food"));
            Assert.False(((EELevelObject)LevelObject.getLevelObject()).isDemolishMode);
        }

        [Fact]
        public void TheNotificationMessagesOkButtonClosesIt()
        {
            startLevelOne();
            ni.ui.windows.notification.NotificationWindow shown = null;
            Assert.True(until(() => (shown = findActive<ni.ui.windows.notification.NotificationWindow>()) != null, 600), "no notification");
            clickAt(shown.findChildByNameAndTypeDeep<ButtonControl>("acceptButton"));
            rescueteam.ui.RescueTeamNotificationMessageWindow message = findActive<rescueteam.ui.RescueTeamNotificationMessageWindow>();
            Assert.NotNull(message);
            // The message (Tooltip layer) lies in front of the notification panel, so its OK button takes the click.
            clickAt(message.findChildByNameAndTypeDeep<ni.animation.mesh.MeshAnimator>("okButton").findChildByNameAndTypeDeep<ButtonControl>("button"));
            Assert.False(message.isActive());
        }
    }
}
