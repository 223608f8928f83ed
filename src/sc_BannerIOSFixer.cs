/*
 * Watches the sc_ScreenResManager mode and, on each change, hides the banners for the new
 * orientation, then after a delay calls ShowBanner for the current orientation every frame for a
 * short window. Start turns the component off and destroys it after looking up the object named UI
 * Manager.
 */
using UnityEngine;
using System.Collections;

public class sc_BannerIOSFixer : MonoBehaviour 
{

    public sc_ScreenResManager screenResManager;

    private const float BANNER_SHOW_DELAY = 1.5f;

    private UIManager UIManager;

    private sc_ScreenResManager.ScreenMode lastOrientation;

    /// <summary>
    /// A value of -1 means no show is pending; any other value counts seconds since the last
    /// orientation change.
    /// </summary>
    private float timer_bannerShowDelay = -1f;
    
	void Start () 
    {
        this.enabled = false;
        Destroy(this);
        this.UIManager = GameObject.Find("UI Manager").GetComponent<UIManager>();
	}
	
	void Update () 
    {
        // lastOrientation starts at the enum's default value, so the first Update whose mode
        // differs from it triggers a hide.
        if (UIManager != null && screenResManager.currentMode != lastOrientation)
        {
            ScreenHelper.ScreenOrientation orientationToRemove = ScreenHelper.ScreenOrientation.Landscape;
            if(screenResManager.currentMode == sc_ScreenResManager.ScreenMode.Portrait)
            {
                orientationToRemove = ScreenHelper.ScreenOrientation.Portrait;
            }
            Debug.Log("hiding popup in mode: " + orientationToRemove);
            OrientationManager.CurrentOrientation = orientationToRemove;
            UIManager.HideBanners(orientationToRemove);
            timer_bannerShowDelay = 0f;
            lastOrientation = screenResManager.currentMode;               
        }

        // Banner update requires a workaround
        if (timer_bannerShowDelay != -1)
        {
            timer_bannerShowDelay += Time.deltaTime;
            // Past 1.5 s ShowBanner is called each frame until the timer exceeds 1.65 s; with 0.05
            // s frames that is about three calls before the timer returns to -1.
            if (timer_bannerShowDelay > BANNER_SHOW_DELAY)
            {
                ScreenHelper.ScreenOrientation orientationToShow = ScreenHelper.ScreenOrientation.Landscape;
                if (screenResManager.currentMode == sc_ScreenResManager.ScreenMode.Portrait)
                {
                    orientationToShow = ScreenHelper.ScreenOrientation.Portrait;
                }

                Debug.Log("Showing popup in mode: " + orientationToShow);
                UIManager.ShowBanner(orientationToShow);

                // if u exit banner life-cycle
                if (timer_bannerShowDelay > BANNER_SHOW_DELAY + 0.15f)
                {
                    timer_bannerShowDelay = -1;
                }

            }
        }

	}

    IEnumerator bannerRefresh()
    {
        int i = 0;
        while( i < 100 )
        {
            yield return new WaitForEndOfFrame();
            i++;
        }

        if (screenResManager.currentMode == sc_ScreenResManager.ScreenMode.Landscape)
        {
            UIManager.ShowBanner(ScreenHelper.ScreenOrientation.Landscape);
        }
        else
        {
            UIManager.ShowBanner(ScreenHelper.ScreenOrientation.Portrait);
        }

    }

}
