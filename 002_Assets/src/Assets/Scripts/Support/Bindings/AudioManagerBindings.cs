using System.Collections.Generic;
using TaldeNor.Audio;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TaldeNor.Bindings
{
    /// <summary>
    /// Manager class for binding the AudioManager with other singletons, ex.: ScreenManager.
    /// </summary>
    public class AudioManagerBindings : Singleton<AudioManagerBindings>
    {
        #region Private members

        // Audios to play on Input down in all scene
        private Dictionary<ButtonActionId, AudioController> _audiosOnGlobalInputDown;

        // Audios to play on Input up in all scene
        private Dictionary<ButtonActionId, AudioController> _audiosOnGlobalInputUp;

        // Audios to play on Input click in all scene
        private Dictionary<ButtonActionId, AudioController> _audiosOnGlobalInputClick;

        #endregion

        #region Basic methods

        /// <summary>
        /// Called on Awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // The lookups are keyed by action id, so each action holds at most one audio per input
            // phase.
            _audiosOnGlobalInputDown = new Dictionary<ButtonActionId, AudioController>();
            _audiosOnGlobalInputUp = new Dictionary<ButtonActionId, AudioController>();
            _audiosOnGlobalInputClick = new Dictionary<ButtonActionId, AudioController>();
        }

        /// <summary>
        /// Initialize the class.
        /// </summary>
        private void Start()
        {
            // Subscribing in Start runs after every Awake in the scene, so ScreenManager.Instance
            // is already set.
            ScreenManager.Instance.OnScreenTransitionRequest += OnScreenTransitionRequest;
            ControlInput.OnGlobalInputDown += OnGlobalInputDown;
            ControlInput.OnGlobalInputUp += OnGlobalInputUp;
            ControlInput.OnGlobalInputClick += OnGlobalInputClick;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Register an audio to be played on Down action of specified button action id on all screens.
        /// This audio will not be played automatically by ControlInput.
        /// </summary>
        /// <param name="actionId">The button action id.</param>
        /// <param name="audioController">The audio controller.</param>
        public void RegisterOnGlobalInputDownAudio(ButtonActionId actionId, AudioController audioController)
        {
            // The indexer replaces any audio already registered for this action rather than
            // throwing.
            _audiosOnGlobalInputDown[actionId] = audioController;
        }

        /// <summary>
        /// Register an audio to be played on Up action of specified button action id on all screens.
        /// This audio will not be played automatically by ControlInput.
        /// </summary>
        /// <param name="actionId">The button action id.</param>
        /// <param name="audioController">The audio controller.</param>
        public void RegisterOnGlobalInputUpAudio(ButtonActionId actionId, AudioController audioController)
        {
            // A second registration for the same action replaces the first.
            _audiosOnGlobalInputUp[actionId] = audioController;
        }

        /// <summary>
        /// Register an audio to be played on Click action of specified button action id on all screens.
        /// This audio will not be played automatically by ControlInput.
        /// </summary>
        /// <param name="actionId">The button action id.</param>
        /// <param name="audioController">The audio controller.</param>
        public void RegisterOnGlobalInputClickAudio(ButtonActionId actionId, AudioController audioController)
        {
            // A second registration for the same action replaces the first.
            _audiosOnGlobalInputClick[actionId] = audioController;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Callback received on screen transition.
        /// </summary>
        /// <param name="screenControllerIn">The screen controller transitioning in.</param>
        /// <param name="screenControllerOut">The screen controller transitioning out.</param>
        /// <param name="duration">The duration of the transition.</param>
        /// <param name="isCloseScreen">Whether the transition comes from a close screen request, or just a normal transition to another screen</param>
        private void OnScreenTransitionRequest(ScreenController screenControllerIn, ScreenController screenControllerOut, float duration, bool isCloseScreen)
        {
            // Get the audios controllers
            AudioController audioControllerIn = screenControllerIn != null ? (string.IsNullOrEmpty(screenControllerIn.AudioName) ? null : AudioManager.Instance.GetMusic(screenControllerIn.AudioName)) : null;
            // The result is null when the screen is absent, has no AudioName, or no music is
            // loaded under that name.
            AudioController audioControllerOut = screenControllerOut != null ? (string.IsNullOrEmpty(screenControllerOut.AudioName) ? null : AudioManager.Instance.GetMusic(screenControllerOut.AudioName)) : null;

            // Don't transition if both screen has same audio
            if (audioControllerIn == audioControllerOut && audioControllerIn != null)
                return;

            // Handle audio for In screen
            if (screenControllerIn != null && !string.IsNullOrEmpty(screenControllerIn.AudioName))
            {
                // This audio override others?
                if (screenControllerIn.AudioOverrides)
                {
                    // Reaching an override screen by closing another screen pushes no new
                    // override. Only a normal transition into it does.
                    if (!isCloseScreen)
                    {
                        // Play the audio saving the other audios on stack
                        AudioManager.Instance.PlayMusicAudioOverride(audioControllerIn, screenControllerIn.AudioVolume, duration);
                    }
                }

                // This audio not override others
                else
                {
                    // The audio is not yet playing (normal transition now to In Screen), start silent and fade in
                    AudioManager.Instance.PlayAudio(audioControllerIn, screenControllerIn.AudioLoop, 0.0f);
                    // The audio starts silent and then fades to the screen's volume over the
                    // transition. A duration of 0 sets the volume at once.
                    AudioManager.Instance.StartFade(audioControllerIn, screenControllerIn.AudioVolume, duration);
                }
            }

            // Handle audio for Out screen
            if (screenControllerOut != null && !string.IsNullOrEmpty(screenControllerOut.AudioName))
            {
                // The audio of Out Screen overrides did finish?
                if (screenControllerOut.AudioOverrides)
                {
                    // If ended by closing, restore all audios to previous state (restore from stack)
                    if (isCloseScreen)
                    {
                        // The override is undone only when its screen closes. A normal transition
                        // away leaves the stack as it is.
                        AudioManager.Instance.RestoreFromAudioOverride(duration);
                    }
                }

                // The audio of Out Screen don't overrides others
                else
                {
                    // Fade and stop the audio of Out Screen
                    AudioManager.Instance.StartFade(audioControllerOut, 0, duration, true);
                }
            }
        }

        /// <summary>
        /// Callback received on global input down.
        /// </summary>
        /// <param name="controlInput">The controlInput.</param>
        /// <param name="eventData">The pointer event data.</param>
        private void OnGlobalInputDown(IControlInput controlInput, PointerEventData eventData)
        {
            // The cast throws InvalidCastException for any IControlInput that is not a
            // ControlInput.
            ButtonActionId actionId = ((ControlInput)controlInput).ActionOnDown;
            if (actionId != ButtonActionId.None)
            {
                if (_audiosOnGlobalInputDown.ContainsKey(actionId))
                {
                    // This uses PlayAudio defaults: no loop, full volume, no delay, and the clip
                    // restarts if it is already playing.
                    AudioManager.Instance.PlayAudio(_audiosOnGlobalInputDown[actionId]);
                }
            }
        }

        /// <summary>
        /// Callback received on global input up.
        /// </summary>
        /// <param name="controlInput">The controlInput.</param>
        /// <param name="eventData">The pointer event data.</param>
        private void OnGlobalInputUp(IControlInput controlInput, PointerEventData eventData)
        {
            ButtonActionId actionId = ((ControlInput)controlInput).ActionOnUp;
            if (actionId != ButtonActionId.None)
            {
                if (_audiosOnGlobalInputUp.ContainsKey(actionId))
                {
                    // PlayAudio restarts the clip if it is already playing.
                    AudioManager.Instance.PlayAudio(_audiosOnGlobalInputUp[actionId]);
                }
            }
        }

        /// <summary>
        /// Callback received on global input click.
        /// </summary>
        /// <param name="controlInput">The controlInput.</param>
        /// <param name="eventData">The pointer event data.</param>
        private void OnGlobalInputClick(IControlInput controlInput, PointerEventData eventData)
        {
            ButtonActionId actionId = ((ControlInput)controlInput).ActionOnClick;
            if (actionId != ButtonActionId.None)
            {
                if (_audiosOnGlobalInputClick.ContainsKey(actionId))
                {
                    // PlayAudio restarts the clip if it is already playing.
                    AudioManager.Instance.PlayAudio(_audiosOnGlobalInputClick[actionId]);
                }
            }
        }

        #endregion
    }
}
