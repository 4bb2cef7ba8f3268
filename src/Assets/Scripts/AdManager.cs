/*
 * Sets up interstitial ads from AdColony, AdMob, AppLovin and Unity Ads, and picks which one to
 * show. Awake publishes the component through a static field, and Start calls InitializeAds, which
 * does nothing when the "remove-ads" preference is 1. Otherwise it configures and preloads the
 * networks, then schedules a LoadAds pass ten seconds later. ShowAds goes down a priority chain
 * that uses lastShow to prefer a network other than the previous one, and then schedules another
 * reload. The Force methods show one named network directly.
 */
using GoogleMobileAds.Api;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the last AdManager to wake is the one other scripts reach.
    /// </summary>
    public static AdManager instance;
    /// <summary>
    /// Name of the network shown last, compared by ShowAds to rotate networks; null until the first
    /// show.
    /// </summary>
    private string lastShow;
    /// <summary>
    /// Filled by the OnRequestInterstitial callback; stays null until AdColony delivers an ad.
    /// </summary>
    private AdColony.InterstitialAd _ad;
    /// <summary>
    /// Replaced by a new object on every load, so only the latest request can be shown.
    /// </summary>
    private InterstitialAd interstitial;
    [Header("AdColony Settings")]
    public string adColony_AppID;
    public string adColony_ZoneID;
    [Header("AdMob Settings")]
    public string adMobAdUnitID;
    [Header("AdMob COPPA Settings")]
    public bool coppa;
    /// <summary>
    /// When true, ShowAds returns at once; the Force methods ignore it.
    /// </summary>
    public bool isTest;


    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start ()
    {
        InitializeAds();
    }

    void InitializeAds()
    {
        if(PlayerPrefs.GetInt("remove-ads") == 1)
        {
            return;
        }

        //AdColony
        AdColony.Ads.Configure(adColony_AppID, null, new string[] { adColony_ZoneID });

        // Subscribed once here; later requests in LoadAds reuse this handler, which overwrites _ad
        // with the newest ad.
        AdColony.Ads.OnRequestInterstitial += ad => { _ad = ad; };

        //AdMob
        if(coppa)
        {
            //Load AdMob tagged for child-directed treatment
            this.interstitial = new InterstitialAd(adMobAdUnitID);
            var request = new AdRequest.Builder().TagForChildDirectedTreatment(true).Build();
            this.interstitial.LoadAd(request);
        }
        else
        {
            //Load AdMob with a standard request
            this.interstitial = new InterstitialAd(adMobAdUnitID);
            var request = new AdRequest.Builder().Build();
            this.interstitial.LoadAd(request);
        }

        //AppLovin
        AppLovin.InitializeSdk ();
        AppLovin.PreloadInterstitial (null);

        //Unity Ads
        StartCoroutine("ReloadAds");      
    }

    /// <summary>
    /// Requests new ads under the same "remove-ads" guard as InitializeAds, but leaves AdColony
    /// configuration and the event subscription alone.
    /// </summary>
    void LoadAds()
    {
        if (PlayerPrefs.GetInt("remove-ads") == 1)
        {
            return;
        }

        //Load AdColony
        AdColony.Ads.RequestInterstitialAd(adColony_ZoneID, null);

        //AdMob
        if (coppa)
        {
            //Load AdMob tagged for child-directed treatment
            this.interstitial = new InterstitialAd(adMobAdUnitID);
            var request = new AdRequest.Builder().TagForChildDirectedTreatment(true).Build();
            this.interstitial.LoadAd(request);
        }
        else
        {
            //Load AdMob with a standard request
            this.interstitial = new InterstitialAd(adMobAdUnitID);
            var request = new AdRequest.Builder().Build();
            this.interstitial.LoadAd(request);
        }

        //AppLovin
        AppLovin.PreloadInterstitial (null);
    }

    /// <summary>
    /// Runs once after initialization and after each ShowAds call, so new ads are requested ten
    /// seconds after every show.
    /// </summary>
    IEnumerator ReloadAds()
    {
        yield return new WaitForSeconds(10);

        LoadAds();
    }

    public void ShowAds(bool offerRemoveAds)
    {
        if(isTest)
        {
            return;
        }

        if (PlayerPrefs.GetInt("remove-ads") == 1)
        {
            return;
        }

        if(offerRemoveAds)
        {
        }

        //AdMob
        if (interstitial.IsLoaded() && lastShow != "AdMob" && lastShow != "UnityAds")
        {
            lastShow = "AdMob";
            this.interstitial.Show();
        }
        //Unity Ads
        else if (Advertisement.IsReady() && lastShow != "UnityAds")
        {
            lastShow = "UnityAds";
            Advertisement.Show();
        }
        //AppLovin Ads
        else if (AppLovin.HasPreloadedInterstitial (null) && lastShow != "AppLovin")
        {
            lastShow = "AppLovin";
            AppLovin.ShowInterstitial ();
        }
        //AdMob
        else if (interstitial.IsLoaded())
        {
            lastShow = "AdMob";
            this.interstitial.Show();
        }
        //Unity Ads
        else if (Advertisement.IsReady())
        {
            lastShow = "UnityAds";
            Advertisement.Show();
        }
        //AppLovin Ads
        else if (AppLovin.HasPreloadedInterstitial (null))
        {
            lastShow = "AppLovin";
            AppLovin.ShowInterstitial ();
        }
        //AdColony
        else if (_ad != null)
        {
            AdColony.Ads.ShowAd(_ad);
        }

        // The reload is scheduled whether or not any ad was shown.
        StartCoroutine("ReloadAds");
    }

    /// <summary>
    /// Bypasses the isTest and "remove-ads" checks, but still sets lastShow, so the next ShowAds
    /// prefers another network.
    /// </summary>
    public void ForceAdmob()
    {
        if (interstitial.IsLoaded())
        {
            lastShow = "AdMob";
            this.interstitial.Show();
        }
        else
        {
            Debug.Log("AdMob not loaded");
        }
    }

    public void ForceAdColony()
    {
        if (_ad != null)
        {
            lastShow = "AdColony";
            AdColony.Ads.ShowAd(_ad);
        }
        else
        {
            Debug.Log("AdColony not loaded");
        }
    }

    public void ForceUnityAds()
    {
        if (Advertisement.IsReady())
        {
            lastShow = "UnityAds";
            Advertisement.Show();
        }
        else
        {
            Debug.Log("Unity Ads not loaded");
        }
    }

    public void ForceAppLovinAds()
    {
        if (AppLovin.HasPreloadedInterstitial (null))
        {
            lastShow = "AppLovin";
            AppLovin.ShowInterstitial ();
        }
        else
        {
            Debug.Log("AppLovin not loaded");
        }
    }
}
