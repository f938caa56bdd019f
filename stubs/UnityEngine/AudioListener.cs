// Stand-in for Unity's UnityEngine.AudioListener (Unity can't be had here): the global pause of
// all sound; AudioSources that don't ignore it stop playing while it is set.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
