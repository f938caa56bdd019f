// Stand-in for Unity's UnityEngine.Audio.AudioMixerGroup (Unity can't be had here): a mixer
// channel that an AudioSource sends its sound to; nothing is mixed.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
