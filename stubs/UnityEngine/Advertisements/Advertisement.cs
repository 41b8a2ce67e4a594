// Stand-in for Unity Ads (UnityEngine.Advertisements): supported, ready once initialized, and an ad that is shown finishes at once
// (its result callback gets ShowResult.Finished before Show returns); before Initialize, Show fails.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported => true;

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode = false)
        {
            isInitialized = true;
            Debug.Log(string.Format("Advertisement -- initialized for game {0}{1}", gameId, testMode ? " (test mode)" : string.Empty));
        }

        public static bool IsReady(string placementId = null)
        {
            return isInitialized;
        }

        public static void Show(string placementId, ShowOptions showOptions = null)
        {
            ShowResult result = isInitialized ? ShowResult.Finished : ShowResult.Failed;
            Debug.Log(string.Format("Advertisement -- ad {0} shown: {1}", placementId, result));
            showOptions?.resultCallback?.Invoke(result);
        }
    }
}
