/*
 * Loads two music tracks and 31 sound effects through AudioManager from resource paths, and keeps
 * the effect handles in static fields exposed by read-only getters. It then links seven global
 * button action ids to click sounds through AudioManagerBindings. Nothing is available until
 * LoadData has run.
 */
using TaldeNor.Audio;
using TaldeNor.Bindings;
using TaldeNor.DesignPatterns;
using TaldeNor.UI;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// A static holder with no instance. Every getter returns null, the default for these reference
    /// fields, until LoadData assigns them.
    /// </summary>
    public static class Sounds
    {
        /// <summary>
        /// The first thirteen fields hold clips from Audio/SFX/Game used during races; the rest,
        /// starting at _audioButton, come from Audio/SFX/UI.
        /// </summary>
        private static AudioController _audioNitroButtonSuccess;
        private static AudioController _audioNitroButtonFail;
        private static AudioController _audioUberNitroEnter;
        private static AudioController _audioUberNitroLoop;
        private static AudioController _audioUberNitroEnd;
        private static AudioController _audioSkid;
        private static AudioController _audioSlomo;
        private static AudioController _audioDriftStart;
        private static AudioController _audioDriftLoop;
        private static AudioController _audioCombo;
        private static AudioController _audioStartPassBy;
        private static AudioController _audioFinish;
        private static AudioController _audioFinishCar;
        /// <summary>
        /// The first six UI handles are the ones later registered as button click sounds, together
        /// with _audioVsStart.
        /// </summary>
        private static AudioController _audioButton;
        private static AudioController _audioButtonBack;
        private static AudioController _audioButtonChangeScreen;
        private static AudioController _audioButtonEnterVs;
        private static AudioController _audioButtonSelection;
        private static AudioController _audioGarageBuy;
        private static AudioController _audioLoopMotor;
        private static AudioController _audioResultCoins;
        private static AudioController _audioResultLose;
        private static AudioController _audioResultPanels;
        private static AudioController _audioResultPoints;
        private static AudioController _audioResultPointsLoop;
        private static AudioController _audioResultWin;
        private static AudioController _audioVsOutOfGas;
        private static AudioController _audioVsPanels;
        private static AudioController _audioVsStart;
        private static AudioController _audioPanel1;
        private static AudioController _audioPanel2;


        /// <summary>
        /// The getters only read, so the fields change only when LoadData runs again. Doing so
        /// reloads every clip and registers the buttons again.
        /// </summary>
        public static AudioController AudioNitroButtonSuccess { get { return _audioNitroButtonSuccess; } }
        public static AudioController AudioNitroButtonFail { get { return _audioNitroButtonFail; } }
        public static AudioController AudioUberNitroEnter { get { return _audioUberNitroEnter; } }
        public static AudioController AudioUberNitroLoop { get { return _audioUberNitroLoop; } }
        public static AudioController AudioUberNitroEnd { get { return _audioUberNitroEnd; } }
        /// <summary>
        /// The property name differs from its field: AudioSkidLoop returns the clip loaded from
        /// Audio/SFX/Game/Skid.
        /// </summary>
        public static AudioController AudioSkidLoop { get { return _audioSkid; } }
        public static AudioController AudioSlomo { get { return _audioSlomo; } }
        public static AudioController AudioDriftStart { get { return _audioDriftStart; } }
        public static AudioController AudioDriftLoop { get { return _audioDriftLoop; } }
        public static AudioController AudioCombo { get { return _audioCombo; } }
        public static AudioController AudioStartPassBy { get { return _audioStartPassBy; } }
        public static AudioController AudioFinish { get { return _audioFinish; } }
        public static AudioController AudioFinishCar { get { return _audioFinishCar; } }
        public static AudioController AudioButton { get { return _audioButton; } }
        public static AudioController AudioButtonBack { get { return _audioButtonBack; } }
        public static AudioController AudioButtonChangeScreen { get { return _audioButtonChangeScreen; } }
        public static AudioController AudioButtonEnterVs { get { return _audioButtonEnterVs; } }
        public static AudioController AudioButtonSelection { get { return _audioButtonSelection; } }
        public static AudioController AudioGarageBuy { get { return _audioGarageBuy; } }
        public static AudioController AudioLoopMotor { get { return _audioLoopMotor; } }
        public static AudioController AudioResultCoins { get { return _audioResultCoins; } }
        public static AudioController AudioResultLose { get { return _audioResultLose; } }
        public static AudioController AudioResultPanels { get { return _audioResultPanels; } }
        public static AudioController AudioResultPoints { get { return _audioResultPoints; } }
        public static AudioController AudioResultPointsLoop { get { return _audioResultPointsLoop; } }
        public static AudioController AudioVsOutOfGas { get { return _audioVsOutOfGas; } }
        public static AudioController AudioVsPanels { get { return _audioVsPanels; } }
        public static AudioController AudioVsStart { get { return _audioVsStart; } }
        /// <summary>
        /// AudioResultWin is listed after the vs getters, but it returns the result_win clip loaded
        /// from the UI folder.
        /// </summary>
        public static AudioController AudioResultWin { get { return _audioResultWin; } }
        public static AudioController AudioPanel1 { get { return _audioPanel1; } }
        public static AudioController AudioPanel2 { get { return _audioPanel2; } }

        public static object AudiomanagerBindings { get; private set; }

        public static void LoadData()
        {
            // The two music tracks are loaded with different float arguments (1.0 and 0.5), and
            // their return values are not kept, so this class exposes no music handles.
            AudioManager.Instance.LoadMusic("Audio/Music/Game", 1.0f);
            AudioManager.Instance.LoadMusic("Audio/Music/music_menu_loop_1", 0.5f);

            // Every effect is loaded with true as the second argument. The trailing float varies
            // per clip, from 0.15 for Skid up to 1.0 for most.
            _audioNitroButtonSuccess = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/NitroButtonSuccess", true, 0.5f);
            _audioNitroButtonFail = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/NitroButtonFail", true, 1.0f);
            _audioUberNitroEnter = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/UberNitroEnter", true, 1.0f);
            _audioUberNitroLoop = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/UberNitroLoop", true, 1.0f);
            _audioUberNitroEnd = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/UberNitroEnd", true, 0.6f);
            // Skid gets the lowest float of any effect here, 0.15.
            _audioSkid = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/Skid", true, 0.15f);
            _audioSlomo = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/Slomo", true, 1.0f);
            _audioDriftStart = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/DriftStart", true, 1.0f);
            _audioDriftLoop = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/DriftLoop", true, 0.8f);
            _audioCombo = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/Combo", true, 1.0f);
            _audioStartPassBy = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/StartPassBy", true, 1.0f);
            _audioFinish = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/Finish", true, 1.0f);
            _audioFinishCar = AudioManager.Instance.LoadSoundFX("Audio/SFX/Game/FinishCar", true, 1.0f);
            // UI clips use snake_case file names under Audio/SFX/UI, while the race clips above
            // use PascalCase under Audio/SFX/Game.
            _audioButton = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/button", true, 1.0f);
            _audioButtonBack = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/button_back", true, 1.0f);
            _audioButtonChangeScreen = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/button_change_screen", true, 1.0f);
            _audioButtonEnterVs = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/button_enter_vs", true, 1.0f);
            _audioButtonSelection = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/button_selection", true, 1.0f);
            _audioGarageBuy = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/garage_buy", true, 1.0f);
            _audioLoopMotor = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/loop_motor", true, 1.0f);
            // result_coins (0.5) and result_points_loop (0.4) are the UI clips loaded with a float
            // below 1.0.
            _audioResultCoins = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/result_coins", true, 0.5f);
            _audioResultLose = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/result_lose", true, 1.0f);
            _audioResultPanels = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/result_panels", true, 1.0f);
            _audioResultPoints = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/result_points", true, 1.0f);
            _audioResultPointsLoop = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/result_points_loop", true, 0.4f);
            _audioResultWin = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/result_win", true, 1.0f);
            _audioVsOutOfGas = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/vs_out_of_gas", true, 1.0f);
            _audioVsPanels = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/vs_panels", true, 1.0f);
            _audioVsStart = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/vs_start", true, 1.0f);
            _audioPanel1 = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/panel_1", true, 1.0f);
            _audioPanel2 = AudioManager.Instance.LoadSoundFX("Audio/SFX/UI/panel_2", true, 1.0f);
            
            // Registration comes after loading, so each handle has been assigned before it is
            // bound to its button id.
            Singleton<AudioManagerBindings>.Instance.RegisterOnGlobalInputClickAudio(ButtonActionId.Button, _audioButton);
            Singleton<AudioManagerBindings>.Instance.RegisterOnGlobalInputClickAudio(ButtonActionId.ButtonBack, _audioButtonBack);
            Singleton<AudioManagerBindings>.Instance.RegisterOnGlobalInputClickAudio(ButtonActionId.ButtonChangeScreen, _audioButtonChangeScreen);
            Singleton<AudioManagerBindings>.Instance.RegisterOnGlobalInputClickAudio(ButtonActionId.ButtonEnterVs, _audioButtonEnterVs);
            Singleton<AudioManagerBindings>.Instance.RegisterOnGlobalInputClickAudio(ButtonActionId.ButtonSelection, _audioButtonSelection);
            // Two ids map to differently named clips: ButtonBuy plays garage_buy, and
            // ButtonStartRace plays vs_start. Renaming either side needs both to be kept in step.
            Singleton<AudioManagerBindings>.Instance.RegisterOnGlobalInputClickAudio(ButtonActionId.ButtonBuy, _audioGarageBuy);
            Singleton<AudioManagerBindings>.Instance.RegisterOnGlobalInputClickAudio(ButtonActionId.ButtonStartRace, _audioVsStart);
        }
    }
}
