// Stand-in for Unity Ads: an ad is always ready; showing it prints it and it finishes at once.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static int shownCount { get; private set; }

        /// <summary>
        /// True even if Advertisement.Initialize was never called, unlike Unity Ads.
        /// </summary>
        public static bool isInitialized { get { return true; } }

        public static bool IsReady() { return true; }

        public static bool IsReady(string placementId) { return true; }

        public static void Show() { Show(null, null); }

        public static void Show(string placementId, ShowOptions options)
        {
            shownCount++;
            Debug.Log("[ads] showing an ad" + (placementId == null ? "" : " " + placementId) + ": finished");
            if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
        }
    }
}
