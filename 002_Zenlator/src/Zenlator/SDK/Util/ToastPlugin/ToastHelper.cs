using UnityEngine;

namespace Zenlator.SDK.Util.ToastPlugin
{
    /// <summary>
    /// Shows a short message over the app for a short or long time. The device's toast here is the
    /// engine's log line "Toast: text".
    /// </summary>
    public static class ToastHelper
    {
        public static void ShowToast(string text, bool longDuration = false)
        {
            Debug.Log("Toast: " + text);
        }
    }
}
