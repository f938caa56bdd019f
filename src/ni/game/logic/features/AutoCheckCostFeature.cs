/*
 * Runs a feature's actions automatically when any of its cost variables changes and canDoActions
 * gives the wanted answer: true normally, false when revert is set. Each bound entity gets one
 * Listener, stored on its GameObjectDescriptorComponent under a key made of a fixed prefix and the
 * feature id. bind replaces any earlier listener after unbinding it, and unbind removes it. The
 * Listener subscribes to every cost variable and also checks once right away.
 */
using System.Collections.Generic;
using App;
using App.Processing;
using Components;
using Core;
using ni.game.based;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;
using Entity = Core.Entity;

namespace ni.game.logic.features
{
public class AutoCheckCostFeature : FeatureBase
{
    private bool myIsRevertCondition;
    private static readonly Str myStrAutoCheckCostFeatureData = Str.create("AutoCheckCostFeatureData");
    private Str myDataId;

    public AutoCheckCostFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
    {
    }

    public override void loadFromJson(JsonSerializer json)
    {
        base.loadFromJson(json);
        myIsRevertCondition = json.getBool("revert", false);
        // Appending getId() keeps the storage key separate per feature on the same entity; an id
        // of 7, for example, gives "AutoCheckCostFeatureData7".
        myDataId = Str.create(myStrAutoCheckCostFeatureData.String + getId());
    }

    //optimization. Add value listener and use canDoActions only when any variable
    //changes value and only once per frame.
    //no need to add value listeners for each controller, as whole method halts while we are in activation mode 
    public override void bind(Entity entity)
    {
        base.bind(entity);
        GameObjectDescriptorComponent componentFeature =
            entity.GetComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
        // A listener left from an earlier bind is detached first, so a rebind does not leave the
        // old one subscribed.
        Listener listener = componentFeature.GetObject(myDataId) as Listener;
        if (listener != null)
        {
            listener.unbind();
        }

        componentFeature.SetObject(myDataId, new Listener(this, entity));
    }

    public override void unbind(Entity entity)
    {
        base.unbind(entity);
        GameObjectDescriptorComponent componentFeature =
            entity.GetComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
        Listener listenerObject = componentFeature.GetObject(myDataId) as Listener;
        if (listenerObject != null)
        {
            listenerObject.unbind();
            componentFeature.RemoveObject(myDataId);
        }
    }

    private class Listener
    {
        private readonly AutoCheckCostFeature myFeature;
        private readonly Entity myEntity;
        private readonly List<ActionHandler> myUnbinders = new List<ActionHandler>();
        /// <summary>
        /// Set by the unbind closures so that callbacks arriving afterwards do nothing.
        /// </summary>
        private bool myUnbinded = false;
        
        public Listener(AutoCheckCostFeature feature, Entity entity)
        {
            myFeature = feature;
            myEntity = entity;

            // One value listener per cost variable, read with 0 as default, and each subscription
            // gets a closure that later removes it by its id.
            IReadOnlyList<CalcVar> costVars = myFeature.getCost();
            for (int i = 0; i < costVars.Count; i++)
            {
                CalcVar costVar = costVars[i];
                var variable = GameContext.logicManager
                    .getVariable(costVar.getName(), 0f);
                ulong listenerId = variable.addValueListener(listener);

                myUnbinders.Add(() =>
                {
                    myUnbinded = true;
                    variable.removeValueListener(listenerId);
                });
            }

            // With BlockAutoRun set, the subscriptions stay in place but the immediate check is
            // skipped.
            if (BlockAutoRun)
            {
                return;
            }

            // canDoActions is called without an entity, so only conditions that don't depend on
            // the entity are checked.
            bool canDoActionsResult = myFeature.canDoActions();

            if (myFeature.myIsRevertCondition == false && canDoActionsResult)
            {
                myFeature.doActions(myEntity);
            }
            else if (myFeature.myIsRevertCondition && !canDoActionsResult)
            {
                myFeature.doActions(myEntity);
            }
        }

        /// <summary>
        /// Called on any change of a cost variable, whatever the old and new values, and repeats
        /// the constructor's decision.
        /// </summary>
        public void listener(CalcVar calcVar, float oldValue, float newValue)
        {
            if (BlockAutoRun)
            {
                return;
            }

            if (myUnbinded == false)
            {
                if (myFeature.myIsRevertCondition == false && myFeature.canDoActions())
                {
                    myFeature.doActions(myEntity);
                }
                else if (myFeature.myIsRevertCondition && !myFeature.canDoActions())
                {
                    myFeature.doActions(myEntity);
                }
            }
        }

        public void unbind()
        {
            if (myUnbinders != null)
            {
                for (int i = 0; i < myUnbinders.Count; i++)
                {
                    myUnbinders[i]();
                }
            }
        }
    }
}
}
