using System;
using ni.utils.str;

namespace App
{
    /// <summary>
    /// Unified form of loaded resource.
    /// <para /> Do not create new instances, cast <see cref="T:Events.ResourceHandle`1" /> class on the runtime.
    /// </summary>
    public abstract class ResourceKey
    {
        protected Str myResPath;

        /// <summary>
        /// Full type name of resource.
        /// </summary>
        /// <returns></returns>
        public abstract Type ResourceType();

        /// <summary>
        /// The cast throws when obj is not a ResourceKey. Paths compare by reference, while the
        /// hash uses the string content, so equal text held in different Str instances collides
        /// without ever matching.
        /// </summary>
        public override bool Equals(object obj)
        {
            ResourceKey other = (ResourceKey)obj;
            if (ResourceType() != other.ResourceType())
            {
                return false;
            }
            if (!ReferenceEquals(myResPath, other.myResPath))
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = ResourceType().GetHashCode();
            if (myResPath != null)
            {
                hash = (hash * 397) ^ myResPath.String.GetHashCode();
            }
            return hash;
        }

        protected ResourceKey()
        {
        }
    }
}
