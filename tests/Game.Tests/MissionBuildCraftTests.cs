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
    public class MissionBuildCraftTests : MissionSession
    {
        private static readonly string mySaves = Path.Combine(Path.GetTempPath(), "buildcraft-tests-" + Guid.NewGuid().ToString("N"));

        public MissionBuildCraftTests() : base(mySaves)
        {
        }

        /// <summary>The screen point of a point of the level, in the level's own coordinates.</summary>
        private static Vector3 levelPoint(float x, float y)
        {
            return Camera.main.WorldToScreenPoint(LevelObject.getLevelObject().transform.TransformPoint(new Vector3(x, y, 0f)));
        }

        [Fact]
        public void TheBuildWindowBuildsAFieldKitchenOnTheFreeGroundForItsFood()
        {
            startLevel(1);
            float food = variable("food");
            clickOn(GameObject.Find("levelui.button.buildwindow").GetComponent<ButtonControl>());
            rescueteam.ui.RescueTeamCreateBuildingWindow window = rescueteam.ui.RescueTeamCreateBuildingWindowClass.getInstance();
            Assert.True(window.isActive());
            // The mission's buildings (BuildingData's production entries), each with its buy button.
            MeshAnimatorContainer items = window.findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            Assert.Equal(2, items.getChildren().GetCount());
            ButtonControl buy = items.getChildren().GetItem(0).findChildByNameAndTypeDeep<ButtonControl>("generic.component.buttonbuy");
            clickOn(buy);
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
            startLevel(1);
            float food = variable("food");
            clickOn(GameObject.Find("levelui.button.craftwindow").GetComponent<ButtonControl>());
            rescueteam.ui.CraftWindow window = rescueteam.ui.CraftWindowClass.getInstance();
            Assert.True(window.isActive());
            // The recipes (descriptors/craft): a medkit for food, a bandage for wood, which level 1 has none of.
            MeshAnimatorContainer items = window.findChildByNameAndTypeDeep<MeshAnimatorContainer>("itemContainer");
            Assert.Equal(2, items.getChildren().GetCount());
            ButtonControl medkit = items.getChildren().GetItem(0).findChildByNameAndTypeDeep<ButtonControl>("generic.component.buttonbuy");
            ButtonControl bandage = items.getChildren().GetItem(1).findChildByNameAndTypeDeep<ButtonControl>("generic.component.buttonbuy");
            Assert.False(bandage.isButtonEnabled());
            // Each recipe's owned count ("0") stands on its own item.
            for (int i = 0; i < 2; i++)
            {
                BaseObject item = items.getChildren().GetItem(i);
                float left = item.transform.position.x;
                Assert.InRange(item.findChildByNameAndTypeDeep<TextObjectTMP>("count").transform.position.x, left, left + item.getWindowWidth());
            }
            clickOn(medkit);
            Assert.Equal(food - 10, variable("food"));
            Assert.Equal(1, variable("medkit"));
            // The inventory panel shows it.
            Assert.NotNull(findActive<ni.ui.windows.inventory.InventoryComponent>());
            // The craft button again closes the window, and the gameplay it held goes on.
            clickOn(GameObject.Find("levelui.button.craftwindow").GetComponent<ButtonControl>());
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
            clickOn(popup.findChildByNameAndTypeDeep<ButtonControl>("OkButton"));
            Assert.Null(findActive<rescueteam.ui.CraftCompleteWindow>());
            Assert.False(TimeManager.PauseBySystemTopWindow);
        }

        [Fact]
        public void ARecipesCostAndProductStayTheCraftFeaturesWhenItIsRefreshedInALevel()
        {
            startLevel(1);
            // A craft feature followed by a bonus feature of its own cost and variables, and one with no actions.
            ni.game.logic.craft.CraftRecipe recipe = new ni.game.logic.craft.CraftRecipe();
            recipe.unSerialize(ni.serialization.JsonSerializer.createFromText("{\"recipe\":\"kit\",\"features\":["
                + "{\"name\":\"craft\",\"cost\":\"food=10\",\"actions\":[{\"action\":\"changeVariables\",\"variables\":\"medkit+1\"}]},"
                + "{\"name\":\"bonus\",\"cost\":\"wood=5\",\"actions\":[{\"action\":\"changeVariables\",\"variables\":\"bandage+1\"}]},"
                + "{\"name\":\"note\"}]}"));
            // As LogicHelper.getAvailableCraftRecipes refreshes each recipe that the craft window lists.
            recipe.updateFromVar();
            Assert.Equal("food", Assert.Single(recipe.getCraftCost()).getName().String);
            Assert.Equal("medkit", Assert.Single(recipe.getCraftProduct()).getName().String);
        }

        [Fact]
        public void LevelOnesNotificationShowsInTheNotificationContainer()
        {
            startLevel(1);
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
            clickOn(shown.findChildByNameAndTypeDeep<ButtonControl>("acceptButton"));
            rescueteam.ui.RescueTeamNotificationMessageWindow message = findActive<rescueteam.ui.RescueTeamNotificationMessageWindow>();
            Assert.NotNull(message);
            Assert.Equal("%level1_workbench%", message.findChildByNameAndTypeDeep<TextObjectTMP>("text").getText());
            // The message (Tooltip layer) lies in front of the notification panel, so its OK button takes the click.
            clickOn(message.findChildByNameAndTypeDeep<ni.animation.mesh.MeshAnimator>("okButton").findChildByNameAndTypeDeep<ButtonControl>("button"));
            Assert.False(message.isActive());
        }

        [Fact]
        public void TheDemolishButtonThenAClickOnTheRuinDemolishesItForItsCost()
        {
            startLevel(1);
            float food = variable("food");
            clickOn(GameObject.Find("levelui.button.demolish").GetComponent<ButtonControl>());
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

        /// <summary>
        /// Level 1 won slowly: the hire task's worker has room at the level's warehouse base, and
        /// the quest task's stars count down with its time, so this win earns fewer than all.
        /// </summary>
        [Fact]
        public void ASlowWinWithAHiredWorkerCompletesBothTasksForFewerStars()
        {
            startLevel(1);
            Core.Entity[] rubbish = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("rubbish")).ToArray();
            clickOn(rubbish[0].getComponent<Components.MeshAnimatorComponent>(Components.MeshAnimatorComponent.index).GetMeshAnimator());
            Assert.True(until(() => variable("food") >= 70, 3000), "the first rubbish was not cleared");
            clickOn(findActive<ButtonControl>("levelui.button.hirecats"));
            rescueteam.ui.BuyWorkerWindow hire = findActive<rescueteam.ui.BuyWorkerWindow>();
            Assert.NotNull(hire);
            clickOn(hire.findChildByNameAndTypeDeep<ButtonControl>("generic.component.buttonbuy"));
            Assert.Equal(1, variable("catBought"));
            // The second rubbish only after 45 s of play, past the quest task's time for 5 stars.
            frames(60 * 45);
            clickOn(rubbish[1].getComponent<Components.MeshAnimatorComponent>(Components.MeshAnimatorComponent.index).GetMeshAnimator());
            Assert.True(until(() => variable("rubbish.workcompleted") >= 2, 4000), "the rubbish was not cleared");
            Assert.True(until(() => findActive<rescueteam.ui.RescueTeamDialogWindow>("dialog.window") != null, 600), "no afterword dialog");
            ButtonControl next = (ButtonControl) findActive<rescueteam.ui.RescueTeamDialogWindow>("dialog.window").findChildByHierarchyPath("confirmationWindow/buttons/acceptButton/button");
            next.createClickJob();
            frames(5);
            next.createClickJob();
            Assert.True(until(() => findActive<rescueteam.ui.LevelWinPopup>() != null, 600), "no win popup");
            System.Collections.Generic.List<ni.ui.window.tasks.Task> tasks = GameContext.GetBootManager().getGameDataModel().getLevelTasks(1);
            Assert.True(tasks.TrueForAll(task => task.isComplete()));
            int stars = 0, max = 0;
            tasks.ForEach(task => { stars += task.getStarsCount(); max += task.MaxStarsCount; });
            Assert.InRange(stars, 1, max - 1);
        }

        [Fact]
        public void ReloadedDataKeepsTheRecipesOfEveryDescriptorFileWithACraftSection()
        {
            toMainMenu();
            // A second descriptor file with a recipe, listed after descriptors/craft.
            string list = "Assets/Resources/Common/Config/manualDescriptors.txt";
            string extra = "Assets/Resources/Common/Config/descriptors/craft2.txt";
            string shipped = File.ReadAllText(list);
            try
            {
                File.WriteAllText(extra, "{ \"craft\": [ { \"recipe\": \"splint\", \"features\": [ { \"name\": \"craft\", \"cost\": \"wood=5\", \"actions\": [ { \"action\": \"changeVariables\", \"variables\": \"splint+1\" } ] } ] } ] }");
                File.WriteAllText(list, shipped.Replace("{ \"file\": \"craft\" }", "{ \"file\": \"craft\" }, { \"file\": \"craft2\" }"));
                // The debug menu's Reload Data.
                ni.leveleditor.CheatManager.updateGameData();
                Assert.Equal(new[] { "medkit", "bandage", "splint" }, GameContext.gameObjectDescriptorManager.getCraftRecipes().ConvertAll(recipe => recipe.getName().String));
            }
            finally
            {
                File.WriteAllText(list, shipped);
                File.Delete(extra);
            }
        }
    }
}
