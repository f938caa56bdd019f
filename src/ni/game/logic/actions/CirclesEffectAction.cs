/*
 * Adds a circles effect to a live entity through UIUtils, using a color, a circle count and a
 * stop-on-click flag loaded from JSON. It neither calls base.process nor checks conditions, and it
 * signals completion at once.
 */
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using UnityEngine;
using App.Processing;
using Core;
using Str = ni.utils.str.Str;
using ni.utils.ui;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class CirclesEffectAction : ActionBase
    {
        private Str myColor;
        private int myCirclesCount;
        private bool myStopOnClick;

        public override ActionBase createInstance()
        {
            return new CirclesEffectAction();
        }

        protected override void saveToJson(JsonSerializer json)
        {
            base.saveToJson(json);
            json.addNotEmpty("color", myColor);
            json.add("circlesCount", myCirclesCount);
            json.add("stopOnClick", myStopOnClick);
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            // Missing keys fall back to green, the given default count and no stop on click.
            myColor = json.getStr("color", SystemStrings.str_green);
            myCirclesCount = json.getInt("circlesCount", 100500);
            myStopOnClick = json.getBool("stopOnClick", false);
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            if (entity != null && entity.isAlive())
            {
                UIUtils.addCirclesEffect(entity, myColor, myCirclesCount, myStopOnClick);
            }

            complete();
            return true;
        }
    }
}
