using System;
using System.Collections.Generic;
using Animation2;
using Collections;
using ni.serialization;

namespace Core
{
    /// <summary>
    /// A game object of the entity engine: an id, a guid that saved levels and links refer to,
    /// and its components, kept by the index that TypeRegistry gives their type. An entity is
    /// alive from its creation until the engine removes it; each removal raises its version, so
    /// a holder can tell a later life of the same object. Components come from the engine
    /// (EntityEngine.getComponent and its other names) and are added with add.
    /// </summary>
    public class Entity
    {
        private static readonly Dictionary<Guid, Entity> myEntitiesByGuid = new Dictionary<Guid, Entity>();
        private static int myLastId;

        private readonly EntityEngine myEngine;
        private readonly int myId = ++myLastId;
        private readonly ItemList<ComponentKey> myUsedComponents = new ItemList<ComponentKey>(8);
        private ComponentKey[] myComponents = new ComponentKey[32];
        private Guid myGuid;
        private bool myIsAlive = true;
        private int myVersion;

        public Entity(EntityEngine engine)
        {
            myEngine = engine;
        }

        public bool isAlive() { return myIsAlive; }

        /// <summary>
        /// Called by the engine when it removes the entity: it dies, and its guid no longer finds it.
        /// </summary>
        internal void release()
        {
            myIsAlive = false;
            myVersion++;
            if (myGuid != Guid.Empty)
            {
                myEntitiesByGuid.Remove(myGuid);
            }
        }

        public int getId() { return myId; }
        public int getID() { return myId; }
        public int getEntityId() { return myId; }
        public int getEntityIndex() { return myId; }

        public int getVersion() { return myVersion; }
        public int GetVersion() { return myVersion; }
        public int getLifeProcessVersion() { return myVersion; }

        /// <summary>The entity itself; callers that hold it through a wider type reach it so.</summary>
        public Entity getEntity() { return this; }
        public Entity GetEntity() { return this; }
        public Entity getCoreEntity() { return this; }
        public Entity getTarget() { return this; }
        public Entity getEntityNodeObject() { return this; }
        public Entity getCurrentItemWorkOn() { return this; }

        /// <summary>Hands the entity to the engine, so families see it with its components.</summary>
        public void enableComponents()
        {
            myEngine.addEntity(this);
        }

        // Components.

        /// <summary>The component at a type's index, or null when the entity has none.</summary>
        public T getComponent<T>(int index) where T : ComponentKey
        {
            return index < myComponents.Length ? myComponents[index] as T : null;
        }

        public T get<T>(int index) where T : ComponentKey { return getComponent<T>(index); }
        public T Get<T>(int index) where T : ComponentKey { return getComponent<T>(index); }
        public T GetComponent<T>(int index) where T : ComponentKey { return getComponent<T>(index); }
        public T getObject<T>(int index) where T : ComponentKey { return getComponent<T>(index); }
        public T getValue<T>(int index) where T : ComponentKey { return getComponent<T>(index); }
        public T getComponentByIndex<T>(int index) where T : ComponentKey { return getComponent<T>(index); }
        public T GetComponentByIndex<T>(int index) where T : ComponentKey { return getComponent<T>(index); }
        public T getComponentAt<T>(int index) where T : ComponentKey { return getComponent<T>(index); }
        public T getExistingFeature<T>(int index) where T : ComponentKey { return getComponent<T>(index); }

        /// <summary>Whether the entity has a component at that index.</summary>
        public bool hasComponent(int index) { return getComponent<ComponentKey>(index) != null; }

        /// <summary>The component at that index; its absence is an error in the data.</summary>
        public T requireComponent<T>(int index) where T : ComponentKey
        {
            T component = getComponent<T>(index);
            if (component == null)
            {
                throw new GameException("Entity " + myId + " has no component " + typeof(T).Name);
            }
            return component;
        }

        public T getRequired<T>(int index) where T : ComponentKey { return requireComponent<T>(index); }

        /// <summary>The component at that index, added from the engine first when missing.</summary>
        public T getOrAdd<T>(int index) where T : ComponentKey, new()
        {
            return getComponent<T>(index) ?? add(myEngine.getComponent<T>());
        }

        public T GetOrAddComponent<T>(int index) where T : ComponentKey, new() { return getOrAdd<T>(index); }
        public T getOrAddComponent<T>(int index) where T : ComponentKey, new() { return getOrAdd<T>(index); }
        public T getOrAddObject<T>(int index) where T : ComponentKey, new() { return getOrAdd<T>(index); }
        public T addUnique<T>(int index) where T : ComponentKey, new() { return getOrAdd<T>(index); }

        /// <summary>
        /// Puts the component at its type's index, in place of any component already there, and
        /// returns it.
        /// </summary>
        public T add<T>(T component) where T : ComponentKey
        {
            int index = TypeRegistry.getInfo(component.GetType()).getIndex();
            if (index >= myComponents.Length)
            {
                Array.Resize(ref myComponents, Math.Max(index + 1, myComponents.Length * 2));
            }
            ComponentKey previous = myComponents[index];
            if (previous != null)
            {
                removeComponent(previous);
            }
            myComponents[index] = component;
            myUsedComponents.add(component);
            component.setOwner(this);
            myEngine.componentsChanged();
            return component;
        }
        public T AddComponent<T>(T component) where T : ComponentKey { return add(component); }
        public T addComponent<T>(T component) where T : ComponentKey { return add(component); }
        public T addComponentToEntity<T>(T component) where T : ComponentKey { return add(component); }
        public T TakeComponent<T>(T component) where T : ComponentKey { return add(component); }

        /// <summary>Takes the component off the entity and resets it.</summary>
        public void removeComponent(ComponentKey component)
        {
            int index = TypeRegistry.getInfo(component.GetType()).getIndex();
            if (index >= myComponents.Length || myComponents[index] != component)
            {
                return;
            }
            myComponents[index] = null;
            myUsedComponents.remove(component);
            component.Reset();
            component.setOwner(null);
            myEngine.componentsChanged();
        }

        /// <summary>Takes off the component of that type, if the entity has one.</summary>
        public void removeComponent(Type type)
        {
            ComponentKey component = getComponent<ComponentKey>(TypeRegistry.getInfo(type).getIndex());
            if (component != null)
            {
                removeComponent(component);
            }
        }
        public void removeObject(Type type) { removeComponent(type); }

        /// <summary>The entity's components in the order they were added.</summary>
        public EntityList<ComponentKey> getUsedComponents() { return myUsedComponents; }

        // Guids.

        /// <summary>The entity's guid, made and registered on first use.</summary>
        public Guid getGuid()
        {
            if (myGuid == Guid.Empty)
            {
                setGuid(Guid.NewGuid());
            }
            return myGuid;
        }

        public Guid GetGuid() { return getGuid(); }
        public Guid getDesignId() { return getGuid(); }

        private void setGuid(Guid guid)
        {
            if (myGuid != Guid.Empty)
            {
                myEntitiesByGuid.Remove(myGuid);
            }
            myGuid = guid;
            myEntitiesByGuid[guid] = this;
        }

        /// <summary>The live entity with that guid, or null.</summary>
        public static Entity getEntityByGuid(Guid guid)
        {
            Entity entity;
            return myEntitiesByGuid.TryGetValue(guid, out entity) ? entity : null;
        }

        public static Entity GetEntityByGuid(Guid guid) { return getEntityByGuid(guid); }
        public static Entity get(Guid guid) { return getEntityByGuid(guid); }
        public static Entity getKey(Guid guid) { return getEntityByGuid(guid); }

        /// <summary>
        /// On level unload: guids of the unloaded level's entities no longer find them.
        /// </summary>
        public static void unbindHandlers()
        {
            myEntitiesByGuid.Clear();
        }

        // Saving.

        /// <summary>
        /// Writes the guid, then each component into the same object, after all of them have
        /// prepared for it.
        /// </summary>
        public void serialize(JsonSerializer serializer)
        {
            serializer.add("guid", getGuid());
            for (int i = 0; i < myUsedComponents.GetCount(); i++)
            {
                myUsedComponents.get(i).PrepareForSerialization();
            }
            for (int i = 0; i < myUsedComponents.GetCount(); i++)
            {
                myUsedComponents.get(i).serialize(serializer);
            }
        }

        /// <summary>Takes the saved guid, when there is one, then lets each component read its part.</summary>
        public void unSerialize(JsonSerializer serializer)
        {
            Guid guid = serializer.getGuid("guid", Guid.Empty);
            if (guid != Guid.Empty)
            {
                setGuid(guid);
            }
            for (int i = 0; i < myUsedComponents.GetCount(); i++)
            {
                myUsedComponents.get(i).unSerialize(serializer);
            }
        }

        /// <summary>
        /// A BaseObject's load from its window or scene file: the file keeps no component state
        /// (BaseObject.serialize writes none; its own keys such as "hue" or "sequenceName" are the
        /// object's, read by the object), so only a saved guid is taken.
        /// </summary>
        public void load(JsonSerializer serializer)
        {
            Guid guid = serializer.getGuid("guid", Guid.Empty);
            if (guid != Guid.Empty)
            {
                setGuid(guid);
            }
        }

        public override string ToString()
        {
            return "Entity#" + myId;
        }
    }
}
