/*
 * Spawns workers of a role at the main base. process first registers a factory for that role. The
 * factory builds a running unit with a runToWork brain and blackboard settings tied to the
 * processed entity. process then asks UnitWorkQueue to create the workers on the entity's layer.
 * The count comes from a logic variable named after the role when one exists, and from actorCount
 * otherwise.
 */
using System;
using ni.animation.mesh;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.units;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using App;
using App.Processing;
using Components;
using Core;
using Spots;
using Str = ni.utils.str.Str;
using Entity = Core.Entity;


namespace ni.game.logic.actions
{
    public class CreateBaseOfWorker : ActionBase
    {
        #region Serialization Fields

        private Str myActorRole = Str.Empty;
        private int myActorCount;
        private bool myCopyOrientation;
        private bool myVisibleAtBase;

        #endregion

        #region Serialization

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("actorRole", myActorRole);
            json.add("actorCount", myActorCount);
            // addIfTrue omits false flags, and load reads a missing flag as false, so the flags
            // keep their values through a save and reload.
            json.addIfTrue(SystemStrings.str_copyOrientation.String, myCopyOrientation);
            json.addIfTrue(SystemStrings.str_visibleAtBase.String, myVisibleAtBase);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            myActorRole = json.getStr("actorRole");
            // Defaults to 20 workers when actorCount is absent.
            myActorCount = json.getInt("actorCount", 20);
            myCopyOrientation = json.getBool(SystemStrings.str_copyOrientation.String, false);
            myVisibleAtBase = json.getBool(SystemStrings.str_visibleAtBase.String, false);
        }

        public override ActionBase createInstance()
        {
            return new CreateBaseOfWorker();
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            base.process(feature, entity, complete);
            // Registered on every process call, before the workers are created. Each factory
            // captures this call's entity as the creator of the units it builds.
            GameContext.gameObjectDescriptorManager.registerRoleFabric(myActorRole, (layer) =>
            {
                var name = myActorRole;
                var fabricDesc = GameContext.gameObjectDescriptorManager.getDescriptor(myActorRole);
                // Names the animator after the role's descriptor when one is registered, and after
                // the role itself otherwise.
                if (fabricDesc != null)
                {
                    name = fabricDesc.getName();
                }
                
                var goEntity = EntityUtils.createEntityForAnimator(name, layer, SystemStrings.str_run0, null, SequenceSwitchType.Normal, null);
                UnitsManager.insertBrain(goEntity, SystemStrings.str_runToWork, myActorRole);
                var ma = goEntity.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                ma.setSequence(SystemStrings.str_run0, SequenceSwitchType.Normal);
                var blackboardCl = goEntity.GetComponent<BlackboardComponent>(BlackboardComponent.index);
                blackboardCl.SetEntity(SystemStrings.str_creator, entity);
                blackboardCl.SetBool(SystemStrings.str_copyOrientation, myCopyOrientation);
                blackboardCl.SetBool(SystemStrings.str_visibleAtBase, myVisibleAtBase);
                // Units start hidden unless visibleAtBase is set, matching the flag stored on
                // their blackboard.
                ma.setActive(myVisibleAtBase);
                return goEntity;
            });
            
            // A variable named like the role overrides actorCount. Its value is cast to int, which
            // drops any fraction, so 3.7 gives 3.
            var varVa = GameContext.logicManager.tryGetVariable(myActorRole);
            if (varVa != null)
            {
                UnitWorkQueue.createWorkersInMainBase(myActorRole, (int)varVa.getValue(), entity.GetComponent<EntityTransform>(EntityTransform.index).GetLayer());
            }
            else
            {
                UnitWorkQueue.createWorkersInMainBase(myActorRole, myActorCount, entity.GetComponent<EntityTransform>(EntityTransform.index).GetLayer());
            }
            complete();

            return true;
        }

        #endregion
    }
}
