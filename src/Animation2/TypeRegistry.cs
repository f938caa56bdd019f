using System;
using System.Collections.Generic;

namespace Animation2
{
    /// <summary>
    /// Gives every component type a small index, in the order the types are first asked for.
    /// Entities keep their components in an array by that index, so the lookups made with a
    /// component's static index field cost one array read.
    /// </summary>
    public static class TypeRegistry
    {
        private static readonly Dictionary<Type, RegisteredType> myTypes = new Dictionary<Type, RegisteredType>();

        public static RegisteredType getInfo(Type type)
        {
            lock (myTypes)
            {
                RegisteredType info;
                if (!myTypes.TryGetValue(type, out info))
                {
                    info = new RegisteredType(myTypes.Count);
                    myTypes.Add(type, info);
                }
                return info;
            }
        }
        public static RegisteredType Get(Type type) { return getInfo(type); }
        public static RegisteredType GetInfo(Type type) { return getInfo(type); }
        public static RegisteredType getTypeInfo(Type type) { return getInfo(type); }
    }
}
