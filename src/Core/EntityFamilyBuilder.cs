using System;

namespace Core
{
    /// <summary>
    /// The component types of a family being asked for; build (and its other names) makes the
    /// family.
    /// </summary>
    public class EntityFamilyBuilder
    {
        private readonly EntityEngine myEngine;
        private readonly Type[] myTypes;

        public EntityFamilyBuilder(EntityEngine engine, Type[] types)
        {
            myEngine = engine;
            myTypes = types;
        }

        public EntityFamily build()
        {
            return new EntityFamily(myEngine, myTypes);
        }

        public EntityFamily get() { return build(); }
        public EntityFamily generateTypesArray() { return build(); }
    }
}
