using System;
using System.Collections.Generic;
using Animation2;
using App;
using Collections;

namespace Core
{
    /// <summary>
    /// Holds the live entities and the systems that update them each frame. An entity made by
    /// createEntity is handed to the engine with addEntity once its components are attached.
    /// Removing it (removeEntity and its other names) kills it and posts EntityRemovedEvent, whose
    /// listeners still see its components; the components are then taken off and reset.
    /// Families (entities that have all of some component types) are live views, refreshed when
    /// entities or their components change.
    /// </summary>
    public class EntityEngine
    {
        private readonly ItemList<Entity> myEntities;
        private readonly List<EntitySystem> mySystems = new List<EntitySystem>();
        private int myChangeCount;

        public EntityEngine(int entityCapacity)
        {
            myEntities = new ItemList<Entity>(entityCapacity);
        }

        internal int getChangeCount() { return myChangeCount; }

        internal void componentsChanged()
        {
            myChangeCount++;
        }

        // Entities.

        /// <summary>A new entity, not yet in the engine.</summary>
        public Entity createEntity()
        {
            return new Entity(this);
        }

        public Entity addEntity()
        {
            return createEntity();
        }

        public void addEntity(Entity entity)
        {
            if (!myEntities.contains(entity))
            {
                myEntities.add(entity);
                myChangeCount++;
            }
        }

        public void removeEntity(Entity entity)
        {
            if (entity == null || !entity.isAlive())
            {
                return;
            }
            myEntities.remove(entity);
            entity.release();
            myChangeCount++;
            GameContext.eventRouter.fireEvent(new EntityRemovedEvent(entity));
            EntityList<ComponentKey> components = entity.getUsedComponents();
            for (int i = components.GetCount() - 1; i >= 0; i--)
            {
                entity.removeComponent(components.get(i));
            }
        }

        public void destroyEntity(Entity entity) { removeEntity(entity); }
        public void destroy(Entity entity) { removeEntity(entity); }
        public void deactivateEntity(Entity entity) { removeEntity(entity); }

        /// <summary>The engine's entities.</summary>
        public ItemList<Entity> getEntities() { return myEntities; }

        internal Entity getEntityAt(int index) { return myEntities.get(index); }

        internal int getEntityCount() { return myEntities.size(); }

        /// <summary>Families need a fresh look at an entity whose data changed.</summary>
        public void notifyMarkForUpdate(Entity entity)
        {
            myChangeCount++;
        }

        // Components.

        /// <summary>A new component of that type, not yet on an entity.</summary>
        public T getComponent<T>() where T : ComponentKey, new()
        {
            return new T();
        }

        public T createComponent<T>() where T : ComponentKey, new() { return getComponent<T>(); }
        public T CreateComponent<T>() where T : ComponentKey, new() { return getComponent<T>(); }
        public T getComponentPool<T>() where T : ComponentKey, new() { return getComponent<T>(); }
        public T getComponentKey<T>() where T : ComponentKey, new() { return getComponent<T>(); }
        public T GetComponentKey<T>() where T : ComponentKey, new() { return getComponent<T>(); }
        public T getValue<T>() where T : ComponentKey, new() { return getComponent<T>(); }

        /// <summary>The index under which entities keep components of that type.</summary>
        public int getIndexOf<T>() where T : ComponentKey
        {
            return TypeRegistry.getInfo(typeof(T)).getIndex();
        }

        // Families.

        /// <summary>Starts a family of the entities that have all of these component types.</summary>
        public EntityFamilyBuilder allOf(params Type[] types)
        {
            return new EntityFamilyBuilder(this, types);
        }

        public EntityFamilyBuilder createFetcher(params Type[] types) { return allOf(types); }
        public EntityFamilyBuilder createCombinedFetcher(params Type[] types) { return allOf(types); }
        public EntityFamilyBuilder createFilterBuilder(params Type[] types) { return allOf(types); }
        public EntityFamilyBuilder createTypesRequest(params Type[] types) { return allOf(types); }
        public EntityFamilyBuilder EGetBuilder(params Type[] types) { return allOf(types); }

        /// <summary>The family's entities: a live view.</summary>
        public EntityFamily getEntitiesFor(EntityFamily family)
        {
            return family;
        }

        public EntityFamily collectEntities(EntityFamily family) { return getEntitiesFor(family); }
        public EntityFamily getNodesByTypes(EntityFamily family) { return getEntitiesFor(family); }

        // Systems.

        public void addSystem(EntitySystem system)
        {
            mySystems.Add(system);
            system.addedToEngine(this);
        }

        /// <summary>Runs every system, in the order they were added.</summary>
        public void update(float deltaTime)
        {
            for (int i = 0; i < mySystems.Count; i++)
            {
                mySystems[i].update(deltaTime);
            }
        }
    }
}
