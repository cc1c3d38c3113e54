using UnityEngine;

namespace Game.Start
{
    /// <summary>
    /// Starts the game as the Unity player would: the first scene's objects, then frames; the device sends the
    /// application to the background and back once; then the player quits (PlayerPrefs are written).
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            StartScene.Load();
            Host.RunSeconds(5f);

            Host.SendApplicationPause(true);
            Host.RunFrame();
            Host.SendApplicationPause(false);
            Host.RunSeconds(1f);

            Host.Quit();
        }
    }
}
