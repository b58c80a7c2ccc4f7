// Stand-in for the Google Analytics v4 Unity plugin and the UnityAndroidExtras toast helper: they
// log what they are given.
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Debug.Log("[GA] " + eventCategory + " " + eventAction + " " + eventLabel + " " + value);
    }
}

public class UnityAndroidExtras
{
    public static readonly UnityAndroidExtras instance = new UnityAndroidExtras();

    public void makeToast(string text, int length)
    {
        Debug.Log("[Toast] " + text);
    }
}
