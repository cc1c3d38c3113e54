// Stand-in for the Google Analytics service the game reports to: it keeps the hits it receives (events and
// screens, with the custom dimensions of each) and writes each one to the log. Nothing leaves the machine.
using System.Collections.Generic;
using UnityEngine;

public static class GoogleAnalytics
{
    public class Hit
    {
        public string Screen;
        public string Category;
        public string Action;
        public string Label;
        public string[] CustomDimensions;
    }

    public static readonly List<Hit> Hits = new List<Hit>();

    public static void LogEvent(string category, string action, string label, IList<string> customDimensions)
    {
        Send(new Hit { Category = category, Action = action, Label = label, CustomDimensions = Copy(customDimensions) },
            "event " + category + " / " + action + " / " + label);
    }

    public static void LogScreen(string screen, IList<string> customDimensions)
    {
        Send(new Hit { Screen = screen, CustomDimensions = Copy(customDimensions) }, "screen " + screen);
    }

    private static string[] Copy(IList<string> dimensions) { return new List<string>(dimensions).ToArray(); }

    private static void Send(Hit hit, string text)
    {
        Hits.Add(hit);
        Debug.Log("Analytics: " + text + " [" + string.Join(", ", hit.CustomDimensions) + "]");
    }
}
