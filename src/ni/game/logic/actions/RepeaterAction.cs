/*
 * Reads a level string, finds the entry named by var, and schedules the nested actions to run a
 * number of times taken from that entry. The delay between runs comes from delayBetween, which is
 * 300 when the key is absent. The level string is a ';'-separated list of entries, and each entry
 * is a name and a count joined by '+'. process invokes complete at once, and each scheduled run
 * later calls processAllActions with the same complete handler.
 */
using App;
using App.Processing;
using Collections;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.utils;
using ni.utils.str;
using ni.serialization;
using ni.utils.math;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class RepeaterAction : ActionBase {
        private Str myLevelString;
        private Str myVar;
        private int delayBetweenRepeat = 300;
        /// <summary>
        /// Nested actions loaded from the "actions" key; each scheduled run processes this whole
        /// list.
        /// </summary>
        private readonly ItemList<ActionBase> myActions = new ItemList<ActionBase>(8);

        protected override void saveToJson(JsonSerializer json) {
            base.saveToJson(json);
            json.addNotEmpty("levelString", myLevelString);
            json.addNotEmpty("var", myVar);
            json.add("delayBetween", delayBetweenRepeat);
            saveActionsToJson(json, "actions", myActions);
        }

        public override void loadFromJson(JsonSerializer json) {
            base.loadFromJson(json);
            myLevelString = json.getStr("levelString");
            myVar = json.getStr("var");
            delayBetweenRepeat = json.getInt("delayBetween", 300);
            loadActionsFromJson(json, "actions", myActions);
        }

        public override ActionBase createInstance() {
            return new RepeaterAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity)) {
                // The comparison is by reference, so a lookup counts as missing only when
                // getLevelString returns the Str.Empty instance itself.
                Str levelString = LevelObject.getLevelObject().getLevelString(myLevelString);
                if (!ReferenceEquals(levelString, Str.Empty)) {
                    // Worked example: with the level string "gold+2;wood+4" and var "wood", the
                    // entries are "gold+2" and "wood+4", and the second matches. strVars[1] is
                    // then "4", so Schedule receives 4 as its count. A matching entry must carry a
                    // '+count' part.
                    var stringSplitVars = levelString.String.Split(';');
                    foreach (var stringVars in stringSplitVars) {
                        var strVars = stringVars.Split('+');
                        if (strVars[0] == myVar.ToString()) {
                            var repeats = NIMathUtils.ParseToInt(strVars[1]);
                            GameContext.gameplayProcessor.Schedule(delayBetweenRepeat,
                                () => {
                                    processAllActions(feature, myActions, entity, complete); },
                                "RepeaterAction",
                                true,
                                repeats
                            );
                            // Only the first matching entry is scheduled; any later entry with the
                            // same name is ignored.
                            break;
                        }
                    }
                }
            }

            // Runs before any scheduled repeat, so the action reports completion while its nested
            // actions are still pending.
            complete.Invoke();
            return true;
        }
    }
}
