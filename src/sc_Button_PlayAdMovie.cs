using UnityEngine;
using Soomla.Vungle;

public class sc_Button_PlayAdMovie : MonoBehaviour {

    public AchievementsManager achievementsManager;                             // Reference to the achievements manager in the scene
    public static int BONUS_CREDIT = 1000;                                      //Only cash gift available
    bool delegateRegistered;

    void OnEnable() {
        if(!delegateRegistered) {
            // Assigning the delegate replaces any other handler. The flag is per instance, so
            // every newly enabled instance installs its own handler. The watch time is discarded
            // and 0 is passed instead.
            SoomlaVungle.OnVungleAdViewed = (completed, time) => {
                AdViewed(completed, 0);
            };
            delegateRegistered = true;
        }
    }

    /// <summary>
    /// Plays a video ad when the button is clicked
    /// </summary>
    void OnClick() {
        // When no ad is ready, nothing happens and no message is shown.
        if (Application.internetReachability != NetworkReachability.NotReachable) {
            if (SoomlaVungle.HasAds()) {
                SoomlaVungle.PlayAd(null, false);
            }
        }
        else {
            UIManager.ShowToast("Non sei connesso a Internet");
        }
    }

    private void AdViewed(bool completed, double timeWatched) {
        if (completed) {
            Debug.Log("Credito bonus: " + BONUS_CREDIT);
            UIManager.ShowToast("Credito bonus: +" + BONUS_CREDIT + '€');

            //Get money from prefs and add the bonus, then store it
            int credit = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);
            // 10000 is used when no credit is stored. The same total is stored and sent.
            BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, credit + BONUS_CREDIT, true);
            App42Manager.SendSingleStatToStorage(AppData.Prefs.Credit_Normal, credit + BONUS_CREDIT);

            if (achievementsManager != null) {
                achievementsManager.UpdateProgressables();
            }
        }
        else {
            Debug.Log("Ad not completed");
        }
    }

}
