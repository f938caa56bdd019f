// Stand-in for Unity's UnityEngine.LogType (Unity can't be had here): the kinds of log message.
namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}
