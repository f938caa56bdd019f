using System;

namespace ni.db.resources
{
    /// <summary>
    /// Options a resource property is registered with (IResourceDatabase.AddProperty); none are
    /// read yet.
    /// </summary>
    [Flags]
    public enum PropTypeFlags
    {
    }
}
