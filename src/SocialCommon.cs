/*
 * Shares a text post to Facebook, Twitter or Google+, logging the user in to that network first
 * when needed. Share picks a per-network request object, optionally after GetScreenshot renders
 * the UI camera into PNG bytes on a coroutine run by the SocialManager instance. Each request's
 * Start checks the network's login state; when logged out, it passes its own share step as the
 * callback to the matching static login method. Each network keeps its pending login callback in a
 * static field, so a newer login call replaces the older callback (for Twitter, only when it
 * passes one). A non-silent login shows a spinner, which is hidden one second (real time) after a
 * success and at once after a Twitter or Google+ failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Facebook;
using SimpleJSON;
using UnityEngine;

public class SocialCommon
{
	/// <summary>
	/// The values 1 and 2 match the LoadedFriends indexes SocialManager uses for Facebook and
	/// Twitter.
	/// </summary>
	public enum SocialNetwork
	{
		Facebook = 1,
		Twitter,
		GooglePlus
	}

	/// <summary>
	/// One Facebook post, built by Share and started once; OnPost runs only when the dialog result
	/// has no error.
	/// </summary>
	public class FacebookSharingRequest
	{
		private string text;

		private bool screen;

		private Action OnPost;

		private byte[] pic;

		public FacebookSharingRequest(string text, byte[] pic = null, Action OnPost = null)
		{
			this.text = text;
			this.pic = pic;
			this.OnPost = OnPost;
		}

		/// <summary>
		/// When logged out, Start hands itself to FacebookLogin as the callback, so after a
		/// successful login it runs again and takes the Share branch. OnFacebookLogin calls back
		/// only when the response reports is_logged_in, so a failed login does not loop back here.
		/// </summary>
		public void Start()
		{
			if (!FB.IsLoggedIn)
			{
				FacebookLogin(Start);
			}
			else
			{
				Share();
			}
		}

		private void Share()
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			if (pic == null)
			{
				// LinkCaption is a format string whose placeholder is filled with
				// LinkCaption_argument0.
				string linkCaption = string.Format(AppData.Links.LinkCaption, AppData.Links.LinkCaption_argument0);
				parameters.Add("message", text);
				parameters.Add("link", AppData.Links.ShareURL);
				parameters.Add("name", AppData.Links.LinkName);
				parameters.Add("caption", linkCaption);
				string linkDescription = AppData.Links.LinkName;
				FacebookDelegate cb = CompletionHandler;
				// Opens the feed dialog with the share link, the formatted caption, the link name
				// as description and a fixed image URL; the dialog result goes to
				// CompletionHandler.
				FB.Feed(string.Empty, AppData.Links.ShareURL, linkCaption, linkDescription, string.Empty, "http://cardgame.example/share_facebook.jpg", string.Empty, string.Empty, string.Empty, string.Empty, null, cb);
			}
		}

		private void CompletionHandler(FBResult result)
		{
			if (result.Error == null && OnPost != null)
			{
				OnPost();
			}
		}
	}

	/// <summary>
	/// One tweet, with an optional PNG attached. It listens on
	/// TwitterManager.requestDidFinishEvent, which fires for any finished Twitter request, so the
	/// first request to finish after Share ends it.
	/// </summary>
	public class TwitterSharingRequest
	{
		private string text;

		private bool screen;

		private Action OnPost;

		private byte[] pic;

		public TwitterSharingRequest(string text, byte[] pic = null, Action OnPost = null)
		{
			this.text = text;
			this.pic = pic;
			this.OnPost = OnPost;
		}

		public void Start()
		{
			if (!TwitterCombo.isLoggedIn())
			{
				// Share itself is the login callback; its string parameter receives the username
				// passed by OnTwitterLogin.
				SocialCommon.TwitterLogin(Share);
			}
			else
			{
				Share();
			}
		}

		private void Share(string username = "")
		{
			TwitterManager.loginSucceededEvent -= Share;
			// Subscribed before posting so the response cannot arrive unobserved;
			// CompletionHandler removes the subscription again.
			TwitterManager.requestDidFinishEvent += CompletionHandler;
			if (pic != null)
			{
				// The picture is written to one fixed file in persistent storage and posted by
				// path, so each picture share overwrites the previous screen.png.
				string tmpImagePath = Application.persistentDataPath + "/screen.png";
				File.WriteAllBytes(tmpImagePath, pic);
				TwitterCombo.postStatusUpdate(text, tmpImagePath);
			}
			else
			{
				TwitterCombo.postStatusUpdate(text);
			}
		}

		/// <summary>
		/// Unsubscribes before anything else so it handles a single response, then runs OnPost
		/// without looking at the response.
		/// </summary>
		private void CompletionHandler(object o)
		{
			TwitterManager.requestDidFinishEvent -= CompletionHandler;
			if (OnPost != null)
			{
				OnPost();
			}
		}
	}

	/// <summary>
	/// Shares the text with the share URL. OnPost runs right after GooglePlus.Share is called,
	/// without waiting for a result.
	/// </summary>
	public class GooglePlusSharingRequest
	{
		private string text;

		private bool screen;

		private Action OnPost;

		public GooglePlusSharingRequest(string text, byte[] pic = null, Action OnPost = null)
		{
			this.text = text;
			this.OnPost = OnPost;
		}

		public void Start()
		{
			if (!GooglePlus.IsLoggedIn)
			{
				SocialCommon.GplusLogin(Share);
			}
			else
			{
				Share(string.Empty, string.Empty, string.Empty);
			}
		}

		/// <summary>
		/// The three login values are not used; Start passes empty strings when already logged in.
		/// </summary>
		private void Share(string i, string u, string p)
		{
			string link = AppData.Links.ShareURL;
			GooglePlus.Share(text, link);
			if (OnPost != null)
			{
				OnPost();
			}
		}
	}

	private static Camera _NGUICamera = null;

	/// <summary>
	/// Found by name under the UI Root object and cached in a static field. Unity's null check is
	/// also true for a destroyed camera, so after the UI is destroyed, for example by a scene load,
	/// the next read looks the camera up again.
	/// </summary>
	private static Camera NGUICamera
	{
		get
		{
			if (_NGUICamera == null)
			{
				_NGUICamera = GameObject.Find("UI Root").transform.Find("Camera").GetComponent<Camera>();
			}
			return _NGUICamera;
		}
	}

	/// <summary>
	/// Each holds the callback of the latest login call for its network.
	/// </summary>
	private static Action FBLoginCallback;

	private static Action<string> TwitterLoginCallback;

	private static Action<string, string, string> GplusLoginCallback;

	public static void GetScreenshot(Action<byte[]> callback)
	{
		// Runs on the SocialManager instance because this static class is not a MonoBehaviour and
		// cannot start coroutines itself.
		BetterMonoBehaviour<SocialManager>.Instance.StartCoroutine(_GetScreenshot(callback));
	}

	private static IEnumerator _GetScreenshot(Action<byte[]> callback)
	{
		Camera cam = NGUICamera;
		// Only what the UI camera draws lands in this full-screen texture; 24 is the depth
		// buffer's bit count.
		RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
		cam.targetTexture = rt;
		Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		cam.Render();
		// Reading the pixels waits for the end of the frame, after rendering is done. The camera
		// is released and both textures are destroyed before the callback runs.
		yield return new WaitForEndOfFrame();
		// ReadPixels copies from the active render target, so rt must be active for the capture to
		// come from the camera's texture rather than the screen.
		RenderTexture.active = rt;
		screenShot.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
		byte[] pic = screenShot.EncodeToPNG();
		UnityEngine.Object.Destroy(screenShot);
		cam.targetTexture = null;
		RenderTexture.active = null;
		UnityEngine.Object.Destroy(rt);
		callback(pic);
	}

	/// <summary>
	/// Records the share time first, in the current culture's date format, whatever the outcome.
	/// withPic applies to Facebook and Twitter only; for them the request is built inside the
	/// screenshot callback, so it starts after the capture ends. Google+ always shares without a
	/// picture.
	/// </summary>
	public static void Share(SocialNetwork to, string text = "test message", bool withPic = false, Action OnPost = null)
	{
		PlayerPrefs.SetString("lastShare", DateTime.Now.ToString());
		if (withPic && (to == SocialNetwork.Facebook || to == SocialNetwork.Twitter))
		{
			GetScreenshot(delegate(byte[] pic)
			{
				if (to == SocialNetwork.Facebook)
				{
					FacebookSharingRequest facebookRequest = new FacebookSharingRequest(text, pic, OnPost);
					facebookRequest.Start();
				}
				else if (to == SocialNetwork.Twitter)
				{
					TwitterSharingRequest twitterRequest = new TwitterSharingRequest(text, pic, OnPost);
					twitterRequest.Start();
				}
			});
		}
		else if (to == SocialNetwork.Facebook)
		{
			FacebookSharingRequest facebookRequest2 = new FacebookSharingRequest(text, null, OnPost);
			facebookRequest2.Start();
		}
		else if (to == SocialNetwork.Twitter)
		{
			TwitterSharingRequest twitterRequest2 = new TwitterSharingRequest(text, null, OnPost);
			twitterRequest2.Start();
		}
		else if (to == SocialNetwork.GooglePlus)
		{
			GooglePlusSharingRequest gpRequest = new GooglePlusSharingRequest(text, null, OnPost);
			gpRequest.Start();
		}
	}

	public static bool IsFacebookLoggedIn
	{
		get
		{
			return FB.IsLoggedIn;
		}
	}

	public static bool IsTwitterLoggedIn
	{
		get
		{
			return TwitterCombo.isLoggedIn();
		}
	}

	public static bool IsGooglePlusLoggedIn
	{
		get
		{
			return GooglePlus.IsLoggedIn;
		}
	}

	/// <summary>
	/// Asks for the user_friends permission. The callback is stored before FB.Login so it is in
	/// place however soon the result arrives.
	/// </summary>
	public static void FacebookLogin(Action callback = null, bool silent = false)
	{
		if (!silent)
		{
			UIManager.ShowSpinner();
		}
		FBLoginCallback = callback;
		FB.Login("user_friends", OnFacebookLogin);
	}

	private static void OnFacebookLogin(FBResult result)
	{
		Debug.Log(result.Text);
		// The spinner is hidden one second later on every outcome, even for silent logins that
		// never showed it.
		BetterMonoBehaviour<SocialManager>.Instance.StartCoroutine(_HideSpinner(1f));
		// An Error equal to the text "null", in any letter case, is treated like a null Error.
		if (result.Error == null || result.Error.ToLowerInvariant().Equals("null"))
		{
			JSONNode obj = JSON.Parse(result.Text);
			if (obj["is_logged_in"] != null && obj["is_logged_in"].AsBool && FBLoginCallback != null)
			{
				FBLoginCallback();
			}
		}
		// Cleared on every outcome, so a callback runs at most once.
		FBLoginCallback = null;
	}

	/// <summary>
	/// Adds both handlers on each call; the success handler removes itself when it runs. A null
	/// callback leaves any earlier stored callback in place.
	/// </summary>
	public static void TwitterLogin(Action<string> callback = null, bool silent = false)
	{
		TwitterManager.loginSucceededEvent += OnTwitterLogin;
		TwitterManager.loginFailedEvent += OnTwitterLoginFail;
		if (!silent)
		{
			UIManager.ShowSpinner();
		}
		if (callback != null)
		{
			TwitterLoginCallback = callback;
		}
		TwitterCombo.showLoginDialog();
	}

	/// <summary>
	/// Hides the spinner immediately, without the delay used after a success, and removes only this
	/// failure handler.
	/// </summary>
	private static void OnTwitterLoginFail(string r)
	{
		UIManager.HideSpinner(true);
		TwitterManager.loginFailedEvent -= OnTwitterLoginFail;
	}

	/// <summary>
	/// Removes itself before calling back, then clears the callback so it runs once per login.
	/// </summary>
	private static void OnTwitterLogin(string username)
	{
		TwitterManager.loginSucceededEvent -= OnTwitterLogin;
		if (TwitterLoginCallback != null)
		{
			TwitterLoginCallback(username);
		}
		TwitterLoginCallback = null;
		BetterMonoBehaviour<SocialManager>.Instance.StartCoroutine(_HideSpinner(1f));
	}

	/// <summary>
	/// Uses time since startup, so a scene load during the delay does not stretch the countdown.
	/// </summary>
	private static IEnumerator _HideSpinner(float delay)
	{
		float t = Time.realtimeSinceStartup;
		// Checks once per frame; with a delay of 1 the spinner hides on the first frame that
		// starts at least one second after t.
		while (Time.realtimeSinceStartup - t < delay)
		{
			yield return 0;
		}
		UIManager.HideSpinner(false);
	}

	/// <summary>
	/// Always replaces the stored callback, even with null.
	/// </summary>
	public static void GplusLogin(Action<string, string, string> callback = null, bool silent = false)
	{
		Debug.Log("Logging to GPlus....");
		if (!silent)
		{
			UIManager.ShowSpinner();
		}
		GplusLoginCallback = callback;
		GooglePlusEventManager.OnLoginSucceded += OnGplusLogin;
		GooglePlusEventManager.OnLoginFailed += OnGplusLoginFailed;
		GooglePlus.Login();
	}

	/// <summary>
	/// Both handlers are removed before the callback runs, so a callback that starts another login
	/// subscribes fresh ones.
	/// </summary>
	private static void OnGplusLogin(string userID, string username, string pic)
	{
		Debug.Log("Unity - Success....");
		BetterMonoBehaviour<SocialManager>.Instance.StartCoroutine(_HideSpinner(1f));
		GooglePlusEventManager.OnLoginSucceded -= OnGplusLogin;
		GooglePlusEventManager.OnLoginFailed -= OnGplusLoginFailed;
		if (GplusLoginCallback != null)
		{
			GplusLoginCallback(userID, username, pic);
		}
		GplusLoginCallback = null;
	}

	/// <summary>
	/// Hides the spinner at once and removes both handlers; the stored callback remains until the
	/// next GplusLogin replaces it.
	/// </summary>
	private static void OnGplusLoginFailed(string error)
	{
		BetterMonoBehaviour<SocialManager>.Instance.LogError("Gplus login error:", error);
		UIManager.HideSpinner(true);
		GooglePlusEventManager.OnLoginSucceded -= OnGplusLogin;
		GooglePlusEventManager.OnLoginFailed -= OnGplusLoginFailed;
	}
}
