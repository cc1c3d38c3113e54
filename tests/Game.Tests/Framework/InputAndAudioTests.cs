using System.Collections.Generic;
using TaldeNor.Audio;
using TaldeNor.Bindings;
using TaldeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests.Framework
{
    public class InputAndAudioTests : FrameworkTest
    {
        private readonly AudioManager _audio;

        public InputAndAudioTests()
        {
            _audio = Create<AudioManager>();
            Create<AudioManagerBindings>();
            Host.RunFrame();
        }

        /// <summary>A screen loaded with its music, the music loaded in the AudioManager.</summary>
        private (T screen, AudioController music) LoadWithMusic<T>(string music) where T : TestScreen, new()
        {
            T screen = Load<T>();
            screen.Music = music;
            return (screen, _audio.LoadMusic(music));
        }

        [Fact]
        public void AClickOnAControlRaisesItsEventAndPlaysTheSoundRegisteredForItsAction()
        {
            AudioController button = _audio.LoadSoundFX("Audio/SFX/UI/Button", true);
            AudioController back = _audio.LoadSoundFX("Audio/SFX/UI/ButtonBack", true);
            AudioManagerBindings.Instance.RegisterOnGlobalInputClickAudio(ButtonActionId.Button, button);
            AudioManagerBindings.Instance.RegisterOnGlobalInputClickAudio(ButtonActionId.ButtonBack, back);
            ControlInput control = Create<ControlInput>();
            control.ActionOnClick = ButtonActionId.Button;
            var clicked = new List<IControlInput>();
            control.OnInputClickEvent += (input, data) => clicked.Add(input);

            var pointer = new PointerEventData(EventSystem.current);
            ExecuteEvents.Execute(control.gameObject, pointer, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(control.gameObject, pointer, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(control.gameObject, pointer, ExecuteEvents.pointerClickHandler);

            Assert.Equal(new IControlInput[] { control }, clicked);
            Assert.True(button.AudioSource.isPlaying);
            Assert.False(back.AudioSource.isPlaying);
        }

        [Fact]
        public void TheGlobalVolumesScaleEachAudiosOwnMaximum()
        {
            AudioController music = _audio.LoadMusic("Audio/Music/Menu", 0.8f);
            AudioController effect = _audio.LoadSoundFX("Audio/SFX/UI/Button", true, 0.5f);
            _audio.PlayAudio(music, true);

            _audio.VolumeMusic = 0.5f;
            _audio.VolumeSoundFX = 0f;
            _audio.PlayAudio(effect);

            Assert.Equal(0.4f, music.AudioSource.volume, 3);
            Assert.Equal(0f, effect.AudioSource.volume);
            Assert.True(music.AudioSource.loop);
        }

        [Fact]
        public void EachScreensMusicFadesInWithItAndOutWhenAnotherIsPushedOver()
        {
            var (menu, menuMusic) = LoadWithMusic<ScreenA>("Audio/Music/Menu");
            var (garage, garageMusic) = LoadWithMusic<ScreenB>("Audio/Music/Garage");

            Show(menu, 5, duration: 0.4f);
            Assert.InRange(menuMusic.AudioSource.volume, 0f, 0.2f);
            RunSeconds(0.5f);
            Assert.Equal(1f, menuMusic.AudioSource.volume);

            Show(garage, 5, duration: 0.4f);
            RunSeconds(0.5f);
            Assert.Equal(1f, garageMusic.AudioSource.volume);
            Assert.False(menuMusic.AudioSource.isPlaying);

            Screens.CloseScreen(garage, null, 0.4f);
            RunSeconds(0.5f);
            Assert.True(menuMusic.AudioSource.isPlaying);
            Assert.False(garageMusic.AudioSource.isPlaying);
        }

        [Fact]
        public void APopupWhoseMusicOverridesSilencesTheOthersUntilItCloses()
        {
            var (menu, menuMusic) = LoadWithMusic<ScreenA>("Audio/Music/Menu");
            var (reward, rewardMusic) = LoadWithMusic<ScreenB>("Audio/Music/Reward");
            reward.MusicOverrides = true;
            Show(menu, 5);

            Screens.ShowScreenPopup(reward, new ScreenManager.ShowParametersPopup(0, 0, 0.2f));
            RunSeconds(0.3f);
            _audio.VolumeMusic = 0f; // an ad mutes the game, then gives the sound back
            _audio.VolumeMusic = 1f;
            Assert.Equal(0f, menuMusic.AudioSource.volume);
            Assert.Equal(1f, rewardMusic.AudioSource.volume);

            Screens.CloseScreenPopup(null, 0.2f);
            RunSeconds(0.3f);
            Assert.Equal(1f, menuMusic.AudioSource.volume);
            Assert.Equal(0f, rewardMusic.AudioSource.volume);
        }

        [Theory]
        [InlineData(0.1f, 1)]
        [InlineData(0f, 0)]
        public void HoldingAControlRaisesTapAndHoldOnceUnlessItsDurationIsZero(float duration, int raised)
        {
            ControlInput control = Create<ControlInput>();
            control.TapAndHoldDuration = duration;
            int held = 0;
            control.OnInputTapAndHoldEvent += (input, data) => held++;

            ExecuteEvents.Execute(control.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            RunSeconds(0.3f);

            Assert.Equal(raised, held);
        }

        [Fact]
        public void BlockingAViewsInputKeepsEachControlsStateToRestore()
        {
            ScreenA screen = Load<ScreenA>();
            ControlInput control = new GameObject("Button", typeof(ControlInput)).GetComponent<ControlInput>();
            control.transform.SetParent(screen.View.transform);
            screen.View.RecomputeRegisteredControlInputs();
            screen.View.RegisterControlInput(control.gameObject);

            screen.View.BlockInput();
            Assert.False(control.Enabled);
            screen.View.RestoreBlockedInput();
            Assert.True(control.Enabled);
        }
    }
}
