// Stand-in for the device's local-notification service: it keeps the notifications scheduled (seconds from now and
// text), drops them all on cancel, and writes both to the log. Nothing is shown.
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotifications
{
    public class Notification
    {
        public int Seconds;
        public string Text;
    }

    public static readonly List<Notification> Scheduled = new List<Notification>();

    public static void Schedule(int seconds, string text)
    {
        Scheduled.Add(new Notification { Seconds = seconds, Text = text });
        Debug.Log("Local notification scheduled in " + seconds + " s: " + text);
    }

    public static void CancelAll()
    {
        Scheduled.Clear();
        Debug.Log("Local notifications cancelled");
    }
}
