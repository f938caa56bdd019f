/*
 * Maps indicator type names to factory delegates and builds indicators by type. The static
 * constructor registers eight built-in types, and addIndicator lets other code add entries to the
 * same map. createIndicator calls the factory registered for the type; if there is none, it logs
 * at debug level and falls back to the default type. Not every factory uses every argument:
 * workerRole matters only to the two worker-count types, and several factories ignore featureBase
 * or indicatorName.
 */
using App;
using Collections;
using Components;
using Core;
using ni.game.logic.features;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.Indicators
{
    public static class IndicatorFabric
    {
        private static readonly HashMap<Str, CreateIndicatorDelegate> myDelegateMap = new HashMap<Str, CreateIndicatorDelegate>(true, "IndicatorFabric.myDelegateMap");

        public delegate Indicator CreateIndicatorDelegate(Entity entity, FeatureBase featureBase, Str indicatorName, Str indicatorDot, Str workerRole);

        public static readonly Str str_workersCount = Str.create("workersCount");
        public static readonly Str str_workersCountWithText = Str.create("workersCountWithText");

        static IndicatorFabric()
        {
            addIndicator(SystemStrings.str_default, (entity, featureBase, indicatorName, indicatorDot, workerRole) => new DefaultIndicator(entity, featureBase, indicatorName, indicatorDot));
            // The decor factory ignores featureBase. The green and red factories below ignore both
            // featureBase and indicatorName.
            addIndicator(SystemStrings.str_decor, (entity, featureBase, indicatorName, indicatorDot, workerRole) => new DecorIndicator(entity, indicatorName, indicatorDot));
            addIndicator(SystemStrings.str_help, (entity, featureBase, indicatorName, indicatorDot, workerRole) => new HelpIndicator(entity, featureBase, indicatorName, indicatorDot));
            addIndicator(SystemStrings.str_green, (entity, featureBase, indicatorName, indicatorDot, workerRole) => new GreenIndicator(entity, indicatorDot));
            addIndicator(SystemStrings.str_red, (entity, featureBase, indicatorName, indicatorDot, workerRole) => new RedIndicator(entity, indicatorDot));
            addIndicator(SystemStrings.str_repair, (entity, featureBase, indicatorName, indicatorDot, workerRole) => new RepairIndicator(entity, featureBase, indicatorName, indicatorDot));
            addIndicator(str_workersCount, (entity, featureBase, indicatorName, indicatorDot, workerRole) =>
            {
                // Only TempBase features get a count indicator. For any other feature this factory
                // returns null, so createIndicator can return null.
                if (featureBase is TempBase)
                {
                    var workerBase = entity.get<WorkerBaseComponent>(WorkerBaseComponent.index).FindWorkerBase(workerRole);
                    return new WorkersCountIndicator(workerBase, indicatorName, indicatorDot);
                }

                return default;
            });
            addIndicator(str_workersCountWithText, (entity, featureBase, indicatorName, indicatorDot, workerRole) =>
            {
                // Returns null when the entity has no WorkerBaseComponent. Otherwise the worker
                // base is chosen by workerRole.
                var component = entity.get<WorkerBaseComponent>(WorkerBaseComponent.index);
                if (component != null)
                {
                    var workerBase = component.FindWorkerBase(workerRole);
                    return new WorkersCountWithTextIndicator(workerBase, indicatorName, indicatorDot);
                }
                return default;
            });
        }

        public static void addIndicator(Str indicatorType, CreateIndicatorDelegate createDelegate)
        {
            myDelegateMap.Put(indicatorType, createDelegate);
        }

        /// <summary>
        /// The fallback requires a default factory to be registered. The two worker-count types can
        /// return null even when the type is known.
        /// </summary>
        public static Indicator createIndicator(Str indicatorType, Entity entity, FeatureBase featureBase, Str indicatorName, Str indicatorDot, Str workerRole)
        {
            if (myDelegateMap.ContainsKey(indicatorType))
            {
                return myDelegateMap[indicatorType](entity, featureBase, indicatorName, indicatorDot, workerRole);
            }
            // The log call is skipped when no debug-level logger is returned.
            GameContext.GetLogger(LogLevel.debug)?.Log("indicatorType:" + indicatorType?.ToString() + ", not found");
            return myDelegateMap[SystemStrings.str_default](entity, featureBase, indicatorName, indicatorDot, workerRole);
        }
    }
}
