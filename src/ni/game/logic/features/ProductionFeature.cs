/*
 * Runs a building's two production modes on timers stored in the entity's
 * GameObjectDescriptorComponent, each under its own Guid key. Auto production repeatedly commits
 * configured variable expressions and fires a ResourcesAddedAtPositionEvent. Item production
 * counts down once, then spawns an item, flies it into place and can spawn or remove an owner
 * character. bind adds this feature's income to a static per-resource total and registers an
 * unbind callback that undoes income, timers, owner and listeners. Item timer length and progress
 * are saved to the blackboard in beforeSerialization and restored by bindItemProduction on the
 * next bind. bind removes the snapshot flag after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App;
using Collections;
using Components;
using Core;
using ni.animation;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic.actions;
using ni.game.logic.features.deferred;
using ni.game.logic.workqueue;
using ni.game.spots;
using ni.game.units;
using ni.tween;
using ni.ui;
using ni.utils;
using ni.utils.calc;
using ni.serialization;
using ni.utils.str;
using Spots;
using UnityEngine;
using Entity = Core.Entity;
using TweenRegistry = Components.TweenRegistry;

namespace ni.game.logic.features
{
    public class ProductionFeature : FeatureBase
    {
        public bool isItemProductionEnabled;
        private int myItemProductionPeriod;
        private Str myItemProductionItemName;

        public bool isAutoProductionEnabled;
        private int myAutoProductionPeriod;
        private Str myAutoProductionVariablesStr;

        private Str myResName;
        private int myIncome;
        private bool isOwnerDuringProduction;
        private bool isCollectByHover;
        private Str myOwnerName;

        /// <summary>
        /// Income summed per resource name across every bound ProductionFeature, since the map is
        /// static. For example, two bound buildings with income 5 and 3 for the same resource give
        /// a total of 8.
        /// </summary>
        private static readonly HashMap<Str, int> allIncome = new HashMap<Str, int>(true, "ProductionFeature.allIncome");

        private static readonly Str str_snapshot = Str.create("productionFeature.snapshot");
        private static readonly Str str_startItemProduction = Str.create("productionFeature.startItemProduction");
        private static readonly Str str_itemTimer = Str.create("productionFeature.itemTimer");
        private static readonly Str str_itemTimerProgress = Str.create("productionFeature.itemTimerProgress");
        private static readonly Str str_itemTimerCoeff = Str.create("productionFeature.itemTimerCoeff");

        /// <summary>
        /// Per-instance keys for this feature's item and auto timers in the descriptor component.
        /// Pause, resume, query and cancel all look the timers up by these keys.
        /// </summary>
        public readonly Guid myItemProductionId = Guid.NewGuid();
        public readonly Guid myAutoProductionId = Guid.NewGuid();
        private readonly ItemList<CalcVarOperation> myAutoProductionExpressions = new ItemList<CalcVarOperation>(8);
        public readonly List<CalcVar> myAutoProductionVariables = new List<CalcVar>();

        public ProductionFeature(Str bindingKey, int index, FeatureBindKeyChain chain) : base(bindingKey, index, chain)
        {
        }
        
        /// <summary>
        /// Returns 0 for a null or empty name without touching the map.
        /// </summary>
        public static int getTotalIncome(Str resName)
        {
            return ni.utils.str.Str.isNullOrEmpty(resName) ? 0 : allIncome[resName];
        }

        public int Income => myIncome;
        
        public Str ResName => myResName;

        /// <summary>
        /// Updates the shared total and reports the new sum. With totals of 8 from incomes 5 and 3,
        /// removeIncome on the 3 building fires an event carrying 5.
        /// </summary>
        private void addIncome()
        {
            if (!Str.isNullOrEmpty(myResName))
            {
                allIncome.Put(myResName, allIncome[myResName] + myIncome);
                GameContext.eventRouter.fireEvent(new IncomeChangeEvent(myResName, allIncome[myResName]));
            }
        }

        private void removeIncome()
        {
            if (!Str.isNullOrEmpty(myResName))
            {
                allIncome.Put(myResName, allIncome[myResName] - myIncome);
                GameContext.eventRouter.fireEvent(new IncomeChangeEvent(myResName, allIncome[myResName]));
            }
        }

        public int itemProductionPeriod
        {
            get { return this.myItemProductionPeriod; }
            set { this.myItemProductionPeriod = value; }
        }

        public int autoProductionPeriod
        {
            get { return this.myAutoProductionPeriod; }
            set { this.myAutoProductionPeriod = value; }
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);

            isItemProductionEnabled = json.getBool("itemProductionEnabled", false);
            this.myItemProductionPeriod = json.getInt("itemProductionPeriod", 0);
            myResName = json.getStr("resName");
            myIncome = json.getInt("income", 0);
            myItemProductionItemName = json.getStr("itemProductionItemName");

            isAutoProductionEnabled = json.getBool("autoProductionEnabled", false);
            this.myAutoProductionPeriod = json.getInt("autoProductionPeriod", 0);
            this.myAutoProductionVariablesStr = json.getStr("autoProductionVariablesString");
            // Parses the auto-production string into the expression list that the auto timer
            // commits and the variable list sent with ResourcesAddedAtPositionEvent.
            SerializerHelper.createExpressionsAndVariablesFromString(this.myAutoProductionVariablesStr.String, this.myAutoProductionExpressions, this.myAutoProductionVariables);

            isCollectByHover = json.getBool("collectByHover", false);
            isOwnerDuringProduction = json.getBool("ownerDuringProduction", false);
            myOwnerName = json.getStr("ownerName");
        }
        public override void bind(Entity entity)
        {
            base.bind(entity);
            // Income counts from bind onward, and the unbind callback subtracts the same amount.
            addIncome();

            // These are captured by the unbind callback so that the listeners registered below can
            // be removed when the entity unbinds.
            IListenerHolder unlistenerResource = null;
            IListenerHolder unlistenerResume = null;

            if (isAutoProductionEnabled)
            {
                bindAutoProduction(entity);
                checkConnectionToProductionArea(entity);
            }

            if (isItemProductionEnabled)
            {
                // Resolves the owner from the stored production state before any timer starts.
                resolveOwnerOnBind(entity);

                // The event router is global, so each handler checks that the event's building is
                // this entity.
                unlistenerResource = GameContext.eventRouter.registerListener<ProducedItemRemovedEvent>(evt =>
                {
                    if (evt.myBuilding.Equals(entity))
                    {
                        resolveOwnerItemRemoved(entity);
                    }
                });
                
                // Restart starts a new item timer. bindItemProduction itself refuses to start a
                // second one while the start flag is set and no snapshot is present.
                unlistenerResume = GameContext.eventRouter.registerListener<RestartItemProductionEvent>(evt =>
                {
                    if (evt.myBuilding.Equals(entity))
                    {
                        bindItemProduction(entity);
                        checkConnectionToProductionArea(entity);
                    }
                });
            }

            // The start flag survives serialization, so a building that was mid-production resumes
            // here. bindItemProduction reads the saved progress while the snapshot flag is still
            // set.
            BlackboardComponent storageComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            if (storageComponent.GetBool(str_startItemProduction))
            {
                bindItemProduction(entity);
                checkConnectionToProductionArea(entity);
            }

            // Cleanup runs only when the entity unbinds. It reverses the income, stops both
            // timers, removes any owner and drops both listeners.
            entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index).AddUnbindCallback(this, () =>
            {
                removeIncome();

                cancelTimerTween(entity, myItemProductionId, myStrWorkProgressBar);
                cancelTimerTween(entity, myAutoProductionId, null);
                removeOwner(entity);

                if (unlistenerResource != null)
                {
                    unlistenerResource.unlisten();
                }
                if (unlistenerResume != null)
                {
                    unlistenerResume.unlisten();
                }

                var storage = entity.get<BlackboardComponent>(BlackboardComponent.index);
                storage.RemoveValue(str_startItemProduction);
            });
            
            // Removed last, so the snapshot only affects the bindItemProduction call made during
            // this bind. Later restarts compute a fresh timer.
            storageComponent.RemoveValue(str_snapshot);
        }
        
        /// <summary>
        /// The empty hooks here let subclasses react when production starts, stops or needs to
        /// check its connection to a production area.
        /// </summary>
        protected virtual void onProductionStart(Entity entity)
        {
        }
        
        protected virtual void onProductionStop(Entity entity)
        {
        }
        
        protected virtual void checkConnectionToProductionArea(Entity entity)
        {
        }

        /// <summary>
        /// Produces immediately, but only while an item timer exists, so calling it with no
        /// production running does nothing.
        /// </summary>
        public void tryProduceResource(Entity entity)
        {
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            TimerTween itemTW = goComponent.GetTimer(myItemProductionId);
            if (itemTW != null)
            {
                produceResource(entity);
            }
        }

        /// <summary>
        /// The order is create the item, update the owner, drop the timer and its progress bar,
        /// then clear the start flag. After that a RestartItemProductionEvent can start a new
        /// cycle.
        /// </summary>
        public void produceResource(Entity entity)
        {
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

            createItem(entity);

            resolveOwnerItemCreation(entity);

            goComponent.RemoveTimerAndHideBar(myItemProductionId, myStrWorkProgressBar);

            var storage = entity.get<BlackboardComponent>(BlackboardComponent.index);
            storage.RemoveValue(str_startItemProduction);
            
            onProductionStop(entity);
        }
        
        /// <summary>
        /// Only paused timers are restarted. The start hook runs even when neither timer exists.
        /// </summary>
        public void resumeProduction(Entity entity)
        {
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

            TimerTween itemTW = goComponent.GetTimer(myItemProductionId);
            if (itemTW != null && itemTW.isPaused())
            {
                itemTW.start();
            }

            TimerTween autoTW = goComponent.GetTimer(myAutoProductionId);
            if (autoTW != null && autoTW.isPaused())
            {
                autoTW.start();
            }
            
            onProductionStart(entity);
        }
        
        /// <summary>
        /// Only running timers are paused. The stop hook runs even when neither timer exists.
        /// </summary>
        public void pauseProduction(Entity entity)
        {
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

            TimerTween itemTW = goComponent.GetTimer(myItemProductionId);
            if (itemTW != null && !itemTW.isPaused())
            {
                itemTW.pause();
            }

            TimerTween autoTW = goComponent.GetTimer(myAutoProductionId);
            if (autoTW != null && !autoTW.isPaused())
            {
                autoTW.pause();
            }
            
            onProductionStop(entity);
        }
        
        /// <summary>
        /// Connected buildings get the renderer's default tint and unconnected ones a yellow tint.
        /// updateShader is called afterwards to apply the change.
        /// </summary>
        private void showProductionConnection(Entity entity, bool isConnected)
        {
            // Проверка подключёности к производственной зоне
            BaseObject gameObject = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();
            if (isConnected)
            {
                gameObject.setEffectRGBT(RendererHolder.DefaultRGBT);
            }
            else
            {
                gameObject.setEffectRGBT(BuildingCreationManager.yellowColor);
            }
            gameObject.updateShader();
        }

        /// <summary>
        /// The item timer takes precedence over the auto timer. When neither exists, this logs at
        /// debug level and reports not paused.
        /// </summary>
        public bool isPaused(Entity entity)
        {
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            var ctw = goComponent.GetTimer(myItemProductionId);
            if (ctw != null)
            {
                return ctw.isPaused();
            }
            
            var atw = goComponent.GetTimer(myAutoProductionId);
            if (atw != null)
            {
                return atw.isPaused();
            }

            GameContext.GetLogger(LogLevel.debug)?.Log("Can't find timerTween for productionFeature");
            return false;
        }

        /// <summary>
        /// An owner exists either during production or while the item waits, depending on
        /// isOwnerDuringProduction. On bind, one is created exactly when the stored working state
        /// and that flag disagree.
        /// </summary>
        private void resolveOwnerOnBind(Entity entity)
        {
            if (!Str.isNullOrEmpty(myOwnerName))
            {
                var storage = entity.get<BlackboardComponent>(BlackboardComponent.index);
                // Working means the stored itemProduction string equals SystemStrings.str_yes.
                var isAlreadyWorking = storage.GetString(SystemStrings.str_itemProduction) == SystemStrings.str_yes.String;
                if (!isAlreadyWorking && isOwnerDuringProduction)
                {
                    createOwner(entity);
                }
                else if (isAlreadyWorking && !isOwnerDuringProduction)
                {
                    createOwner(entity);
                }
            }
        }

        /// <summary>
        /// When the item appears, an owner that was present during production leaves, and one that
        /// appears while the item waits is created.
        /// </summary>
        private void resolveOwnerItemCreation(Entity entity)
        {
            if (!Str.isNullOrEmpty(myOwnerName))
            {
                if (isOwnerDuringProduction)
                {
                    removeOwner(entity);
                }
                else
                {
                    createOwner(entity);
                }
            }
        }

        /// <summary>
        /// Removing the item reverses item creation: an owner for the production phase returns, and
        /// one for the waiting phase is removed.
        /// </summary>
        private void resolveOwnerItemRemoved(Entity entity)
        {
            if (!Str.isNullOrEmpty(myOwnerName))
            {
                if (isOwnerDuringProduction)
                {
                    createOwner(entity);
                }
                else
                {
                    removeOwner(entity);
                }
            }
        }

        private void createItem(Entity entity)
        {
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            EntityTransform tdc = entity.get<EntityTransform>(EntityTransform.index);
            Dot dotSpawn = DotsComponent.FindDot(entity, SystemStrings.str_spawn_item);
            var newEntity = GameContext.gameObjectDescriptorManager.createAndBindEntity(
                myItemProductionItemName,
                DotsComponent.ComputeSortOrder(tdc, dotSpawn),
                false);
            var tdcNew = newEntity.get<EntityTransform>(EntityTransform.index);
            var newPlaceGoc = newEntity.get<BlackboardComponent>(BlackboardComponent.index);
            var place = entity.get<BlackboardComponent>(BlackboardComponent.index);
            newPlaceGoc.SetNameComponentData(myItemProductionItemName);

            // The item appears at the small selector dot, then the big one, and falls back to the
            // building position when neither dot is found.
            Dot dotTarget = DotsComponent.FindDot(entity, SystemStrings.str_smallSelector);
            if (dotTarget == null)
            {
                dotTarget = DotsComponent.FindDot(entity, SystemStrings.str_bigSelector);
            }
            Vector3 pos = tdc.GetPosition();
            Vector3 finalPosition = dotTarget == null ? pos : pos + dotTarget.myPosition;
            Vector3 spawnPosition = DotsComponent.GetDotPosition(entity, SystemStrings.str_spawn_item);

            PositionUtils.setZ(finalPosition, spawnPosition.z);
            
            // The item itself stores whether it can be collected by hover, read back from this
            // feature's setting.
            newPlaceGoc.SetBool(Str.create("collectByHover"), isCollectByHover);

            // The building's blackboard points at the flying item, and a deferred
            // ProducedItemFlyFeature is attached to the building during the flight.
            place.SetEntity(Str.create("ProducedItemFlyFeature.item"), newEntity);

            var deferredFeature = ActionBase.addDeferredFeature(Str.create("ProducedItemFlyFeature"), entity);

            // The tween runs over 0.3 between the selector position and the spawn_item dot
            // position. With no tween, the flight is finished at once.
            ITween tw = TweenEffects.moveEntityTween(newEntity, finalPosition, spawnPosition, true, 0.3f, null);
            if (tw != null)
            {
                tw.setTweenCompletedDelegate(() =>
                {
                    // Finishing is skipped when the item no longer has a base object, for example
                    // once it has been destroyed.
                    if (tdcNew.GetBaseObject() != null)
                    {
                        ActionBase.removeDeferredFeature(deferredFeature);
                        ProducedItemFlyFeature.finishProcess(entity, newEntity);
                    }
                });
                tw.rewind();
                TweenEngine.addTween(tw);
                var tweenMover = newEntity.get<TweenRegistry>(TweenRegistry.index);
                tweenMover.AddTween(SystemStrings.str_produceTween, tw);
            }
            else
            {
                ActionBase.removeDeferredFeature(deferredFeature);
                ProducedItemFlyFeature.finishProcess(entity, newEntity);
            }

            // If the building unbinds mid-flight, the tween is finalised rather than left running.
            goComponent.AddUnbindCallback(this, () =>
            {
                if (tw != null)
                {
                    if (!tw.isCompleted())
                        tw.finalise(false);
                }
            });

            // With a particles component on the building, the item is snapped to the start
            // position and given a trail. The trail's local z is set to -100 and the trail is
            // registered with the building's particles.
            ParticlesComponent psc = entity.get<ParticlesComponent>(ParticlesComponent.index);
            if (psc != null)
            {
                tdcNew.GetBaseObject().transform.localPosition = finalPosition;
                tdcNew.SetPosition(finalPosition);
                ParticlesObject psTrail = ParticlesEffects.trailParticleSystem();
                tdcNew.GetBaseObject().addChild(psTrail, default(Vector3), false);
                psTrail.transform.localPosition = PositionUtils.setZ(psTrail.transform.localPosition, -100f);
                psc.AddParticles(Str.create("test"), psTrail);
                psTrail.play();
            }
        }
        private void createOwner(Entity entity)
        {
            BlackboardComponent goComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            // Only one owner is allowed per building. A second attempt is logged as an error and
            // ignored.
            if (goComponent.HasValue(SystemStrings.str_owner))
            {
                GameContext.GetLogger(LogLevel.error)?.Log("red", $"attempt to create another owner from production, entity: {EntityUtils.getEntityNameForLog(entity, true)}");
                return;
            }

            var tdc = entity.get<EntityTransform>(EntityTransform.index);
            var dotSpawn = DotsComponent.FindDot(entity, SystemStrings.str_spawn_character);

            Entity newEntity = GameContext.gameObjectDescriptorManager.createAndBindEntity(
                myOwnerName, DotsComponent.ComputeSortOrder(tdc, dotSpawn), false);
            var tdcOwner = newEntity.get<EntityTransform>(EntityTransform.index);

            // The owner is placed at the spawn_character dot and records the building as its
            // creator before it is bound.
            UnitsManager.placeEntityAtDot(newEntity, SystemStrings.str_spawn_character, entity, false, 0, 0, 0);
            tdcOwner.GetBaseObject().updateUpPartsPosition(tdcOwner.GetLayer(), tdcOwner.GetY());
            newEntity.get<BlackboardComponent>(BlackboardComponent.index).SetEntity(SystemStrings.str_creator, entity);
            GameContext.gameObjectDescriptorManager.bindEntity(newEntity, null);

            goComponent.SetEntity(SystemStrings.str_owner, newEntity);

            // Links the owner's destruction to the building through
            // EntityLinker.setDefferedDestroy.
            EntityLinker.setDefferedDestroy(newEntity, entity);
        }

        private void removeOwner(Entity entity)
        {
            BlackboardComponent goComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            if (goComponent.HasValue(SystemStrings.str_owner) && goComponent.HasValue(SystemStrings.str_owner))
            {
                EntityUtils.destroyGameplayEntity(goComponent.GetEntity(SystemStrings.str_owner), DestroyAnimation.none);
                goComponent.RemoveValue(SystemStrings.str_owner);
            }
        }

        /// <summary>
        /// The timer length is the role's production-time coefficient times the configured period.
        /// It is started at once and stored under the auto id so pause, resume and cleanup can
        /// reach it.
        /// </summary>
        private void bindAutoProduction(Entity entity)
        {
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

            var timerTween = new TimerTween(GameplayCoefficientsManager.getProductionTimeCoefficient(goComponent.GetGameObjectDescriptor().getRole()) * myAutoProductionPeriod, null, () =>
            {
                // Each completion commits every expression, then reports the variables at the
                // building's world position.
                for (var j = 0; j < myAutoProductionExpressions.count(); j++)
                {
                    myAutoProductionExpressions.get(j).commit();
                }

                GameContext.eventRouter.fireEvent(new ResourcesAddedAtPositionEvent(myAutoProductionVariables, entity.get<EntityTransform>(EntityTransform.index).GetBaseObject().transform.position));
            }, true, myTimerCoeff);
            timerTween.start();
            goComponent.AddTimer(myAutoProductionId, timerTween);
        }

        private void bindItemProduction(Entity entity)
        {
            GameContext.GetLogger(LogLevel.debug)?.Log("red", $"ProductionFeature, entity: {EntityUtils.getEntityNameForLog(entity, true)}; bindItemProduction");
            BlackboardComponent storageComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
            var snapshot = storageComponent.GetBool(str_snapshot);
            // A start flag without a snapshot means a timer is already running, so no duplicate is
            // created.
            if (!snapshot & storageComponent.GetBool(str_startItemProduction))
            {
                return;
            }

            storageComponent.SetBool(str_startItemProduction, true);

            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            // For example, a period of 60000 with a role coefficient of 0.5 gives a timer length
            // of 30000.
            float timerLength = GameplayCoefficientsManager.getProductionTimeCoefficient(goComponent.GetGameObjectDescriptor().getRole()) * myItemProductionPeriod;
            float progress = 0;

            // Restoring a snapshot replaces the computed length, coefficient and progress with the
            // saved ones. A fresh start stores length and coefficient so a later snapshot can
            // restore them.
            if (storageComponent.GetBool(str_snapshot))
            {
                timerLength = storageComponent.GetFloat(str_itemTimer, 0f);
                myTimerCoeff = storageComponent.GetFloat(str_itemTimerCoeff, 0f);
                progress = storageComponent.GetFloat(str_itemTimerProgress, 0f);
            }
            else
            {
                storageComponent.SetFloat(str_itemTimer, timerLength);
                storageComponent.SetFloat(str_itemTimerCoeff, myTimerCoeff);
            }

            // Each update moves the work progress bar, and completion produces the item through
            // produceResource.
            var timerTween = new TimerTween(timerLength, (value) =>
            {
                goComponent.updateProgressBar(value, myStrWorkProgressBar);
            }, () =>
            {
                produceResource(entity);
            }, false, myTimerCoeff);
            timerTween.start();
            // Saved progress is applied after start so the timer resumes part-way.
            if (progress > 0)
            {
                timerTween.setCurrentProgress(progress);
            }
            goComponent.AddTimer(myItemProductionId, timerTween);
            
            onProductionStart(entity);
        }

        public float getAutoTimerTweenTimeInSeconds(Entity entity)
        {
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);

            TimerTween tw = goComponent.GetTimer(myAutoProductionId);
            return (tw != null ? tw.getTime() : 0);
        }

        public float getItemTimerTweenTimeInSeconds(Entity entity)
        {
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            TimerTween tw = goComponent.GetTimer(myItemProductionId);
            return (tw != null ? tw.getTime() : 0);
        }

        /// <summary>
        /// The period is in the same units as the timer and is divided by 1000 to give seconds. For
        /// example, period 60000, coefficient 1 and 0.25 completed gives 60000 × 0.75 / 1000 = 45.
        /// Without a timer, the full time is returned and completedPercent stays 0.
        /// </summary>
        public int getRemainingSecondsToProduceItem(Entity entity, out float completedPercent)
        {
            completedPercent = 0;
            GameObjectDescriptorComponent goComponent = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            TimerTween tw = goComponent.GetTimer(myItemProductionId);
            float productionTimeCoefficient = GameplayCoefficientsManager.getProductionTimeCoefficient(goComponent.GetGameObjectDescriptor().getRole()); 
            
            float fullTime = itemProductionPeriod * productionTimeCoefficient;
            
            if (tw != null)
            {
                completedPercent = tw.getCurrentValue();
                return Mathf.RoundToInt(fullTime * (1 - completedPercent) / 1000f);
            }
            return Mathf.RoundToInt(fullTime / 1000f);
        }

        public Str getItemProductionItemName()
        {
            return myItemProductionItemName;
        }
        
        /// <summary>
        /// Only a running item timer is snapshotted. Its progress is read back by
        /// bindItemProduction on the next bind, while the start flag is still set.
        /// </summary>
        public override void beforeSerialization(Entity entity)
        {
            var goc = entity.get<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            var tw = goc.GetTimer(myItemProductionId);
            if (tw != null)
            {
                var storageComponent = entity.get<BlackboardComponent>(BlackboardComponent.index);
                storageComponent.SetBool(str_snapshot, true);
                storageComponent.SetFloat(str_itemTimerProgress, tw.getCurrentValue());
            }
        }

    }
}
