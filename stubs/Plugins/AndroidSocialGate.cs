// Stand-in for the Android Native plug-in's AndroidSocialGate (the system's share and mail sheets): SendMail composes
// a mailto: address and opens it through Application.OpenURL.
using System;
using UnityEngine;

public static class AndroidSocialGate
{
    public static void SendMail(string caption, string message, string subject, string recipients, Texture2D image)
    {
        Application.OpenURL("mailto:" + recipients + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(message));
    }
}
