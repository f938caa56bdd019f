// Stand-in for Unity's UnityEngine.Logger (Unity can't be had here): Debug.unityLogger, holding the flag.
namespace UnityEngine
{
    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }
}
