/*
 * Keeps the per-entity working state of a game object: its descriptor, references to the last
 * workplace and worker entities, a keyed object store, flags kept on the owner's
 * BlackboardComponent, work and timer progress bars, timers, feature unbind callbacks, and the
 * spots the entity blocks or targets. Features register callbacks with AddUnbindCallback.
 * UnbindFeature runs them, marks the feature unbound and drops its listener. Reset does this for
 * every feature before clearing the rest. Work progress bars also go into a static list shared by
 * all instances, which static event listeners empty when a level completes or unloads. The
 * serialize and unSerialize overrides save and restore part of this state under a
 * "GameObjectDescriptorComponent" object.
 */
using Animation2;
using App;
using App.Processing;
using Collections;
using Core;
using Events;
using ni.events;
using ni.game.based;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.logic.features;
using ni.game.spots;
using ni.serialization;
using ni.ui;
using ni.utils.str;
using Spots;
using System;
using System.Collections.Generic;
using UnityEngine;
using Entity = Core.Entity;
using ComponentKey = Core.ComponentKey;

namespace Components {
    public class GameObjectDescriptorComponent : ComponentKey {
        /// <summary>
        /// Each BindingProgress is both key and value here; entries come from AddTimerInfo or are
        /// restored by unSerialize, and they are what serialize writes under "timerInfo".
        /// </summary>
        private readonly KeyedRegistry<BindingProgress, BindingProgress> myTimerInfoMap = new KeyedRegistry<BindingProgress, BindingProgress>(false, "");
        /// <summary>
        /// Spots this entity currently blocks; BlockSpot adds to it and UnblockSpots hands the
        /// whole list to SpotManager.removeBlocker before clearing it.
        /// </summary>
        private readonly PooledList<SpotNode> myBusySpots = new PooledList<SpotNode>(4, false, "");
        private readonly PooledList<SpotNode> myTargetSpots = new PooledList<SpotNode>(4, false, "");
        /// <summary>
        /// Per-feature callbacks run by UnbindFeature; a feature's list is emptied after it runs,
        /// but its key stays until UnbindAllFeatures clears the map.
        /// </summary>
        private readonly Dictionary<FeatureBase, List<ActionHandler>> myUnbindMap = new Dictionary<FeatureBase, List<ActionHandler>>();
        private readonly HashMap<Guid, TimerTween> myTimers = new HashMap<Guid, TimerTween>(false, "");
        /// <summary>
        /// Progress bars this instance created, by id; HideProgressBar and updateProgressBar look
        /// bars up here.
        /// </summary>
        private readonly HashMap<Str, ProgressBarWindowControl> myProgressBarsMap = new HashMap<Str, ProgressBarWindowControl>(false, "");
        private readonly HashMap<Str, IListenerHolder> myListenersMap = new HashMap<Str, IListenerHolder>(false, "");
        /// <summary>
        /// Features already passed through UnbindFeature, queried by IsFeatureUnbinded until
        /// RemoveUnbindedFeature or Reset removes them.
        /// </summary>
        private readonly HashSet<FeatureBase> myUnbindedFeatures = new HashSet<FeatureBase>();
        private readonly HashMap<Str, object> myObjectsMap = new HashMap<Str, object>(false, "");
        private GameObjectDescriptor myGameObjectDescriptor = GameObjectDescriptor.emptyDescriptor;


        /// <summary>
        /// One static probe reused by FindTimerInfo and RemoveTimerInfo: its binding key is
        /// overwritten on each lookup instead of allocating a new BindingProgress.
        /// </summary>
        private static readonly BindingProgress myTimerSearchKey = new BindingProgress(null);

        /// <summary>
        /// Static, so the Reset of any instance clears it for all instances.
        /// </summary>
        private static readonly ItemList<Dot> dotsCache = new ItemList<Dot>(8);

        /// <summary>
        /// Both events are single static instances, fired again on every UnblockSpots call rather
        /// than allocated per call.
        /// </summary>
        private static readonly SpotUnblockedEvent mySpotUnblockedEvent = new SpotUnblockedEvent();
        private static readonly ActionEvent mySpotUnblocked = new ActionEvent("SpotUnblocked");

        /// <summary>
        /// Shared by every instance and filled only by ShowWorkProgressBar, so
        /// RemoveAllProgressBars can pool all work bars at once without reaching the components
        /// that own them.
        /// </summary>
        private static readonly PooledList<ProgressBarWindowControl> myActiveProgressBars = new PooledList<ProgressBarWindowControl>(4, false, "");


        /// <summary>
        /// Creating the registrar during static field initialization subscribes the two listeners
        /// once for the type, not once per component.
        /// </summary>
        private static EventListenerRegistrar myStatic = new EventListenerRegistrar();
        private class EventListenerRegistrar { 
            public EventListenerRegistrar() {
                GameContext.eventRouter.registerListener<TriggerCompletedEvent>(delegate (TriggerCompletedEvent e) {
                    // Compared by reference, so only the exact SystemStrings.str_levelCompleted
                    // instance matches.
                    if (ReferenceEquals(e.TRIGGER_ACTION, SystemStrings.str_levelCompleted)) {
                        GameObjectDescriptorComponent.RemoveAllProgressBars();
                    }
                });

                GameContext.eventRouter.registerListener<LevelUnLoadedEvent>(delegate (LevelUnLoadedEvent e) {
                    GameObjectDescriptorComponent.RemoveAllProgressBars();
                });
            }
        }

        /// <summary>
        /// Type index used by the owners' Get&lt;T&gt;(index) lookups of this component.
        /// </summary>
        public static readonly int index = TypeRegistry.Get(typeof(GameObjectDescriptorComponent)).GetIndex();

        private Entity myLastReferencedWorkplaceEntity;
        private Entity myLastReferencedWorkerEntity;
        private ActionHandler myRemoveProgressBarDelegate;
        private bool myIsBinded;
        private bool myIsUnblocked;

        /// <summary>
        /// Set by unSerialize when it restored a descriptor key, and cleared by Reset.
        /// </summary>
        public bool wasLoadedFromSnapshot;

        public GameObjectDescriptor GetGameObjectDescriptor() {
            return myGameObjectDescriptor;
        }

        public void SetGameObjectDescriptor(GameObjectDescriptor descriptor) {
            myGameObjectDescriptor = descriptor;
        }

        public Entity GetWorkplaceEntity() {
            return myLastReferencedWorkplaceEntity;
        }

        public void SetWorkplaceEntity(Entity workplaceEntity) {
            myLastReferencedWorkplaceEntity = workplaceEntity;
        }

        public Entity GetWorkerEntity() {
            return myLastReferencedWorkerEntity;
        }

        public void SetWorkerEntity(Entity workerEntity) {
            myLastReferencedWorkerEntity = workerEntity;
        }

        public object GetObject(Str key) {
            return myObjectsMap[key];
        }

        public void RemoveObject(Str key) {
            myObjectsMap.Remove(key);
        }

        public void SetObject(Str key, object obj) {
            myObjectsMap.Put(key, obj);
        }

        public bool GetBlockItem() {
            // The flag lives on the owner's BlackboardComponent, not in this component; a missing
            // entry reads as false, and any other value is cast to bool.
            object result = GetOwner().Get<BlackboardComponent>(BlackboardComponent.index).GetObject(SystemStrings.str_blockItem);

            if (result == null)
                return false;
            else
                return (bool)result;
        }

        public void SetBlockItem(bool value) {
            GetOwner().Get<BlackboardComponent>(BlackboardComponent.index).SetBool(SystemStrings.str_blockItem, value);
        }

        public Entity GetItemCreated() {
            return GetOwner().Get<BlackboardComponent>(BlackboardComponent.index).GetEntity(SystemStrings.str_itemCreated);
        }

        public void SetItemCreated(Entity value) {
            BlackboardComponent container = GetOwner().Get<BlackboardComponent>(BlackboardComponent.index);

            // A null or dead entity removes the blackboard entry instead of storing it.
            if (value == null || !value.isAlive()) {
                container.RemoveValue(SystemStrings.str_itemCreated);
            } else {
                container.SetEntity(SystemStrings.str_itemCreated, value);
            }
        }


        public void RemoveUnbindedFeature(FeatureBase featureInFeatures) {
            myUnbindedFeatures.Remove(featureInFeatures);
        }

        public bool IsFeatureUnbinded(FeatureBase featureInFeatures) {
            return myUnbindedFeatures.Contains(featureInFeatures);
        }

        public ActionHandler GetRemoveProgressBarDelegate() {
            return myRemoveProgressBarDelegate;
        }

        public void SetRemoveProgressBarDelegate(ActionHandler value) {
            myRemoveProgressBarDelegate = value;
        }

        public bool IsBinded() {
            return myIsBinded;
        }

        public void SetIsBinded(bool value) {
            myIsBinded = value;
        }

        public bool IsUnblocked() {
            return myIsUnblocked;
        }

        public void SetIsUnblocked(bool value) {
            myIsUnblocked = value;
        }

        #region ProgressBarControl
        private float myWorkPercentage = 0;

        //works only for 1 progressbar
        private ProgressBarWindowControl myWorkProgressBarWindow;

        public void StartWorkProgress(Entity entity, Str workProgressBarId, bool workIconOn, bool updateProgress) {
            // The fraction restarts at 0 even when updateProgress is false and no bar is shown, so
            // a later update counts from zero.
            myWorkPercentage = 0;

            if (updateProgress) {
                ShowWorkProgressBar(entity, workProgressBarId, workIconOn);
            }
        }

        public void ShowWorkProgressBar(Entity entity, Str workProgressBarId, bool workIconOn) {
            // CreateProgressBar also stores this bar in myProgressBarsMap under workProgressBarId,
            // so HideProgressBar with the same id pools it too.
            myWorkProgressBarWindow = CreateProgressBar(entity, workProgressBarId, workIconOn);
            // Listed statically so a level completion or unload pools it even if StopWorkProgress
            // is never called; the bar starts at the current fraction, which unSerialize may have
            // restored.
            myActiveProgressBars.Add(myWorkProgressBarWindow);
            myWorkProgressBarWindow.setValue(myWorkPercentage, false);
        }

        public ProgressBarWindowControl CreateProgressBar(Entity entity, Str progressBarId, bool workIconOn) {
            // HACK: Сохраняем масштаб
            LevelObject levelObject = LevelObject.getLevelObject();
            levelObject.temporaryResetLevelScale();

            // Bars are taken from a pool and go back through pushToPool in StopWorkProgress,
            // HideProgressBar and RemoveAllProgressBars.
            ProgressBarWindowControl control = ProgressBarWindowControl.getFromPool(SystemStrings.str_unitWorkProgressBarControl);
            control.name = "progressBarId = " + progressBarId;
            control.TransformDataComponent.SetAutoUpdate(true);
            control.TransformDataComponent.SetConstantScale(true);
            control.setActive(true);
            // Put under progressBarId, replacing any bar already mapped to that id.
            myProgressBarsMap.Put(progressBarId, control);

            EntityTransform transformDataComponent = entity.Get<EntityTransform>(EntityTransform.index);

            // Without the work icon the bar sits at the entity's origin height; with it the bar is
            // raised 0.08 above the top of the mesh bounds, so a bounds max Y of 1.2 gives an
            // offset of 1.28.
            float offsetY = 0;
            if (workIconOn) {
                offsetY = entity.Get<MeshAnimatorComponent>(MeshAnimatorComponent.index).GetMeshAnimator().getBoundsMaxY(transformDataComponent
                    ) + 0.08f;
            }

            // The z offset is PROGRESSBAR_Z minus the entity's own z, and the bar is parented to
            // the entity's base object so it moves with the entity.
            transformDataComponent.GetBaseObject().addChild(control, new Vector3(0, offsetY, ProgressBarWindowControl.PROGRESSBAR_Z - transformDataComponent.GetZ()), false);

            // HACK: Восстанавливаем масштаб
            levelObject.restoreLevelScaleAfterTemporaryReset();

            return control;
        }

        public void StopWorkProgress() {
            if (myWorkProgressBarWindow != null) {
                // A bar that RemoveAllProgressBars has already pooled is no longer in the list.
                if (myActiveProgressBars.Remove(myWorkProgressBarWindow)) {
                    myWorkProgressBarWindow.setActive(false);
                    ProgressBarWindowControl.pushToPool(myWorkProgressBarWindow);
                }
                myWorkProgressBarWindow = null;
            }

            // Reset even when no bar exists, so the next start or update counts from zero.
            myWorkPercentage = 0;
        }

        public bool updateWorkProgressPercentage(float workTotalTime, bool updateProgress) {

            if (updateProgress) {
                // Adds this frame's share of the total time: with workTotalTime 2 and a delta of
                // 0.5 the fraction grows by 0.25 and reaches 1 after four such frames.
                myWorkPercentage += TimeManager.GetDeltaTime(true) / workTotalTime;

                if (myWorkProgressBarWindow != null) {
                    myWorkProgressBarWindow.setValue(myWorkPercentage, false);
                }
            }

            // With updateProgress false the fraction is left alone and only its current state is
            // reported; true means the work is complete.
            if (myWorkPercentage < 1) {
                return false;
            } else {
                return true;
            }
        }

        public void AddListener(Str listenerId, IListenerHolder listener) {
            myListenersMap.Put(listenerId, listener);
        }

        public void RemoveListener(Str listenerId) {
            IListenerHolder listener = myListenersMap[listenerId];
            // An unknown id does nothing; a known listener is told to unlisten before its entry is
            // dropped.
            if (listener != null) {
                listener.unlisten();
                myListenersMap.Remove(listenerId);
            }
        }

        public bool updateWorkProgressByClick(int totalClickCount) {
            // Each call adds totalClickCount hundredths: 25 adds 0.25, so four such calls finish
            // the work.
            myWorkPercentage += (totalClickCount / (float)100);
            myWorkProgressBarWindow.setValue(myWorkPercentage, false);
            return myWorkPercentage >= 1;
        }

        public bool HideProgressBar(Str progressBarId) {
            // Returns true only when a bar was mapped to the id and has been pooled;
            // RemoveTimerAndHideBar runs and clears its delegate only on that result.
            ProgressBarWindowControl control = myProgressBarsMap[progressBarId];
            if (control != null) {
                control.setActive(false);
                ProgressBarWindowControl.pushToPool(control);
                myProgressBarsMap.Remove(progressBarId);
                return true;
            }
            return false;
        }

        public void updateProgressBar(float currentWorkPercentage, Str strWorkProgressBar) {
            ProgressBarWindowControl window = myProgressBarsMap[strWorkProgressBar];
            if (window != null) {
                window.setValue(currentWorkPercentage, false);
            }
        }

        static void RemoveAllProgressBars() {
            // Runs from the static listeners and covers every instance's work bars; it walks
            // backwards and then clears the list, so the list ends up empty.
            for (int i = myActiveProgressBars.GetCount() - 1; i >= 0; --i) {
                ProgressBarWindowControl control = myActiveProgressBars.GetItem(i);

                control.setActive(false);
                ProgressBarWindowControl.pushToPool(control);
            }

            myActiveProgressBars.Clear();
        }

        #endregion ProgressBarControl

        #region Timer
        /// <summary>
        /// Put overwrites a timer already stored under the same id.
        /// </summary>
        public void AddTimer(Guid timerId, TimerTween timerTween) {
            myTimers.Put(timerId, timerTween);
        }

        public void RemoveTimerAndHideBar(Guid timerId, Str progressBarId) {
            // An empty bar id skips hiding. The delegate runs only when a bar was really hidden,
            // and it is cleared afterwards, so a second call for the same bar does not run it
            // again.
            if (!Str.isNullOrEmpty(progressBarId)) {
                if (HideProgressBar(progressBarId) && myRemoveProgressBarDelegate != null) {
                    myRemoveProgressBarDelegate();
                    myRemoveProgressBarDelegate = null;
                }
            }

            // The timer is dropped whether or not a bar was hidden.
            myTimers.Remove(timerId);
        }

        public void RemoveTimer(Guid timerId) {
            myTimers.Remove(timerId);
        }

        public TimerTween GetTimer(Guid timerId) {
            return myTimers[timerId];
        }
        #endregion Timer


        public void UnbindAllFeatures() {
            // Iterating a copy keeps enumeration valid if an unbind callback adds or removes
            // entries in myUnbindMap.
            List<FeatureBase> keys = new List<FeatureBase>(myUnbindMap.Keys); //copy keys
            foreach (FeatureBase featureBase in keys) {
                UnbindFeature(featureBase);
            }

            // Cleared afterwards so that the feature keys, whose lists UnbindFeature only emptied,
            // do not linger.
            myUnbindMap.Clear();
        }


        public void UnbindFeature(FeatureBase featureInFeatures) {
            // The feature is marked unbound before its callbacks run, so IsFeatureUnbinded is
            // already true inside them.
            myUnbindedFeatures.Add(featureInFeatures);

            List<ActionHandler> unbindCallbacks;
            myUnbindMap.TryGetValue(featureInFeatures, out unbindCallbacks);
            if (unbindCallbacks != null) {
                // Callbacks run in registration order, and Count is read on each pass, so a
                // callback added during the loop also runs.
                for (int i = 0; i < unbindCallbacks.Count; i++) {
                    unbindCallbacks[i]();
                }

                myUnbindMap[featureInFeatures].Clear();
            }

            // Removes any listener stored under the string form of the feature's binding key;
            // RemoveListener ignores ids it does not hold.
            RemoveListener(Str.create(featureInFeatures.BindingKey.ToString()));
        }

        public void AddUnbindCallback(FeatureBase featureInFeatures, ActionHandler onUnBind) {
            List<ActionHandler> locUnbinds;
            myUnbindMap.TryGetValue(featureInFeatures, out locUnbinds);

            // The list is created on first use; the same delegate can be added more than once and
            // then runs once per addition.
            if (locUnbinds == null) {
                locUnbinds = new List<ActionHandler>();
                myUnbindMap.Add(featureInFeatures, locUnbinds);
            }

            locUnbinds.Add(onUnBind);
        }

        public void RemoveUnbindCallback(FeatureBase featureInFeatures, ActionHandler onUnBind) {
            List<ActionHandler> locUnbinds;
            myUnbindMap.TryGetValue(featureInFeatures, out locUnbinds);

            if (locUnbinds == null) {
                return;
            }

            // List.Remove drops only the first matching delegate.
            locUnbinds.Remove(onUnBind);
        }


        override public void Reset() {
            // Unbinding runs first, while the rest of the state is intact, so unbind callbacks
            // still see timers, bars and spots before they are cleared.
            UnbindAllFeatures();
            myTimerInfoMap.Clear();
            myGameObjectDescriptor = GameObjectDescriptor.emptyDescriptor;
            dotsCache.Clear();
            myBusySpots.Clear();
            myTargetSpots.Clear();
            // Pools the work bar if it is still in the static list, and zeroes the fraction.
            StopWorkProgress();
            // The bars left in the map are already pooled (work bars by StopWorkProgress, timer bars
            // by the unbind callbacks that UnbindAllFeatures ran), so only the entries go.
            myProgressBarsMap.Clear();
            myTimers.Clear();
            myUnbindedFeatures.Clear();
            myLastReferencedWorkplaceEntity = null;
            myLastReferencedWorkerEntity = null;
            myListenersMap.Clear();
            myObjectsMap.Clear();
            wasLoadedFromSnapshot = false;
            SetIsBinded(false);
            SetIsUnblocked(false);
        }


        public bool IsEmptyDescriptor() {
            return myGameObjectDescriptor.isEmptyDescriptor();
        }

        public BlockerType GetBlockerType() {
            return myGameObjectDescriptor.BlockerType;
        }

        public void BlockSpot(SpotNode spotNode, Entity blocker, float blockerCost) {
            // The spot is recorded so UnblockSpots can later remove this entity as its blocker;
            // the cost is registered with the blocker entity as its provider.
            myBusySpots.Add(spotNode);
            spotNode.addCostProvider(blocker, blockerCost, true);
        }

        public IIndexedCollection<SpotNode> GetBusySpots() {
            return myBusySpots;
        }

        public void RemoveBusySpot(SpotNode spotNode) {
            myBusySpots.Remove(spotNode);
        }

        public bool HasBusySpots() {
            return myBusySpots.GetCount() > 0;
        }

        //--TARGETS--
        public void AddTargetSpot(SpotNode spotNode) {
            myTargetSpots.Add(spotNode);
        }

        public IIndexedCollection<SpotNode> GetTargetSpots() {
            return myTargetSpots;
        }

        public void RemoveTargetSpot(SpotNode spotNode) {
            myTargetSpots.Remove(spotNode);
        }

        public bool HasTargetSpots() {
            return myTargetSpots.GetCount() > 0;
        }

        public void UnblockSpots(ActionHandler onUnblocked) {
            // Removing the blocker and clearing the list happen now, but the callback and both
            // events run later, in a job scheduled with zero delay on the gameplay processor.
            SpotManager.removeBlocker(GetOwner().GetEntity(), myBusySpots);
            myBusySpots.Clear();
            GameContext.gameplayProcessor.Schedule(0L, new JobCallback(delegate () {
                // onUnblocked runs before either event fires.
                onUnblocked();
                GameContext.eventRouter.fireEvent(mySpotUnblocked);
                GameContext.eventRouter.fireEvent(mySpotUnblockedEvent);
            }), "removeBlockedSpots", false, 0, null);
        }

        public bool IsSpotBlocker() {
            return myGameObjectDescriptor.isSpotBlocker();
        }

        //--SERIALIZATION--
        public override void serialize(JsonSerializer jsonSerializer) {
            base.serialize(jsonSerializer);

            // In editor mode only the base data is written; unSerialize skips the same block, so
            // both sides stay in step.
            if (GameContext.EditorMode)
                return;

            JsonSerializer jsonA = jsonSerializer.addObject("GameObjectDescriptorComponent");
            
            jsonA.add("myWorkPercentage", myWorkPercentage);

            if (myLastReferencedWorkplaceEntity != null)
                jsonA.add("myLastReferencedWorkplaceEntity", myLastReferencedWorkplaceEntity.GetGuid());

            if (myLastReferencedWorkerEntity != null)
                jsonA.add("myLastReferencedWorkerEntity", myLastReferencedWorkerEntity.GetGuid());

            // Only a non-empty descriptor that has a binding key is saved; unSerialize looks it up
            // again by that key through the descriptor manager.
            if (myGameObjectDescriptor != null && !myGameObjectDescriptor.isEmptyDescriptor()) {
                Str bindingKey = myGameObjectDescriptor.getBindingKey();
                if (!Str.isNullOrEmpty(bindingKey))
                    jsonA.add("sysGameObjectDescriptor", bindingKey);
            }

            // isBinded is always written, while isUnblocked is written only when true; the reader
            // defaults both to false.
            jsonA.add("isBinded", IsBinded());

            jsonA.addIfTrue("isUnblocked", IsUnblocked());

            if (myTimerInfoMap.GetCount() > 0) {
                JsonSerializer.Array timerInfoArray = jsonA.addArray("timerInfo", null);

                // Entries are written from the last index down, and unSerialize also reads the
                // array from its last item down.
                for (int i = myTimerInfoMap.GetCount() - 1; i >= 0; --i) {
                    JsonSerializer next = timerInfoArray.addItem();
                    myTimerInfoMap.GetAt(i).serialize(next);
                }
            }
        }

        public override void PrepareForSerialization() {
            base.PrepareForSerialization();

            if (myGameObjectDescriptor != null && !myGameObjectDescriptor.isEmptyDescriptor()) {
                // The descriptor receives the owner entity before serialization; an empty
                // descriptor is skipped.
                myGameObjectDescriptor.beforeSerialization(GetOwner().GetEntity());
            }
        }

        public override void unSerialize(JsonSerializer jsonSerializer) {
            base.unSerialize(jsonSerializer);

            if (GameContext.EditorMode)
                return;

            JsonSerializer json = jsonSerializer.getObject("GameObjectDescriptorComponent");
            if (json != null) {
                JsonSerializer.Array timerInfoArray = json.getJsonSerializerArray("timerInfo");

                if (timerInfoArray != null) {
                    for (int i = timerInfoArray.size() - 1; i >= 0; --i) {
                        JsonSerializer jsonInfoArray = timerInfoArray.getItem(i);
                        BindingProgress tinfo = new BindingProgress(null);
                        tinfo.unSerialize(jsonInfoArray);
                        myTimerInfoMap.Set(tinfo, tinfo);
                    }
                }

                SetIsBinded(json.getBool("isBinded", false));
                SetIsUnblocked(json.getBool("isUnblocked", false));

                // The workplace and worker references are stored as GUID strings and are resolved
                // inside a deferred link rather than now; the delegate captures json and reads it
                // when the link runs.
                LevelObject.addDeferredLink(delegate () {
                    Guid gmid;

                    string strLastReferencedWorkplaceEntityGuid = json.getString("myLastReferencedWorkplaceEntity", "");
                    if (!string.IsNullOrEmpty(strLastReferencedWorkplaceEntityGuid)) {
                        Guid.TryParse(strLastReferencedWorkplaceEntityGuid, out gmid);
                        myLastReferencedWorkplaceEntity = Entity.GetEntityByGuid(gmid);
                    }

                    strLastReferencedWorkplaceEntityGuid = json.getString("myLastReferencedWorkerEntity", "");
                    if (!string.IsNullOrEmpty(strLastReferencedWorkplaceEntityGuid)) {
                        Guid.TryParse(strLastReferencedWorkplaceEntityGuid, out gmid);
                        myLastReferencedWorkerEntity = Entity.GetEntityByGuid(gmid);
                    }
                });

                // The saved fraction comes back here; ShowWorkProgressBar shows it unless
                // StartWorkProgress resets it first.
                myWorkPercentage = json.getFloat("myWorkPercentage", 0.0f);
                Str descriptorKey = json.getStr("sysGameObjectDescriptor");
                if (!Str.isNullOrEmpty(descriptorKey)) {
                    SetGameObjectDescriptor(GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(descriptorKey));
                    // Marks instances whose descriptor came from a snapshot rather than from
                    // SetGameObjectDescriptor.
                    wasLoadedFromSnapshot = true;
                }
            }
        }

        public void StopFollowingAtPlace() {
            myGameObjectDescriptor.stopFollowingAtPlace(GetOwner().GetEntity());
        }


        //---Timers---

        public BindingProgress FindTimerInfo(FeatureBindKeyChain bindingKey) {
            // Only the binding key of the shared probe is set before the lookup; the registry then
            // matches entries against that probe.
            myTimerSearchKey.myBindingKey = bindingKey;
            return myTimerInfoMap.Find(myTimerSearchKey);
        }
        public BindingProgress AddTimerInfo(FeatureBindKeyChain bindingKey) {
            // The new entry is stored as its own key and returned so the caller can fill it in.
            BindingProgress ti = new BindingProgress(bindingKey);
            myTimerInfoMap.Set(ti, ti);
            return ti;
        }

        public void RemoveTimerInfo(FeatureBindKeyChain bindingKey) {
            myTimerSearchKey.myBindingKey = bindingKey;
            BindingProgress tinfo = myTimerInfoMap.Find(myTimerSearchKey);
            // A missing entry is a no-op.
            if (tinfo != null)
                myTimerInfoMap.Remove(tinfo);
        }
    }
}

namespace Core {
    /// <summary>
    /// Event without payload, fired by UnblockSpots after the spots are released; one static
    /// instance is reused for every firing.
    /// </summary>
    public class SpotUnblockedEvent : ni.events.AbstractEvent {
        public SpotUnblockedEvent() {

        }
    }
}
