using Game.UI;
using TaldeNor.Audio;
using TaldeNor.UI;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Menus
{
    public class OptionsTests : MenuFixture
    {
        private static MenuOptionsScreenView OpenOptions()
        {
            StartMenus();
            Click(MainMenu.ButtonOptions);
            return (MenuOptionsScreenView)MenuOptionsScreenController.ScreenController.View;
        }

        [Theory]
        [InlineData("Sound")]
        [InlineData("Music")]
        [InlineData("Notifications")]
        public void AToggleTurnsItsSavedSettingAndVolumeOff(string setting)
        {
            MenuOptionsScreenView options = OpenOptions();
            var toggle = (ControlInput)typeof(MenuOptionsScreenView).GetProperty("Toggle" + setting).GetValue(options);

            Click(toggle);

            var saved = Saved().Settings;
            Assert.Equal(new[] { setting != "Sound", setting != "Music", setting != "Notifications" }, new[] { saved.Sound, saved.Music, saved.Notifications });
            Assert.Equal(new[] { setting == "Sound" ? 0f : 1f, setting == "Music" ? 0f : 1f }, new[] { AudioManager.Instance.VolumeSoundFX, AudioManager.Instance.VolumeMusic });
            Assert.Equal("OFF", TextOf(options, "_textToggle" + setting));
            Assert.Same(GetField<UnityEngine.Sprite>(options, "_spriteButtonOff"), toggle.GetComponent<Image>().overrideSprite);
        }

        [Theory]
        [InlineData("ButtonRateUs", "Application.OpenURL: market://details?id=")]
        [InlineData("ButtonContactUs", "Application.OpenURL: mailto:support@driftracing.example?subject=Drift%20Racing%201.0%20Feedback")]
        public void RateAndContactOpenTheStoreAndTheMail(string button, string opened)
        {
            MenuOptionsScreenView options = OpenOptions();

            Click((ControlInput)typeof(MenuOptionsScreenView).GetProperty(button).GetValue(options));

            Assert.Contains(Log, line => line.StartsWith("Log: " + opened));
        }
    }
}
