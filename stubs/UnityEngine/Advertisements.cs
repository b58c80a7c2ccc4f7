// Stand-in for Unity Ads (UnityEngine.Advertisements; service not available here): an ad service,
// plain: always ready; a show is logged with "[Ads]" and its result comes back on a later frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public string gamerSid { get; set; }
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        // Test hook: how the next shown ad ends (a viewer may skip it or it may fail).
        public static ShowResult NextResult { get; set; } = ShowResult.Finished;

        public static bool IsReady() => true;
        public static void Show(string placementId) => Show(placementId, null);

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("[Ads] show " + (placementId ?? "default") + (options?.gamerSid != null ? " for " + options.gamerSid : ""));
            Action<ShowResult> callback = options?.resultCallback;
            if (callback == null) return;
            Engine.Later(() =>
            {
                ShowResult result = NextResult;
                Debug.Log("[Ads] " + (placementId ?? "default") + " " + result);
                callback(result);
            });
        }
    }
}
