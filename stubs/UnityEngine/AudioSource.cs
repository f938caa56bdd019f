// Stand-in for Unity's UnityEngine.AudioSource (Unity can't be had here): holds its clip and
// settings and plays nothing; it counts as playing from Play until Stop, while not paused (by
// Pause, or by AudioListener.pause unless it ignores that), and for a clip that doesn't loop, no
// longer than the clip lasts.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        private bool myPlaying;
        private bool myPaused;
        private float myPlayedAt;

        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public bool loop;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;
        /// <summary>0 the highest, 256 the lowest; 128 is Unity's default.</summary>
        public int priority = 128;
        public AudioMixerGroup outputAudioMixerGroup;

        /// <summary>The playback position in seconds; held only, as nothing advances it.</summary>
        public float time { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!myPlaying || myPaused || clip == null) return false;
                if (AudioListener.pause && !ignoreListenerPause) return false;
                return loop || Time.time - myPlayedAt < clip.length;
            }
        }

        public void Play()
        {
            myPlaying = clip != null;
            myPaused = false;
            myPlayedAt = Time.time;
        }

        public void Stop()
        {
            myPlaying = false;
            myPaused = false;
            time = 0f;
        }

        public void Pause()
        {
            myPaused = true;
        }

        public void UnPause()
        {
            myPaused = false;
        }
    }
}
