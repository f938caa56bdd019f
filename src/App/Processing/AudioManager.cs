/*
 * Plays sound effects, foreground music and layered background music through a pool of AudioSource
 * components kept on one holder object and grouped by resource path. Each request names a
 * SoundRegistry entry. The registry picks a file (or silence), its volume factor and its path.
 * _setSource then reuses a free source for that path or loads a new one, and configureAudioSource
 * applies mixer group, mute and volume and starts playback. Initialize must run before anything
 * plays, because new sources are added to the holder it builds; it also starts preloading the
 * paths listed in the config file. Fade tweens and the name each source was requested with are
 * tracked per source, so later stops, fades and duplicate checks can find them.
 */
using System.Collections.Generic;
using System.Linq;
using Animation2;
using Collections;
using Events;
using ni.events;
using ni.game.based;
using ni.serialization;
using ni.tween;
using ni.tween.ease;
using ni.ui;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace App.Processing
{
    public class AudioManager
    {
        /// <summary>
        /// Shared by every AudioManager; each constructor call reloads it.
        /// </summary>
        public static readonly SoundRegistry myRegistry = new SoundRegistry();
        /// <summary>
        /// Pool of sources per clip path. A path can own several sources so the same clip can
        /// overlap, and sources stay here after they stop so _setSource can reuse them.
        /// </summary>
        private readonly HashMap<Str, List<AudioSource>> myAudioSourcesMap = new HashMap<Str, List<AudioSource>>(false, "");
        /// <summary>
        /// Fade tween cached per background-music source. FadeInBackgroundMusic reuses it, and it
        /// is dropped when the source is pruned or killSoundTweens runs.
        /// </summary>
        private readonly HashMap<AudioSource, ITween> myBackMusicFadeTweens = new HashMap<AudioSource, ITween>(false, "");
        /// <summary>
        /// Pending fade-out per music source from StopMusic. _setSource cancels it when it hands
        /// the same source out again, so an old fade cannot silence new playback.
        /// </summary>
        private readonly HashMap<AudioSource, ITween> myMusicFadeTweens = new HashMap<AudioSource, ITween>(false, "");
        /// <summary>
        /// Registry key each effect or background source was requested with. It can differ from the
        /// clip name because the registry picks among several files.
        /// </summary>
        private readonly HashMap<AudioSource, Str> mySourceRequestNames = new HashMap<AudioSource, Str>(false, "");
        /// <summary>
        /// Effect sources currently handed out; finished ones are pruned at the start of each play
        /// request.
        /// </summary>
        private readonly List<AudioSource> activeSoundSources = new List<AudioSource>();
        private readonly List<AudioSource> _backMusicSources = new List<AudioSource>();

        private AudioManagerSettings _settings;
        private BaseObject myAudioHolder;

        private static readonly Str strConfigAudioRegistry = Str.create(("Config/do_not_commit_me_audioRegistry"));
        /// <summary>
        /// Paths queued by Initialize and drained one per job by preloadNextSound.
        /// </summary>
        private static readonly ObjectPool<Str> myPreloadingSounds = new ObjectPool<Str>(256);

        private AudioSource _musicSource;

        #region Local Fields

        /// <summary>
        /// Picked file name of the current music. StopMusic resets it to empty so the same file can
        /// be started again.
        /// </summary>
        private Str _currentMusicName;
        private string _currentMusicPath;

        #endregion

        public Str CurrentMusicName() => _currentMusicName;

        public string CurrentMusicPath() => _currentMusicPath;

        /// <summary>
        /// Settings are created with defaults here, then persisted state is loaded into them, the
        /// pause listener is registered and the shared registry is read. No audio source exists
        /// yet; Initialize creates the holder they live on.
        /// </summary>
        public AudioManager()
        {
            GameContext.GetLogger(LogLevel.audio)?.Log("blue", "AudioManager started");

            if (_settings == null)
            {
                GameContext.GetLogger(LogLevel.audio)?.Log("blue", "AudioManagerSettings not found. Using default settings");
                _settings = ScriptableObject.CreateInstance<AudioManagerSettings>();
            }

            _settings.loadStateFromPrefs();
            GameContext.eventRouter.registerListener<GameplayPauseEvent>(onGameplayPause);
            myRegistry.LoadRegistry();

            GameContext.GetLogger(LogLevel.audio)?.Log("blue", "AudioManager is up");
        }

        /// <summary>
        /// Mirrors the gameplay pause flag onto the global listener pause; sources whose
        /// ignoreListenerPause is set keep playing.
        /// </summary>
        private void onGameplayPause(GameplayPauseEvent evt)
        {
            SetGlobalPause(TimeManager.IsPaused);
        }

        #region Music

        /// <summary>
        /// Fraction of the clip already played, e.g. 30 s into a 120 s clip gives 0.25. Returns 0
        /// when no music source was ever set.
        /// </summary>
        public float MusicProgress()
        {
            if (_musicSource != null)
            {
                return _musicSource.time / _musicSource.clip.length;
            }

            return 0;
        }

        public float MusicTime()
        {
            if (_musicSource != null)
            {
                return _musicSource.time;
            }

            return 0;
        }

        public float MusicLength()
        {
            if (_musicSource != null)
            {
                return _musicSource.clip.length;
            }

            return 0;
        }

        /// <summary>
        /// value is a fraction of the clip length: 0.25 of a 120 s clip seeks to 30 s. A value
        /// equal to 1 (per NIMathUtils.equal) stops the source instead of seeking to its very end.
        /// </summary>
        public void SetMusicProgress(float value)
        {
            if (NIMathUtils.equal(1f, value))
            {
                _stopSourceWithoutFade(_musicSource);
                return;
            }

            if (_musicSource != null)
            {
                _musicSource.time = _musicSource.clip.length * value;
            }
        }

        #endregion

        #region Sound

        /// <summary>
        /// Uses a tighter default duplication limit than the other entry points and returns the
        /// source, so the caller can stop or release it later.
        /// </summary>
        public AudioSource PlaySound(Str name, bool isLoop = false, int duplicationLimit = 3)
        {
            return playSoundWithFileName(name, isLoop, duplicationLimit, true);
        }

        public void PlaySoundByName(string name, bool isLoop = false, int duplicationLimit = 8, bool isListenerPauseIgnore = false)
        {
            playSoundWithFileName(Str.create(name), isLoop, duplicationLimit, isListenerPauseIgnore);
        }

        /// <summary>
        /// Plays at once through the same path as PlaySoundByName; nothing is deferred.
        /// </summary>
        public void QueueSound(Str name, bool isLoop = false, int duplicationLimit = 8, bool isListenerPauseIgnore = false)
        {
            playSoundWithFileName(name, isLoop, duplicationLimit, isListenerPauseIgnore);
        }

        /// <summary>
        /// Shared path for all effect requests. Returns null when the registry has no entry or
        /// rolls silence, when the active list is full, when too many copies of the picked clip
        /// play, or when no source can be obtained.
        /// </summary>
        private AudioSource playSoundWithFileName(Str name, bool isLoop = false, int duplicationLimit = 8, bool isListenerPauseIgnore = false)
        {
            //remove old sources
            for (int i = activeSoundSources.Count - 1; i >= 0; i--)
            {
                // Stopping an already finished source also mutes it, leaving it in the quiet state
                // _setSource expects; the source stays in its path pool for reuse.
                if (isSourceFreeToUse(activeSoundSources[i]))
                {
                    _stopSourceWithoutFade(activeSoundSources[i]);
                    activeSoundSources.RemoveAt(i);
                }
            }

            float volume = 1;
            Str path;
            // configAudio is the picked file name. It is empty when the name is unknown or the
            // roll chose silence.
            Str configAudio = _getSourceNameFromRegistry(name, out volume, out path);

            if (Str.isNullOrEmpty(configAudio))
            {
                GameContext.GetLogger(LogLevel.audio)?.Log("blue", "Имя для звука пустое или отстуствует в гугл доке.Имя звука:" + name);
                return null;
            }

            // Refuses only once 17 or more effects are active, since the check is strictly greater
            // than 16.
            if (activeSoundSources.Count > 16)
            {
                GameContext.GetLogger(LogLevel.audio)?.Log("blue", "Full active sound list");
                return null;
            }

            // Counts sources whose clip name equals the picked file name, so different files of
            // one entry are counted apart.
            var count = 0;
            for (int i = 0; i < activeSoundSources.Count; ++i)
            {
                var source = activeSoundSources[i];
                if (source != null && source.clip.name == configAudio.String)
                {
                    count++;
                }
            }

            // -1 turns the limit off. Otherwise a play is refused only when more than
            // duplicationLimit copies are active: with limit 3 and three copies playing, count is
            // 3 and a fourth is started.
            if (count > duplicationLimit && duplicationLimit != -1)
            {
                return null;
            }

            AudioSource res = _setSource(path);
            if (res == null)
            {
                return null;
            }

            configureAudioSource(isLoop, isListenerPauseIgnore, res, true, volume);
            activeSoundSources.Add(res);
            // Stores the registry key, not the picked file, so StopSound and PlayBackgroundMusic
            // can match by what the caller asked for.
            mySourceRequestNames.Put(res, name);
            return res;
        }

        public void StopSound(Str name)
        {
            // Sources are matched by the name they were requested with, not by a fresh random
            // roll, which may name a different file.
            for (int i = activeSoundSources.Count - 1; i >= 0; i--)
            {
                if (activeSoundSources[i] != null && mySourceRequestNames[activeSoundSources[i]]?.String == name.String)
                {
                    _stopSourceWithoutFade(activeSoundSources[i]);
                    activeSoundSources.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Also removes the source from the active effect list, so pruning and the 16-source cap no
        /// longer count it.
        /// </summary>
        public void StopSource(AudioSource source)
        {
            if (source != null)
            {
                _stopSourceWithoutFade(source);
                activeSoundSources.Remove(source);
            }
        }

        /// <summary>
        /// Every active effect is stopped and muted; the sources themselves stay pooled in
        /// myAudioSourcesMap.
        /// </summary>
        public void StopAllSounds()
        {
            foreach (var source in activeSoundSources)
            {
                _stopSourceWithoutFade(source);
            }

            activeSoundSources.Clear();
        }

        public void SetGlobalPause(bool value)
        {
            AudioListener.pause = value;
        }

        /// <summary>
        /// time is in seconds and is converted to milliseconds for the job processor, e.g. 1.5
        /// becomes 1500.
        /// </summary>
        public void ReleaseSourceAfter(AudioSource soundSource, float time = 0f)
        {
            GameContext.jobProcessor.Schedule((long)(time * 1000), () => StopSource(soundSource), "removeSound", false, 0, null);
        }

        #endregion

        #region Music and Background music

        /// <summary>
        /// Resolves a registry key to one file: returns that file's name and sets volume to the
        /// entry's factor and path to the file's resource path. When the key is unknown or the roll
        /// picks silence, it returns Str.Empty with volume 1 and an empty path.
        /// </summary>
        private Str _getSourceNameFromRegistry(Str name, out float volume, out Str path)
        {
            volume = 1f;
            path = Str.Empty;

            SoundEntry stake = myRegistry.PickRandomFile(name, out int index);
            if (stake != null)
            {
                // index is already reduced modulo the file count by PickRandomFile, so it is a
                // valid position in myFiles.
                name = stake.myFiles[index];
                volume = stake.myVolume;
                path = stake.myPathMap[name];
                GameContext.GetLogger(LogLevel.audio)?.Log("blue", "from registry: " + name);

                return name;
            }

            return Str.Empty;
        }

        /// <summary>
        /// Picks a file for the registry key, stops current music at once and starts the new file
        /// on a music-routed source. Nothing plays when the key resolves to nothing or
        /// ConfigConstants.PlayMusic() returns false.
        /// </summary>
        public void PlayMusic(Str name, bool isLoop = false)
        {
            Str s;
            float volume;
            Str path;
            s = _getSourceNameFromRegistry(name, out volume, out path);

            if (Str.isNullOrEmpty(s))
            {
                GameContext.GetLogger(LogLevel.audio)?.Log("blue", "Имя для звука пустое или отстуствует в гугл доке.Имя звука:" + name);
                return;
            }

            name = s;

            // Reference comparison on the picked file name. It matches when the registry hands
            // back the same Str instance stored for the current music, so a different file of the
            // same entry still restarts the music.
            if (ReferenceEquals(_currentMusicName, name))
            {
                GameContext.GetLogger(LogLevel.audio)?.Log("blue", "Music already playing: " + name);
                return;
            }

            // Runs before the config check, so current music stops and its name clears even when
            // music playback is turned off.
            StopMusic(true);

            if (ConfigConstants.PlayMusic())
            {
                AudioSource bg = _setSource(path);
                if (bg == null)
                {
                    return;
                }

                configureAudioSource(isLoop, false, bg, false, volume);

                _musicSource = bg;
                _currentMusicName = name;
                // Fixed label, not the file's resource path.
                _currentMusicPath = "Audio/Music";
            }
        }

        /// <summary>
        /// Starts another background layer alongside any already playing, unless one requested with
        /// the same key is still active.
        /// </summary>
        public void PlayBackgroundMusic(Str name, bool isLoop = true)
        {
            // Drops sources that were destroyed or have finished, together with any cached fade
            // tween, so the duplicate check below sees only live layers.
            if (_backMusicSources.Count > 0)
            {
                for (int i = _backMusicSources.Count - 1; i >= 0; i--)
                {
                    if (_backMusicSources[i] == null || isSourceFreeToUse(_backMusicSources[i]))
                    {
                        ITween fadeTween = myBackMusicFadeTweens[_backMusicSources[i]];
                        if (fadeTween != null)
                        {
                            TweenEngine.removeTween(fadeTween);
                            myBackMusicFadeTweens.Remove(_backMusicSources[i]);
                        }

                        _backMusicSources.RemoveAt(i);
                    }
                }
            }

            if (Str.isNullOrEmpty(name))
            {
                GameContext.GetLogger(LogLevel.audio)?.Log("blue", "Background music is empty or null");
                return;
            }

            for (int i = 0; i < _backMusicSources.Count; i++)
            {
                AudioSource backMusicSource = _backMusicSources[i];
                // Compares the registry name each source was requested with.
                if (backMusicSource != null && mySourceRequestNames[backMusicSource]?.String == name.String)
                {
                    GameContext.GetLogger(LogLevel.audio)?.Log("blue", "Background music is already playing: " + name);
                    return;
                }
            }

            if (ConfigConstants.PlayMusic())
            {
                float volume;
                Str path;
                Str requestName = name;
                // The key is resolved only here. If the roll picks silence, path is empty and
                // _setSource returns null, so nothing plays for this call.
                name = _getSourceNameFromRegistry(name, out volume, out path);
                AudioSource source = _setSource(path);
                if (source == null)
                {
                    return;
                }

                configureAudioSource(isLoop, false, source, false, volume);
                _backMusicSources.Add(source);
                // requestName keeps the caller's key, since name now holds the picked file.
                mySourceRequestNames.Put(source, requestName);
            }
        }

        /// <summary>
        /// Takes every cached fade tween of the background music out of the tween engine and
        /// forgets it, so no fade runs on a source after the level that played it is gone.
        /// </summary>
        public void killSoundTweens()
        {
            foreach (HashMap<AudioSource, ITween>.Entry entry in myBackMusicFadeTweens)
            {
                TweenEngine.removeTween(entry.Value);
            }
            myBackMusicFadeTweens.Clear();
        }

        /// <summary>
        /// Each background source is tweened from its volume down to 0 over 0.5 and then stopped. A
        /// tween built on the first call is cached per source and rewound on later calls instead of
        /// being rebuilt.
        /// </summary>
        public void FadeInBackgroundMusic()
        {
            for (int i = 0; i < _backMusicSources.Count; i++)
            {
                AudioSource backMusicSource = _backMusicSources[i];
                ITween fadeTween = myBackMusicFadeTweens[backMusicSource];
                if (fadeTween == null)
                {
                    fadeTween = new Tween(0.5f, backMusicSource.volume, 0, EaseLinear.easeNone, (value) => { if (backMusicSource != null) backMusicSource.volume = value; }, false);
                    fadeTween.setTweenCompletedDelegate(() => _stopSourceWithoutFade(backMusicSource));
                    myBackMusicFadeTweens.Put(backMusicSource, fadeTween);
                }

                fadeTween.rewind();
                TweenEngine.addTween(fadeTween);
            }
        }

        public void PauseBackgroundMusic()
        {
            for (int i = 0; i < _backMusicSources.Count; i++)
            {
                _backMusicSources[i].Pause();
            }
        }

        public void PauseMusic()
        {
            _musicSource.Pause();
        }

        public void ResumeBackgroundMusic()
        {
            for (int i = 0; i < _backMusicSources.Count; i++)
            {
                _backMusicSources[i].UnPause();
            }
        }

        public void ResumeMusic()
        {
            _musicSource.UnPause();
        }

        /// <summary>
        /// Changes mute only on sources already in use. Sources configured later take mute from the
        /// settings again in configureAudioSource.
        /// </summary>
        public void SetMuted(bool isMute)
        {
            if (_musicSource != null) _musicSource.mute = isMute;

            for (int i = 0; i < _backMusicSources.Count; i++)
            {
                if (_backMusicSources[i] != null) _backMusicSources[i].mute = isMute;
            }

            for (int i = 0; i < activeSoundSources.Count; i++)
            {
                var soundSource = activeSoundSources[i];
                if (soundSource != null) soundSource.mute = isMute;
            }
        }

        /// <summary>
        /// Without the flag, the current source fades linearly from its volume to 0 over 0.5, then
        /// stops. Any earlier fade on the same source is taken out of the tween engine first.
        /// </summary>
        public void StopMusic(bool shouldStopWithoutFade = false)
        {
            _currentMusicName = Str.Empty;

            if (_musicSource != null)
            {
                if (shouldStopWithoutFade)
                {
                    _stopSourceWithoutFade(_musicSource);
                    return;
                }

                AudioSource source = _musicSource;
                ITween fadeTween = new Tween(0.5f, source.volume, 0, EaseLinear.easeNone, (value) => { if (source != null) source.volume = value; }, false);
                fadeTween.setTweenCompletedDelegate(() =>
                {
                    _stopSourceWithoutFade(source);
                    // Removes the map entry only if it still holds this tween, so a newer fade
                    // stored for the same source is not lost.
                    if (myMusicFadeTweens[source] == fadeTween) myMusicFadeTweens.Remove(source);
                    fadeTween = null;
                });

                ITween oldFade = myMusicFadeTweens[source];
                if (oldFade != null) TweenEngine.removeTween(oldFade);
                myMusicFadeTweens.Put(source, fadeTween);
                TweenEngine.addTween(fadeTween);
            }
        }

        public bool IsMusicPlaying()
        {
            // This returns true when a music source exists and is not free, that is when it is
            // playing.
            return _musicSource != null && !isSourceFreeToUse(_musicSource);
        }

        #endregion

        #region settings

        public float GetSoundVolume()
        {
            return _settings.getSoundVolume();
        }

        /// <summary>
        /// Clamped to 0..1 and stored. Effects already playing keep their volume, and the new value
        /// applies to effects configured afterwards.
        /// </summary>
        public void SetSoundVolume(float value)
        {
            value = Mathf.Clamp(value, 0f, 1f);
            _settings.setSoundVolume(value);
        }

        public float GetMusicVolume()
        {
            return _settings.getMusicVolume();
        }

        /// <summary>
        /// Each source's factor comes from a fresh registry lookup keyed by its clip name,
        /// multiplied by the music volume: factor 0.8 and music volume 0.5 give 0.4. When that
        /// lookup finds no entry or rolls silence, the factor is 1.
        /// </summary>
        public void updateSoundsVolume()
        {
            for (int i = 0; i < _backMusicSources.Count; i++)
            {
                if (_backMusicSources[i] != null)
                {
                    _getSourceNameFromRegistry(Str.create(_backMusicSources[i].clip.name), out float volume, out _);
                    _backMusicSources[i].volume = volume * _settings.getMusicVolume();
                }
            }

            if (_musicSource != null)
            {
                _getSourceNameFromRegistry(Str.create(_musicSource.clip.name), out float volume, out _);
                _musicSource.volume = volume * _settings.getMusicVolume();
            }
        }

        /// <summary>
        /// Same computation as updateSoundsVolume but with the clamped value just stored, e.g. a
        /// request of 1.5 is clamped to 1 before use.
        /// </summary>
        public void SetMusicVolume(float value)
        {
            value = Mathf.Clamp(value, 0f, 1f);
            _settings.setMusicVolume(value);

            if (_musicSource != null)
            {
                _getSourceNameFromRegistry(Str.create(_musicSource.clip.name), out float volume, out _);
                _musicSource.volume = volume * value;
            }

            for (int i = 0; i < _backMusicSources.Count; i++)
            {
                if (_backMusicSources[i] != null)
                {
                    _getSourceNameFromRegistry(Str.create(_backMusicSources[i].clip.name), out float volume, out _);
                    _backMusicSources[i].volume = volume * value;
                }
            }
        }

        #endregion

        #region local methods

        /// <summary>
        /// A source is free only when it is not playing, its clip has finished loading and it is
        /// not merely held by the global listener pause. A source that obeys the listener pause
        /// counts as busy while the pause is on, so paused sounds are not recycled.
        /// </summary>
        private bool isSourceFreeToUse(AudioSource source)
        {
            if (source.isPlaying)
            {
                return false;
            }

            if (source.clip.loadState == AudioDataLoadState.Loading)
            {
                return false;
            }

            if (!source.ignoreListenerPause && AudioListener.pause)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Must run before any play request, since tryLoadSound adds new sources to the holder
        /// built here. The preload list is the soundPaths array of the config registry; when that
        /// file cannot be read, nothing is queued here.
        /// </summary>
        public void Initialize()
        {
            myAudioHolder = BaseObjectClass.build("AudioHolder", true);
            WindowManager.park(myAudioHolder, default(Vector3));

            JsonSerializer map = JsonSerializer.createFromCommonTextFile(strConfigAudioRegistry, false);
            if (map != null)
            {
                JsonSerializer.Array sounds = map.getJsonSerializerArray("soundPaths");

                for (int i = 0; i < sounds.size(); i++)
                {
                    var item = sounds.getItem(i);

                    var path = item.getStr("path");
                    myPreloadingSounds.push(path);
                }
            }

            preloadNextSound();
        }

        /// <summary>
        /// Loads one queued path per call and reschedules itself after 10 (milliseconds, as
        /// ReleaseSourceAfter's conversion shows) while any remain, rather than loading all clips
        /// in one go.
        /// </summary>
        private void preloadNextSound()
        {
            if (myPreloadingSounds.count() > 0)
            {
                var path = myPreloadingSounds.pop();
                // forceCheck skips paths that already have a pool, so a path listed twice gets one
                // source.
                tryLoadSound(path, true);
            }

            if (myPreloadingSounds.count() > 0)
            {
                GameContext.jobProcessor.Schedule(10L, preloadNextSound, "loadSound", false, 0, null);
            }
        }

        /// <summary>
        /// Effects go to the sound mixer group at priority 128; music goes to the music group at
        /// priority 0, which Unity treats as the most important. Volume is the setting times the
        /// registry factor, e.g. 0.5 × 0.8 = 0.4. Playback starts here.
        /// </summary>
        private void configureAudioSource(bool isLoop, bool isListenerPauseIgnore, AudioSource source, bool isEffect, float volume = 1)
        {
            source.loop = isLoop;
            source.playOnAwake = false;
            source.ignoreListenerPause = !isListenerPauseIgnore;
            if (isEffect)
            {
                source.outputAudioMixerGroup = _settings.soundAudioMixerGroup;
                source.priority = 128;
                source.mute = _settings.isSoundMuted();
                source.volume = _settings.getSoundVolume() * volume;
                source.Play();
                return;
            }

            source.outputAudioMixerGroup = _settings.musicAudioMixerGroup;
            source.priority = 0;
            source.mute = _settings.isMusicMuted();
            source.volume = _settings.getMusicVolume() * volume;
            source.Play();
        }

        /// <summary>
        /// Mutes before stopping. The mute stays until configureAudioSource sets it again, and the
        /// source stays in its pool.
        /// </summary>
        private void _stopSourceWithoutFade(AudioSource source)
        {
            source.mute = true;
            source.Stop();
        }

        /// <summary>
        /// Adds one more stopped, muted source for the clip at path to that path's pool, creating
        /// the pool on first use. With forceCheck, an existing pool returns true without loading
        /// anything. A failed load returns false and leaves an empty pool, which a later _setSource
        /// call treats as needing a load.
        /// </summary>
        private bool tryLoadSound(Str path, bool forceCheck = false)
        {
            var sources = myAudioSourcesMap[path];
            if (sources == null)
            {
                sources = new List<AudioSource>();
                myAudioSourcesMap.Put(path, sources);
            }
            else
            {
                if (forceCheck) return true;
            }

            ResourceHandle<AudioClip> requestPersistent = GameContext.resourceManager.Load<AudioClip>(path);
            if (requestPersistent == null || requestPersistent.Asset() == null)
            {
                GameContext.GetLogger(LogLevel.audio)?.Log("blue", " AudioClip \"" + path.String + "\" not found");
                return false;
            }

            AudioSource createdSource = myAudioHolder.AddComponent<AudioSource>();
            createdSource.priority = 128;
            createdSource.mute = true;
            createdSource.clip = requestPersistent.Asset();
            createdSource.Stop();

            myAudioSourcesMap[path].Add(createdSource);
            return true;
        }

        /// <summary>
        /// Hands out a source for path. It takes the first free one in its pool, reset to a
        /// stopped, muted default with any pending music fade cancelled; otherwise it appends a
        /// newly loaded source to the pool. Returns null for an empty path or a failed load.
        /// </summary>
        private AudioSource _setSource(Str path)
        {
            if (Str.isNullOrEmpty(path))
            {
                GameContext.GetLogger(LogLevel.audio)?.Log("blue", "Путь к звуку пустой или null");
                return null;
            }

            List<AudioSource> sources = myAudioSourcesMap[path];
            if (sources == null || sources.Count == 0)
            {
                bool isCreated = tryLoadSound(path);
                if (!isCreated)
                {
                    return null;
                }

                // The pool was empty before the load, so its first element is the source just
                // added.
                return myAudioSourcesMap[path][0];
            }

            foreach (AudioSource source in sources)
            {
                if (isSourceFreeToUse(source))
                {
                    ITween musicFade = myMusicFadeTweens[source];
                    if (musicFade != null)
                    {
                        TweenEngine.removeTween(musicFade);
                        myMusicFadeTweens.Remove(source);
                    }

                    //restore params to default before use
                    AudioSource createdSource = source;
                    createdSource.priority = 128;
                    createdSource.mute = true;
                    createdSource.Stop();
                    return createdSource;
                }
            }

            bool isCreated2 = tryLoadSound(path);
            if (!isCreated2)
            {
                return null;
            }

            // tryLoadSound appended to this same list, so its last element is the new source.
            return sources.Last();
        }

        #endregion

        #region Audio Registry

        /// <summary>
        /// Editor-time generator that deletes the registry file under
        /// Assets/Resources/Common/Config, then scans the sound and music folders for wav, mp3 and
        /// ogg files. Their resource paths are written as the soundPaths and musicPaths arrays
        /// under Assets/DontCommit. A missing folder leaves its array empty.
        /// </summary>
        public static void BuildAudioRegistry()
        {
            JsonSerializer serializer = new JsonSerializer();

            string fileNameD = $"Assets/Resources/Common/Config/do_not_commit_me_audioRegistry.txt";
            if (System.IO.File.Exists(fileNameD))
            {
                System.IO.File.Delete(fileNameD);
            }

            string fileName = $"Assets/DontCommit/Resources/Common/Config/do_not_commit_me_audioRegistry.txt";

            var soundPaths = serializer.addArray("soundPaths", null);

            var soundDirectory = "Assets/Resources/Common/Audio/Sounds/";
            if (System.IO.Directory.Exists(soundDirectory))
            {
                _add(soundPaths, soundDirectory, "*.wav");
                _add(soundPaths, soundDirectory, "*.mp3");
                _add(soundPaths, soundDirectory, "*.ogg");
            }

            var musicPaths = serializer.addArray("musicPaths", null);

            var musicDirectory = "Assets/Resources/Common/Audio/Music/";
            if (System.IO.Directory.Exists(musicDirectory))
            {
                _add(musicPaths, musicDirectory, "*.wav");
                _add(musicPaths, musicDirectory, "*.mp3");
                _add(musicPaths, musicDirectory, "*.ogg");
            }

            var saver = new TextFileWriter(fileName, System.Text.Encoding.UTF8);
            saver.WriteAll(serializer.serialize());
        }

        /// <summary>
        /// Searches subfolders too. Each entry is the file's directory, with backslashes turned
        /// into forward slashes and the Assets/Resources/Common/ prefix removed, plus the file name
        /// without extension.
        /// </summary>
        private static void _add(JsonSerializer.Array array, string soundDir, string fileExtension)
        {
            var sound_files = System.IO.Directory.GetFiles(soundDir, fileExtension, System.IO.SearchOption.AllDirectories);
            foreach (var sound in sound_files)
            {
                var key = array.addItem();
                var path = PathUtils.GetDirectoryPath(sound).Replace("\\", "/").Replace("Assets/Resources/Common/", string.Empty) + "/" + System.IO.Path.GetFileNameWithoutExtension(sound);
                key.add("path", path);
            }
        }

        #endregion
    }
}
