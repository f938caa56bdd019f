/*
 * Shows a pooled selector animation under an entity and colours it by the entity's state, and
 * keeps a name-keyed registry of selector scales saved to a config file. addObjectSelector takes
 * an ObjectSelector from a pool and maps it to the entity in hasSelectors, then runs
 * checkPathAndAction. That check picks idle0, idle1 or idle2, or null, and calls initSelector with
 * the result. initSelector builds the selector through createSelectorMA and schedules a periodic
 * check that switches the sequence or removes the selector. addSimpleSelector builds the selector
 * once with no check job. removeObjectSelector, or a level unload, returns the animation and the
 * selector object to their pools.
 */
using App;
using Animation2;
using Collections;
using Components;
using Core;
using Spots;
using ni.algo.graph;
using ni.animation.mesh;
using ni.events;
using ni.game.based;
using ni.game.logic.features;
using ni.game.spots;
using ni.serialization;
using ni.tween;
using ni.utils;
using ni.utils.str;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Entity = Core.Entity;

namespace ni.game.logic
{
    /// <summary>
    /// One instance per selected entity, reused through myFreeStack. init must run before an
    /// instance is used again.
    /// </summary>
    public class ObjectSelector
    {
        /// <summary>
        /// Receives the chosen selector sequence, which is null when no selector should be shown,
        /// and whether the small selector applies.
        /// </summary>
        private delegate void CheckPathAndActionResult(Str sequence, bool isSmall);
        
        private static readonly ObjectPool<ObjectSelector> myFreeStack = new ObjectPool<ObjectSelector>(8);
        private static readonly ItemList<ObjectSelector> myBusySelectors = new ItemList<ObjectSelector>(8);
        /// <summary>
        /// At most one selector per entity. The add methods return early when the entity already
        /// has one.
        /// </summary>
        private static readonly HashMap<Core.Entity, ObjectSelector> hasSelectors = new HashMap<Core.Entity, ObjectSelector>(true, "ObjectSelector.hasSelectors");

        private Core.Entity myEntity;
        /// <summary>
        /// The pooled animation entity that forms the visible selector, or null when it has not
        /// been created yet.
        /// </summary>
        private Core.Entity mySelectorEntity;
        private Str myCustomSelectorResourceName;
        
        private MeshAnimator objMA;
        /// <summary>
        /// The animation used for placement and depth. It is the entity's shadow when one exists
        /// and the entity's own animation otherwise.
        /// </summary>
        private MeshAnimator objMAForSelector;
        private int myUpdateJob;

        private static readonly Str str_selectorTween = Str.create("selectorTween");

        /// <summary>
        /// Registers the instance as busy before init, so cleanUp can find it even if setup stops
        /// early.
        /// </summary>
        private static ObjectSelector allocObjectSelector(Core.Entity entity, Str customSelectorResourceName = null)
        {
            ObjectSelector objectSelector;
            if (myFreeStack.count() == 0)
            {
                objectSelector = new ObjectSelector();
            }
            else
            {
                objectSelector = myFreeStack.pop();
            }

            myBusySelectors.add(objectSelector);
            objectSelector.init(entity, customSelectorResourceName);
            return objectSelector;
        }

        /// <summary>
        /// Returns only the ObjectSelector to its pool. The selector animation must already have
        /// been released by freeSelector.
        /// </summary>
        private static void freeObjectSelector(ObjectSelector objectSelector)
        {
            myFreeStack.push(objectSelector);
            myBusySelectors.Remove(objectSelector);
        }

        private void init(Core.Entity entity, Str customSelectorResourceName = null)
        {
            mySelectorEntity = null;

            myEntity = entity;
            myCustomSelectorResourceName = customSelectorResourceName;
            MeshAnimatorComponent meshAnimatorComponent = entity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            objMA = meshAnimatorComponent.GetMeshAnimator();
            // Depth is computed from the shadow when one exists, while the brightness pulse in
            // createSelectorMA still uses objMA.
            objMAForSelector = objMA;
            if (objMAForSelector.getShadow() != null)
            {
                // ReSharper disable once SuspiciousTypeConversion.Global
                objMAForSelector = objMAForSelector.getShadow() as MeshAnimator;
            }

            // Reset so a reused instance does not keep the previous owner's job handle.
            myUpdateJob = 0;
        }

        /// <summary>
        /// Runs once for the type and removes live selectors whenever a level unloads.
        /// </summary>
        static ObjectSelector()
        {
            GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(delegate(LevelUnLoadedEvent evt) 
            {
                cleanUp();
            });
        }

        private static void cleanUp()
        {
            // Iterates backwards because removeObjectSelector removes entries from
            // myBusySelectors. Only selectors that have a selector entity are removed here.
            for (int i = myBusySelectors.GetCount() - 1; i >= 0; i--)
            {
                ObjectSelector objectSelector = myBusySelectors.get(i);
                if (objectSelector.mySelectorEntity != null)
                {
                    ObjectSelector.removeObjectSelector(objectSelector.myEntity);
                }
            }
        }
        
        public static void removeAllSelectsForEntity(Core.Entity entity)
        {
            ObjectSelector.removeObjectSelector(entity);
        }

        /// <summary>
        /// Finds a depth between the object's bottom and the closest overlapping object above it.
        /// Returns false if the entity or object is dead or nothing overlaps.
        /// </summary>
        private static bool getSelectorZ(EELevelObject lo, Core.Entity entity, BaseObject obj, out float z)
        {
            z = 0.0f;
            
            if (!entity.isAlive() || !obj.isAlive())
            {
                return false;
            }
            
            Bounds rect = obj.calculateMaxAABB();

            EntityTransform objEntityTransform = entity.getComponent<EntityTransform>(EntityTransform.index);
            Vector3 objPos = obj.transform.position;
            // Reference depth of the object's bottom: its position z plus its bottom offset.
            float topZ = objPos.z + obj.calculateBottomLocalZ();
            bool hasZ = false;
            float minD = float.MaxValue;
            // Scans from the entity's layer down to layer 0 and stops at the first layer that
            // yields an overlap.
            for (int layer = objEntityTransform.GetLayer(); layer >= 0; layer--)
            {
                LayerEntityList<Core.Entity> list = lo.getEntities(layer);
                for (int i = list.GetCount() - 1; i >= 0; i--)
                {
                    Core.Entity intrEntity = list.GetItem(i);
                    // Spot entities and entities without a transform or base object are ignored.
                    if (intrEntity.isAlive() && intrEntity.getComponent<SpotTypeComponent>(SpotTypeComponent.index) == null)
                    {
                        EntityTransform intrTransform = intrEntity.getComponent<EntityTransform>(EntityTransform.index);
                        if (intrTransform != null)
                        {
                            BaseObject intrObj = intrTransform.GetBaseObject();
                            if (intrObj != null)
                            {
                                Vector3 intrObjPos = intrObj.transform.position;
                                float intrObjZ = intrObjPos.z;
                                // Only objects deeper than topZ whose bounds intersect the
                                // object's bounds count, and the smallest gap wins.
                                if (topZ < intrObjZ)
                                {
                                    if (BaseObject.areIntersected(objPos, rect, intrObjPos, intrObj.calculateMaxAABB()))
                                    {
                                        float depth = intrObjZ - topZ;
                                        if (minD > depth)
                                        {
                                            minD = depth;
                                            hasZ = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (hasZ)
                {
                    // Places the selector halfway into the gap. Example: topZ 10 with overlapping
                    // objects at 14 and 12 gives minD 2 and z 11.
                    z = topZ + minD / 2.0f;
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Returns false in editor mode, for dead entities, and for entities without a descriptor
        /// or whose selector type is "no".
        /// </summary>
        private static bool isObjectValid(Core.Entity entity)
        {
            if (GameContext.EditorMode || !entity.isAlive())
            {
                return false;
            }

            GameObjectDescriptorComponent gdc = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (gdc == null)
            {
                return false;
            }
            
            if (gdc.GetGameObjectDescriptor() == null)
            {
                return false;
            }

            if (gdc.GetGameObjectDescriptor().getSelectorType() == "no")
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Besides validity, this path also requires a non-empty descriptor. addSimpleSelector does
        /// not check that.
        /// </summary>
        public static void addObjectSelector(Core.Entity entity, Str customSelectorResourceName = null)
        {
            if (!isObjectValid(entity))
            {
                return;
            }

            if (hasSelectors.ContainsKey(entity))
            {
                return;
            }

            GameObjectDescriptorComponent gdc = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            if (gdc == null)
            {
                return;
            }
            if (gdc.GetGameObjectDescriptor().isEmptyDescriptor())
            {
                return;
            }
            ObjectSelector objectSelector = allocObjectSelector(entity, customSelectorResourceName);
            hasSelectors.Put(entity, objectSelector);
            // The check runs right after the map entry is added, so initSelector finds the entity
            // still registered.
            objectSelector.checkPathAndAction(entity, objectSelector.initSelector);
        }
        
        /// <summary>
        /// A null sequence means no selector is shown and no update job is scheduled.
        /// </summary>
        private void initSelector(Str sequence, bool isSmall)
        {
            if (sequence == null)
            {
                return;
            }

            // The entity's selector was removed before this result arrived, so nothing is built.
            if (!hasSelectors.ContainsKey(myEntity))
            {
                //получается уже не нужен
                return;
            }
            
            // Releases any selector animation left from an earlier result before a new one is
            // made.
            if (mySelectorEntity != null)
            {
                freeSelector();
            }
            mySelectorEntity = null;
            
            MeshAnimator selectorMA = createSelectorMA(sequence, isSmall);

            // Re-checks the entity every 500 units and cancels itself when the entity dies or the
            // selector animation is gone.
            myUpdateJob = GameContext.jobProcessor.Schedule(500, delegate()
            {
                if (!myEntity.isAlive())
                {
                    GameContext.jobProcessor.Cancel(myUpdateJob);
                    return;
                }
                if (!selectorMA)
                {
                    GameContext.jobProcessor.Cancel(myUpdateJob);
                    return;
                }
                // While the entity is invalid, for example in editor mode, the tick does nothing,
                // but the job stays scheduled.
                if (!isObjectValid(myEntity))
                {
                    return;
                }

                checkPathAndAction(myEntity, delegate(Str seq, bool issmall)
                {
                    // A null result removes the whole selector, including its pooled object.
                    if (seq == null)
                    {
                        GameContext.jobProcessor.Cancel(myUpdateJob);
                        removeObjectSelector(myEntity);
                        return;
                    }

                    // Only a change of colour swaps the sequence, and the current frame is
                    // restored so the animation does not restart.
                    if (selectorMA.getCurrentSequenceName(false) != seq)
                    {
                        int currentFrame = selectorMA.getCurrentSequenceFrame();
                        selectorMA.setSequence(seq, SequenceSwitchType.Normal);
                        selectorMA.setFrame(currentFrame);
                    }
                });
            }, "selectChecker", true, 0, null);
        }

        /// <summary>
        /// Chooses the selector animation, sizes and places it, and starts the brightness pulse on
        /// the object. It must run with mySelectorEntity null, because that field doubles as the
        /// "already chosen" flag.
        /// </summary>
        private MeshAnimator createSelectorMA(Str sequence, bool isSmall)
        {
            // A custom resource takes priority and plays its own default sequence, not the
            // computed one.
            if (!Str.isNullOrEmpty(myCustomSelectorResourceName))
            {
                MeshAnimator meshAnimator = MeshAnimatorPool.popMeshAnimator(myCustomSelectorResourceName, false);
                meshAnimator.setSequence(meshAnimator.getDefaultSequence(), SequenceSwitchType.Normal);
                mySelectorEntity = meshAnimator.getEntity();
            }
            
            BlackboardComponent blackboardComponent = myEntity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            
            // Base size from the entity's blackboard. It is later multiplied by the entity's
            // absolute scale.
            float width = blackboardComponent.GetSelectorScaleX();
            float height = blackboardComponent.GetSelectorScaleY();
            
            // A small-selector dot selects the small animation and its scale factors. Without it a
            // big-selector dot selects the big animation. With neither dot, isSmall decides below.
            Dot dotSelector = DotsComponent.FindDot(myEntity, SystemStrings.str_smallSelector);
            if (dotSelector == null)
            {
                dotSelector = DotsComponent.FindDot(myEntity, SystemStrings.str_bigSelector);
                if (dotSelector != null && mySelectorEntity == null)
                {
                    MeshAnimator meshAnimator = MeshAnimatorPool.popMeshAnimator(ConfigConstants.BigSelectorMaName(), false);
                    meshAnimator.setSequence(sequence, SequenceSwitchType.Normal);
                    mySelectorEntity = meshAnimator.getEntity();
                }
            }
            else
            {
                if (mySelectorEntity == null)
                {
                    MeshAnimator meshAnimator = MeshAnimatorPool.popMeshAnimator(ConfigConstants.SmallSelectorMaName(), false);
                    mySelectorEntity = meshAnimator.getEntity();
                    meshAnimator.setSequence(sequence, SequenceSwitchType.Normal);
                }
                
                // The small scale factors apply whenever the small dot exists, even when a custom
                // resource was chosen above.
                width *= ConfigConstants.SmallSelectorScaleX();
                height *= ConfigConstants.SmallSelectorScaleY();
            }

            if (dotSelector == null && mySelectorEntity == null)
            {
                if (isSmall)
                {
                    MeshAnimator meshAnimator = MeshAnimatorPool.popMeshAnimator(ConfigConstants.SmallSelectorMaName(), false);
                    mySelectorEntity = meshAnimator.getEntity();
                    meshAnimator.setSequence(sequence, SequenceSwitchType.Normal);
                    width *= ConfigConstants.SmallSelectorScaleX();
                    height *= ConfigConstants.SmallSelectorScaleY();
                }
                else
                {
                    MeshAnimator meshAnimator = MeshAnimatorPool.popMeshAnimator(ConfigConstants.BigSelectorMaName(), false);
                    mySelectorEntity = meshAnimator.getEntity();
                    meshAnimator.setSequence(sequence, SequenceSwitchType.Normal);
                }
            }
            
            MeshAnimator selectorAnimator = mySelectorEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator();

            EELevelObject lo = (EELevelObject) LevelObject.getLevelObject();
            lo.addChild(selectorAnimator, default(Vector3), false);

            EntityTransform selectorTransform = mySelectorEntity.getComponent<EntityTransform>(EntityTransform.index);
            EntityTransform entityTransform = myEntity.getComponent<EntityTransform>(EntityTransform.index);
            // Absolute values are used, so an entity mirrored by a negative scale still gets a
            // positively scaled selector.
            selectorTransform.SetScale(width * Mathf.Abs(entityTransform.GetScaleX()), height * Mathf.Abs(entityTransform.GetScaleY()));
            selectorTransform.ApplyChanges();
            // The selector sits at the dot's world position when a dot was found, and at the
            // entity's own position otherwise.
            if (dotSelector != null)
            {
                Vector2 dotPosition = DotsComponent.ComputeWorldPosition(myEntity, dotSelector, null, false);
                selectorTransform.SetX(dotPosition.x);
                selectorTransform.SetY(dotPosition.y);
            }
            else
            {
                selectorTransform.SetX(entityTransform.GetX());
                selectorTransform.SetY(entityTransform.GetY());
            }

            float z;
            // When a depth is found, x and y are converted into world coordinates through the
            // level object's position and scale, and the selector is positioned globally.
            // Otherwise it stays local, 9 units above the entity's z.
            if (getSelectorZ(lo, myEntity, objMAForSelector, out z))
            {
                Vector3 loGameTransformPosition = lo.transform.position;
                Vector3 localScale = lo.transform.localScale;
                selectorTransform.SetX(loGameTransformPosition.x + selectorTransform.GetX() * localScale.x); 
                selectorTransform.SetY(loGameTransformPosition.y + selectorTransform.GetY() * localScale.y);
                selectorTransform.SetZ(z);
                selectorTransform.SetLocalPosition(false);
            }
            else
            {
                selectorTransform.SetZ(entityTransform.GetZ() + 9.0f);
                selectorTransform.SetLocalPosition(true);
            }

            selectorTransform.ApplyChanges();

            // The pulse runs on the object's own animation. Both destroy hooks end it: it is
            // finalised while the object lives and simply destroyed once it is dead.
            ITween pulseTween = TweenEffects.pulseBrightnessForSelectedMAEffect(objMA, false, 0.5f);
            TweenEngine.addTween(pulseTween);
            // Registered under str_selectorTween so freeSelector can take the hook out and run it
            // when the selector is released.
            selectorAnimator.addDestroyHandler(new HookHandler(() =>
            {
                if (objMA.isAlive())
                {
                    pulseTween.finalise(false);
                    pulseTween.destroy(false);
                }
                else
                {
                    pulseTween.destroy(true);
                }
            }), str_selectorTween);
            objMA.addDestroyHandler(new HookHandler(() =>
            {
                if (objMA.isAlive())
                {
                    pulseTween.finalise(false);
                    pulseTween.destroy(false);
                }
                else
                {
                    pulseTween.destroy(true);
                }
            }), null);

            return selectorAnimator;
        }

        /// <summary>
        /// Builds the selector immediately with idle0 and schedules no update job, so the colour
        /// never changes afterwards.
        /// </summary>
        public static void addSimpleSelector(Core.Entity entity, Str customSelectorResourceName = null)
        {
            if (!isObjectValid(entity))
            {
                return;
            }
            
            if (hasSelectors.ContainsKey(entity))
            {
                return;
            }
            
            ObjectSelector objectSelector = allocObjectSelector(entity, customSelectorResourceName);
            hasSelectors.Put(entity, objectSelector);
            
            GameObjectDescriptorComponent gdc = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            bool isSmall = gdc.GetGameObjectDescriptor().getSelectorType() != "big";
            objectSelector.createSelectorMA(SystemStrings.str_idle0, isSmall);
        }
        
        public static void removeObjectSelector(Core.Entity entity)
        {
            // Entities without a selector are expected to give null here, which makes removal a
            // no-op.
            ObjectSelector objectSelector = hasSelectors[entity];
            if (objectSelector != null)
            {
                hasSelectors.Remove(entity);
                if (objectSelector.mySelectorEntity != null)
                {
                    objectSelector.freeSelector();
                }
                freeObjectSelector(objectSelector);
            }
        }

        /// <summary>
        /// Cancels the update job first. If the selector entity is already dead, nothing is
        /// returned to the pool.
        /// </summary>
        private void freeSelector()
        {
            GameContext.jobProcessor.Cancel(myUpdateJob);
            if (!mySelectorEntity.isAlive())
            {
                return;
            }
            
            MeshAnimatorComponent meshAnimatorComponent = mySelectorEntity.getComponent<MeshAnimatorComponent>(MeshAnimatorComponent.index);
            // Running the stored hook ends the pulse tween before the animation goes back to the
            // pool under its own name.
            HookHandler hookHandler = meshAnimatorComponent.GetMeshAnimator().getHandlerAndRemove(str_selectorTween);
            if (hookHandler != null)
            {
                hookHandler.Invoke();
            }
            MeshAnimatorPool.pushMeshAnimator(meshAnimatorComponent.GetMeshAnimator().getName(), meshAnimatorComponent.GetMeshAnimator());
        }

        /// <summary>
        /// Picks the colour sequence: idle2 when a required path is blocked, idle1 when actions are
        /// not possible, and idle0 otherwise. Spot blockers with no cost and no actors also get
        /// idle1.
        /// </summary>
        private void checkPathAndAction(Core.Entity entity, CheckPathAndActionResult checkPathAndActionResult)
        {
            GameObjectDescriptorComponent gdc = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            bool isSmall = gdc.GetGameObjectDescriptor().getSelectorType() != "big";
                
            // A colour set in the descriptor overrides every other rule.
            if (checkForPredefinedSelectorColor(gdc, checkPathAndActionResult))
            {
                return;
            }
            
            ActorWorkFeature actorWorkFeature = EntityUtils.getActorWorkFeature(entity);
            // The menu lookup only runs when the entity has no work feature. It either reports a
            // result itself or supplies the first menu feature as the work feature.
            if (actorWorkFeature == null && checkForMenuFeature(out actorWorkFeature, entity, checkPathAndActionResult))
            {
                return;
            }
            Str sequence;
            if (PathFinderServer.isAllRequiredPathsPassable(entity, actorWorkFeature))
            {
                if (actorWorkFeature.canDoActions(null))
                {
                    if (gdc.IsSpotBlocker())
                    {
                        if (actorWorkFeature.getCost().Count > 0 || actorWorkFeature.getTotalActorsCount() > 0)
                        {
                            sequence = SystemStrings.str_idle0;
                        }
                        else
                        {
                            sequence = SystemStrings.str_idle1;
                        }
                    }
                    else
                    {
                        sequence = SystemStrings.str_idle0;
                    }
                }
                else
                {
                    sequence = SystemStrings.str_idle1;
                }
            }
            else
            {
                sequence = SystemStrings.str_idle2;
            }
            
            checkPathAndActionResult(sequence, isSmall);
        }
        
        /// <summary>
        /// Maps red to idle2, green to idle0 and yellow to idle1. An unknown colour is logged when
        /// an error logger exists and then falls through to the normal checks.
        /// </summary>
        private bool checkForPredefinedSelectorColor(GameObjectDescriptorComponent gdc, CheckPathAndActionResult checkPathAndActionResult)
        {
            Str selectorColor = gdc.GetGameObjectDescriptor().getSelectorColor();
            if (!Str.isNullOrEmpty(selectorColor))
            {
                bool isSmall = gdc.GetGameObjectDescriptor().getSelectorType() != "big";
                if (selectorColor == SystemStrings.str_red)
                {
                    checkPathAndActionResult(SystemStrings.str_idle2, isSmall);
                    return true;
                }

                if (selectorColor == SystemStrings.str_green)
                {
                    checkPathAndActionResult(SystemStrings.str_idle0, isSmall);
                    return true;
                }

                if (selectorColor == SystemStrings.str_yellow)
                {
                    checkPathAndActionResult(SystemStrings.str_idle1, isSmall);
                    return true;
                }

                App.Logger logger = GameContext.GetLogger(LogLevel.error);
                if (logger == null)
                {
                    return false;
                }
                
                logger.Log("red", "Incorrect selector color: " + selectorColor, new object[]
                {
                    ", entity : " + EntityUtils.getEntityNameForLog(((ComponentKey) gdc).GetOwner(), true)
                });
            }
            
            return false;
        }
        
        /// <summary>
        /// Without a features menu, a buy feature picks idle0 or idle1 by whether it can act, and
        /// anything else gets idle0. An empty menu reports null. A menu whose first feature is not
        /// exactly ActorWorkFeature reports idle2. Only otherwise does it return false with that
        /// feature.
        /// </summary>
        private bool checkForMenuFeature(out ActorWorkFeature actorWorkFeature, Core.Entity entity, CheckPathAndActionResult checkPathAndActionResult)
        {
            GameObjectDescriptorComponent gdc = entity.getComponent<GameObjectDescriptorComponent>(GameObjectDescriptorComponent.index);
            actorWorkFeature = null;
            bool isSmall = gdc.GetGameObjectDescriptor().getSelectorType() != "big";
            
            // ReSharper disable once SuspiciousTypeConversion.Global
            FeaturesMenuFeature featuresMenuFeature = gdc.GetGameObjectDescriptor().getFeature(SystemStrings.str_featuresMenu) as FeaturesMenuFeature;
            if (featuresMenuFeature == null)
            {
                // ReSharper disable once SuspiciousTypeConversion.Global
                BuyObjectFeature feature = gdc.GetGameObjectDescriptor().getFeature(SystemStrings.str_buyObject) as BuyObjectFeature;
                if (feature != null)
                {
                    checkPathAndActionResult(feature.canDoActions(null) ? SystemStrings.str_idle0 : SystemStrings.str_idle1, isSmall);
                    return true;
                }

                checkPathAndActionResult(SystemStrings.str_idle0, isSmall);
                return true;
            }

            ItemList<FeatureBase> featuresInMenu = featuresMenuFeature.getFeaturesInMenu();

            if (featuresInMenu.isEmpty())
            {
                checkPathAndActionResult(null, isSmall);
                return true;
            }
            // The comparison is on the exact runtime type, so subclasses of ActorWorkFeature also
            // lead to idle2.
            if (featuresInMenu.get(0).GetType() != typeof(ActorWorkFeature))
            {
                checkPathAndActionResult(SystemStrings.str_idle2, isSmall);
                return true;
            }
            
            actorWorkFeature = (ActorWorkFeature) featuresInMenu.get(0);
            return false;
        }

        /// <summary>
        /// Scale settings by name. Entries are created on first lookup through
        /// getObjectSelectorRegistryItem.
        /// </summary>
        private static readonly Dictionary<Str, ObjectSelectorRegistryItem> registryItemsByName =
            new Dictionary<Str, ObjectSelectorRegistryItem>();

        private static readonly Str strConfigObjectSelectorRegistry = Str.create("Config/objectSelectorRegistry");

        /// <summary>
        /// Rebuilds the registry from the config text. If the file cannot be read, the registry
        /// stays empty.
        /// </summary>
        public static void loadRegistry()
        {
            registryItemsByName.Clear();
            JsonSerializer jsonSerializer = JsonSerializer.createFromCommonTextFile(strConfigObjectSelectorRegistry, false);
            if (jsonSerializer != null)
            {
                JsonSerializer.Array array = jsonSerializer.getJsonSerializerArray("objectsGlobalObjectSelector");
                for (int i = 0; i < array.size(); i++)
                {
                    Str name = array.getItem(i).getStr("name");
                    // A missing scale reads as 1.0. Entries with empty names are skipped.
                    float scaleX = array.getItem(i).getFloat("scaleX", 1.0f);
                    float scaleY = array.getItem(i).getFloat("scaleY", 1.0f);
                    if (!Str.isNullOrEmpty(name))
                    {
                        ObjectSelectorRegistryItem registryItem = getObjectSelectorRegistryItem(name);
                        registryItem.ScaleX = scaleX;
                        registryItem.ScaleY = scaleY;
                    }
                }
            }
        }

        /// <summary>
        /// Writes names in sorted order and skips entries with default scale, storing only axes
        /// that differ from 1.0.
        /// </summary>
        public static void saveRegistry()
        {
            JsonSerializer rootJS = new JsonSerializer();

            JsonSerializer.Array rootJsArray = rootJS.addArray("objectsGlobalObjectSelector", null);

            List<Str> list = new List<Str>(registryItemsByName.Keys);
            list.Sort();

            for (int i = 0; i < list.Count; i++)
            {
                ObjectSelectorRegistryItem item = getObjectSelectorRegistryItem(list[i]);
                
                if(item.isDefault()) continue;
                
                JsonSerializer itemRootObject = rootJsArray.addItem();
                itemRootObject.add("name", list[i]);
                if (item.ScaleX != 1.0f)
                {
                    itemRootObject.add("scaleX", item.ScaleX);
                }

                if (item.ScaleY != 1.0f)
                {
                    itemRootObject.add("scaleY", item.ScaleY);
                }
            }

            TextFileWriter file = new TextFileWriter("Assets/Resources/Common/Config/objectSelectorRegistry.txt", Encoding.UTF8);
            file.WriteAll(rootJS.serialize());
        }

        /// <summary>
        /// Never returns null. Looking up an unknown name adds a default entry, which saveRegistry
        /// later omits.
        /// </summary>
        public static ObjectSelectorRegistryItem getObjectSelectorRegistryItem(Str name)
        {
            registryItemsByName.TryGetValue(name, out var registryItem);
            if (registryItem == null)
            {
                registryItem = new ObjectSelectorRegistryItem();
                registryItemsByName.Add(name, registryItem);
            }

            return registryItem;
        }
    }

    /// <summary>
    /// Per-name selector scale. Both axes default to 1.0.
    /// </summary>
    public class ObjectSelectorRegistryItem
    {
        public float ScaleX = 1.0f;
        public float ScaleY = 1.0f;

        /// <summary>
        /// Default means both axes are exactly 1.0, which is the state setDefault restores.
        /// </summary>
        public bool isDefault() => ScaleX == 1.0f && ScaleY == 1.0f;

        public void setDefault()
        {
            ScaleX = 1.0f;
            ScaleY = 1.0f;
        }
    }
}
