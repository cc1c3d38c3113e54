using System.Collections.Generic;
using TaldeNor.DesignPatterns;
using UnityEngine;

namespace TaldeNor.Audio
{
    /// <summary>
    /// Manager class for audios.
    /// </summary>
    public class AudioManager : Singleton<AudioManager>
    {
        #region Private members

        // Dictionary of all FX audios and Audio Sources loaded
        // Key: AudioController, Value: AudioSource
        private Dictionary<AudioController, AudioSource> _dictionarySoundFX;

        // Dictionary of all music audios and Audio Sources loaded
        // Key: AudioController, Value: AudioSource
        private Dictionary<AudioController, AudioSource> _dictionaryMusic;

        // Stack to store the active music and respective volumes before each audio override can be played
        private Stack<Dictionary<AudioController, float>> _stackAudioOverrides;

        // Current fades of active audios
        private List<Fade> _activeAudioFades;

        // Global volume for FX audios
        private float _volumeSoundFX;

        // Global volume for music audios
        private float _volumeMusic;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the global volume for FX audios.
        /// </summary>
        public float VolumeSoundFX
        {
            get { return _volumeSoundFX; }

            set
            {
                _volumeSoundFX = value;

                foreach (KeyValuePair<AudioController, AudioSource> keyValue in _dictionarySoundFX)
                {
                    // The effective volume is MaxVolume times OwnVolume times the global volume.
                    // For example, 0.8 × 0.5 × 0.5 gives 0.2. Setting the global value reapplies
                    // this to every loaded FX source, so each audio keeps its own level relative
                    // to the others.
                    keyValue.Value.volume = keyValue.Key.MaxVolume * keyValue.Key.OwnVolume * value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the global volume for music audios.
        /// </summary>
        public float VolumeMusic
        {
            get { return _volumeMusic; }

            set
            {
                _volumeMusic = value;

                foreach (KeyValuePair<AudioController, AudioSource> keyValue in _dictionaryMusic)
                {
                    // This is the same product as for FX, applied to every loaded music source.
                    // OwnVolume is left untouched, so a later change of the global volume restores
                    // the same relative levels.
                    keyValue.Value.volume = keyValue.Key.MaxVolume * keyValue.Key.OwnVolume * value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the audio is paused or not.
        /// </summary>
        public bool Paused
        {
            // AudioListener.pause pauses all audio heard by the listener, including sources this
            // manager never loaded.
            get { return AudioListener.pause; }
            set { AudioListener.pause = value; }
        }

        #endregion

        #region Basic methods

        /// <summary>
        /// Called on Awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // The collections only exist after Awake. Calls made on the manager before that point
            // find them null.
            _dictionarySoundFX = new Dictionary<AudioController, AudioSource>();
            _dictionaryMusic = new Dictionary<AudioController, AudioSource>();
            _activeAudioFades = new List<Fade>();
            _stackAudioOverrides = new Stack<Dictionary<AudioController, float>>();
            _volumeSoundFX = 1.0f;
            _volumeMusic = 1.0f;
        }

        /// <summary>
        /// Called every frame.
        /// </summary>
        private void Update()
        {
            // Update bails out while the fade list has not been created yet.
            if (_activeAudioFades == null)
                return;

            for (int i = 0; i < _activeAudioFades.Count; i++)
            {
                // Real time is used rather than scaled game time, so fades keep running when
                // Time.timeScale is 0 or changed.
                float currentDuration = Time.realtimeSinceStartup - _activeAudioFades[i].StartTime;
                AudioController audioController = _activeAudioFades[i].AudioController;

                // Once the elapsed time reaches the duration, the target is set exactly, so the
                // last frame lands on it rather than on an interpolated value just short of it.
                if (currentDuration >= _activeAudioFades[i].Duration)
                {
                    SetAudioVolume(audioController, _activeAudioFades[i].TargetVolume);

                    if (_activeAudioFades[i].StopWhenFinished)
                    {
                        // The stop happens only after the final volume is applied. This lets a
                        // fade-out reach 0 before the source is stopped.
                        StopAudio(audioController);
                    }

                    // Decrementing i makes the fade that shifts into this slot get processed in
                    // the same pass instead of being skipped.
                    _activeAudioFades.RemoveAt(i--);
                }
                else
                {
                    // Interpolation runs from the volume at fade start. For example, start 1,
                    // target 0, duration 2 s and 0.5 s elapsed gives 0.75. Duration is always
                    // positive here, because StartFade applies zero or negative durations at once.
                    SetAudioVolume(audioController, Mathf.Lerp(_activeAudioFades[i].StartVolume, _activeAudioFades[i].TargetVolume, currentDuration / _activeAudioFades[i].Duration));
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Load a music audio from the Resources folder to the AudioManager.
        /// </summary>
        /// <param name="strAudioName">Name of the .wav file in the Resources folder to load in the editor.</param>
        /// <param name="maxVolume">Max volume of the audio (between 0.0f and 1.0f).</param>
        /// <returns>Returns a new audio controller of the loaded audio. The resource is not actually played on the AudioManager!</returns>
        public AudioController LoadMusic(string strAudioName, float maxVolume = 1.0f)
        {
            // Music is always loaded as 2D (spatialBlend 0).
            return LoadAudioInternal(strAudioName, ref _dictionaryMusic, true, maxVolume);
        }

        /// <summary>
        /// Load a sound FX audio from the Resources folder to the AudioManager.
        /// </summary>
        /// <param name="strAudioName">Name of the .wav file in the Resources folder to load in the editor.</param>
        /// <param name="is2D">If the audio is 2D or 3D.</param>
        /// <param name="maxVolume">Max volume of the audio (between 0.0f and 1.0f).</param>
        /// <returns>Returns a new audio controller of the loaded audio. The resource is not actually played on the AudioManager!</returns>
        public AudioController LoadSoundFX(string strAudioName, bool is2D, float maxVolume = 1.0f)
        {
            return LoadAudioInternal(strAudioName, ref _dictionarySoundFX, is2D, maxVolume);
        }

        /// <summary>
        /// Free an loaded audio from the AudioManager.
        /// </summary>
        /// <param name="audioController">The audio controller that was published when the audio was loaded.</param>
        public void FreeAudio(AudioController audioController)
        {
            // Its pending fades go with it
            _activeAudioFades.RemoveAll(fade => fade.AudioController == audioController);

            // The audio belongs to SoundFX?
            if (_dictionarySoundFX.ContainsKey(audioController))
            {
                // This destroys the GameObject created by LoadAudioInternal, so the controller's
                // AudioSource is unusable afterwards. Controllers in neither dictionary are
                // ignored apart from removing their fades.
                Object.Destroy(audioController.AudioSource.gameObject);
                _dictionarySoundFX.Remove(audioController);
            }

            // The audio belongs to Music?
            else if (_dictionaryMusic.ContainsKey(audioController))
            {
                Object.Destroy(audioController.AudioSource.gameObject);
                _dictionaryMusic.Remove(audioController);
            }

            else
            {
            }
        }

        /// <summary>
        /// Returns the music audio controller with same name given.
        /// </summary>
        /// <param name="audioName">The name of the music audio.</param>
        /// <returns>The audio controller with same name given.</returns>
        public AudioController GetMusic(string audioName)
        {
            // This is a linear scan that returns the first match. Loading the same name twice
            // gives two controllers, and only one of them is found here.
            foreach (KeyValuePair<AudioController, AudioSource> keyValue in _dictionaryMusic)
            {
                if (keyValue.Key.AudioName == audioName)
                    return keyValue.Key;
            }

            return null;
        }

        /// <summary>
        /// Returns the sound fx audio controller with same name given.
        /// </summary>
        /// <param name="audioName">The name of the sound fx audio.</param>
        /// <returns>The audio controller with same name given.</returns>
        public AudioController GetSoundFX(string audioName)
        {
            foreach (KeyValuePair<AudioController, AudioSource> keyValue in _dictionarySoundFX)
            {
                if (keyValue.Key.AudioName == audioName)
                    return keyValue.Key;
            }

            return null;
        }

        /// <summary>
        /// Play an loaded audio.
        /// </summary>
        /// <param name="audioController">The audio controller that was published when the audio was loaded.</param>
        /// <param name="loop">If the audio is played on a loop or not.</param>
        /// <param name="volume">Volume of the audio (between 0.0f and 1.0f). If MaxVolume was configurated when loading, the volume will always be between 0 and the given MaxVolume.</param>
        /// <param name="delay">The delay time in seconds to wait before play the audio, start on 0.0f</param>
        public void PlayAudio(AudioController audioController, bool loop = false, float volume = 1.0f, float delay = 0.0f)
        {
            // OwnVolume is stored before the source volume, so later global volume changes reapply
            // it. A controller in neither dictionary gets OwnVolume set, but its source volume is
            // left as it was.
            audioController.OwnVolume = volume;

            if (_dictionarySoundFX.ContainsKey(audioController))
            {
                audioController.AudioSource.volume = volume * audioController.MaxVolume * VolumeSoundFX;
            }

            else if (_dictionaryMusic.ContainsKey(audioController))
            {
                audioController.AudioSource.volume = volume * audioController.MaxVolume * VolumeMusic;
            }

            else
            {
            }

            audioController.AudioSource.loop = loop;

            // Audio with delay?
            if (delay > 0)
            {
                // The delay is in seconds, and Play restarts the source if it is already playing.
                audioController.AudioSource.PlayDelayed(delay);
            }

            // Audio without delay
            else
            {
                audioController.AudioSource.Play();
            }
        }

        /// <summary>
        /// Play an loaded audio creating a new instance (ignoring the MaxSimultaneousInstances!).
        /// </summary>
        /// <param name="audioController">The audio controller that was published when the audio was loaded.</param>
        /// <param name="volume">Volume of the audio (between 0.0f and 1.0f). If MaxVolume was configurated when loading, the volume will always be between 0 and the given MaxVolume.</param>
        /// <param name="delay">The delay time in seconds to wait before play the audio, start on 0.0f</param>
        public void PlayAudioNewInstance(AudioController audioController, float volume = 1.0f, float delay = 0.0f)
        {
            // Only controllers loaded through this manager get a copy. The copy is not registered,
            // so FreeAudio, fades and global volume changes never reach it.
            if (_dictionarySoundFX.ContainsKey(audioController) || _dictionaryMusic.ContainsKey(audioController))
            {
                // Create game object to play the new audio
                GameObject gameObjectNewAudioInstance = new GameObject();
                gameObjectNewAudioInstance.transform.position = audioController.AudioSource.transform.position;
                AudioSource newAudioSourceInstance = gameObjectNewAudioInstance.AddComponent<AudioSource>();

                // Play as the normal audioSource
                newAudioSourceInstance.clip = audioController.AudioSource.clip;
                newAudioSourceInstance.loop = audioController.AudioSource.loop;
                // The volume is a snapshot taken at play time. For example, MaxVolume 1 × volume
                // 0.5 × VolumeMusic 0.8 gives 0.4.
                newAudioSourceInstance.volume = audioController.MaxVolume * volume * (_dictionaryMusic.ContainsKey(audioController) ? VolumeMusic : VolumeSoundFX);

                // Audio with delay?
                if (delay > 0)
                {
                    newAudioSourceInstance.PlayDelayed(delay);
                }

                // Audio without delay
                else
                {
                    newAudioSourceInstance.Play();
                }

                // Play and destroy the gameObject after playing
                Object.Destroy(gameObjectNewAudioInstance, newAudioSourceInstance.clip.length + delay);
            }

            else
            {
            }
        }

        /// <summary>
        /// Play a music audio and lower the volume of the other music audios.
        /// Other audios are stored on stack and can be recovered later with the RestoreFromAudioOverride.
        /// </summary>
        /// <param name="audioController">The audio controller that was published when the audio was loaded.</param>
        /// <param name="volume">Volume of the audio (between 0.0f and 1.0f).</param>
        /// <param name="fadeDuration">Fade duration of the others audios from the original volume to 0.</param>
        public void PlayMusicAudioOverride(AudioController audioController, float volume, float fadeDuration = 0.0f)
        {
            if (!_dictionaryMusic.ContainsKey(audioController))
                return;

            // The snapshot holds the override audio with 0 as a marker, plus every other music
            // audio that was audible, with its volume at that moment.
            Dictionary<AudioController, float> dictionaryStoppedAudios = new Dictionary<AudioController, float>();

            // Play new audio and fade others
            foreach (KeyValuePair<AudioController, AudioSource> keyValue in _dictionaryMusic)
            {
                // Only stop others
                if (keyValue.Key == audioController)
                {
                    // The 0 entry tells RestoreFromAudioOverride to fade this audio out and stop
                    // it.
                    dictionaryStoppedAudios.Add(keyValue.Key, 0);
                    // The fade is registered before Play, and it starts from the audio's current
                    // Volume. Play restarts the clip from the beginning.
                    StartFade(audioController, volume, fadeDuration, false);
                    audioController.AudioSource.Play();
                }

                // Fade audio only if it's playing (non zero volume)
                else if (!Mathf.Approximately(keyValue.Key.Volume, 0))
                {
                    // Audios already at about 0 are left out, so after a restore only the override
                    // audio carries the 0 marker.
                    dictionaryStoppedAudios.Add(keyValue.Key, keyValue.Key.Volume);
                    StartFade(keyValue.Key, 0.0f, fadeDuration, false);
                }
            }

            // Save on stack
            _stackAudioOverrides.Push(dictionaryStoppedAudios);
        }

        /// <summary>
        /// Restore the previous music audios stored by a play music audio override request.
        /// The current music audio playing on override is also stopped.
        /// This function has no effect if the stack is empty.
        /// </summary>
        /// <param name="fadeDuration">Fade duration of the others audios from 0 to their original volume.</param>
        public void RestoreFromAudioOverride(float fadeDuration = 0.0f)
        {
            // Cannot restore if the stack is empty
            if (_stackAudioOverrides.Count == 0)
                return;

            // This takes the most recent override only; earlier ones stay on the stack.
            Dictionary<AudioController, float> dictionaryFromStack = _stackAudioOverrides.Pop();

            foreach (KeyValuePair<AudioController, float> keyValue in dictionaryFromStack)
            {
                // This audio on override was already playing and needs to be stopped
                if (Mathf.Approximately(keyValue.Value, 0))
                {
                    // This is the audio that was started by the override; it fades to 0 and then
                    // stops.
                    StartFade(keyValue.Key, 0.0f, fadeDuration, true);
                }

                // This audio was playing before and need to return
                else
                {
                    // This audio fades back to the volume it had when the override began.
                    StartFade(keyValue.Key, keyValue.Value, fadeDuration, false);
                }
            }
        }

        /// <summary>
        /// Stop an audio.
        /// </summary>
        /// <param name="audioController">The audio controller that was published when the audio was loaded.</param>
        public void StopAudio(AudioController audioController)
        {
            audioController.AudioSource.Stop();
        }

        /// <summary>
        /// Pause an audio.
        /// </summary>
        /// <param name="audioController">The audio controller that was published when the audio was loaded.</param>
        public void PauseAudio(AudioController audioController)
        {
            audioController.AudioSource.Pause();
        }

        /// <summary>
        /// Unpause an audio.
        /// </summary>
        /// <param name="audioController">The audio controller that was published when the audio was loaded.</param>
        public void UnPauseAudio(AudioController audioController)
        {
            audioController.AudioSource.UnPause();
        }

        /// <summary>
        /// Set one audio volume.
        /// </summary>
        /// <param name="audioController">The audio controller that was published when the audio was loaded.</param>
        /// <param name="volume">the new volume (between 0.0f and 1.0f).</param>
        public void SetAudioVolume(AudioController audioController, float volume)
        {
            audioController.OwnVolume = volume;

            // To SoundFX the volume is multiplied by global SoundFX volume
            if (_dictionarySoundFX.ContainsKey(audioController))
            {
                audioController.AudioSource.volume = volume * audioController.MaxVolume * VolumeSoundFX;
            }

            // To Music the volume is multiplied by global Music volume
            else if (_dictionaryMusic.ContainsKey(audioController))
            {
                audioController.AudioSource.volume = volume * audioController.MaxVolume * VolumeMusic;
            }

            else
            {
            }
        }

        /// <summary>
        /// Start a fade of an audio volume.
        /// </summary>
        /// <param name="audioController">The audio controller that was published when the audio was loaded.</param>
        /// <param name="targetVolume">Target volume of the fade.</param>
        /// <param name="duration">The duration of the fade.</param>
        /// <param name="stopWhenFinished">If the audio should be stopped when the fade is over.</param>
        public void StartFade(AudioController audioController, float targetVolume, float duration, bool stopWhenFinished = false)
        {
            // A controller in neither dictionary is scaled by the music volume.
            float volumeControl = _volumeMusic;

            if (_dictionarySoundFX.ContainsKey(audioController))
                volumeControl = _volumeSoundFX;

            // The new fade replaces any fade still running on this audio
            _activeAudioFades.RemoveAll(fade => fade.AudioController == audioController);

            // Zero or negative durations apply at once and are never queued, which keeps the
            // division in Update away from zero.
            if (Mathf.Approximately(duration, 0) || duration < 0)
            {
                // Instant effect
                audioController.OwnVolume = targetVolume;
                audioController.AudioSource.volume = audioController.MaxVolume * targetVolume * volumeControl;

                if (stopWhenFinished)
                {
                    StopAudio(audioController);
                }
            }
            else
            {
                // The Fade captures the current Volume as its start when it is constructed here.
                _activeAudioFades.Add(new Fade(audioController, targetVolume, duration, stopWhenFinished));
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Load an audio.
        /// </summary>
        /// <param name="audioName">The audio name.</param>
        /// <param name="dictionary">The dictionary to store the data.</param>
        /// <param name="is2D">Is the audio 2D or 3D.</param>
        /// <param name="maxVolume">The max volume for the audio.</param>
        /// <returns>AudioController recently created for the audio.</returns>
        private AudioController LoadAudioInternal(string audioName, ref Dictionary<AudioController, AudioSource> dictionary, bool is2D, float maxVolume = 1.0f)
        {
            // Load audio from the Resources folder
            AudioClip loadedAudioClip = Resources.Load<AudioClip>(audioName);
            // Every load creates its own GameObject and AudioSource, even for a name that is
            // already loaded.
            GameObject newAudioObject = new GameObject("Audio " + audioName);
            AudioSource audioSource = newAudioObject.AddComponent<AudioSource>();
            audioSource.clip = loadedAudioClip;
            // The source stays silent until PlayAudio or a fade plays it.
            audioSource.playOnAwake = false;

            // Set if is 2D or 3D
            audioSource.spatialBlend = is2D ? 0 : 1;

            // Create AudioController to send back to caller
            AudioController newAudioController = new AudioController(audioSource, audioName, maxVolume);

            // Register the AudioController on Dictionary
            dictionary.Add(newAudioController, audioSource);

            return newAudioController;
        }

        #endregion

        #region Internal class

        /// <summary>
        /// Internal class that stores the fade values.
        /// </summary>
        private class Fade
        {
            /// <summary>
            /// This class holds one running volume fade; at most one exists per controller, because
            /// StartFade removes any earlier fade first.
            /// </summary>
            private AudioController _audioController;
            private float _startVolume;
            private float _targetVolume;
            private float _duration;
            private bool _stopWhenFinished;
            private float _startTime;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="audioController">The audio controller.</param>
            /// <param name="targetVolume">The target volume of the fade.</param>
            /// <param name="duration">The duration of the fade.</param>
            /// <param name="stopWhenFinished">If the audio should be stopped when the fade is finished.</param>
            public Fade(AudioController audioController, float targetVolume, float duration, bool stopWhenFinished)
            {
                _audioController = audioController;
                // The start volume is read at construction, so the fade runs from whatever level
                // the audio has at that moment.
                _startVolume = audioController.Volume;
                _targetVolume = targetVolume;
                _duration = duration;
                _stopWhenFinished = stopWhenFinished;
                // This uses the same clock as Update, which measures elapsed time against it.
                _startTime = Time.realtimeSinceStartup;
            }

            /// <summary>
            /// Gets the audio controller.
            /// </summary>
            public AudioController AudioController
            {
                get { return _audioController; }
            }

            /// <summary>
            /// Gets the start volume.
            /// </summary>
            public float StartVolume
            {
                get { return _startVolume; }
            }

            /// <summary>
            /// Gets the target volume.
            /// </summary>
            public float TargetVolume
            {
                get { return _targetVolume; }
            }

            /// <summary>
            /// Gets the fade duration.
            /// </summary>
            public float Duration
            {
                get { return _duration; }
            }

            /// <summary>
            /// Gets the start time of the fade.
            /// </summary>
            public float StartTime
            {
                get { return _startTime; }
            }

            /// <summary>
            /// Gets a value indicating whether the audio is to be stopped when the fade is finished..
            /// </summary>
            public bool StopWhenFinished
            {
                get { return _stopWhenFinished; }
            }
        }

        #endregion
    }
}
