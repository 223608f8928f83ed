using UnityEngine;
using System;
using BelbeRio.DataTypes;
using SocialNetwork = SocialCommon.SocialNetwork;

/// <summary>
/// On click, shares a formatted caption to Facebook. When Facebook is not among the device's social
/// networks, a Facebook login runs first. Its callback fetches and stores the Facebook data before
/// sharing. A successful share shows a toast.
/// </summary>
public class sc_button_shareScore : MonoBehaviour
{
		// Use this for initialization
		void Start ()
		{
		}

		void OnClick ()
		{
				if (!App42Manager.SocialNetworksOnDevice.Contains (SocialNetwork.Facebook)) {
						SocialCommon.FacebookLogin (ConnectAndShare, false);
				} else {
						Share ();
				}
		}

		private void OnShareSuccess ()
		{
				UIManager.ShowToast ("Hai condiviso correttamente");
		}

		private void ConnectAndShare ()
		{
				BetterMonoBehaviour<SocialManager>.Instance.GetAndStoreFacebookData ();
				Share ();
		}

		private void Share ()
		{
			string shareText = String.Format (AppData.Links.LinkCaption, AppData.Links.LinkCaption_argument0);
			SocialCommon.Share (SocialCommon.SocialNetwork.Facebook, shareText, false, OnShareSuccess);

		}


}
