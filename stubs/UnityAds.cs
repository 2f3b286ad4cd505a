// Stand-in for Unity Ads (UnityEngine.Advertisements): an ad is always ready and its showing answers the result
// that the stand-in is set to, Finished unless a test sets another.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        // Not Unity's: the result that every ad answers.
        public static ShowResult StandInResult { get; set; } = ShowResult.Finished;

        public static bool IsReady(string placementId) => true;
        public static void Show(string placementId, ShowOptions showOptions) => showOptions.resultCallback?.Invoke(StandInResult);
    }
}
