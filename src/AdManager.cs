using UnityEngine;
using GoogleMobileAds.Api;
using DarkTonic.MasterAudio;
using Ez.DataManager;

/// <summary>
/// Loads one interstitial and one rewarded video ad, reloads each after it closes or fails, mutes
/// audio while an ad is open and pays AdValue currency when a rewarded video finishes.
/// </summary>
public class AdManager : MonoBehaviour
{
    private string interstitialID;
    private string rewardedVideoID;
    private AdRequest adReq;
    private InterstitialAd interstitialAd;
    private RewardBasedVideoAd rewardedVideoAd;

    private string iosInterstitialID = "IOS_INTERSTITIAL_AD_UNIT_ID";
    private string iosRewardedVideoID = "IOS_REWARDED_VIDEO_AD_UNIT_ID";
    private string androidIntersitialID = "ANDROID_INTERSTITIAL_AD_UNIT_ID";
    private string androidRewardedVideoID = "ANDROID_REWARDED_VIDEO_AD_UNIT_ID";
	
	void Awake ()
    {
        // iOS builds use the iOS unit IDs, every other build the Android ones.
#if UNITY_IOS
        interstitialID = iosInterstitialID;
        rewardedVideoID = iosRewardedVideoID;
#else
        interstitialID = androidIntersitialID;
        rewardedVideoID = androidRewardedVideoID;
#endif
    }

    void Start ()
    {
        // The ad-available effect stays hidden until the rewarded video reports a load.
        EzDataManager.Instance.AdAvailableEffect.SetActive(false);

        // The same built request is reused for every load of both ad types.
        adReq = new AdRequest.Builder().Build();

        /* Create Interstitial ad and load ad */
        LoadInterstitialAdImmediately();

        /* Create Rewarded Video ad and load ad */
        rewardedVideoAd = RewardBasedVideoAd.Instance;

        // Called when an ad request has successfully loaded.
        this.rewardedVideoAd.OnAdLoaded += RewardedVideoAd_OnAdLoaded;
        // Called when an ad request failed to load.
        this.rewardedVideoAd.OnAdFailedToLoad += RewardedVideoAd_OnAdFailedToLoad;
        // Called when an ad is shown.
        this.rewardedVideoAd.OnAdOpening += RewardedVideoAd_OnAdOpening;
        // Called when the ad starts to play.
        this.rewardedVideoAd.OnAdStarted += RewardedVideoAd_OnAdStarted;
        // Called when the user should be rewarded for watching a video.
        this.rewardedVideoAd.OnAdRewarded += RewardedVideoAd_OnAdRewarded;
        // Called when the ad is closed.
        this.rewardedVideoAd.OnAdClosed += RewardedVideoAd_OnAdClosed;
        // Called when the ad click caused the user to leave the application.
        this.rewardedVideoAd.OnAdLeavingApplication += RewardedVideoAd_OnAdLeavingApplication;

        // Handlers are attached before the first load so an immediate OnAdLoaded or
        // OnAdFailedToLoad is not missed.
        LoadRewardedVideoAdImmediately();
    }

    void OnDestroy ()
    {
        // Only the interstitial is destroyed; the rewarded video object is a shared instance, so
        // only this manager's handlers are taken off it.
        if (interstitialAd != null)
        {
            interstitialAd.Destroy();
        }

        if (rewardedVideoAd != null)
        {
            this.rewardedVideoAd.OnAdLoaded -= RewardedVideoAd_OnAdLoaded;
            this.rewardedVideoAd.OnAdFailedToLoad -= RewardedVideoAd_OnAdFailedToLoad;
            this.rewardedVideoAd.OnAdOpening -= RewardedVideoAd_OnAdOpening;
            this.rewardedVideoAd.OnAdStarted -= RewardedVideoAd_OnAdStarted;
            this.rewardedVideoAd.OnAdRewarded -= RewardedVideoAd_OnAdRewarded;
            this.rewardedVideoAd.OnAdClosed -= RewardedVideoAd_OnAdClosed;
            this.rewardedVideoAd.OnAdLeavingApplication -= RewardedVideoAd_OnAdLeavingApplication;
        }
    }

    #region Interstitial ad

    /* use this to load interstitial ad */
    private void LoadInterstitialAdImmediately ()
    {
        // Each reload builds a fresh InterstitialAd, so the old one is destroyed first to drop it
        // and its handlers.
        if (interstitialAd != null)
        {
            interstitialAd.Destroy();
        }

        /* Create Interstitial ad and use it */
        interstitialAd = new InterstitialAd(interstitialID);

        // Called when the ad is closed.
        this.interstitialAd.OnAdClosed += InterstitialAd_OnAdClosed;
        // Called when an ad request failed to load.
        this.interstitialAd.OnAdFailedToLoad += InterstitialAd_OnAdFailedToLoad;
        // Called when the ad click caused the user to leave the application.
        this.interstitialAd.OnAdLeavingApplication += InterstitialAd_OnAdLeavingApplication;
        // Called when an ad request has successfully loaded.
        this.interstitialAd.OnAdLoaded += InterstitialAd_OnAdLoaded;
        // Called when an ad is shown.
        this.interstitialAd.OnAdOpening += InterstitialAd_OnAdOpening;

        /* Load Ad immediately */
        interstitialAd.LoadAd(adReq);
    }

    /* use this to call a delayed load interstitial ad */
    private void LoadInterstitialAd (float delay = 00)
    {
        // A zero delay loads in this call; any other value is scheduled by method name through
        // Invoke, so renaming LoadInterstitialAdImmediately breaks it silently.
        if (delay == 0f)
        {
            LoadInterstitialAdImmediately();
        }
        else
        {
            // Invoke only runs while this component exists and is not cancelled, so a pending
            // retry is lost if the object is destroyed.
            Invoke("LoadInterstitialAdImmediately", delay);
        }
    }

    #region handle Interstitial ad events
    private void InterstitialAd_OnAdOpening (object sender, System.EventArgs e)
    {
        /* Mute all sound*/
        MasterAudio.MuteEverything();
    }

    private void InterstitialAd_OnAdLoaded (object sender, System.EventArgs e)
    {
    }

    private void InterstitialAd_OnAdLeavingApplication (object sender, System.EventArgs e)
    {
    }

    /// <summary>
    /// A failed load retries every 3 seconds with no limit on the number of attempts.
    /// </summary>
    private void InterstitialAd_OnAdFailedToLoad (object sender, AdFailedToLoadEventArgs e)
    {
        /* try to load again after a delay */
        LoadInterstitialAd(3f);
    }

    /// <summary>
    /// The next ad is requested as soon as one closes, so a new one is usually ready by the next
    /// call to ShowInterstitialAd.
    /// </summary>
    private void InterstitialAd_OnAdClosed (object sender, System.EventArgs e)
    {
        /* Load Ad immediately */
        LoadInterstitialAdImmediately();

        /* Unmute all sound*/
        MasterAudio.UnmuteEverything();
    }
    #endregion handle Interstitial ad events        
    #endregion Interstitial ad

    #region Rewarded Video ad
    /* use this to load rewarded video ad */
    private void LoadRewardedVideoAdImmediately ()
    {
        /* Load Ad immediately */
        rewardedVideoAd.LoadAd(adReq, rewardedVideoID);
    }

    /* use this to call a delayed load rewarded video ad */
    private void LoadRewardedVideoAd (float delay = 00)
    {
        // Same rule as LoadInterstitialAd: the delayed path depends on the method name string
        // passed to Invoke.
        if (delay == 0f)
        {
            LoadRewardedVideoAdImmediately();
        }
        else
        {
            Invoke("LoadRewardedVideoAdImmediately", delay);
        }
    }

    #region handle rewarded video ad events
    private void RewardedVideoAd_OnAdLeavingApplication (object sender, System.EventArgs e)
    {
    }
    private void RewardedVideoAd_OnAdStarted (object sender, System.EventArgs e)
    {
    }
    private void RewardedVideoAd_OnAdOpening (object sender, System.EventArgs e)
    {
        /* Mute all sound*/
        MasterAudio.MuteEverything();
    }
    private void RewardedVideoAd_OnAdLoaded (object sender, System.EventArgs e)
    {
        // Shows the player that a rewarded video can be watched; ShowRewardedVideoAd hides it
        // again.
        EzDataManager.Instance.AdAvailableEffect.SetActive(true);
    }
    private void RewardedVideoAd_OnAdFailedToLoad (object sender, AdFailedToLoadEventArgs e)
    {
        LoadRewardedVideoAd(3f);
    }
    private void RewardedVideoAd_OnAdClosed (object sender, System.EventArgs e)
    {
        /* Load Ad immediately */
        LoadRewardedVideoAdImmediately();

        /* Unmute all sound*/
        MasterAudio.UnmuteEverything();
    }
    private void RewardedVideoAd_OnAdRewarded (object sender, Reward e)
    {
        // The reward is the current AdValue; the reward amount sent with the ad event is ignored.
        EzDataManager.Instance.currencyTotal += EzDataManager.Instance.AdValue;

        // Saves right away so the earned currency persists even if the app closes before the ad is
        // dismissed.
        QuickEngine.Common.Singleton<GameManager>.Instance.connectivityManager.SaveUserData();
    }
    #endregion handle rewarded video ad events
    #endregion Rewarded Ad

    /* Public methods*/
    #region Public functions - show ad
    public bool ShowInterstitialAd ()
    {
        // Returns false rather than throwing if this is called before Start has created the ad.
        if (interstitialAd == null)
        {
            return false;
        }

        // Returns false when no ad has loaded yet; the caller decides what to do without an ad.
        if (interstitialAd.IsLoaded())
        {
            interstitialAd.Show();
            return true;
        }

        return false;
    }

    public bool ShowRewardedVideoAd ()
    {
        if (rewardedVideoAd == null)
        {
            return false;
        }

        if (rewardedVideoAd.IsLoaded())
        {
            // The effect is hidden before Show so it does not stay lit while the shown ad is used
            // up.
            EzDataManager.Instance.AdAvailableEffect.SetActive(false);
            rewardedVideoAd.Show();
            return true;
        }

        return false;
    }
    #endregion Public functions - show ad
}
