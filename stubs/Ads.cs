// Stand-ins for the ad services, which are not rebuilt: Unity Ads (UnityEngine.Advertisements),
// AdMob (GoogleMobileAds.Api), AdColony and AppLovin. Nothing goes over the network; showing an ad
// prints a line.
using System;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        /// <summary>
        /// Always true here; in Unity Ads it is true only once an ad is ready.
        /// </summary>
        public static bool IsReady() => true;

        public static void Show() => Console.WriteLine("Unity Ads shown");
    }
}

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) => this;

            public AdRequest Build() => new AdRequest();
        }
    }

    public class InterstitialAd
    {
        bool loaded;

        public InterstitialAd(string adUnitId)
        {
        }

        /// <summary>
        /// Marks the ad loaded at once, ignoring the request; AdMob loads it asynchronously.
        /// </summary>
        public void LoadAd(AdRequest request) => loaded = true;

        public bool IsLoaded() => loaded;

        public void Show()
        {
            Console.WriteLine("AdMob interstitial shown");
            loaded = false;
        }
    }
}

namespace AdColony
{
    public class InterstitialAd
    {
    }

    public class AppOptions
    {
    }

    public class AdOptions
    {
    }

    public static class Ads
    {
        public static event Action<InterstitialAd> OnRequestInterstitial;

        public static void Configure(string appId, AppOptions appOptions, string[] zoneIds)
        {
        }

        public static void RequestInterstitialAd(string zoneId, AdOptions adOptions) => OnRequestInterstitial?.Invoke(new InterstitialAd());

        public static void ShowAd(InterstitialAd ad) => Console.WriteLine("AdColony ad shown");

        internal static void Clear() => OnRequestInterstitial = null;
    }
}

public static class AppLovin
{
    static bool preloaded;

    public static void InitializeSdk()
    {
    }

    public static void PreloadInterstitial(string placement) => preloaded = true;

    public static bool HasPreloadedInterstitial(string placement) => preloaded;

    public static void ShowInterstitial()
    {
        System.Console.WriteLine("AppLovin interstitial shown");
        preloaded = false;
    }

    internal static void Clear() => preloaded = false;
}
