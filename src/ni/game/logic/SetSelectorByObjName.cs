/*
 * Shows or hides selector markers on game entities, picked by object name, by role, or by both.
 * The isSelect, roleName and selectorName settings are saved to and loaded from JSON. process
 * reads them and calls the static helpers. The helpers fetch entity lists, either named ones from
 * BlackboardComponent or role ones from the descriptor manager, then add a selector to entities
 * whose mesh animator is active or remove selectors from every listed entity. The helpers are
 * public static and need no instance of the action.
 */
using System.Collections.Generic;
using ni.utils.str;
using ni.game.logic.features;
using ni.serialization;
using ni.game.logic.actions;
using App;
using App.Processing;
using Core;
using Spots;
using Components;
using Entity = Core.Entity;

namespace ni.game.logic
{
    public class SetSelectorByObjName : ActionBase
    {
        public static readonly Str str_SetSelectorByObjName = Str.create("SetSelectorByObjName");

        /// <summary>
        /// True adds selectors and false removes them; true is also what loading gives when
        /// "isSelect" is absent from the JSON.
        /// </summary>
        bool isSelect = true;

        private Str myRoleName;
        private Str mySelectorName;

        /// <summary>
        /// Returns a fresh instance with default field values, not a copy of this instance's
        /// settings.
        /// </summary>
        public override ActionBase createInstance()
        {
            return new SetSelectorByObjName();
        }   // createInstance ()

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            json.add("isSelect", this.isSelect);
            json.addNotEmpty("roleName", this.myRoleName);
            json.addNotEmpty("selectorName", this.mySelectorName);
        }   // saveToJson()

        /// <summary>
        /// Absent keys fall back to defaults: isSelect becomes true and selectorName becomes
        /// SystemStrings.str_blueSelector, so an entry without selectorName loads with the blue
        /// selector.
        /// </summary>
        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            this.isSelect = json.getBool("isSelect", true);
            this.myRoleName = json.getStr("roleName");
            this.mySelectorName = json.getStr("selectorName", SystemStrings.str_blueSelector);
        }   // loadFromJson()

        /// <summary>
        /// The name and role branches run independently, so with both set and isSelect true, an
        /// entity found by both lookups passes through addSimpleSelector twice. complete is called
        /// synchronously before returning true, so the action finishes within this call.
        /// </summary>
        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            base.process(feature, entity, complete);

            if (!string.IsNullOrEmpty(this.myObjName.String))
            {
                if (this.isSelect)
                {
                    addSelectorsToEntitiesWithName(this.myObjName, this.mySelectorName);
                }
                else    // if this.isSelect
                {
                    removeSelectorsFromEntitiesWithName(this.myObjName);
                }
            }

            // A null or empty role skips this branch; the name branch above checks the underlying
            // string instead of using Str.isNullOrEmpty.
            if (!Str.isNullOrEmpty(this.myRoleName))
            {
                if (this.isSelect)
                {
                    addSelectorsToEntitiesWithRole(this.myRoleName, this.mySelectorName);
                }
                else    // if this.isSelect
                {
                    removeSelectorsFromEntitiesWithRole(this.myRoleName);
                }
            }
            complete();
            return true;
        }   // process()

        /// <summary>
        /// The list comes from the descriptor manager's role lookup; customSelectorResourceName is
        /// passed to addSimpleSelector unchanged, null included.
        /// </summary>
        public static void addSelectorsToEntitiesWithRole(Str roleName, Str customSelectorResourceName = null)
        {
            List<Entity> list = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(roleName);
            for (int i = 0; i < list.Count; i++)
            {
                Entity entity = list[i];
                if (entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().isActive() == true)   // добавляем только к активным
                {
                    ObjectSelector.addSimpleSelector(entity, customSelectorResourceName);
                }
            }
        }   // addSelectorsToEntitiesWithRole()

        /// <summary>
        /// Removal skips the animator check, so inactive entities with this role lose their
        /// selector too.
        /// </summary>
        public static void removeSelectorsFromEntitiesWithRole(Str roleName)
        {
            List<Entity> list = GameContext.gameObjectDescriptorManager.getEntitiesWithRole(roleName);
            for (int i = 0; i < list.Count; i++)
            {
                ObjectSelector.removeObjectSelector(list[i]);
            }
        }   // removeSelectorsFromEntitiesWithRole()

        /// <summary>
        /// Same filtering as the role version, but the entities come from the blackboard's
        /// named-entity list for objName.
        /// </summary>
        public static void addSelectorsToEntitiesWithName(Str objName, Str customSelectorResourceName = null)
        {
            List<Entity> list = BlackboardComponent.GetNamedEntityList(objName);
            for (int i = 0; i < list.Count; i++)
            {
                Entity entity = list[i];
                if (entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().isActive() == true)   // добавляем только к активным
                {
                    ObjectSelector.addSimpleSelector(entity, customSelectorResourceName);
                }
            }
        }   // addSelectorsToEntitiesWithName()

        /// <summary>
        /// Like the role removal, this clears every entity in the named list whether it is active
        /// or not.
        /// </summary>
        public static void removeSelectorsFromEntitiesWithName(Str objName)
        {
            List<Entity> list = BlackboardComponent.GetNamedEntityList(objName);
            for (int i = 0; i < list.Count; i++)
            {
                ObjectSelector.removeObjectSelector(list[i]);
            }
        }   // removeSelectorsFromEntitiesWithName()

        /// <summary>
        /// Label-based counterpart: the entities come from BlackboardComponent.GetLabeledEntities,
        /// and only active ones get a selector.
        /// </summary>
        public static void addSelectorsToEntitiesWithLabel(Str label, Str customSelectorResourceName = null)
        {
            List<Entity> list = BlackboardComponent.GetLabeledEntities(label);
            for (int i = 0; i < list.Count; i++)
            {
                Entity entity = list[i];
                if (entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().isActive() == true)   // добавляем только к активным
                {
                    ObjectSelector.addSimpleSelector(entity, customSelectorResourceName);
                }
            }
        }   // addSelectorsToEntitiesWithLabel()

        /// <summary>
        /// Removes selectors from every labeled entity, active or not.
        /// </summary>
        public static void removeSelectorsFromEntitiesWithLabel(Str label)
        {
            List<Entity> list = BlackboardComponent.GetLabeledEntities(label);
            for (int i = 0; i < list.Count; i++)
            {
                ObjectSelector.removeObjectSelector(list[i]);
            }
        }   // removeSelectorsFromEntitiesWithLabel()
    }   // SetSelectorByObjName
}   // namespace ni.game.logic
