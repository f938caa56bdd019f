/*
 * Declares an empty Serializable class with no fields, methods or state.
 */
using System;
namespace Animation2
{
    [Serializable]
    public class EmptyConfig
    {}
}
