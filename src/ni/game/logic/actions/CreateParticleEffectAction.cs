/*
 * Plays a particle prefab at one of the entity's dots, placed at the depth of the highest layer.
 * The effect is destroyed after a lifetime when one is set. complete is called immediately, and
 * any destruction happens later on the job processor.
 */
using System;
using UnityEngine;
using ni.utils.str;
using ni.animation.mesh;
using ni.animation;
using ni.game.based;
using ni.game.logic.features;
using ni.game.spots;
using ni.serialization;
using ni.game.units;
using ni.game;
using ni.utils;
using App;
using App.Processing;
using Core;
using Components;
using Spots;
using Entity = Core.Entity;

namespace ni.game.logic.actions
{
    public class CreateParticleEffectAction : ActionBase
    {
        /// <summary>
        /// Dot used when the data names none.
        /// </summary>
        static readonly Str effectDot = Str.create("effect");
        /// <summary>
        /// Used only in the log message and in serialization.
        /// </summary>
        string myName;
        Str myPrefabPath;
        Str myDotName;
        /// <summary>
        /// -1 keeps the effect forever. Any other value, including the default 0, schedules its
        /// destruction after that delay.
        /// </summary>
        int myLifeTime;
        
        public override ActionBase createInstance()
        {
            return new CreateParticleEffectAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);

            actionJson.addNotEmpty("name", myName);
            actionJson.addNotEmpty("prefabPath", myPrefabPath);
            actionJson.addNotEmpty("dot", myDotName);
            actionJson.add("lifeTime", myLifeTime);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            myName = actionJson.getString("name", "");
            myPrefabPath = actionJson.getStr("prefabPath", Str.create("Prefabs/fireworkparticle/buildingFirework2"));

            myDotName = actionJson.getStr("dot", effectDot);
            myLifeTime = actionJson.getInt("lifeTime", 0);
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process CreateParticleEffectAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) +
                ", name=\"" + myName + "\", feature:" + feature.getName().String);

            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                // If the prefab cannot be loaded, a warning is logged and the action completes
                // without creating anything.
                if (GameContext.resourceManager.Load<GameObject>(myPrefabPath) == null)
                {
                    GameContext.GetWarningLogger(LogLevel.debug)?.Log("red", "Cannot find resource" + myPrefabPath +
                        ", CreateParticleEffectAction, entity: " + EntityUtils.getEntityNameForLog(entity, true));
                    complete();
                    return true;
                }

                Vector3 particlePosition = DotsComponent.GetDotPosition(entity, myDotName);
                PrefabObject myEffect = ni.game.based.PrefabObjectClass.build(null);
                myEffect.setFromResource(myPrefabPath);

                // The z comes from the last layer index and the dot's y, so the effect is sorted
                // as the highest layer.
                particlePosition.z = EntityTransform.CalculateZ(ConfigConstants.LayersNumber() - 1, particlePosition.y);

                LevelObject.getLevelObject().addChild(myEffect, particlePosition);
                // Assumes the prefab root has a ParticleSystem component.
                myEffect.getPrefabInstance().GetComponent<ParticleSystem>().Play();

                if (myLifeTime != -1)
                {
                    GameContext.jobProcessor.Schedule(myLifeTime, delegate ()
                    {
                        myEffect.destroy();
                    }
                    , "deletingPrefab");
                }
            }

            // Called without waiting for the effect or its scheduled destruction.
            complete();

            return true;
        }
    }
}
