using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Managers;
using TaldeNor.Audio;
using TaldeNor.Bindings;
using TaldeNor.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests.Data
{
    public class ServicesTests : DataTest
    {
        [Fact]
        public void EventsAndScreensReachTheAnalyticsWithTheFiveDimensions()
        {
            StartGame();
            Users.ModifyCoins(100);
            Users.CompleteTournamentRace(0);
            Users.RaceCounter = 3;

            AnalyticsManager.Instance.SendEventPopup("Open", "Shop");
            AnalyticsManager.Instance.SendScreen("MenuMain");

            GoogleAnalytics.Hit popup = GoogleAnalytics.Hits[GoogleAnalytics.Hits.Count - 2], screen = GoogleAnalytics.Hits.Last();
            Assert.Equal(new[] { "PopUp", "Open", "Shop" }, new[] { popup.Category, popup.Action, popup.Label });
            Assert.Equal("MenuMain", screen.Screen);
            string[] dimensions = { "1100", "5", "CarA", "T1_1_2", "3" };
            Assert.Equal(dimensions, popup.CustomDimensions);
            Assert.Equal(dimensions, screen.CustomDimensions);
        }

        [Fact]
        public void PausingSchedulesTheNotificationsAndResumingCancelsThem()
        {
            StartGame();
            Create<LocalNotificationsManager>();
            Users.TryModifyFuel(-2);
            DateTime now = DateTime.Now, evening = DateTime.Today.AddHours(18);

            Host.SendApplicationPause(true);

            Assert.Equal(3, LocalNotifications.Scheduled.Count);
            AssertScheduled(0, now, now.AddMinutes(20), GlobalConstants.NotificationRelevantFuel);
            AssertScheduled(1, now, evening.AddDays(1), GlobalConstants.NotificationVisibilityD1);
            AssertScheduled(2, now, evening.AddDays(3), GlobalConstants.NotificationVisibilityD3);
            Host.SendApplicationPause(false);
            Assert.Empty(LocalNotifications.Scheduled);
            Users.UserSettingsNotifications = false;
            Host.SendApplicationPause(true);
            Assert.Empty(LocalNotifications.Scheduled);
        }

        [Theory]
        [InlineData(12.5, 12.5)]
        [InlineData(23.5, 33)]
        [InlineData(3, 9)]
        public void AFullTankAtNightIsNotifiedAtNineInTheMorning(double fullAtHour, double notifiedAtHour)
        {
            StartGame();
            Create<LocalNotificationsManager>();
            Users.TryModifyFuel(-2);
            DateTime tomorrow = DateTime.Today.AddDays(1), now = DateTime.Now;
            Profile.LastRefillDate = tomorrow.AddHours(fullAtHour).AddMinutes(-20);

            Host.SendApplicationPause(true);

            AssertScheduled(0, now, tomorrow.AddHours(notifiedAtHour), GlobalConstants.NotificationRelevantFuel);
        }

        [Fact]
        public void LoadsEveryClipAndRegistersTheButtonSounds()
        {
            AudioManager audio = Create<AudioManager>();
            AudioManagerBindings bindings = Create<AudioManagerBindings>();

            Sounds.LoadData();

            var clips = GetField<Dictionary<AudioController, AudioSource>>(audio, "_dictionarySoundFX")
                .Concat(GetField<Dictionary<AudioController, AudioSource>>(audio, "_dictionaryMusic")).ToList();
            Assert.Equal(33, clips.Count);
            Assert.All(clips, clip => Assert.Equal(Path.GetFileName(clip.Key.AudioName), clip.Value.clip.name));
            var clicks = GetField<Dictionary<ButtonActionId, AudioController>>(bindings, "_audiosOnGlobalInputClick");
            Assert.Equal(7, clicks.Count);
            Assert.Same(Sounds.AudioButtonBack, clicks[ButtonActionId.ButtonBack]);
            Assert.Same(Sounds.AudioGarageBuy, clicks[ButtonActionId.ButtonBuy]);
            Assert.Same(Sounds.AudioVsStart, clicks[ButtonActionId.ButtonStartRace]);
        }

        private static void AssertScheduled(int index, DateTime now, DateTime at, string text)
        {
            int seconds = (int)(at - now).TotalSeconds;
            Assert.InRange(LocalNotifications.Scheduled[index].Seconds, seconds - 2, seconds);
            Assert.Equal(text, LocalNotifications.Scheduled[index].Text);
        }
    }
}
