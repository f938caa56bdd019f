/*
 * When the conditions pass, copies the position of every dot on the entity into the entity's
 * blackboard. Each key is the dot's name followed by "Position", so a dot named "hand" is stored
 * under "handPosition". complete is invoked synchronously.
 */
using App;
using App.Processing;
using Collections;
using Spots;
using ni.game.based;
using ni.game.logic.features;
using ni.game.spots;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic.actions {
    public class SaveDotPositionsToBlackBoardAction : ActionBase {
        private static readonly Str str_position = Str.create("Position");

        public override ActionBase createInstance() {
            return new SaveDotPositionsToBlackBoardAction();
        }

        protected override bool process(FeatureBase feature, Core.Entity entity, ActionHandler complete) {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process SaveDotPositionsToBlackBoardAction action, feature:" + feature.getName().String);
            base.process(feature, entity, complete);

            if (checkAllConditions(entity)) {
                // Both DotsComponent and BlackboardComponent must be present on the entity.
                DotsComponent _dot = entity.get<DotsComponent>(DotsComponent.index);
                BlackboardComponent _bb = entity.get<BlackboardComponent>(BlackboardComponent.index);
                EntityList<Dot> list = _dot.GetDots();
                for (int i = 0; i < list.GetCount(); i++) {
                    var pos = DotsComponent.GetDotPosition(entity, list.GetItem(i).myData);
                    // A key Str is created for each dot, and a later dot with the same name
                    // overwrites the earlier value.
                    _bb.SetVector3(Str.create(list.GetItem(i).myData.String + str_position.String), pos);
                }
            }

            complete.Invoke();
            return true;
        }
    }
}
