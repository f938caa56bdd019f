/*
 * Watches a condition and reports completion either straight to a caller's delegate or through a
 * shared static list that syncCheckTriggers drains later. The parameterless startListen also
 * raises a TriggerEvent on every condition notification. For each listed trigger whose condition
 * still holds, syncCheckTriggers raises a TriggerCompletedEvent carrying the action and parameter.
 * unSerialize or setCondition must run before any startListen, because every listen path uses
 * myCondition.
 */
using App;
using App.Processing;
using Collections;
using Events;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;

namespace ni.game.logic
{
    public class Trigger : ISerializable
    {
        private readonly LogicManager myLogicManager;

        private ICalcCondition myCondition;

        private Str myAction;

        private bool myUnlistenAfterCompleted;

        private string myOp;

		private object myParameter;

        /// <summary>
        /// Once a one-off trigger has fired, syncCheckTriggers skips it but leaves it in the list.
        /// </summary>
        private readonly bool myOneOff;

        private bool myFired;

        /// <summary>
        /// Static, so every Trigger shares one list; a trigger can be added more than once before
        /// the next sync, and each entry is handled separately.
        /// </summary>
        private static readonly PooledList<Trigger> triggersToCheck = new PooledList<Trigger>(4, true, "Trigger.triggersToCheck");

        public Trigger(LogicManager logicManager, bool oneOff = false, bool unlistenAfterCompleted = false)
        {
            myLogicManager = logicManager;
            myOneOff = oneOff;
            myUnlistenAfterCompleted = unlistenAfterCompleted;
        }

        public void startListen()
        {
            myCondition.startListen(
                (condition)=>
                {
                    // Raised on every notification, whether or not the whole condition is met yet.
                    GameContext.eventRouter.fireEvent(new TriggerEvent(myAction, condition, myCondition));

                    if (myCondition.check())
                    {
                        // Completion is deferred here: the completed event comes from
                        // syncCheckTriggers, which checks the condition again.
                        triggersToCheck.add(this);
                    }
                });
        }

        public void startListen(ActionHandler onCompleteDelegate, bool addToTriggersToCheck = false)
        {
            myCondition.startListen(
                (condition)=>
                {
                    if (myCondition.check())
                    {
                        // In both cases the delegate runs at once; only the list path keeps
                        // listening until a later sync decides.
                        if(addToTriggersToCheck)
                        {
                            triggersToCheck.add(this);
                        }
                        else
                        {
                            stopListen();
                        }

                        onCompleteDelegate.Invoke();
                    }
                });
        }

        public void startListen(ValueCallback<float> onChangeDelegate, ActionHandler onCompleteDelegate, bool addToTriggersToCheck = false)
        {
            myCondition.startListen(
                (condition)=>
                {
                    // Reports the changed sub-condition's current value before the completion
                    // check, so callers also see the final value.
                    onChangeDelegate.Invoke(condition.getCalcVar().getValue());
                    
                    if (myCondition.check())
                    {
                        if(addToTriggersToCheck)
                        {
                            triggersToCheck.add(this);
                        }
                        else
                        {
                            stopListen();
                        }

                        onCompleteDelegate.Invoke();
                    }
                });
        }

        public static void syncCheckTriggers()
        {
            if(triggersToCheck.size() == 0)
            {
                return;
            }

            // Walking from the end lets removeAt drop the current entry without shifting the
            // entries not yet visited.
            for (int i = triggersToCheck.size() - 1; i >= 0; i--)
            {
                Trigger trigger = triggersToCheck.get(i);

                if(trigger.myFired && trigger.myOneOff)
                {
                    continue;
                }

                // A trigger whose condition no longer holds stays listed and is checked again on
                // the next call.
                if (trigger.myCondition.check())
                {
                    if (trigger.myUnlistenAfterCompleted || (!trigger.myFired && trigger.myOneOff))
                    {
                        trigger.myCondition.stopListen();
                    }

                    Str triggerAction = trigger.myAction;
                    // With an empty action the trigger is still marked fired and removed, but no
                    // event is raised.
                    if(!Str.isNullOrEmpty(triggerAction))
                    {
                        GameContext.eventRouter.fireEvent(new TriggerCompletedEvent(triggerAction, trigger.myParameter));
                    }

                    trigger.myFired = true;

                    triggersToCheck.removeAt(i);
                }
            }
        }

        public void stopListen()
        {
            myCondition.stopListen();
        }

        /// <summary>
        /// Writes action, the condition, a true unlist flag and a non-null parameter as a string.
        /// Op is not written here, though unSerialize reads it.
        /// </summary>
        public void serialize(JsonSerializer serializer)
        {
            serializer.add("action", myAction);
            myCondition.serialize(serializer);

            if (myUnlistenAfterCompleted)
                serializer.add("unlistenAfterCompleted", myUnlistenAfterCompleted);

            if (myParameter != null)
                serializer.add("parameter", myParameter.ToString());
        }

        public void unSerialize(JsonSerializer serializer)
        {
            // The op must be read first because it chooses which condition type the factory
            // builds; the condition then reads its own fields last.
            myOp = serializer.getString("op", "");
            myCondition = CalcConditionFabric.create(myLogicManager, myOp);

            myAction = serializer.getStr("action");

            myUnlistenAfterCompleted = serializer.getBool("unlistenAfterCompleted", false);

            // Read back as a string, so a parameter set as another object type comes back as its
            // ToString text after a round trip.
            myParameter = serializer.getString("parameter", null);

            myCondition.unSerialize(serializer);
        }

        public void setParameter(object parameter)
        {
            myParameter = parameter;
        }

        public object getParameter()
        {
            return myParameter;
        }

        public Str getAction()
        {
            return myAction;
        }

        public string getOp()
        {
            return myOp;
        }

        public ICalcCondition getCondition()
        {
            return myCondition;
        }

        public void setCondition(ICalcCondition condition)
        {
            myCondition = condition;
        }

        public bool isCompleted()
        {
            // Evaluates the condition now rather than reporting whether the trigger has already
            // fired.
            return myCondition.check();
        }
    }
}
