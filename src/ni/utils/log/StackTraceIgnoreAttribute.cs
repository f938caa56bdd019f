using System;

namespace ni.utils.log
{
    /// <summary>
    /// Marks a logging method whose frame is not the place being reported, so a stack trace shown
    /// for a log entry can start at its caller. It changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class StackTraceIgnoreAttribute : Attribute
    {
    }
}
