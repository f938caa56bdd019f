using System;
using System.IO;
using App;
using System.Collections.Generic;
using Components;
using Entity = Core.Entity;
using ni.animation.mesh;
using Collections;
using ni.core;
using ni.ee.components;
using ni.game.logic;
using ni.game.based;
using ni.ui;
using ni.ui.controls;
using ni.utils.str;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Playing a mission: the game is started as the host starts it (a camera and the Launcher,
    /// frames of the stand-in), a player is made, and level 1 is started the way the map's button
    /// starts it (BaseBootManager.playLevel).
    /// </summary>
    [Collection("GameContext"), Trait("Start", "Game")]
    public class MissionPlayTests : MissionSession
    {
        private static readonly string mySaves = Path.Combine(Path.GetTempPath(), "mission-tests-" + Guid.NewGuid().ToString("N"));

        public MissionPlayTests() : base(mySaves)
        {
        }

        private static GameObject find(string path)
        {
            return GameObject.Find(path);
        }

        [Fact]
        public void TheMissionHudShowsItsPanelsButtonsAndTasks()
        {
            startLevel(1);
            // Level 1's notification shows its icon (NotificationData's iconName) on its iconBack.
            ni.ui.windows.notification.NotificationWindow note = null;
            Assert.True(until(() => (note = findActive<ni.ui.windows.notification.NotificationWindow>()) != null, 600), "no notification");
            assertInside(note.findChildByNameAndTypeDeep<BaseObject>("rtitemmedkit"), note.findChildByNameAndTypeDeep<BaseObject>("iconBack"));
            // Its accept and cancel buttons lie apart on it: Cancel closes it, and it shows again
            // 20 s later.
            ButtonControl accept = note.findChildByNameAndTypeDeep<ButtonControl>("acceptButton"), cancel = note.findChildByNameAndTypeDeep<ButtonControl>("cancelButton");
            assertInside(accept, note);
            assertInside(cancel, note);
            assertApart(accept, cancel);
            clickOn(cancel);
            Assert.Null(findActive<ni.ui.windows.notification.NotificationWindow>());
            frames(60 * 15);
            Assert.Null(findActive<ni.ui.windows.notification.NotificationWindow>());
            Assert.True(until(() => (note = findActive<ni.ui.windows.notification.NotificationWindow>()) != null, 60 * 10), "the notification did not show again");
            // Accept opens the message, on the screen: its back behind its title, text and OK, and
            // OK's caption.
            clickOn(note.findChildByNameAndTypeDeep<ButtonControl>("acceptButton"));
            rescueteam.ui.RescueTeamNotificationMessageWindow message = findActive<rescueteam.ui.RescueTeamNotificationMessageWindow>();
            Assert.NotNull(message);
            GameSession.assertOnScreen(message.gameObject);
            BaseObject ok = message.findChildByNameAndTypeDeep<BaseObject>("okButton");
            foreach (string part in new[] { "titleBack", "text", "okButton" })
            {
                assertInside(message.findChildByNameAndTypeDeep<BaseObject>(part), message.findChildByNameAndTypeDeep<BaseObject>("back"));
            }
            Assert.Equal("%OK_BTN%", ok.findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("text").getText());
            clickOn(ok.findChildByNameAndTypeDeep<ButtonControl>("button"));
            Assert.False(message.isActive());
            Assert.NotNull(find("levelui.panel.leftbottom"));
            string[] buttons = { "levelui.button.buildwindow", "levelui.button.hirecats", "levelui.button.demolish", "levelui.button.craftwindow", "map.button", "levelui.button.taskswindow" };
            foreach (string button in buttons)
            {
                Assert.True(find(button) != null, button);
                GameSession.assertOnScreen(find(button));
            }
            // The workers' and the tasks' counts stand beside the buttons, apart from them.
            foreach (string count in new[] { "workerstext", "taskCount" })
            {
                GameSession.assertOnScreen(find(count));
                Assert.All(buttons, button => assertApart(find(count).GetComponent<BaseObject>(), find(button).GetComponent<BaseObject>()));
            }
            Assert.NotNull(find("inventory.panel"));
            Assert.NotNull(find("levelui.panel.lefttop"));
            BaseObject leftTop = find("levelui.panel.lefttop").GetComponent<BaseObject>();
            GameSession.assertOnScreen(leftTop.findChildByNameAndTypeDeep<BaseObject>("levelName").gameObject);
            GameSession.assertOnScreen(leftTop.findChildByNameAndTypeDeep<BaseObject>("levelui.button.pause").gameObject);

            // The small task buttons: each count under its button's icon, the button a small one.
            foreach (GameObject button in Array.FindAll(EngineLoop.allGameObjects(), go => go.name == "levelui.smalltaskbutton" && go.activeInHierarchy))
            {
                float top = screenY(button);
                float count = screenY(button.GetComponent<BaseObject>().findChildByNameAndTypeDeep<BaseObject>("countText").gameObject);
                Assert.True(count >= 0 && top - count < Screen.height / 4, "count at " + count + ", button at " + top);
                // Its task's icon (Config/LevelTasks' icoName) fills its slot.
                ni.ui.window.tasks.SmallTaskButton task = button.GetComponent<ni.ui.window.tasks.SmallTaskButton>();
                GameSession.assertFills(task.findChildByNameAndTypeDeep<BaseObject>("centerContainer"), task, task.Control.Task.IconName);
            }
            // The hire window's counts, set as it opens, each right of its label.
            clickOn(find("levelui.button.hirecats").GetComponent<ButtonControl>());
            rescueteam.ui.BuyWorkerWindow hire = Array.Find(EngineLoop.allGameObjects(), go => go.activeInHierarchy && go.GetComponent<rescueteam.ui.BuyWorkerWindow>() != null).GetComponent<rescueteam.ui.BuyWorkerWindow>();
            foreach (string line in new[] { "freeCount", "totalCount", "availableCount" })
            {
                BaseObject label = hire.findChildByNameAndTypeDeep<BaseObject>(line).findChildByNameAndTypeDeep<BaseObject>("label");
                BaseObject count = hire.findChildByNameAndTypeDeep<BaseObject>(line).findChildByNameAndTypeDeep<BaseObject>("count");
                Assert.True(GameSession.box(count).x >= GameSession.box(label).xMax - 0.01f, line + "'s count at " + GameSession.box(count) + ", its label at " + GameSession.box(label));
            }
            // Each pack's picture (hiringsection1itm1..3) fills its item's picture slot.
            for (int pack = 1; pack <= 3; pack++)
            {
                BaseObject item = hire.findChildByNameAndTypeDeep<BaseObject>("itemContainer").getChildren().GetItem(pack - 1);
                GameSession.assertFills(item.findChildByNameAndTypeDeep<BaseObject>("centerContainer"), item, Str.create("hiringsection1itm" + pack));
                // Its count ("+1") inside the item, apart from the header's counts above the items.
                BaseObject produce = item.findChildByNameAndTypeDeep<BaseObject>("rightBotContainer").findChildByNameAndTypeDeep<BaseObject>("text");
                assertInside(produce, item);
                assertApart(produce, hire.findChildByNameAndTypeDeep<BaseObject>("rightTopContainer"));
            }
            // The task window, as its button opens it: both of level 1's tasks, their counts and
            // bars inside its scroll mask (its origin is its bottom edge), over the total percent
            // block that stands under the mask.
            clickOn(find("levelui.button.taskswindow").GetComponent<ButtonControl>());
            rescueteam.ui.RescueTeamTaskWindow window = rescueteam.ui.RescueTeamTaskWindowClass.getInstance();
            float maskBottom = screenY(window.findChildByNameAndTypeDeep<BaseObject>("ScrollMask").gameObject);
            Assert.True(screenY(window.findChildByNameAndTypeDeep<BaseObject>("tasks.completed.percent").gameObject) <= maskBottom);
            List<ProgressBarCompositeAnimator> bars = taskBars();
            Assert.Equal(2, bars.Count);
            Assert.All(bars, bar => Assert.InRange(screenY(bar.gameObject), maskBottom, Screen.height));
            Assert.All(bars, bar => Assert.InRange(screenY(bar.Parent.findChildByNameAndTypeDeep<BaseObject>("text").gameObject), maskBottom, Screen.height));
            // Each task's view shows its task's icon filling its slot.
            List<ni.ui.window.tasks.Task> tasks = GameContext.GetBootManager().getGameDataModel().getLevelTasks(1);
            List<BaseObject> views = taskViews();
            for (int i = 0; i < views.Count; i++)
            {
                GameSession.assertFills(views[i].findChildByHierarchyPath("content/iconBack"), views[i], tasks[i].IconName);
            }
            // The bonus tab shows its task in the same place, on the screen.
            clickOn(window.findChildByNameAndTypeDeep<BaseObject>("fliped.tabcontrol"));
            BaseObject bonus = window.findChildByNameAndTypeDeep<BaseObject>("bonusTasks");
            Assert.True(bonus.isActive());
            Assert.Equal(window.findChildByNameAndTypeDeep<BaseObject>("ScrollMask").transform.position.x, bonus.transform.position.x, 2);
        }

        private static float screenY(GameObject go)
        {
            return Camera.main.WorldToScreenPoint(go.transform.position).y;
        }

        /// <summary>The task window's task views, in the window's order.</summary>
        private static List<BaseObject> taskViews()
        {
            return new List<GameObject>(Array.FindAll(EngineLoop.allGameObjects(), go => go.name == "levelui.taskview" && go.activeInHierarchy)).ConvertAll(go => go.GetComponent<BaseObject>());
        }

        /// <summary>The task window's task views' progress bars, in the window's order.</summary>
        private static List<ProgressBarCompositeAnimator> taskBars()
        {
            List<ProgressBarCompositeAnimator> bars = new List<ProgressBarCompositeAnimator>();
            foreach (GameObject view in Array.FindAll(EngineLoop.allGameObjects(), go => go.name == "levelui.taskview" && go.activeInHierarchy))
            {
                bars.Add((ProgressBarCompositeAnimator) view.GetComponent<BaseObject>().findChildByHierarchyPath("content/statusContainer/completeStatus/progressbarContainer/progressBar"));
            }
            return bars;
        }

        /// <summary>The two boxes don't overlap; they may touch.</summary>
        private static void assertApart(BaseObject a, BaseObject b)
        {
            Rect p = GameSession.box(a), q = GameSession.box(b);
            Assert.False(p.x < q.xMax - 0.01f && q.x < p.xMax - 0.01f && p.y < q.yMax - 0.01f && q.y < p.yMax - 0.01f, a.name + " at " + p + " over " + b.name + " at " + q);
        }

        /// <summary>The first box lies inside the second (edges may touch).</summary>
        private static void assertInside(BaseObject inner, BaseObject outer)
        {
            Rect p = GameSession.box(inner), q = GameSession.box(outer);
            Assert.True(GameSession.within(p, q), inner.name + " at " + p + " outside " + outer.name + " at " + q);
        }

        /// <summary>A left click on a level object, at its collider on the screen, as the host clicks.</summary>
        private static void click(Entity entity)
        {
            clickOn(entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator());
        }

        [Fact]
        public void AWorkerSentToRubbishWalksThereWorksAndComesBack()
        {
            startLevel(1);
            Str worker = Str.create("worker");
            Assert.Equal(2, UnitWorkComponent.CountAllWorkers(worker));
            Assert.Equal(2, UnitWorkComponent.CountAvailableWorkers(worker));
            List<Entity> rubbish = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("rubbish"));
            Assert.Equal(2, rubbish.Count);
            Entity target = rubbish[0];

            List<Entity> workers = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(worker);
            Func<string> statuses = () => string.Join(",", workers.ConvertAll(w => w.getComponent<UnitWorkComponent>(UnitWorkComponent.index).GetWorkerStatus() + "@" + w.getComponent<EntityTransform>(EntityTransform.index).GetPosition2D()));
            float food = variable("food");
            click(target);
            Func<int> atBase = () => workers.FindAll(w => w.getComponent<UnitWorkComponent>(UnitWorkComponent.index).GetWorkerStatus() == WorkerStatus.AtBase).Count;
            Assert.True(until(() => atBase() == 1, 600), "no worker left the base: " + statuses());
            Assert.True(until(() => variable("rubbish.workcompleted") >= 1, 3000), "the work was not done: " + statuses());
            // Its workCompleted actions: food for the level, and the rubbish is gone.
            Assert.True(until(() => !target.isAlive(), 120), "the rubbish stayed");
            Assert.Equal(food + 20, variable("food"));
            Assert.True(until(() => atBase() == 2, 3000), "the worker did not come back: " + statuses());

            // The clearing task's bar has grown to half: its progress part slid half its width
            // back under the mask.
            clickOn(find("levelui.button.taskswindow").GetComponent<ButtonControl>());
            ProgressBarCompositeAnimator bar = taskBars()[0];
            Assert.Equal(0.5f, bar.getValue());
            float slid = bar.findChildByNameAndTypeDeep<BaseObject>("mask").transform.position.x - bar.findChildByNameAndTypeDeep<BaseObject>("progress").transform.position.x;
            Assert.Equal(bar.getWindowWidth() / 2, slid, 2);
        }

        /// <summary>
        /// A pile returned to the animator pool (pushDestroy) and taken from it again at the other
        /// pile (popCreateObject) is the same animator, bound again as a rubbish pile.
        /// </summary>
        [Fact]
        public void APileReturnedToThePoolIsBoundAgainWhenTakenFromIt()
        {
            startLevel(1);
            List<Entity> piles = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("rubbish"));
            Entity pushed = piles[0], other = piles[1];
            MeshAnimator animator = pushed.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            ni.game.logic.features.FeatureFabric.loadFromJson(ni.serialization.JsonSerializer.createFromText(
                "{\"name\":\"push\",\"sync\":true,\"actions\":[{\"action\":\"pushDestroy\"}]}"), Str.create("tests.pool"), 0).doActions(pushed, null);
            Assert.DoesNotContain(pushed, GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("rubbish")));

            ni.game.logic.features.FeatureFabric.loadFromJson(ni.serialization.JsonSerializer.createFromText(
                "{\"name\":\"pop\",\"sync\":true,\"actions\":[{\"action\":\"popCreateObject\",\"meshName\":\"" + animator.getName().String + "\",\"objName\":\"rubbish\"}]}"), Str.create("tests.pool"), 0).doActions(other, null);
            Assert.Contains(pushed, GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("rubbish")));
            Assert.True(pushed.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).IsBinded());
        }

        [Fact]
        public void ClearingTheRubbishWinsTheLevelAndTheProfileKeepsIt()
        {
            startLevel(1);
            int coins = GameContext.userProfile.GetInt("GLOBAL_COINS");
            foreach (Entity rubbish in GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("rubbish")).ToArray())
            {
                click(rubbish);
            }
            Assert.True(until(() => variable("rubbish.workcompleted") >= 2, 4000), "the rubbish was not cleared");
            // After the completion delay, level 1's afterword dialog (Config/Dialogs) comes
            // first; its next button goes through the frames and closes it.
            Assert.True(until(() => findActive<rescueteam.ui.RescueTeamDialogWindow>("dialog.window") != null, 600), "no afterword dialog");
            rescueteam.ui.RescueTeamDialogWindow dialog = findActive<rescueteam.ui.RescueTeamDialogWindow>("dialog.window");
            ButtonControl next = (ButtonControl) dialog.findChildByHierarchyPath("confirmationWindow/buttons/acceptButton/button");
            // Each frame shows its speaker's portrait (Config/Dialogs' leftRes, rightRes) over its border.
            GameSession.assertFills(dialog.findChildByHierarchyPath("confirmationWindow/icon/border"), dialog.findChildByHierarchyPath("confirmationWindow/icon"), Str.create("captain"));
            next.createClickJob();
            frames(5);
            Assert.NotNull(findActive<rescueteam.ui.RescueTeamDialogWindow>("dialog.window"));
            GameSession.assertFills(dialog.findChildByHierarchyPath("rightIcon/border"), dialog.findChildByHierarchyPath("rightIcon"), Str.create("pilot"));
            next.createClickJob();
            // Then the win popup shows the time, the stars and the rewards.
            Assert.True(until(() => find("winScreen") != null, 600), "no win popup");
            Assert.Null(findActive<rescueteam.ui.RescueTeamDialogWindow>("dialog.window"));
            Assert.True(LogicHelper.isLevelWasCompleted(1));
            int time = GameContext.userProfile.GetInt("_BEST_TIME_LEVEL_1");
            Assert.True(time > 0 && time < 60000, "level time " + time);
            // Won well inside the star times, so with stars; the reward is level 1's profit (LevelsParameters);
            // the "win mission 1" achievement is earned (its popup waits for unpaused play).
            Assert.InRange(LogicHelper.getLevelReceivedStarsCount(1), 1, 5);
            // The popup shows them: the stars' sequence of that count, and the count of the level's tasks done.
            BaseObject win = find("winScreen").GetComponent<BaseObject>();
            Assert.Equal(LogicHelper.getLevelReceivedStarsCount(1), win.findChildByNameAndTypeDeep<MeshAnimator>("stars").getCurrentSequenceIndex());
            List<ni.ui.window.tasks.Task> tasks = GameContext.GetBootManager().getGameDataModel().getLevelTasks(1);
            ni.game.based.text.TextObjectTMP count = win.findChildByNameAndTypeDeep<BaseObject>("tasksCount").findChildByNameAndTypeDeep<ni.game.based.text.TextObjectTMP>("text");
            Assert.NotNull(count);
            Assert.Equal(tasks.FindAll(t => t.isComplete()).Count + "/" + tasks.Count, count.getText());
            int won = GameContext.userProfile.GetInt("GLOBAL_COINS");
            Assert.True(won >= coins + 100, "coins " + coins + " -> " + won);
            Assert.True(ni.game.achievements.AchieveManager.getAchieve(0).getCompleted());

            // The saved profile keeps it after a restart.
            UserProfileManager reloaded = new UserProfileManager();
            reloaded.LoadUserProfilesInfo();
            reloaded.SetCurrentUser(reloaded.GetCurrentUserIndex());
            Assert.True(reloaded.GetBool("_COMPLETED_LEVEL_1"));
            Assert.Equal(time, reloaded.GetInt("_BEST_TIME_LEVEL_1"));
            Assert.Equal(won, reloaded.GetInt("GLOBAL_COINS"));
        }

        [Fact]
        public void ThePointerOverTheRubbishShowsItsSelectorAndInfoPopup()
        {
            startLevel(1);
            List<Entity> piles = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("rubbish"));
            Func<Entity, Bounds> boundsOf = pile => pile.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().getCollider().Bounds;
            // The lower pile: there is room above it for the popup.
            Bounds bounds = boundsOf(piles[0]).max.y < boundsOf(piles[1]).max.y ? boundsOf(piles[0]) : boundsOf(piles[1]);
            Vector3 min = Camera.main.WorldToScreenPoint(bounds.min);
            Vector3 max = Camera.main.WorldToScreenPoint(bounds.max);
            // The pointer moves onto the rubbish and stays there, without a click.
            Input.feedMove((Mathf.Max(min.x, 0f) + Mathf.Min(max.x, Screen.width)) / 2f, (Mathf.Max(min.y, 0f) + Mathf.Min(max.y, Screen.height)) / 2f);
            Func<bool> selectorShown = () => Array.Exists(EngineLoop.allGameObjects(), go => go.activeInHierarchy && (go.name == "level.selector.small" || go.name == "level.selector.big"));
            Assert.True(until(selectorShown, 60), "no hover selector");
            // After the show timeout (sysConfig's levelInfoPopupShowTimeout) its info popup shows.
            LevelInfoPopup popup = GameContext.GetBootManager().getLevelInfoPopup();
            Assert.True(until(() => popup.isActive(), 240), "no info popup");
            Assert.True(selectorShown());
            // Once in place, it stands just above the pile: its bottom (its arrow's) at the pile's top.
            Func<float> bottom = () => popup.transform.position.y - popup.getWindowHeight();
            Assert.True(until(() => Mathf.Abs(bottom() - bounds.max.y) < 0.05f, 60), "popup's bottom at " + bottom() + ", the pile's top at " + bounds.max.y);
        }

        [Fact]
        public void Level2IsLostWhenItsFloodTimeRunsOutRetryStartsItAgainAndMapLeadsToTheNextMission()
        {
            startLevel(2);
            Assert.True(until(() => findActive<rescueteam.ui.RescueTeamConfirmationWindow>("confirmation.window") != null, 2400), "no failed menu");
            rescueteam.ui.RescueTeamConfirmationWindow failed = findActive<rescueteam.ui.RescueTeamConfirmationWindow>("confirmation.window");
            Assert.True(TimeManager.PauseByLevelLogic);
            Assert.False(LogicHelper.isLevelWasCompleted(2));
            Assert.Equal(1, GameContext.userProfile.GetInt("_PLAY_TIMES_LEVEL_2"));

            // Retry, as its button's click runs it: the level starts again.
            ((ButtonControl) failed.findChildByHierarchyPath("buttons/acceptButton/button")).createClickJob();
            Assert.True(until(() => !isLevelReady(2), 3000), "the level did not restart");
            Assert.True(until(() => isLevelReady(2), 3000), "level 2 did not load again");

            // Lost again, its Map: the map (Data/Windows/map), where level 1 is started.
            Input.feedClick(835, 470, 0);
            Assert.True(until(() => (failed = findActive<rescueteam.ui.RescueTeamConfirmationWindow>("confirmation.window")) != null, 2400), "no failed menu");
            ((ButtonControl) failed.findChildByHierarchyPath("buttons/cancelButton/button")).createClickJob();
            rescueteam.ui.MapWindowNew map = null;
            Assert.True(until(() => (map = findActive<rescueteam.ui.MapWindowNew>("map")) != null, 3000), "no map");
            frames(60);
            // Its buttons, with their icons, on the screen.
            map.findChildByNameAndTypeDeep<BaseObject>("itemContainer").forEachChildren<BaseObject>(part =>
            {
                Vector3 point = Camera.main.WorldToScreenPoint(part.transform.position);
                Assert.True(point.x >= 0 && point.x <= Screen.width && point.y >= 0 && point.y <= Screen.height, part.name + " off the screen at " + point);
                return true;
            }, true);
            clickOn(map.findChildByNameAndTypeDeep<rescueteam.ui.components.RescueTeamLevelButtonControl>("levelButton1").Back);
            rescueteam.ui.StartLevelWindow start = rescueteam.ui.StartLevelWindowClass.getInstance();
            Assert.True(start.isActive(), "no start window");
            clickOn(start.findChildByNameAndTypeDeep<BaseObject>("acceptButton"));
            clickThroughBriefingComic();
            Assert.True(until(() => isLevelReady(1), 3000), "level 1 did not load");
        }

        [Fact]
        public void ABirdEndingItsFlightHandsOverToTheCommonPathFollowingTree()
        {
            rescueteam.ai.RescueTeamAI.initAI();
            // The bird's own tree ends by asking for the common path-following tree (an empty
            // role), as the helicopter's and the bird box's do: the next think runs that tree.
            ni.ai.b3.Thought thought = new ni.ai.b3.Thought();
            thought.setup(GameContext.entityEngine.createEntity(), Str.create("bird"));
            thought.setRootTask(new ni.ai.b3.nodes.SetB3(SystemStrings.str_pathFollowing, Str.Empty));
            thought.think();
            thought.think();
            ni.ai.b3.Node common = GameContext.aiEngine.getBTree(Str.Empty, SystemStrings.str_pathFollowing);
            Assert.NotNull(common);
            Assert.Same(common, thought.getRootTask());
        }

        [Fact]
        public void ABoosterWaitingForAClickFiresNothingAfterItsLevelIsLeft()
        {
            startLevel(1);
            // A pile that the remove-blockers booster may take, then the booster, as FireEventAction starts it.
            Entity pile = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(Str.create("rubbish"))[0];
            pile.getComponent<Spots.BlackboardComponent>(Spots.BlackboardComponent.index).AddLabel(SystemStrings.str_removeBlockersBoosterItem);
            GameContext.eventRouter.fireEvent(new ni.game.gameresources.events.BoosterEvent(SystemStrings.str_booster_remove_blockers, true));
            frames(5);
            // The player leaves the level for the main menu.
            GameContext.GetBootManager().openMainMenuWindow();
            Assert.True(until(() => findActive<rescueteam.ui.MainMenuWindow>() != null && !GameContext.IsLoading(), 3000), "the main menu did not open");
            List<string> fired = new List<string>();
            ni.events.IListenerHolder listener = GameContext.eventRouter.registerListener((ni.game.gameresources.events.BoosterEvent evt) => fired.Add(evt.boosterName.String));
            try
            {
                // A click there, and time past the booster's 200 ms cancel delay.
                Input.feedClick(835, 470, 0);
                frames(60);
                Assert.True(fired.Count == 0, "booster events after the level was left: " + string.Join(",", fired));
            }
            finally
            {
                listener.unlisten();
            }
        }

        [Fact]
        public void TheHintBoxsCheckboxTurnsLevelOnesHintsOffAndTheProfileKeepsIt()
        {
            toMainMenu();
            GameContext.GetBootManager().playLevel("1");
            clickThroughBriefingComic();
            Assert.True(until(() => isLevelReady(1), 3000), "level 1 did not load");
            ni.game.tutorial.BaseTutorialWindowOld hint = null;
            Assert.True(until(() => (hint = findActive<ni.game.tutorial.BaseTutorialWindowOld>()) != null, 600), "no hint box");
            try
            {
                // The level's first click, once the load's shade (over the whole screen) has faded,
                // then the hint box's checkbox.
                Assert.True(until(() => !GameContext.levelManager.getShadeWindow().isActive(), 300), "the shade stayed");
                Input.feedClick(400, 600, 0);
                frames(5);
                clickOn(hint.findChildByNameAndTypeDeep<CheckboxControl>("HideTutorialsCheckbox"));
                Assert.False(GameContext.userProfile.GetHintCheckboxState());
                // The tutorial ends: the hint box closes and its later window never shows.
                Assert.True(until(() => !hint.isActive(), 300), "the hint box stayed");
                frames(300);
                Assert.Null(findActive<rescueteam.ui.RescueTeamTutorialWindow>());
                // Saved at once, for the next start.
                UserProfileManager reloaded = new UserProfileManager();
                reloaded.LoadUserProfilesInfo();
                reloaded.SetCurrentUser(reloaded.GetCurrentUserIndex());
                Assert.False(reloaded.GetHintCheckboxState());
            }
            finally
            {
                GameContext.userProfile.SetHintCheckboxState(true);
                GameContext.userProfile.SaveProfile(true);
            }
        }
    }
}
