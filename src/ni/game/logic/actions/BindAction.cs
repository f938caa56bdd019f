/*
 * Either binds its entity to a game object descriptor chosen by a target signature or unbinds it
 * from its current descriptor. The choice between the two is fixed at load time from the JSON
 * "action" value.
 */
using Components;
using ni.game.logic.features;
using ni.utils;
using ni.utils.str;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class BindAction : ActionBase {
        
        /// <summary>
        /// True binds and false unbinds. It stays true only until loadFromJson sets it.
        /// </summary>
        private bool myIsBind = true;
        private Str myTargetSignature;
        public override ActionBase createInstance() {
            return new BindAction();
        }

        protected override void saveToJson(serialization.JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("targetSignature", myTargetSignature);
        }

        public override void loadFromJson(serialization.JsonSerializer json) {
            base.loadFromJson(json);

            // Only the exact string "bind" selects binding; "unbind", a missing key or any other
            // value selects unbinding. ActionFabric registers this class under both names, so this
            // check is what separates them.
            if (json.getString("action", "") == "bind")
            {
                myIsBind = true;
            }
            else
            {
                myIsBind = false;
            }
            myTargetSignature = json.getStr("targetSignature");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process BindAction, entity: " +
                                        EntityUtils.getEntityNameForLog(entity)+", myIsBind = "+myIsBind + ", feature:"+feature.getName());

            base.process(feature, entity, complete);
            if (EntityUtils.isEntityValid(entity))
            {
                if (checkAllConditions(entity))
                {
                    if (myIsBind)
                    {
                      
                        // Binding goes through the descriptor manager with the target signature.
                        // The signature plays no part in unbinding.
                        GameContext.gameObjectDescriptorManager.bindEntity(entity, myTargetSignature);
                    }
                    else
                    {
                        var component = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
                        // Unbinding asks the entity's current descriptor to release it. Without
                        // the component or a descriptor there is nothing to release, and the step
                        // is skipped.
                        if (component != null && component.GetGameObjectDescriptor() != null)
                        {
                            component.GetGameObjectDescriptor().unbind(entity);
                        }
                    }
                }
            }
            else
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "BindAction error : entity is null or dead or marked as destroyed, entity : " + EntityUtils.getEntityNameForLog(entity));
            }

            complete();
            return true;
        }
    }
}
