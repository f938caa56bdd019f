using System;
using App;
using ni.utils.str;

namespace Events
{
    /// <summary>
    /// Reusable key to look up loaded resources by type and path.
    /// </summary>
    public class ResourceKeyStub : ResourceKey
    {
        private Type myType;

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPath(Str path)
        {
            myResPath = path;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetType(Type type)
        {
            myType = type;
        }

        public override Type ResourceType()
        {
            return myType;
        }

        public ResourceKeyStub()
        {
        }
    }
}
