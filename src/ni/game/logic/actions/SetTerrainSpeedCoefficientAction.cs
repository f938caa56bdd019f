/*
 * Sets a speed coefficient on the SpotGroupComponent of the entity found by myObjName and then
 * marks that entity for update. The coefficient defaults to 1 when it is absent from JSON. Neither
 * conditions nor base processing run here. A missing entity, or an entity without a spot group,
 * only produces a log line.
 */
using App;
using App.Processing;
using Components;
using Spots;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.spots;
using ni.game.units;
using ni.utils;
using ni.utils.str;
using ni.serialization;
using UnityEngine;

namespace ni.game.logic.actions {
    public class SetTerrainSpeedCoefficientAction : ActionBase {
        private float mySpeedCoefficient;

        public override ActionBase createInstance() {
            return new SetTerrainSpeedCoefficientAction();
        }

        protected override void saveToJson(JsonSerializer json) {
            base.saveToJson(json);
            json.add("speedCoefficient", mySpeedCoefficient);
        }

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            mySpeedCoefficient = json.getFloat("speedCoefficient", 1);
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "SetTerrainSpeedCoefficientAction");

            // The entity is looked up by name, and the acting entity plays no part. When several
            // entities share the name, the one returned by GetFirstNamedEntity is used.
            var terrainEntity = BlackboardComponent.GetFirstNamedEntity(myObjName);
            if (terrainEntity != null) {
                var spotGroup = terrainEntity.get<SpotGroupComponent>(SpotGroupComponent.index);
                if (spotGroup != null) {
                    spotGroup.SetSpeedCoefficient(mySpeedCoefficient);
                    // The engine is notified only after the coefficient has been changed.
                    GameContext.entityEngine.notifyMarkForUpdate(terrainEntity);
                } else {
                    // Logs that the named entity has no spot group, that is, it is not a terrain.
                    GameContext.GetLogger(LogLevel.debug)?.Log("red", "SetTerrainSpeedCoefficientAction, Объект не является террейном! Поиск велся по objName = " + myObjName);
                }
            } else {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", "SetTerrainSpeedCoefficientAction, Не найден объект с objName = " + myObjName);
            }

            complete.Invoke();
            return true;
        }
    }
}
