using System;

namespace ni.utils.log
{
    /// <summary>
    /// Marks a method that writes straight to Unity's console, past NILogger's channels and
    /// severities. It changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class LogUnityOnlyAttribute : Attribute
    {
    }
}
