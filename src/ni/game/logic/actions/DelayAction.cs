/*
 * Pauses the action chain: process schedules complete on the gameplay processor and returns false,
 * so completion arrives later. The delay is fixed or randomised within a range. A time written as
 * "$name" is read from a logic variable once, at load time.
 */
using System;
using ni.game.logic.features;
using ni.utils.str;
using ni.serialization;
using ni.utils;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class DelayAction : ActionBase
    {
        int myTime;
        int myDeltaTime;
        /// <summary>
        /// The raw "time" text, kept so that saveToJson writes back a "$" reference rather than its
        /// resolved number.
        /// </summary>
        string timeString;

        public override ActionBase createInstance()
        {
            return new DelayAction();
        }

        public DelayAction(int time = 0)
        {
            myTime = time;
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("time", timeString);
            actionJson.add("deltaTime", myDeltaTime);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            timeString = actionJson.getString("time", "");
            // A "$name" value is resolved through the logic variable "name" now, so later changes
            // to that variable do not affect this action. If the variable is missing it defaults
            // to 0.
            if(timeString.StartsWith("$"))
            {
                myTime = GameContext.logicManager.getVariableValueAsInt(Str.create(timeString.Substring(1)), 0);
            }
            else
            {
                myTime = actionJson.getInt("time", 0);
            }

            myDeltaTime = actionJson.getInt("deltaTime", 0);
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process DelayAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) +
                ", time=" + myTime + ", deltaTime=" + myDeltaTime + ", feature:" + feature.getName().String);

            base.process(feature, entity, complete);
            if (checkAllConditions(entity))
            {
                if(myDeltaTime != 0)
                {
                    // The delay is drawn between myTime minus and plus the delta. For example,
                    // 1000 and 200 give a range from 800 to 1200.
                    GameContext.gameplayProcessor.ScheduleRandom(myTime - myDeltaTime, myTime + myDeltaTime, () => {
                        complete();
                    }, "delayAction");
                }
                else
                {
                    GameContext.gameplayProcessor.Schedule(myTime, () => {
                        complete();
                    }, "delayAction");
                }
            }
            else
            {
                complete();
                return true;
            }

            // Returning false tells the caller that complete will be called later by the scheduled
            // callback.
            return false;
        }
    }
}
