/*
 * Animates the clearing of one fog-of-war layer on a named level object. It takes the first entity
 * named by myObjName and destroys any tween already registered there for this layer index. It then
 * starts a new eased tween that feeds its values to the mesh animator's clearFOWLayer. The tween's
 * time argument is read from a level string and divided by 1000, with 5 as the default.
 */
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic.features;
using ni.serialization;
using ni.tween;
using ni.tween.ease;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using App;
using App.Processing;
using Components;
using Core;
using Spots;
using Str = ni.utils.str.Str;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.game.logic.actions
{
    public class ClearFOWAction : ActionBase
    {
        /// <summary>
        /// The layer index passed to clearFOWLayer; it is also part of the tween name, so each
        /// layer has its own tween slot.
        /// </summary>
        private int myIndex;
        private Str myCustomTime;

        public override ActionBase createInstance()
        {
            return new ClearFOWAction();
        }

        protected override void saveToJson(JsonSerializer actionJson)
        {
            base.saveToJson(actionJson);
            actionJson.add("index", myIndex);
            actionJson.addNotEmpty("customTime", myCustomTime);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myIndex = actionJson.getInt("index", 0);
            myCustomTime = actionJson.getStr("customTime");
        }

        protected override bool process(FeatureBase feature, Entity entity, ActionHandler complete)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", "Process clearFOWAction, entity: " + EntityUtils.getEntityNameForLog(entity, true) + ", feature name: " + feature.getName().String);
            base.process(feature, entity, complete);
            MeshAnimator fow;
            
            if (!EntityUtils.isEntityValid(entity))
            {
                GameContext.GetLogger(LogLevel.debug)?.Log("red", $"clearFOWAction error : entity is null or dead or marked as destroyed, entity : {EntityUtils.getEntityNameForLog(entity, true)}");
                complete();
                return true;
            }
            if (checkAllConditions(entity))
            {
                base.process(feature,entity,complete);
                var entities = BlackboardComponent.GetNamedEntities(myObjName);
                // Only the first entity with the name is used; if there is none, nothing happens.
                if (entities.Count > 0)
                {
                    // For example, index 2 gives the key "fow2" in the object's TweenRegistry.
                    var tweenName = Str.create("fow" + myIndex);
                    var levelObject = entities[0];
                    fow = levelObject.GetComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
                    var fowVariables = levelObject.GetComponent<TweenRegistry>(TweenRegistry.index);
                    var tween = fowVariables.FindTween(tweenName);
                    // Destroying the earlier tween first stops two tweens from driving the same
                    // layer at once.
                    if (tween != null)
                    {
                        tween.destroy(false);
                    }
                    tween = new Tween(tryGetLevelString(myCustomTime, 5f), 1f, 0f, EaseQuadratic.easeInOut, value =>
                    {
                        fow.clearFOWLayer(myIndex, value);
                    }, true);
                    fowVariables.AddTween(tweenName, tween);
                    TweenEngine.addTween(tween);
                }
            }
            // Completion does not wait for the tween; it is signalled as soon as the tween is
            // added.
            complete();
            return true;
        }

        /// <summary>
        /// Returns the level value divided by 1000, so "2500" gives 2.5. An empty key or an empty
        /// level value returns defaultValue.
        /// </summary>
        private float tryGetLevelString(Str levelString, float defaultValue)
        {
            if (!Str.isNullOrEmpty(levelString))
            {
                var result = LevelObject.getLevelObject().getLevelString(levelString);
                if (result != Str.Empty)
                {
                    return NIMathUtils.ParseToFloat(result.ToString()) / 1000f;
                }
            }

            return defaultValue;
        }
    }
}
