/*
 * Registry that turns a feature's JSON into a live feature object. A static map links a feature
 * type name to a delegate that builds the matching FeatureBase subclass from a binding key, slot
 * index and key chain. The static constructor fills the map with the built-in types, and
 * registerFeatureFabric lets other code add more. loadFromJson reads the "name" field and builds
 * through the matching delegate, or falls back to a plain FeatureBase. It then hands the same JSON
 * to the new object's own loadFromJson for its settings.
 */
using Collections;
using ni.game.logic.features.deferred;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic.features
{
    public static class FeatureFabric
    {
        static FeatureFabric()
        {
            // The map is filled before any member of the class is used, as a static constructor
            // runs first; each delegate below captures nothing and only forwards its three
            // arguments to a constructor.
            myFeaturesMap = new HashMap<Str, FeatureFabricDelegate>(true, "FeatureFabricDelegate.myFeaturesMap");
            myFeaturesMap.Put(Str.create("ProducedItemFlyFeature"),
                delegate(Str key, int index, FeatureBindKeyChain chain) { return new ProducedItemFlyFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_actorWork, delegate(Str key, int index, FeatureBindKeyChain chain) { return new ActorWorkFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_buyObject, delegate(Str key, int index, FeatureBindKeyChain chain) { return new BuyObjectFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_productionFeature,
                delegate(Str key, int index, FeatureBindKeyChain chain) { return new ProductionFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_workerBase, delegate(Str key, int index, FeatureBindKeyChain chain) { return new WorkerBaseFeature(key, index, chain); });
            myFeaturesMap.Put(Str.create("idleAnimation"),
                delegate(Str key, int index, FeatureBindKeyChain chain) { return new IdleAnimationFeature(key, index, chain); });
            myFeaturesMap.Put(Str.create("autoCheckCost"),
                delegate(Str key, int index, FeatureBindKeyChain chain) { return new AutoCheckCostFeature(key, index, chain); });
            myFeaturesMap.Put(Str.create("onTriggerEvent"),
                delegate(Str key, int index, FeatureBindKeyChain chain) { return new OnTriggerEventFeature(key, index, chain); });
            myFeaturesMap.Put(Str.create("patrol"), delegate(Str key, int index, FeatureBindKeyChain chain) { return new PatrolFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_featuresMenu, delegate(Str key, int index, FeatureBindKeyChain chain) { return new FeaturesMenuFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_returnedToBase, delegate(Str key, int index, FeatureBindKeyChain chain) { return new ReturnToBaseFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_tempBase, delegate(Str key, int index, FeatureBindKeyChain chain) { return new TempBase(key, index, chain); });
            myFeaturesMap.Put(Str.create("runToPoint"), delegate(Str key, int index, FeatureBindKeyChain chain) { return new RunToPointFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_importedIdle, delegate(Str key, int index, FeatureBindKeyChain chain) { return new ImportedIdleFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_arrivedAtPlace, delegate(Str key, int index, FeatureBindKeyChain chain) { return new ArrivedAtPlaceFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_simpleAirDelivery, delegate(Str key, int index, FeatureBindKeyChain chain) { return new SimpleAirDeliveryFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_workCompletedWorker, delegate(Str key, int index, FeatureBindKeyChain chain) { return new WorkCompletedWorkerFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_workCompleted, delegate(Str key, int index, FeatureBindKeyChain chain) { return new WorkCompletedFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_demolishMode, delegate(Str key, int index, FeatureBindKeyChain chain) { return new DemolishModeFeature(key, index, chain); });
            // Two different names map to BeforeWorkFeature, so the target and worker variants
            // share one class; what differs is the JSON and binding key each instance is given.
            myFeaturesMap.Put(SystemStrings.str_FeatureBeforeWorkTarget, delegate(Str key, int index, FeatureBindKeyChain chain) { return new BeforeWorkFeature(key, index, chain); });
            myFeaturesMap.Put(SystemStrings.str_FeatureBeforeWorkWorker, delegate(Str key, int index, FeatureBindKeyChain chain) { return new BeforeWorkFeature(key, index, chain); });
        }

        public static void registerFeatureFabric(Str name, FeatureFabricDelegate fabricMethod)
        {
            // A name must be registered before loadFromJson meets it, or those features load as
            // plain FeatureBase.
            myFeaturesMap.Put(name, fabricMethod);
        }

        public static FeatureFabricDelegate getFeatureFabric(Str name)
        {
            // Returns whatever the map's indexer gives for a name; loadFromJson treats a null
            // result as no specific type.
            return myFeaturesMap[name];
        }

        private static readonly HashMap<Str, FeatureFabricDelegate> myFeaturesMap;

        public static FeatureBase loadFromJson(JsonSerializer featureJson, Str bindingKey, int index, FeatureBindKeyChain chain = null)
        {
            FeatureBase outFeature;
            Str name = featureJson.getStr("name");
            // The type is chosen by the JSON "name" field, while bindingKey and index come from
            // the caller and say where the feature sits in its owner.
            FeatureFabricDelegate fd = myFeaturesMap[name];
            if (fd != null)
            {
                outFeature = fd(bindingKey, index, chain);
            }
            else {

                // A name with no delegate still yields a working FeatureBase, so it loads as the
                // generic feature without error here.
                outFeature = new FeatureBase(bindingKey, index, chain);
            }
            // Settings load only after construction, because the delegates pass just the binding
            // data and each type reads the rest of its configuration from featureJson here.
            outFeature.loadFromJson(featureJson);
            return outFeature;
        }

        /// <summary>
        /// Signature that every registered constructor must match: binding key, slot index, and the
        /// chain locating the feature's owner, which loadFromJson passes as null unless the caller
        /// supplies one.
        /// </summary>
        public delegate FeatureBase FeatureFabricDelegate(Str bindingKey, int index, FeatureBindKeyChain chain);

    }
}
