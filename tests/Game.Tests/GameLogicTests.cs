/*
 * Exercises the game's logic layer against the one shared, already started game state. Features
 * and actions are built from JSON text, run through doActions or _sys_process, and checked by
 * reading logic variables, the user profile, saved JSON or router events. Logic state is static
 * and shared by every test in the collection, so the helpers give each variable a name of its own.
 * Tests that touch the work queue, triggers, listeners, deferred chains or the busy-worker count
 * clear or restore them, some in finally blocks, so later tests start from the same place.
 */
using System;
using App;
using Core;
using ni.events;
using ni.game.logic;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;
using Spots;
using Xunit;
using Entity = Core.Entity;

namespace Game.Tests
{
    /// <summary>
    /// The game's data-driven logic: features built by FeatureFabric from their JSON, the actions
    /// in them built by ActionFabric and run on the feature, the conditions that gate actions and
    /// triggers on logic variables, and the queue that hands work orders to workers.
    /// </summary>
    [Collection("GameContext")]
    public class GameLogicTests
    {
        /// <summary>
        /// Asserting non-null here makes a malformed test string fail at parsing, not later and
        /// less clearly inside a fabric that receives null.
        /// </summary>
        private static JsonSerializer json(string text)
        {
            JsonSerializer result = JsonSerializer.createFromText(text);
            Assert.NotNull(result);
            return result;
        }

        /// <summary> A fresh logic variable with a name no other test uses. </summary>
        private static Str variable(string prefix, int value)
        {
            // The "N" format gives 32 hex digits with no dashes, so the name never matches a
            // variable that another test or an earlier run registered.
            Str name = Str.create(prefix + "." + Guid.NewGuid().ToString("N"));
            GameContext.logicManager.addVariableInt(name, Str.Empty, value);
            return name;
        }

        private static float valueOf(Str name)
        {
            // Values come back as float, which is why the assertions compare against literals such
            // as 30f.
            return GameContext.logicManager.getVariable(name).getValue();
        }

        /// <summary>
        /// Runs a sync feature's actions and says whether they completed.
        /// </summary>
        private static bool runActions(FeatureBase feature)
        {
            // The flag is read right after doActions returns, so it is true only if the completion
            // callback ran synchronously; a feature that defers its chain would read false here.
            bool completed = false;
            // A null entity is passed: the actions tested with this helper act on logic variables
            // or the profile, not on an entity.
            feature.doActions(null, () => completed = true);
            return completed;
        }

        [Fact]
        public void FeatureFabricBuildsTheRegisteredTypeAndFallsBackToThePlainFeature()
        {
            // The "name" value picks the registered type; the bind key "house" and index 2 passed
            // here are what BindingKey must report back.
            FeatureBase trigger = FeatureFabric.loadFromJson(
                json("{\"name\":\"onTriggerEvent\",\"event\":\"levelDone\"}"), Str.create("house"), 2);
            Assert.IsType<OnTriggerEventFeature>(trigger);
            Assert.Equal("onTriggerEvent", trigger.getName().String);
            // The feature's own bind key is the one it was built with.
            Assert.Equal(1, trigger.BindingKey.Count);
            Assert.Equal("house", trigger.BindingKey.get().BindKey.String);
            Assert.Equal(2, trigger.BindingKey.get().Index);

            // A name nobody registered still gives a feature that can run.
            FeatureBase unknown = FeatureFabric.loadFromJson(
                json("{\"name\":\"noSuchFeature\",\"sync\":true}"), Str.create("house"), 0);
            // With no actions and sync set, the plain feature completes at once, so runActions
            // reports true.
            Assert.Equal(typeof(FeatureBase), unknown.GetType());
            Assert.True(runActions(unknown));
        }

        [Fact]
        public void AnActionMadeFromJsonRunsOnItsFeature()
        {
            // Gold starts at 10; each "variables" string is the variable name followed by an
            // operator and an operand.
            Str gold = variable("test.gold", 10);
            FeatureBase feature = FeatureFabric.loadFromJson(json(
                "{\"name\":\"collect\",\"sync\":true,\"actions\":["
                + "{\"action\":\"changeVariables\",\"variables\":\"" + gold.String + "+5\"},"
                + "{\"action\":\"changeVariables\",\"variables\":\"" + gold.String + "*2\"}]}"),
                Str.create("mine"), 0);

            // Both actions run in one synchronous pass before the callback fires.
            Assert.True(runActions(feature));
            // The actions run in their order: (10 + 5) * 2.
            Assert.Equal(30f, valueOf(gold));

            // The fabric can also make one action on its own, named by "action".
            ActionBase action = ActionFabric.loadFromJson(json(
                "{\"action\":\"changeVariables\",\"variables\":\"" + gold.String + "-7\"}"));
            Assert.IsType<ChangeVariablesAction>(action);
            // getType returns the "action" string it was built from, not the C# class name.
            Assert.Equal("changeVariables", action.getType().String);
            bool completed = false;
            // The action runs straight on the feature, with no entity, outside any chain: 30 - 7 =
            // 23.
            action._sys_process(feature, null, () => completed = true);
            Assert.True(completed);
            Assert.Equal(23f, valueOf(gold));
        }

        [Fact]
        public void ProfileVariablesTakeANegativeNumberAssigned()
        {
            // The profile key is a plain string, unlike the Str names of logic variables, and is
            // made unique the same way.
            string lives = "test.lives." + Guid.NewGuid().ToString("N");
            GameContext.userProfile.SetInt(lives, 3);
            FeatureBase feature = FeatureFabric.loadFromJson(json(
                "{\"name\":\"f\",\"sync\":true,\"actions\":[{\"action\":\"changeProfileVariables\",\"variables\":\"" + lives + "=-1\"}]}"),
                Str.create("k"), 0);

            // "=-1" must parse as assigning -1; read as subtracting 1 from 3 it would leave 2.
            Assert.True(runActions(feature));
            Assert.Equal(-1, GameContext.userProfile.GetInt(lives));
        }

        [Fact]
        public void AnUnknownActionBecomesOneThatOnlyCompletes()
        {
            ActionBase action = ActionFabric.loadFromJson(json("{\"action\":\"noSuchAction\"}"));
            Assert.IsType<NoAction>(action);
            Assert.Equal("noSuchAction", action.getType().String);

            FeatureBase feature = FeatureFabric.loadFromJson(json(
                "{\"name\":\"f\",\"sync\":true,\"actions\":[{\"action\":\"noSuchAction\"}]}"), Str.create("k"), 0);
            Assert.True(runActions(feature));
        }

        [Fact]
        public void StatementConditionsOnLogicVariablesGateAnAction()
        {
            // Level starts at 2 and reward at 0; the action carries two conditions that both read
            // level from the logic manager.
            Str level = variable("test.level", 2);
            Str reward = variable("test.reward", 0);
            FeatureBase feature = FeatureFabric.loadFromJson(json(
                "{\"name\":\"reward\",\"sync\":true,\"actions\":[{\"action\":\"changeVariables\","
                + "\"variables\":\"" + reward.String + "+1\",\"conditions\":["
                + "{\"type\":\"isStatementValid\",\"varStorage\":\"logicManager\",\"var\":\"" + level.String + "\",\"op\":\">=\",\"value\":3},"
                + "{\"type\":\"isStatementValid\",\"varStorage\":\"logicManager\",\"var\":\"" + level.String + "\",\"op\":\"!=\",\"value\":5}]}]}"),
                Str.create("k"), 0);

            // 2 >= 3 fails: the action still completes, but changes nothing.
            Assert.True(runActions(feature));
            // A failed condition skips the action's effect but not its completion, so the chain is
            // not left stuck.
            Assert.Equal(0f, valueOf(reward));

            // At 3 both conditions hold (3 >= 3 and 3 != 5), so reward goes from 0 to 1.
            GameContext.logicManager.setVariableValue(level, 3);
            Assert.True(runActions(feature));
            Assert.Equal(1f, valueOf(reward));

            // Every condition must hold: 5 >= 3 but 5 != 5 fails.
            GameContext.logicManager.setVariableValue(level, 5);
            Assert.True(runActions(feature));
            Assert.Equal(1f, valueOf(reward));
        }

        [Fact]
        public void ATriggerCompletesWhenAllItsCalcConditionsHold()
        {
            Str coins = variable("test.coins", 0);
            Str lives = variable("test.lives", 3);
            // The trigger reads its variables through the logic manager given here; "op":"AND"
            // makes the root condition an AndCondition.
            Trigger trigger = new Trigger(GameContext.logicManager);
            trigger.unSerialize(json(
                "{\"op\":\"AND\",\"action\":\"rich\",\"parameter\":\"p1\",\"conditions\":["
                + "{\"op\":\">=\",\"name\":\"" + coins.String + "\",\"value\":10},"
                + "{\"op\":\">\",\"name\":\"" + lives.String + "\",\"value\":0}]}"));
            Assert.IsType<AndCondition>(trigger.getCondition());
            Assert.False(trigger.isCompleted());

            object completedWith = null;
            // Other triggers in the shared state may complete during the test, so only the "rich"
            // action is recorded.
            IListenerHolder listener = GameContext.eventRouter.registerListener<TriggerCompletedEvent>(evt =>
            {
                if (evt.TRIGGER_ACTION.String == "rich")
                    completedWith = evt.myParameter;
            });
            try
            {
                // startListen must come before the variable changes so the trigger sees them.
                trigger.startListen();
                GameContext.logicManager.setVariableValue(coins, 9);
                // With 9 coins the >= 10 condition fails, so the sync check raises no event.
                Trigger.syncCheckTriggers();
                Assert.Null(completedWith);

                // Completion is raised on the next sync check, with the trigger's parameter.
                GameContext.logicManager.setVariableValue(coins, 10);
                // isCompleted evaluates the conditions at once, but the event waits for the next
                // syncCheckTriggers.
                Assert.True(trigger.isCompleted());
                Trigger.syncCheckTriggers();
                Assert.Equal("p1", completedWith);

                // Both conditions count: no lives left, no longer complete.
                GameContext.logicManager.setVariableValue(lives, 0);
                Assert.False(trigger.isCompleted());
            }
            finally
            {
                // Both removals sit in finally so a failed assertion does not leave this trigger
                // and listener registered for later tests.
                trigger.stopListen();
                listener.unlisten();
            }
        }

        /// <summary>
        /// A work target: an entity with the blackboard the queue marks, under no construction.
        /// </summary>
        private static Entity target()
        {
            Entity entity = GameContext.entityEngine.createEntity();
            // The queue marks targets on this component, so an entity without it would not serve
            // as a target.
            entity.getOrAdd<BlackboardComponent>(BlackboardComponent.index);
            return entity;
        }

        [Fact]
        public void TheWorkQueueServesTheOldestOrderFirstAndTakesEachTargetOnce()
        {
            // The queue is static; clearing first drops orders other tests may have left.
            UnitWorkQueue.clearQueue();
            string role = "testWorker" + Guid.NewGuid().ToString("N");
            ActorWorkFeature work = (ActorWorkFeature)FeatureFabric.loadFromJson(json(
                "{\"name\":\"actorWork\",\"blockCheckMarkAdd\":true,\"actors\":[{\"actor\":\"" + role + "\"}]}"),
                Str.create("field"), 0);
            // The role is read back from the feature so the test uses the name the feature
            // registered.
            Str roleName = work.getActorRoles()[0];
            Assert.False(UnitWorkQueue.isThereWork(roleName));

            Entity first = target(), second = target(), third = target();
            UnitWorkQueue.tryAddToQueue(WorkOrder.getWorkOrder(work, first));
            UnitWorkQueue.tryAddToQueue(WorkOrder.getWorkOrder(work, second));
            UnitWorkQueue.tryAddToQueue(WorkOrder.getWorkOrder(work, third));
            // A second order for a target already queued is absorbed.
            UnitWorkQueue.tryAddToQueue(WorkOrder.getWorkOrder(work, first));

            Assert.True(UnitWorkQueue.isThereWork(roleName));
            Assert.True(UnitWorkQueue.isJobAdded(second));

            // The saved queue lists the role's orders in the order they are served.
            JsonSerializer saved = new JsonSerializer();
            UnitWorkQueue.serialize(saved);
            // Saved layout: an "UnitWorkQueue" object, with a "workQueue" array of per-role
            // entries, each holding an "orders" array.
            JsonSerializer.Array queues = saved.getObject("UnitWorkQueue").getJsonSerializerArray("workQueue");
            Assert.Equal(1, queues.size());
            Assert.Equal(roleName.String, queues.getItem(0).getString("role"));
            JsonSerializer.Array orders = queues.getItem(0).getJsonSerializerArray("orders");
            Assert.Equal(3, orders.size());
            Assert.Equal(first.getGuid().ToString(), orders.getItem(0).getObject("WorkOrder").getString("myTargetEntity"));
            Assert.Equal(second.getGuid().ToString(), orders.getItem(1).getObject("WorkOrder").getString("myTargetEntity"));
            Assert.Equal(third.getGuid().ToString(), orders.getItem(2).getObject("WorkOrder").getString("myTargetEntity"));

            // After clearing, isJobAdded reports the target as no longer taken.
            UnitWorkQueue.clearQueue();
            Assert.False(UnitWorkQueue.isThereWork(roleName));
            Assert.False(UnitWorkQueue.isJobAdded(second));
        }

        [Fact]
        public void AProductionOrderAskedForTwiceCountsOneBusyWorker()
        {
            UnitWorkQueue.clearQueue();
            string role = "testWorker" + Guid.NewGuid().ToString("N");
            // A worker who finishes this work gets a brain of its own: production work.
            ActorWorkFeature work = (ActorWorkFeature)FeatureFabric.loadFromJson(json(
                "{\"name\":\"actorWork\",\"blockCheckMarkAdd\":true,\"actors\":[{\"actor\":\"" + role + "\","
                + "\"workCompletedWorker\":{\"actions\":[{\"action\":\"insertBrain\"}]}}]}"),
                Str.create("farm"), 0);
            // The insertBrain action under workCompletedWorker is what makes this production work.
            Assert.True(work.isProductionWork());
            // The busy count is shared; the test measures the change from its current value
            // instead of assuming zero.
            CalcVar busy = GameContext.logicManager.getVariable(SystemStrings.str_busyWorkers, 0f);
            float before = busy.getValue();

            Entity farm = target();
            UnitWorkQueue.tryAddToQueue(WorkOrder.getWorkOrder(work, farm));
            UnitWorkQueue.tryAddToQueue(WorkOrder.getWorkOrder(work, farm));
            // Two requests for the same farm raise the count by exactly one.
            Assert.Equal(before + 1, busy.getValue());

            UnitWorkQueue.clearQueue();
            // Restored so other tests that read the busy count see its earlier value.
            GameContext.logicManager.setVariableValue(SystemStrings.str_busyWorkers, before);
        }

        [Fact]
        public void ACraftWhoseFeaturesTogetherCostMoreThanThereIsStopsAtTheOneThatCannotPay()
        {
            // Food starts at 15; each of the two identical features costs 10 food and adds one
            // medkit.
            Str food = variable("test.food", 15);
            Str medkit = variable("test.medkit", 0);
            string feature = "{\"name\":\"craft\",\"sync\":true,\"cost\":\"" + food.String + "=10\","
                + "\"actions\":[{\"action\":\"changeVariables\",\"variables\":\"" + medkit.String + "+1\"}]}";
            ni.game.logic.craft.CraftRecipe recipe = new ni.game.logic.craft.CraftRecipe();
            recipe.unSerialize(json("{\"recipe\":\"twice\",\"features\":[" + feature + "," + feature + "]}"));

            // Each feature alone can be paid, both together cannot: the second makes nothing unpaid.
            Assert.True(recipe.canBeCompletedCraft());
            // The first feature pays (15 - 10 = 5) and makes a medkit; the second cannot pay 10
            // from 5, so completeCraft returns false.
            Assert.False(recipe.completeCraft());
            Assert.Equal(5f, valueOf(food));
            Assert.Equal(1f, valueOf(medkit));

            GameContext.logicManager.setVariableValue(food, 20);
            // With 20 food both pay: 20 - 10 - 10 = 0, and medkit goes from 1 to 3.
            Assert.True(recipe.completeCraft());
            Assert.Equal(0f, valueOf(food));
            Assert.Equal(3f, valueOf(medkit));
        }

        [Fact]
        public void ASaveKeepsTheActionChainOfEveryEntityRunningOneFeature()
        {
            // The long delay keeps both chains pending while they are saved.
            FeatureBase feature = FeatureFabric.loadFromJson(json(
                "{\"name\":\"slow\",\"actions\":[{\"action\":\"delay\",\"time\":100000}]}"), Str.create("k"), 0);
            Entity first = GameContext.entityEngine.createEntity(), second = GameContext.entityEngine.createEntity();
            // No callback is given: the chains stay deferred rather than finishing within the
            // test.
            feature.doActions(first);
            feature.doActions(second);
            try
            {
                // Each entity's chain is saved as an entry of its own, as the load reads them.
                JsonSerializer saved = new JsonSerializer();
                ActionBase.serializeActions(saved);
                JsonSerializer.Array entries = saved.getJsonSerializerArray("deferredActions");
                System.Collections.Generic.List<string> entities = new System.Collections.Generic.List<string>();
                for (int i = 0; i < entries.size(); i++)
                    entities.Add(entries.getItem(i).getString("entity", ""));
                Assert.Contains(first.getGuid().ToString(), entities);
                Assert.Contains(second.getGuid().ToString(), entities);
            }
            finally
            {
                // Removing the feature's deferred chains stops later saves in other tests from
                // finding these entities.
                ActionBase.removeDeferredFeature(feature);
            }
        }

        [Fact]
        public void AnIdleAnimationWhoseConditionFailsStillCompletes()
        {
            Str level = variable("test.level", 2);
            FeatureBase feature = FeatureFabric.loadFromJson(json(
                "{\"name\":\"idle\",\"actions\":[{\"action\":\"playIdleAnimation\",\"sequence\":\"dance\","
                + "\"conditions\":[{\"type\":\"isStatementValid\",\"varStorage\":\"logicManager\",\"var\":\"" + level.String + "\",\"op\":\">=\",\"value\":3}]}]}"),
                Str.create("k"), 0);

            // Not sync: the feature's chain goes on only when the action completes.
            bool completed = false;
            // Without "sync" the callback fires only when the idle-animation action completes; the
            // failed condition (2 >= 3) must still let it complete.
            feature.doActions(GameContext.entityEngine.createEntity(), () => completed = true);
            Assert.True(completed);
        }
    }
}
