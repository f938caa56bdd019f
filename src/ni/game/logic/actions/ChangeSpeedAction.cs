/*
 * Sets an entity's movement speed either to a fixed value or by role. When the JSON has a "speed"
 * value the exact speed is applied; otherwise the role string goes to the SpeedComponent. Entities
 * without a SpeedComponent are skipped, and completion is always signalled.
 */
using ni.game.logic.features;
using ni.serialization;
using UnityEngine;
using App.Processing;
using Components;
using Core;
using Str = ni.utils.str.Str;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class ChangeSpeedAction : ActionBase
    {
        /// <summary>
        /// Holds the boolean result of _getFloat for "speed". saveToJson writes the speed only when
        /// this is set, so whether the key is present survives a save and reload.
        /// </summary>
        private bool isChanged;
        private float mySpeed;
        private Str myRole;

        public override ActionBase createInstance()
        {
            return new ChangeSpeedAction();
        }

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            if (isChanged)
            {
                json.add("speed", mySpeed);
            }

            json.addNotEmpty("role", myRole);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            isChanged = json._getFloat("speed", out mySpeed, 0f);
            myRole = json.getStr("role");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            base.process(feature, entity, complete);

            var speedComponent = entity.GetComponent<SpeedComponent>(SpeedComponent.index);
            if (speedComponent != null)
            {
                if (isChanged)
                {
                    speedComponent.SetExactSpeed(mySpeed);
                }
                else
                {
                    // Used whenever no speed was loaded, even if the role is empty.
                    speedComponent.SetRole(myRole);
                }
            }

            complete();

            return true;
        }
    }
}
