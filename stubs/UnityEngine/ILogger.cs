// Stand-in for Unity's UnityEngine.ILogger (Unity can't be had here): the flag that turns Debug's output on and off.
namespace UnityEngine
{
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }
}
