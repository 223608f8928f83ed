/*
 * Creates two bottom-anchored Google Mobile Ads banners in Start, one at the fixed standard size
 * and one smart banner sized to the screen width, and loads both with the same plain ad request.
 */
using UnityEngine;

using GoogleMobileAds;
using GoogleMobileAds.Api;


public class sc_BasicBanner : MonoBehaviour 
{
    public sc_ScreenResManager screenResManager;

    BannerView bannerView_smart;
    BannerView bannerView;
    
	void Start () 
    {
        bannerView = new BannerView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", AdSize.Banner, AdPosition.Bottom);
        bannerView_smart = new BannerView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", AdSize.SmartBanner, AdPosition.Bottom);

        AdRequest request = new AdRequest.Builder().Build();
        bannerView.LoadAd(request);
        bannerView_smart.LoadAd(request);

	}
	
	void Update () {
	
	}
}
