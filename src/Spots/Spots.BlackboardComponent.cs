/*
 * Stores a per-entity key/value blackboard and keeps two static registries, shared by every
 * instance, that map names and labels to the entities carrying them. Each setter writes the map
 * and then calls NotifyListeners, which logs when click debugging is on and calls every registered
 * listener. Entities are kept as Guids and turned back into live entities by ResolveValue when
 * read through GetObject, GetEntity or GetBindKeyChain. SetNameComponentData and the label methods
 * move the owner entity between registry lists, and Reset and ClearLabels take it out again.
 * unSerialize restores names, labels, selector scale and raw blackboard values without notifying
 * listeners.
 */
using App;
using App.Processing;
using Collections;
using Core;
using Events;
using ni.game.gameresources.events;
using ni.game.logic;
using ni.game.logic.features;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using Entity = Core.Entity;
using ComponentKey = Core.ComponentKey;

namespace Spots
{
    [System.Reflection.DefaultMemberAttribute("Item")]
    public class BlackboardComponent : ComponentKey
    {
        public static readonly int index = Animation2.TypeRegistry.getInfo(typeof(BlackboardComponent)).getIndex();
        /// <summary>
        /// Static, so it spans all entities: each name maps to the list of owner entities whose
        /// nameComponentData equals it. GetNamedEntities creates lists lazily, and they are only
        /// emptied, never removed.
        /// </summary>
        private static readonly HashMap<Str, System.Collections.Generic.List<Entity>> myNamedEntities = new HashMap<Str, System.Collections.Generic.List<Entity>>(true, "BlackboardComponent.myNamedEntities");
        private Str myName = Str.Empty;
        private Str myNameComponentData = Str.Empty;
        private Str myNameLocale = Str.Empty;
        private static readonly Str strNewObject = Str.create("newObject");
        private Str myGameObjectType = strNewObject;
        private bool myIgnoreSerialization;
        /// <summary>
        /// Values are boxed, and entity values hold a Guid instead of the Entity (see SetEntity).
        /// </summary>
        private readonly HashMap<Str, object> myBlackboard = new HashMap<Str, object>(false);
        private readonly ItemList<BlackboardListener> myListeners = new ItemList<BlackboardListener>(8);
        public delegate void BlackboardListener(Str key, object value, bool removed);
        
        /// <summary>
        /// Same shape as the named registry but keyed by label: an entity appears in the list of
        /// each label in its myLabels.
        /// </summary>
        private static readonly HashMap<Str, System.Collections.Generic.List<Entity>> myLabeledEntities = new HashMap<Str, System.Collections.Generic.List<Entity>>(true, "BlackboardComponent.myLabeledEntities");
        /// <summary>
        /// This component's labels in the order they were added, with no duplicates because
        /// AddLabel skips labels already present.
        /// </summary>
        private readonly System.Collections.Generic.List<Str> myLabels = new System.Collections.Generic.List<Str>();
        private float mySelectorScaleX = 1f;
        private float mySelectorScaleY = 1f;
        public System.Collections.Generic.IReadOnlyList<Str> GetLabels() {
            return this.myLabels;
        }
        /// <summary>
        /// Called with no arguments after every SetSelectorScaleX or SetSelectorScaleY call.
        /// </summary>
        public ActionHandler onSelectorScaleChangedDelegate;
        public void RemoveListener(BlackboardComponent.BlackboardListener listener) {
            this.myListeners.Remove(listener);
        }

        public void AddListener(BlackboardComponent.BlackboardListener listener) {
            this.myListeners.add(listener);
        }

        /// <summary>
        /// Debug logging happens only when click debugging is on and the component has an owner.
        /// The caller has already updated the map when this runs.
        /// </summary>
        private void NotifyListeners(Str key, object value, bool removed) {
            if (GameContext.isClickDebug() && base.GetOwner() != null) {
                if (removed) {
                    App.Logger logger = GameContext.GetLogger(LogLevel.debug);
                    if (logger != null)
                        logger.Log(base.GetOwner().getEntity(), "BB removed: " + (key == null ? null : key.ToString()));
                } else if (this.myBlackboard.ContainsKey(key)) {
                    App.Logger logger = GameContext.GetLogger(LogLevel.debug);
                    if (logger != null)
                        logger.Log(base.GetOwner().getEntity(), "BB set: " + (key == null ? null : key.ToString()) + " = " + (value == null ? null : value.ToString()));
                } else {
                    App.Logger logger = GameContext.GetLogger(LogLevel.debug);
                    if (logger != null)
                        logger.Log(base.GetOwner().getEntity(), "BB added: " + (key == null ? null : key.ToString()) + " = " + (value == null ? null : value.ToString()));
                }
            }
            // Listeners run from the highest index down. An exception from one is reported to the
            // error manager and the loop goes on to the next.
            for (int index = this.myListeners.GetCount() - 1; index >= 0; --index) {
                try {
                    this.myListeners.get(index)(key, value, removed);
                } catch (System.Exception ex) {
                    GameContext.errorManager.registerException(ex, "");
                }
            }
        }

        /// <summary>
        /// Uses only the first link of the chain stored under key: its BindKey selects the game
        /// object descriptor, and its Index picks the feature from that descriptor's feature array.
        /// </summary>
        public ni.game.logic.features.FeatureBase GetFeature(Str key) {
            FeatureBindKey bindKey = this.GetBindKeyChain(key).get(0);
            return GameContext.gameObjectDescriptorManager.getGameObjectDescriptor(bindKey.BindKey).getAllFeatures()[bindKey.Index];
        }

        /// <summary>
        /// Listeners and onSelectorScaleChangedDelegate survive Reset; only the data, names, scale
        /// and labels go back to their defaults.
        /// </summary>
        public override void Reset() {
            this.myBlackboard.Clear();
            // Takes the owner out of the static name list so the registry stops pointing at this
            // entity.
            if (!Str.isNullOrEmpty(this.myNameComponentData))
                BlackboardComponent.myNamedEntities[this.myNameComponentData].Remove(base.GetOwner().getEntity());
            this.myName = Str.Empty;
            this.myNameComponentData = Str.Empty;
            this.myNameLocale = Str.Empty;
            this.myGameObjectType = BlackboardComponent.strNewObject;
            this.myIgnoreSerialization = false;
            this.mySelectorScaleX = 1f;
            this.mySelectorScaleY = 1f;
            this.ClearLabels();
        }

        public BlackboardValue GetValue(Str key) {
            object value = this.myBlackboard[key];
            // A null lookup gives null; a stored value of another type makes the cast throw
            // InvalidCastException.
            return value == null ? null : (BlackboardValue)value;
        }

        public Vector3 GetVector3(Str key) {
            object value = this.myBlackboard[key];
            // A null lookup yields the zero vector.
            return value == null ? new Vector3() : (Vector3)value;
        }

        public bool GetBool(Str key) {
            object value = this.myBlackboard[key];
            return value != null && (bool)value;
        }

        public int GetInt(Str key, int defaultValue = 0) {
            object value = this.myBlackboard[key];
            // Non-null values are converted by TypeConvert.asInt rather than unboxed directly;
            // only a null lookup returns defaultValue.
            return value != null ? TypeConvert.asInt(value) : defaultValue;
        }

        public float GetFloat(Str key, float defaultValue = 0.0f) {
            object value = this.myBlackboard[key];
            return value != null ? TypeConvert.asFloat(value) : defaultValue;
        }

        public string GetString(Str key) {
            object value = this.myBlackboard[key];
            if (value != null) {
                Str strValue = value as Str;
                // Accepts both Str and string entries, since SetStr and SetString store different
                // types in the same map. For example, a stored Str "a" returns its String, and a
                // stored string "a" is returned as is.
                return strValue != null ? strValue.String : (string)value;
            }
            return null;
        }

        public Str GetStr(Str key) {
            object value = this.myBlackboard[key];
            if (value != null) {
                string stringValue = value as string;
                // Mirrors GetString: a stored string is wrapped with Str.create, and a stored Str
                // is returned directly.
                return stringValue != null ? Str.create(stringValue) : (Str)value;
            }
            return null;
        }

        public object GetObject(Str key) {
            return this.ResolveValue(key);
        }

        public Entity GetEntity(Str key) {
            return this.ResolveValue(key) as Entity;
        }

        public ni.game.logic.features.FeatureBindKeyChain GetBindKeyChain(Str key) {
            return this.ResolveValue(key) as ni.game.logic.features.FeatureBindKeyChain;
        }

        public void SetValue(Str key, object value) {
            this.myBlackboard.Put(key, value);
            this.NotifyListeners(key, value, false);
        }

        public void SetInt(Str key, int value) {
            this.myBlackboard.Put(key, (object)value);
            this.NotifyListeners(key, (object)value, false);
        }

        public void SetFloat(Str key, float value) {
            this.myBlackboard.Put(key, (object)value);
            this.NotifyListeners(key, (object)value, false);
        }

        public void SetStr(Str key, Str value) {
            this.myBlackboard.Put(key, (object)value);
            this.NotifyListeners(key, (object)value, false);
        }

        public void SetString(Str key, string value) {
            this.myBlackboard.Put(key, (object)value);
            this.NotifyListeners(key, (object)value, false);
        }

        /// <summary>
        /// Only the entity's guid is stored, not the entity itself. ResolveValue turns a
        /// stored Guid back into a live Entity on each read, so a stale reference is never kept.
        /// Listeners still receive the Entity object.
        /// </summary>
        public void SetEntity(Str key, Entity value) {
            // The liveness check runs before anything is written, so a rejected entity leaves the
            // map and listeners untouched.
            if (value == null || !value.isAlive())
                throw new Animation2.GameDataException("data must be not null and entity must be alive");
            this.myBlackboard.Put(key, (object)value.getGuid());
            this.NotifyListeners(key, (object)value, false);
        }

        public void SetBindKeyChain(Str key, ni.game.logic.features.FeatureBindKeyChain value) {
            if (value == null)
                throw new Animation2.GameDataException("data must be not null");
            this.myBlackboard.Put(key, (object)value);
            this.NotifyListeners(key, (object)value, false);
        }

        public void SetBlackboardValue(Str key, BlackboardValue value) {
            if (value == null)
                throw new Animation2.GameDataException("data must be not null");
            this.myBlackboard.Put(key, (object)value);
            this.NotifyListeners(key, (object)value, false);
        }

        public void SetBool(Str key, bool value) {
            this.myBlackboard.Put(key, (object)value);
            this.NotifyListeners(key, (object)value, false);
        }

        public void SetVector3(Str key, Vector3 value) {
            this.myBlackboard.Put(key, (object)value);
            this.NotifyListeners(key, (object)value, false);
        }

        public void CopyValueFrom(BlackboardComponent source, Str key) {
            // Reads through ResolveValue, so an entity entry is copied as whatever
            // Entity.getEntityByGuid returns, not as its Guid.
            object value = source.ResolveValue(key);
            this.myBlackboard.Put(key, value);
            this.NotifyListeners(key, value, false);
        }

        public void RemoveValue(Str key) {
            // Listeners get removed=true and a null value even when the key was not present.
            this.myBlackboard.Remove(key);
            this.NotifyListeners(key, null, true);
        }

        private object ResolveValue(Str key) {
            object obj = this.myBlackboard[key];
            // Only Guid entries are translated. For example, after SetEntity stores guid G, a read
            // returns Entity.getEntityByGuid(G); every other value comes back unchanged.
            if (!(obj is System.Guid))
                return obj;
            System.Guid guid = (System.Guid)obj;
            return (object)Entity.getEntityByGuid(guid);
        }

        public bool HasValue(Str key) {
            return this.myBlackboard.ContainsKey(key);
        }

        public bool IsEmpty() {
            return this.myBlackboard.Count == 0;
        }

        /// <summary>
        /// Passes raw stored values with removed=false, so entity entries arrive as Guids, unlike
        /// the Entity objects that SetEntity sends to listeners.
        /// </summary>
        public void ForEachEntry(BlackboardComponent.BlackboardListener listener) {
            System.Collections.IEnumerator enumerator = this.myBlackboard.GetEnumerator();
            while (enumerator.MoveNext()) {
                HashMap<Str, object>.Entry entry = enumerator.Current as HashMap<Str, object>.Entry;
                if (entry != null)
                    listener(entry.Key, entry.Value, false);
            }
        }

        public bool GetIgnoreSerialization() {
            return this.myIgnoreSerialization;
        }

        public void SetIgnoreSerialization(bool ignore) {
            this.myIgnoreSerialization = ignore;
        }

        public Str GetNameComponentData() {
            return this.myNameComponentData;
        }

        public Str GetName() {
            return this.myName;
        }

        public void SetName(Str name) {
            this.myName = name;
        }

        public Str GetNameLocale() {
            return this.myNameLocale;
        }

        public void SetNameLocale(Str nameLocale) {
            this.myNameLocale = nameLocale;
        }

        public Str GetGameObjectType() {
            return this.myGameObjectType;
        }

        public void SetGameObjectType(Str gameObjectType) {
            this.myGameObjectType = gameObjectType;
        }

        /// <summary>
        /// Fires up to two ActionEvents. For example, action "spawn" with type "tree" and name
        /// "oak" fires "spawn:EntityWithType_tree" and then "spawn:EntityWithName_oak"; an empty
        /// type or name skips its event.
        /// </summary>
        public void FireEntityEvents(string action) {
            Str type = this.GetGameObjectType();
            if (!Str.isNullOrEmpty(type))
                GameContext.eventRouter.fireEvent<ActionEvent>(new ActionEvent(action + ":EntityWithType_" + (type == null ? null : type.ToString())));
            Str name = this.GetNameComponentData();
            if (Str.isNullOrEmpty(name))
                return;
            GameContext.eventRouter.fireEvent<ActionEvent>(new ActionEvent(action + ":EntityWithName_" + (name == null ? null : name.ToString())));
        }

        /// <summary>
        /// Creates and registers an empty list for an unknown name, so callers always get a list
        /// and changes to it show up in the registry. A null name is rejected.
        /// </summary>
        public static System.Collections.Generic.List<Entity> GetNamedEntities(Str name) {
            if (name == null)
                throw new Animation2.GameDataException("name cannot be null");
            System.Collections.Generic.List<Entity> objList = BlackboardComponent.myNamedEntities[name];
            if (objList == null) {
                objList = new System.Collections.Generic.List<Entity>();
                BlackboardComponent.myNamedEntities.Put(name, objList);
            }
            return objList;
        }

        public void SetNameComponentData(Str name) {
            // Compares references, so an equal but distinct Str instance still re-registers the
            // entity.
            if ((object)name == (object)this.myNameComponentData)
                return;
            // Needs an owner. The entity leaves the old name's list before joining the new one, so
            // renaming "a" to "b" moves it from the "a" list to the "b" list.
            Entity entity = base.GetOwner().getEntity();
            if (!Str.isNullOrEmpty(this.myNameComponentData))
                BlackboardComponent.GetNamedEntities(this.myNameComponentData).Remove(entity);
            this.myNameComponentData = name;
            BlackboardComponent.GetNamedEntities(this.myNameComponentData).Add(entity);
        }

        public static System.Collections.Generic.List<Entity> GetNamedEntityList(Str name) {
            return BlackboardComponent.GetNamedEntities(name);
        }

        public static Entity GetFirstNamedEntity(Str name) {
            System.Collections.Generic.List<Entity> objList = BlackboardComponent.GetNamedEntities(name);
            // Returns the entity at index 0 of the list, or null when the list is empty.
            return objList.Count != 0 ? objList[0] : null;
        }

        public static void RemoveNamedEntity(Str name, Entity entity) {
            BlackboardComponent.GetNamedEntities(name).Remove(entity);
        }

        /// <summary>
        /// Works like GetNamedEntities but has no null check on label.
        /// </summary>
        public static System.Collections.Generic.List<Entity> GetLabeledEntities(Str label) {
            System.Collections.Generic.List<Entity> objList = BlackboardComponent.myLabeledEntities[label];
            if (objList == null) {
                objList = new System.Collections.Generic.List<Entity>();
                BlackboardComponent.myLabeledEntities.Put(label, objList);
            }
            return objList;
        }

        public void SetLabels(string labels) {
            // Replaces the whole label set: the owner leaves every old label list before myLabels
            // is cleared.
            if (this.myLabels.Count > 0)
                BlackboardComponent.RemoveEntityLabels(base.GetOwner().getEntity());
            this.myLabels.Clear();
            if (string.IsNullOrEmpty(labels))
                return;
            // Splits on ';' and skips empty pieces. For example, "a;;b;a" gives labels a and b,
            // and AddLabel skips the second a.
            foreach (string label in labels.Split(';')) {
                if (!string.IsNullOrEmpty(label))
                    this.AddLabel(Str.create(label));
            }
        }

        public void ClearLabels() {
            if (this.myLabels.Count <= 0)
                return;
            Entity entity = base.GetOwner().getEntity();
            for (int index = 0; index < this.myLabels.Count; ++index)
                BlackboardComponent.myLabeledEntities[this.myLabels[index]].Remove(entity);
            this.myLabels.Clear();
        }

        public void AddLabel(Str label) {
            if (Str.isNullOrEmpty(label) || this.myLabels.Contains(label))
                return;
            BlackboardComponent.GetLabeledEntities(label).Add(base.GetOwner().getEntity());
            this.myLabels.Add(label);
        }

        public void RemoveLabel(Str label) {
            if (Str.isNullOrEmpty(label) || !this.myLabels.Contains(label))
                return;
            BlackboardComponent.GetLabeledEntities(label).Remove(base.GetOwner().getEntity());
            this.myLabels.Remove(label);
        }

        public static Entity GetFirstLabeledEntity(Str label) {
            System.Collections.Generic.List<Entity> objList = BlackboardComponent.GetLabeledEntities(label);
            return objList.Count != 0 ? objList[0] : null;
        }

        public float GetSelectorScaleX() {
            return this.mySelectorScaleX;
        }

        public float GetSelectorScaleY() {
            return this.mySelectorScaleY;
        }

        /// <summary>
        /// Fires the scale-changed delegate on every call, even when the value is unchanged.
        /// </summary>
        public void SetSelectorScaleX(float scale) {
            this.mySelectorScaleX = scale;
            if (this.onSelectorScaleChangedDelegate == null)
                return;
            this.onSelectorScaleChangedDelegate();
        }

        public void SetSelectorScaleY(float scale) {
            this.mySelectorScaleY = scale;
            if (this.onSelectorScaleChangedDelegate == null)
                return;
            this.onSelectorScaleChangedDelegate();
        }

        public static bool ContainsLabeledEntity(Entity entity, Str label) {
            System.Collections.Generic.List<Entity> objList = BlackboardComponent.GetLabeledEntities(label);
            for (int index = 0; index < objList.Count; ++index) {
                // Scans the list linearly with Equals, so the cost grows with the number of
                // entities carrying the label.
                if (entity.Equals((object)objList[index]))
                    return true;
            }
            return false;
        }

        public static void RemoveEntityLabels(Entity entity) {
            // Returns quietly when the entity has no blackboard component. The component's
            // myLabels list itself is left unchanged here.
            BlackboardComponent component = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            if (component == null)
                return;
            System.Collections.Generic.List<Str> labels = component.myLabels;
            for (int i = 0; i < labels.Count; ++i)
                BlackboardComponent.GetLabeledEntities(labels[i]).Remove(entity.getEntity());
        }

        /// <summary>
        /// Expects the entity to have a blackboard component. Setting X and then Y fires
        /// onSelectorScaleChangedDelegate twice.
        /// </summary>
        public static void ApplySelectorScale(Entity entity) {
            BlackboardComponent component = entity.getComponent<BlackboardComponent>(BlackboardComponent.index);
            ObjectSelectorRegistryItem selectorObject = ObjectSelector.getObjectSelectorRegistryItem(component.GetGameObjectType());
            component.SetSelectorScaleX(selectorObject.ScaleX);
            component.SetSelectorScaleY(selectorObject.ScaleY);
        }

        public override void serialize(ni.serialization.JsonSerializer json) {
            base.serialize(json);
            if (!Str.isNullOrEmpty(this.GetName()))
                json.add("name", this.GetName().String);
            if (!Str.isNullOrEmpty(this.GetNameComponentData()))
                json.add("nameComponentData", this.GetNameComponentData().String);
            if (!Str.isNullOrEmpty(this.GetNameLocale()))
                json.add("name.locale", this.GetNameLocale().String);
            // Joins labels with ';' and no trailing separator. For example, labels a and b give
            // "a;b", the format that SetLabels and unSerialize split again.
            string empty = string.Empty;
            for (int index = 0; index < this.myLabels.Count; ++index) {
                if (index == this.myLabels.Count - 1)
                    empty += this.myLabels[index].String;
                else
                    empty = empty + this.myLabels[index].String + ";";
            }
            if (!string.IsNullOrEmpty(empty))
                json.add("labelComponentData", empty);
            // An empty blackboard writes no array at all, which unSerialize treats as nothing to
            // load.
            if (this.myBlackboard.Count == 0)
                return;
            ni.serialization.JsonSerializer.Array array = json.addArray("blackboard", null);
            System.Collections.IEnumerator enumerator = this.myBlackboard.GetEnumerator();
            while (enumerator.MoveNext()) {
                HashMap<Str, object>.Entry entry = enumerator.Current as HashMap<Str, object>.Entry;
                if (entry != null) {
                    ni.serialization.JsonSerializer itemNoArray = array.addItem();
                    itemNoArray.add("key", entry.Key);
                    // Values are passed as stored, so entity entries reach SerializeValue as their
                    // Guid.
                    BlackboardValue.SerializeValue(itemNoArray, entry.Value);
                }
            }
        }

        public override void unSerialize(ni.serialization.JsonSerializer json) {
            base.unSerialize(json);
            this.SetName(json.getStr("name"));
            this.SetNameComponentData(json.getStr("nameComponentData"));
            this.SetNameLocale(json.getStr("name.locale"));
            // Labels are added to any already present rather than replacing them, and AddLabel
            // skips duplicates.
            Str[] strArray = json.getStr("labelComponentData").split(';');
            for (int index = 0; index < strArray.Length; ++index) {
                if (!Str.isNullOrEmpty(strArray[index]))
                    this.AddLabel(strArray[index]);
            }
            // Selector scale comes from the game object type just read, and is applied only when
            // an owner exists.
            if (base.GetOwner() != null)
                BlackboardComponent.ApplySelectorScale(base.GetOwner().getEntity());
            ni.serialization.JsonSerializer.Array jsonSerializerArray = json.getJsonSerializerArray("blackboard");
            if (jsonSerializerArray == null)
                return;
            for (int i = 0; i < jsonSerializerArray.size(); ++i) {
                ni.serialization.JsonSerializer jsonSerializer = jsonSerializerArray.getItem(i);
                Str key = jsonSerializer.getStr("key");
                Str type = jsonSerializer.getStr("type");
                // Entries go straight into the map without NotifyListeners, so listeners are not
                // told about loaded values.
                this.myBlackboard.Put(key, BlackboardValue.DeserializeValue(type, jsonSerializer));
            }
        }
    }
}
