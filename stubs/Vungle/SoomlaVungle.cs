// Stand-in for the Soomla Vungle plugin (Soomla.Vungle.SoomlaVungle): video ads.
// No ad network is contacted: an ad is always available and PlayAd finishes it at once,
// reporting it watched fully through OnVungleAdViewed(completed: true, timeWatched: 0).
using System;

namespace Soomla.Vungle
{
    public static class SoomlaVungle
    {
        public static Action<bool, double> OnVungleAdViewed;

        public static bool HasAds()
        {
            return true;
        }

        public static void PlayAd(object reward, bool enableBackButton)
        {
            if (OnVungleAdViewed != null)
            {
                OnVungleAdViewed(true, 0);
            }
        }
    }
}
