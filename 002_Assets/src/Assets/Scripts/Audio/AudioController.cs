/*
 * Pairs an AudioSource with a name and a maximum volume, and reports the source's current volume
 * as a fraction of that maximum.
 */
using TaldeNor.DesignPatterns;
using UnityEngine;

namespace TaldeNor.Audio
{
    public class AudioController
    {
        private AudioSource _audioSource = null;
        private string _audioName;

        public float MaxVolume { get; set; }

        // Volume of the audio itself, before the global volume of its kind scales it
        public float OwnVolume { get; set; } = 1.0f;
        
        public AudioController(AudioSource audioSource, string audioName, float maxVolume)
        {
            _audioSource = audioSource;
            _audioName = audioName;
            MaxVolume = maxVolume;
        }

        public AudioSource AudioSource => _audioSource;

        public string AudioName => _audioName;

        /// <summary>
        /// Normalizes the source volume against MaxVolume, e.g. 0.4 / 0.8 gives 0.5; a MaxVolume
        /// near zero yields 0 rather than dividing by zero.
        /// </summary>
        public float Volume => Mathf.Approximately(MaxVolume, 0) ? 0 : _audioSource.volume / MaxVolume;
    }
}
