// Stand-in for the Heyzap ads SDK: no ad network is reached. No ad is available unless the
// environment variable HEYZAP_STUB_AD is "complete" or "incomplete" (or a test calls
// HeyzapAds.SetStubAd); a shown ad then reports through the registered display listener.
using System;
using System.Collections.Generic;

namespace Heyzap
{
    public static class HeyzapAds
    {
        static readonly string s_setting = Environment.GetEnvironmentVariable("HEYZAP_STUB_AD");
        internal static bool Available = s_setting == "complete" || s_setting == "incomplete";
        internal static bool Completes = s_setting == "complete";

        /// <summary>Every ad shown, "incentivized" or "interstitial", oldest first.</summary>
        public static readonly List<string> Shown = new List<string>();

        /// <summary>Makes an ad available or not, and says whether a rewarded one is watched to the end.</summary>
        public static void SetStubAd(bool available, bool completes) { Available = available; Completes = completes; }

        public static void Start(string publisherId, int options) => Console.Error.WriteLine("Heyzap: started, ads " + (Available ? "available" : "unavailable"));
        public static void HideDebugLogs() { }
        public static void HideThirdPartyDebugLogs() { }
        public static void PauseExpensiveWork() { }
        public static void ResumeExpensiveWork() { }
    }

    /// <summary>What the three ad kinds share: a display listener per kind and the availability.</summary>
    public class HZAd<TKind>
    {
        public delegate void AdDisplayListener(string state, string tag);
        static AdDisplayListener s_listener;

        public static void SetDisplayListener(AdDisplayListener listener) => s_listener = listener;
        public static void Fetch() { }
        public static bool IsAvailable() => HeyzapAds.Available;

        protected static void Report(string state)
        {
            Console.Error.WriteLine("Heyzap: " + state);
            s_listener?.Invoke(state, "default");
        }

        protected static void ShowAd(string kind, params string[] states)
        {
            if (!HeyzapAds.Available) { Report("failed"); return; }
            HeyzapAds.Shown.Add(kind);
            foreach (var state in states) Report(state);
        }
    }

    public class HZIncentivizedAd : HZAd<HZIncentivizedAd>
    {
        public static void Show() => ShowAd("incentivized", "show", HeyzapAds.Completes ? "incentivized_result_complete" : "incentivized_result_incomplete", "hide");
    }

    public class HZInterstitialAd : HZAd<HZInterstitialAd>
    {
        public static void Show() => ShowAd("interstitial", "show", "hide");
    }

    public class HZBannerShowOptions
    {
        public const string POSITION_TOP = "top";
        public const string POSITION_BOTTOM = "bottom";
        public string Position = POSITION_BOTTOM;
    }

    public class HZBannerAd : HZAd<HZBannerAd>
    {
        public static void ShowWithOptions(HZBannerShowOptions options) => Report(HeyzapAds.Available ? "loaded" : "error");
    }
}
