using System;
using System.Linq;
using Game.Managers;
using TaldeNor.Audio;
using TaldeNor.UI;
using UnityEngine;

namespace Game.Start
{
    /// <summary>
    /// Starts the game as the Unity player would: the first scene's objects, then frames; the device sends the
    /// application to the background and back once (focus lost and paused, then resumed and focused); then the
    /// player quits (PlayerPrefs are written). What the game logged is on standard output; at the end, what stands
    /// on the screen.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            StartScene.Load();
            Host.RunSeconds(5f);

            Host.SendApplicationFocus(false);
            Host.SendApplicationPause(true);
            Host.RunFrame();
            Host.SendApplicationPause(false);
            Host.SendApplicationFocus(true);
            Host.RunSeconds(1f);

            Report();
            Host.Quit();
        }

        private static void Report()
        {
            DocumentManager documents = DocumentManager.Instance;
            UserManager user = UserManager.Instance;
            Console.WriteLine("Data: " + documents.CarClassesList.Count + " car classes, " + documents.RacesList.Count + " races, " + documents.TournamentsList.Count + " tournaments");
            Console.WriteLine("Profile: " + user.UserCoins + " coins, " + user.UserFuel + " fuel, car " + user.UserCarModel + ", tutorial " + user.CurrentTutorial);
            Console.WriteLine("Volumes: music " + AudioManager.Instance.VolumeMusic + ", sound " + AudioManager.Instance.VolumeSoundFX);
            ScreenManager screens = ScreenManager.Instance;
            foreach (ScreenController screen in UnityEngine.Object.FindObjectsOfType<ScreenController>().OrderBy(s => screens.GetScreenChannel(s)))
            {
                if (!screens.HasScreenFinishedLoading(screen))
                    Console.WriteLine("Still loading: " + screen.GetType().Name);
                else
                    Console.WriteLine("Shown on channel " + screens.GetScreenChannel(screen) + ": " + screen.GetType().Name);
            }
        }
    }
}
