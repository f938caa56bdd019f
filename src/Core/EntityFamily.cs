using System;
using System.Collections.Generic;
using Animation2;
using Events;

namespace Core
{
    /// <summary>
    /// The engine's entities that have every one of some component types, in the engine's order.
    /// A live view: it is gathered again when the engine's entities or components have changed
    /// since the last read.
    /// </summary>
    public class EntityFamily : IIndexedCollection<Entity>
    {
        private readonly EntityEngine myEngine;
        private readonly int[] myIndexes;
        private readonly List<Entity> myEntities = new List<Entity>();
        private int myChangeCount = -1;

        public EntityFamily(EntityEngine engine, Type[] types)
        {
            myEngine = engine;
            myIndexes = Array.ConvertAll(types, type => TypeRegistry.getInfo(type).getIndex());
        }

        private List<Entity> refresh()
        {
            if (myChangeCount != myEngine.getChangeCount())
            {
                myChangeCount = myEngine.getChangeCount();
                myEntities.Clear();
                for (int i = 0; i < myEngine.getEntityCount(); i++)
                {
                    Entity entity = myEngine.getEntityAt(i);
                    if (Array.TrueForAll(myIndexes, entity.hasComponent))
                    {
                        myEntities.Add(entity);
                    }
                }
            }
            return myEntities;
        }

        public Entity GetItem(int index)
        {
            return refresh()[index];
        }

        public bool Contains(Entity item)
        {
            return refresh().Contains(item);
        }

        public int GetCount()
        {
            return refresh().Count;
        }
    }
}
