// Stand-in for Unity's UnityEngine.AudioClip (Unity can't be had here): a sound asset known by
// its name; its data is never decoded, so it lasts 0 seconds and counts as loaded.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>In seconds.</summary>
        public float length
        {
            get { return 0f; }
        }

        public AudioDataLoadState loadState
        {
            get { return AudioDataLoadState.Loaded; }
        }
    }
}
