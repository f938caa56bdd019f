/*
 * Declares an empty class marked Serializable, with no fields or members.
 */
using System;

namespace Animation2
{
    [Serializable]
    public class ActivatorComponent { }
}
