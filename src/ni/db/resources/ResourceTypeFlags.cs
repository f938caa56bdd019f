using System;

namespace ni.db.resources
{
    /// <summary>
    /// Options a resource type is registered with (IResourceDatabase.AddResource); none are read
    /// yet.
    /// </summary>
    [Flags]
    public enum ResourceTypeFlags
    {
    }
}
