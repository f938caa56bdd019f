using System;
using System.Collections.Generic;
using App;
using ni.events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.serialization;
using ni.ui.levelui;
using ni.utils.calc;
using ni.utils.str;
using rescueteam;
using rescueteam.logic;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The rescue team's own rules: research items read from their JSON (costs in special
    /// resources, profile conditions, worker requirements, a required level, profit written to the
    /// profile on purchase), and the helpers that read upgrade levels and changed variables.
    /// </summary>
    [Collection("GameContext")]
    public class RescueTeamTests
    {
        private static JsonSerializer json(string text)
        {
            JsonSerializer result = JsonSerializer.createFromText(text);
            Assert.NotNull(result);
            return result;
        }

        /// <summary> A profile key no other test uses. </summary>
        private static string unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        private static List<SpecialResource> listenResourceUpdates(out IListenerHolder holder)
        {
            List<SpecialResource> updated = new List<SpecialResource>();
            holder = GameContext.eventRouter.registerListener<GlobalResourceUpdateEvent>(evt => updated.Add(evt.ResName));
            return updated;
        }

        private static ResearchData research(string profit, string cost, string extra = "")
        {
            return new ResearchData(json("{\"name\":\"%fireHose%\",\"varName\":\"fireHose\",\"cost\":\"" + cost
                + "\",\"profit\":\"" + profit + "\"" + extra + "}"));
        }

        [Fact]
        public void ResearchIsAvailableAfterItsLevelWorkersAndConditions()
        {
            UserProfileManager profile = GameContext.userProfile;
            string workers = unique("medic") + "_HIRED";
            string rank = unique("rank");
            int level = 9000 + new Random().Next(1000);
            ResearchData data = research("", "GLOBAL_COINS=1",
                ",\"requiredLevel\":" + level + ",\"workerRequirement\":\"" + workers + "=2\",\"conditions\":\"" + rank + "=3\"");

            // The required level is checked first.
            profile.SetInt(workers, 2);
            profile.SetInt(rank, 3);
            Assert.False(data.isLevelRequiredCompleted());
            Assert.False(data.isAvailableInProfile());
            LogicHelper.completeLevel(level);
            Assert.True(data.isLevelRequiredCompleted());
            Assert.True(data.isAvailableInProfile());

            // Workers and conditions are minimums: one less fails, more passes.
            profile.SetInt(workers, 1);
            Assert.False(data.isWorkerRequirementCompleted());
            Assert.False(data.isAvailableInProfile());
            profile.SetInt(workers, 5);
            Assert.True(data.isAvailableInProfile());
            profile.SetInt(rank, 2);
            Assert.False(data.isConditionsCompleted());
            Assert.False(data.isAvailableInProfile());

            // Level 0 counts as completed, and no lists means nothing to fail.
            Assert.True(research("", "").isAvailableInProfile());
        }

        [Fact]
        public void BuyingResearchSpendsEveryCostThenWritesTheProfit()
        {
            UserProfileManager profile = GameContext.userProfile;
            string item = unique("hose") + "_LEVEL";
            ResearchData data = research(item + "=2", "GLOBAL_COINS=50;RESEARCH_POINTS=10");
            List<SpecialResource> updated = listenResourceUpdates(out IListenerHolder holder);
            try
            {
                // One resource short: nothing is taken and nothing is bought.
                profile.SetInt("GLOBAL_COINS", 100);
                profile.SetInt("RESEARCH_POINTS", 9);
                Assert.False(data.isEnoughResInProfile());
                data.spendRessAndAddProfit();
                Assert.Equal(100, profile.GetInt("GLOBAL_COINS"));
                Assert.Equal(9, profile.GetInt("RESEARCH_POINTS"));
                Assert.False(data.isBought());
                Assert.Empty(updated);

                // Exactly enough is enough.
                profile.SetInt("RESEARCH_POINTS", 10);
                Assert.True(data.isEnoughResInProfile());
                data.spendRessAndAddProfit();
                Assert.Equal(50, profile.GetInt("GLOBAL_COINS"));
                Assert.Equal(0, profile.GetInt("RESEARCH_POINTS"));
                Assert.Equal(2, profile.GetInt(item));
                Assert.True(data.isBought());
                // One update for each resource spent.
                Assert.Equal(new[] { SpecialResource.GLOBAL_COINS, SpecialResource.RESEARCH_POINTS }, updated);

                // The profit is written, not added, so buying again leaves the same value.
                profile.SetInt("RESEARCH_POINTS", 10);
                data.spendRessAndAddProfit();
                Assert.Equal(2, profile.GetInt(item));
                Assert.Equal(0, profile.GetInt("GLOBAL_COINS"));
            }
            finally
            {
                holder.unlisten();
            }

            // An item without profit entries is never reported as bought.
            Assert.False(research("", "").isBought());
        }

        [Fact]
        public void UpgradeLevelIsReadFromTheRoleName()
        {
            Assert.Equal(2, RescueTeamLogicHelper.getUpgradeLevel(Str.create("hospital_2")));
            Assert.Equal(2, RescueTeamLogicHelper.getUpgradeLevel(Str.create("hospital_2_big")));
            Assert.Equal(3, RescueTeamLogicHelper.getUpgradeLevel(Str.create("garage_3")));
            // Level 1 is checked first, so a role matching two levels gives the lower one.
            Assert.Equal(1, RescueTeamLogicHelper.getUpgradeLevel(Str.create("garage_3_1")));
            Assert.Equal(0, RescueTeamLogicHelper.getUpgradeLevel(Str.create("garage")));
            Assert.Equal(0, RescueTeamLogicHelper.getUpgradeLevel(Str.create("garage_12")));
        }

        [Fact]
        public void FirstChangedVariableIsFoundInTheChangeVariablesActions()
        {
            string a = unique("food"), b = unique("water"), c = unique("coal");
            List<ActionBase> actions = new List<ActionBase>
            {
                ActionFabric.loadFromJson(json("{\"action\":\"noSuchAction\"}")),
                ActionFabric.loadFromJson(json("{\"action\":\"changeVariables\",\"variables\":\"" + a + "+1;" + b + "+2\"}")),
                ActionFabric.loadFromJson(json("{\"action\":\"changeVariables\",\"variables\":\"" + c + "+3\"}")),
            };

            // Without a name the first variable of the first change-variables action is taken.
            CalcVar first = RescueTeamLogicHelper.getFirstChangedVariable(actions, null);
            Assert.Equal(a, first.getName().String);
            Assert.Equal(1f, first.getValue());
            Assert.Equal(2f, RescueTeamLogicHelper.getFirstChangedVariable(actions, Str.create(b)).getValue());
            // A later action is searched when the earlier ones do not change the variable.
            Assert.Equal(3f, RescueTeamLogicHelper.getFirstChangedVariable(actions, Str.create(c)).getValue());
            Assert.Null(RescueTeamLogicHelper.getFirstChangedVariable(actions, Str.create(unique("none"))));
            Assert.Null(RescueTeamLogicHelper.getFirstChangedVariable((IReadOnlyList<ActionBase>)null, null));
        }
    }
}
