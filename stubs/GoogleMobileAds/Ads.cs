// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): an interstitial and the shared rewarded
// video that load at once, and when shown open, then close themselves 2 seconds later (a video first
// rewards the player).
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class InterstitialAd
    {
        bool loaded, destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
#pragma warning disable CS0067 // never raised: the game always builds the request, and nobody clicks through a stand-in's ad
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdLeavingApplication;
#pragma warning restore CS0067

        /// <summary>
        /// The ad unit id is ignored here; in the SDK it names the ad unit to fetch.
        /// </summary>
        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            if (destroyed) return;
            // Loads at once and raises OnAdLoaded before returning, unlike the SDK, which fetches
            // the ad over the network and raises it later.
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() => loaded && !destroyed;

        public void Show()
        {
            if (!IsLoaded()) return;
            loaded = false;
            Console.WriteLine("ad: interstitial opened");
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            // Closes itself after 2 seconds; in the SDK the ad stays open until the player
            // dismisses it.
            Engine.After(2f, () =>
            {
                if (destroyed) return;
                Console.WriteLine("ad: interstitial closed");
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>The ad raises nothing more.</summary>
        public void Destroy()
        {
            destroyed = true;
            loaded = false;
        }
    }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd instance;
        bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
#pragma warning disable CS0067 // never raised: nobody clicks through a stand-in's ad
        public event EventHandler<EventArgs> OnAdLeavingApplication;
#pragma warning restore CS0067

        static RewardBasedVideoAd()
        {
            Engine.Cleared += () => instance = null;
        }

        RewardBasedVideoAd()
        {
        }

        /// <summary>The one shared rewarded video; a new one after the engine quits.</summary>
        public static RewardBasedVideoAd Instance => instance ??= new RewardBasedVideoAd();

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (string.IsNullOrEmpty(adUnitId))
            {
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No ad unit id" });
                return;
            }
            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            Console.WriteLine("ad: rewarded video opened");
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            Engine.After(2f, () =>
            {
                if (instance != this) return;
                // A fixed reward of 1 typed "Reward"; the SDK gives the amount and type set for
                // the ad unit.
                OnAdRewarded?.Invoke(this, new Reward { Type = "Reward", Amount = 1 });
                Console.WriteLine("ad: rewarded video closed");
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
