using System;
using System.IO;
using System.Reflection;
using System.Threading;
using App;
using ni.animation;
using ni.events;
using ni.game.achievements;
using ni.game.based;
using ni.game.logic;
using ni.utils.str;
using rescueteam.ui.achieveWindow;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The achievements: AchieveManager loads them from the config, mirrors every game variable
    /// into a profile counter that only goes up, completes and queues them for the window, and
    /// keeps their state in the user profile under "&lt;mode&gt;_ACHIEVE_COMPLETED_&lt;id&gt;"
    /// and "&lt;mode&gt;_userprofile.&lt;variable&gt;".
    /// </summary>
    [Collection("GameContext")]
    public class AchievementTests : IDisposable
    {
        /// <summary> The developer's copy of the config, which the manager reads first. </summary>
        private const string ConfigPath = "Assets/DontCommit/Resources/Common/Config/Achievements.txt";

        private static readonly FieldInfo myAchievesAllowed =
            typeof(ConfigConstants).GetField("_AchievesAllowed", BindingFlags.NonPublic | BindingFlags.Static);

        private readonly bool myWasAllowed;
        private readonly Str myCoins;

        public AchievementTests()
        {
            // The shipped sysConfig may leave achievements off; these tests need them on.
            myWasAllowed = (bool)myAchievesAllowed.GetValue(null);
            myAchievesAllowed.SetValue(null, true);

            myCoins = Str.create("test.coins." + Guid.NewGuid().ToString("N"));
            GameContext.logicManager.addVariableInt(myCoins, Str.Empty, 0);

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath,
                "{\"achievements\":["
                + "{\"id\":1,\"nameKey\":\"rich\",\"trigger\":{\"op\":\"AND\",\"action\":\"achieve\",\"conditions\":["
                + "{\"op\":\">=\",\"name\":\"userprofile." + myCoins.String + "\",\"value\":3}]}},"
                + "{\"id\":2,\"levelNum\":5,\"nameKey\":\"level5\",\"trigger\":"
                + "{\"op\":\">=\",\"action\":\"achieve\",\"name\":\"" + myCoins.String + "\",\"value\":100}}]}");
        }

        public void Dispose()
        {
            AchieveManager.stopListen();
            File.Delete(ConfigPath);
            myAchievesAllowed.SetValue(null, myWasAllowed);
        }

        [Fact]
        public void AnAchievementCompletesOnItsMirroredCounterAndIsQueuedForTheWindow()
        {
            string mode = "mode" + Guid.NewGuid().ToString("N");
            AchieveManager.loadConfig(mode);
            Assert.Equal(2, AchieveManager.getAchievesCount());
            Assert.Equal(0, AchieveManager.getCompletedAchievesCount());
            Assert.Equal("rich", AchieveManager.getAchieve(1).getNameKey());
            Assert.True(AchieveManager.getAchieve(2).isBlockedByLevelNum(1));
            Assert.False(AchieveManager.getAchieve(2).isBlockedByLevelNum(5));

            object completedId = null;
            IListenerHolder listener = GameContext.eventRouter.registerListener<TriggerCompletedEvent>(evt =>
            {
                if (evt.TRIGGER_ACTION.String == "achieve")
                    completedId = evt.myParameter;
            });
            try
            {
                AchieveManager.startListen(1);
                // Rises of the game variable reach the mirror; a fall does not take it back.
                GameContext.logicManager.setVariableValue(myCoins, 2);
                GameContext.logicManager.setVariableValue(myCoins, 0);
                Trigger.syncCheckTriggers();
                Assert.Null(completedId);

                GameContext.logicManager.setVariableValue(myCoins, 1);
                Trigger.syncCheckTriggers();
                Assert.Equal(1, completedId);
            }
            finally
            {
                listener.unlisten();
            }

            Assert.True(AchieveManager.isShowQueueEmpty());
            AchieveManager.setAchieveCompleted(1, true);
            Assert.Equal(1, AchieveManager.getCompletedAchievesCount());
            Assert.False(AchieveManager.isShowQueueEmpty());
            Assert.Equal(1, AchieveManager.getAchieveToShow().getId());
            Assert.True(AchieveManager.isShowQueueEmpty());
            Assert.Null(AchieveManager.getAchieveToShow());

            // Clearing the flag is not shown.
            AchieveManager.setAchieveCompleted(1, false);
            Assert.Equal(0, AchieveManager.getCompletedAchievesCount());
            Assert.True(AchieveManager.isShowQueueEmpty());
        }

        [Fact]
        public void CompletionAndCountersAreSavedPerGameplayModeAndRestored()
        {
            string mode = "mode" + Guid.NewGuid().ToString("N");
            AchieveManager.loadConfig(mode);
            AchieveManager.setAchieveCompleted(2, true);
            AchieveManager.getAchieveToShow();
            GameContext.logicManager.setVariableValue(myCoins, 4);

            if (GameContext.asyncProcessor.GetThread().ThreadState.HasFlag(ThreadState.Unstarted))
                GameContext.asyncProcessor.Start();
            AchieveManager.save(mode);
            string completedKey = mode + "_ACHIEVE_COMPLETED_2";
            for (int i = 0; i < 200 && !GameContext.userProfile.GetBool(completedKey); i++)
                Thread.Sleep(10);

            Assert.True(GameContext.userProfile.GetBool(completedKey));
            // Only completed achievements are written.
            Assert.False(GameContext.userProfile.GetBool(mode + "_ACHIEVE_COMPLETED_1"));
            Assert.Equal(4f, GameContext.userProfile.GetFloat(mode + "_userprofile." + myCoins.String));

            // Another mode has its own state; the saved one comes back on reset.
            AchieveManager.reset("other" + mode);
            Assert.Equal(0, AchieveManager.getCompletedAchievesCount());
            AchieveManager.reset(mode);
            Assert.True(AchieveManager.getAchieve(2).getCompleted());
            Assert.False(AchieveManager.getAchieve(1).getCompleted());
        }

        [Fact]
        public void TheShippedFirstMissionAchievementCountsItsWin()
        {
            File.Delete(ConfigPath);
            AchieveManager.loadConfig("mode" + Guid.NewGuid().ToString("N"));
            Assert.Equal("0/1", AchieveManager.getAchieve(0).getProgressText());
            AchieveManager.getAchieve(0).setCompleted(true);
            Assert.Equal("1/1", AchieveManager.getAchieve(0).getProgressText());
        }

        [Fact]
        public void ThePopupShowsTheIconInItsSlotUnderItsTitle()
        {
            // The popup with the views read as the boot reads them, filled with the shipped food
            // achievement (the first shown) and laid out as showAchieve fills and shows it.
            File.Delete(ConfigPath);
            AchieveManager.loadConfig("mode" + Guid.NewGuid().ToString("N"));
            if (GameContext.locale.GetValue() == null) GameContext.locale.SetKey(Str.create("en"));
            if (!AnimatorRegistry.isObjectExists(Str.create("achieve.infopopup"))) GameContext.LoadData();
            AchieveFoundWindow popup = AnimatorRegistry.createFromJson<AchieveFoundWindow>(Str.create("achieve.infopopup"));
            try
            {
                typeof(AchieveFoundWindow).GetMethod("initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(popup, new object[] { AchieveManager.getAchieve(1) });
                popup.layout();
                // The slot lies right under the title (the hidden lock takes no room of its own),
                // and the icon is drawn over the whole slot.
                Rect title = GameSession.box((BaseObject)popup.findChildByHierarchyPath("titleBack"));
                BaseObject slot = (BaseObject)popup.findChildByHierarchyPath("content/iconContainer");
                Rect want = GameSession.box(slot);
                Assert.True(Mathf.Abs(want.x - title.x) < 0.01f && Mathf.Abs(want.yMax - title.y) < 0.01f, "the slot at " + want + ", the title at " + title);
                MeshFilter icon = slot.getChildren().GetItem(0).gameObject.GetComponentInChildren<MeshFilter>();
                Vector3 min = icon.transform.TransformPoint(icon.sharedMesh.bounds.min), max = icon.transform.TransformPoint(icon.sharedMesh.bounds.max);
                Assert.True(Mathf.Abs(min.x - want.x) < 0.01f && Mathf.Abs(min.y - want.y) < 0.01f && Mathf.Abs(max.x - want.xMax) < 0.01f && Mathf.Abs(max.y - want.yMax) < 0.01f,
                    "the icon drawn at " + min + ".." + max + ", its slot at " + want);
            }
            finally
            {
                popup.destroy();
            }
        }
    }
}
