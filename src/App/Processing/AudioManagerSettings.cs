using UnityEngine;
using UnityEngine.Audio;

namespace App.Processing
{
    /// <summary>
    /// The player's audio settings: volume (0 to 1) and mute of sounds and of music, kept in the
    /// player preferences, and the mixer groups the two kinds of source play through. A fresh
    /// instance plays both at full volume, unmuted.
    /// </summary>
    public class AudioManagerSettings : ScriptableObject
    {
        private const string SOUND_VOLUME_KEY = "SoundVolume";
        private const string MUSIC_VOLUME_KEY = "MusicVolume";
        private const string SOUND_MUTED_KEY = "SoundMuted";
        private const string MUSIC_MUTED_KEY = "MusicMuted";

        public AudioMixerGroup soundAudioMixerGroup;
        public AudioMixerGroup musicAudioMixerGroup;

        private float mySoundVolume = 1f;
        private float myMusicVolume = 1f;
        private bool mySoundMuted;
        private bool myMusicMuted;

        /// <summary>
        /// Takes the saved volumes and mutes; what was never saved keeps its current value.
        /// </summary>
        public void loadStateFromPrefs()
        {
            mySoundVolume = PlayerPrefs.GetFloat(SOUND_VOLUME_KEY, mySoundVolume);
            myMusicVolume = PlayerPrefs.GetFloat(MUSIC_VOLUME_KEY, myMusicVolume);
            mySoundMuted = PlayerPrefs.GetInt(SOUND_MUTED_KEY, mySoundMuted ? 1 : 0) != 0;
            myMusicMuted = PlayerPrefs.GetInt(MUSIC_MUTED_KEY, myMusicMuted ? 1 : 0) != 0;
        }

        public float getSoundVolume()
        {
            return mySoundVolume;
        }

        /// <summary>
        /// Sets the volume and saves it in the preferences.
        /// </summary>
        public void setSoundVolume(float volume)
        {
            mySoundVolume = volume;
            PlayerPrefs.SetFloat(SOUND_VOLUME_KEY, volume);
        }

        public float getMusicVolume()
        {
            return myMusicVolume;
        }

        /// <summary>
        /// Sets the volume and saves it in the preferences.
        /// </summary>
        public void setMusicVolume(float volume)
        {
            myMusicVolume = volume;
            PlayerPrefs.SetFloat(MUSIC_VOLUME_KEY, volume);
        }

        public bool isSoundMuted()
        {
            return mySoundMuted;
        }

        public bool isMusicMuted()
        {
            return myMusicMuted;
        }
    }
}
