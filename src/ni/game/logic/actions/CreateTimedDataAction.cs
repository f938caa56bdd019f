/*
 * When its conditions pass, stores a time value under a key in the user profile's timed data. The
 * action always completes synchronously.
 */
using System;
using ni.utils.str;
using ni.game.spots;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using App;
using App.Processing;
using Core;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class CreateTimedDataAction : ActionBase
    {
        /// <summary>
        /// Passed unchanged to SetTimedData; its unit is whatever the profile uses.
        /// </summary>
        double myTime;
        Str myKey;

        public override ActionBase createInstance()
        {
            return new CreateTimedDataAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.addNotEmpty("key", myKey);
            actionJson.add("time", myTime);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myKey = actionJson.getStr("key");
            myTime = actionJson.getDouble("time", 0);
        }

        /// <summary>
        /// The data is written only when conditions pass; either way the action completes at once
        /// and returns true.
        /// </summary>
        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process CreateTimedDataAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) +
                ", time=" + myTime + ", key=" + myKey + ", feature:" + feature.getName().String);

            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                GameContext.userProfile.SetTimedData(myKey, myTime);
            }

            complete();

            return true;
        }
    }
}
