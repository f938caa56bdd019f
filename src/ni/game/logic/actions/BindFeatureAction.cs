/*
 * Attaches or detaches a named feature on its entity through
 * GameObjectDescriptorManager.bindFeature. The direction is fixed at load time from the JSON
 * "action" value.
 */
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class BindFeatureAction : ActionBase {
        private bool myIsBind = true;

        /// <summary>
        /// Name of the feature to bind or unbind; it is saved only when not empty.
        /// </summary>
        private Str myFeatureName;
        public override ActionBase createInstance() {
            return new BindFeatureAction();
        }

        protected override void saveToJson(serialization.JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("featureName", myFeatureName);
        }

        public override void loadFromJson(serialization.JsonSerializer actionJson) {
            base.loadFromJson(actionJson);
            // Only the exact string "bindFeature" attaches; "unbindFeature" or any other value
            // detaches. ActionFabric maps both names to this class.
            if (actionJson.getString("action", "") == "bindFeature")
            {
                myIsBind = true;
            }
            else
            {
                myIsBind = false;
            }
            myFeatureName = actionJson.getStr("featureName");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process BindFeatureAction, entity: " +
                                        EntityUtils.getEntityNameForLog(entity)+", myIsBind=" + myIsBind + ", featureName=\"" + myFeatureName + "\", feature:"+feature.getName());
            
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "BindFeatureAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
                complete();
                return true;
            }
            
            if (checkAllConditions(entity)) {
                // The flag is passed through unchanged, so one call covers both directions. An
                // invalid entity has already returned before this point.
                GameObjectDescriptorManager.bindFeature(entity, myFeatureName, myIsBind);
            }
            complete();
            return true;
        }
    }
}
