// Stand-in for the Google Mobile Ads plugin (GoogleMobileAds.Api): banners and interstitials.
// No ad network is contacted: LoadAd "loads" at once and raises AdLoaded; an interstitial's Show
// uses it up. Banner Show/Hide only keep the visibility.
using System;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Top,
        Bottom
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class BannerView
    {
        private bool visible = true;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        public event EventHandler<EventArgs> AdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;

        /// <summary>
        /// Raises AdLoaded synchronously, before LoadAd returns (InterstitialAd.LoadAd does the
        /// same), and never AdFailedToLoad, whereas the Google Mobile Ads plugin loads over the
        /// network and raises its events later.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            if (AdLoaded != null)
            {
                AdLoaded(this, EventArgs.Empty);
            }
        }

        public void Show()
        {
            visible = true;
        }

        public void Hide()
        {
            visible = false;
        }

        public void Destroy()
        {
            visible = false;
        }
    }

    public class InterstitialAd
    {
        private bool loaded;

        public InterstitialAd(string adUnitId)
        {
        }

        public event EventHandler<EventArgs> AdLoaded;

        public void LoadAd(AdRequest request)
        {
            loaded = true;
            if (AdLoaded != null)
            {
                AdLoaded(this, EventArgs.Empty);
            }
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            loaded = false;
        }
    }
}
