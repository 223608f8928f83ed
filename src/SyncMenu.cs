/*
 * Every 0.2 seconds, starting 0.2 seconds after Awake, shows or hides the first child of the
 * Facebook, Twitter and Gplus objects according to whether App42Manager.SocialNetworksOnDevice
 * contains that network.
 */
using UnityEngine;
using SocialNetwork = SocialCommon.SocialNetwork;

public class SyncMenu : MonoBehaviour
{
    GameObject fbActive;
    GameObject twitterActive;
    GameObject gpActive;

    void Awake()
    {
        fbActive = transform.Find("Facebook").GetChild(0).gameObject;
        twitterActive = transform.Find("Twitter").GetChild(0).gameObject;
        gpActive = transform.Find("Gplus").GetChild(0).gameObject;

        // InvokeRepeating calls Check by its name, so renaming Check stops the polling without a
        // compile error.
        InvokeRepeating("Check", 0.2f, 0.2f);
    }

    void Check()
    {
        fbActive.SetActive(App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook));
        twitterActive.SetActive(App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter));
        gpActive.SetActive(App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus));
    }
}
