/*
 * Keeps the player's social accounts and friend lists in step with the backend reached through
 * App42Manager. Awake initializes the Twitter, Facebook and Google+ SDKs once per process. The
 * GetAndStore methods fetch the signed-in profile, cache Facebook and Twitter values in
 * BetterPrefs, register the account with App42Manager and, on success, call LoadBuddies.
 * LoadBuddies counts each network still to load in socialNetworks and starts its friend request.
 * The handlers append SocialProfile entries to the shared bds list, and whichever network finishes
 * last sends the merged list through RefreshBuddies. The wait flag makes the Facebook and Twitter
 * coroutines change bds and the counter one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using SimpleJSON;
using UnityEngine;
using SocialNetwork = SocialCommon.SocialNetwork;

public class SocialManager : BetterMonoBehaviour<SocialManager>
{
	/// <summary>
	/// Google+ profile values from the last GotMyGoogleData call, kept only in memory.
	/// </summary>
	private string GoogleID;
	private string GoogleName;
	private string GooglePic;

	/// <summary>
	/// Indexed by network: 1 is set once Facebook friends are loaded and 2 once Twitter friends
	/// are. A set flag stops LoadBuddies from fetching that network again until a load with clear.
	/// </summary>
	[NonSerialized]
	public bool[] LoadedFriends = new bool[11];

	/// <summary>
	/// Static so the once-only SDK setup is not repeated by a new SocialManager instance.
	/// </summary>
	private static bool alreadyInitialized = false;

	/// <summary>
	/// Friend profiles collected across loads; only LoadBuddies with clear empties it.
	/// </summary>
	private List<SocialProfile> bds = new List<SocialProfile>();

	/// <summary>
	/// Set false when a load starts and true when the last pending network finishes or when nothing
	/// needs fetching.
	/// </summary>
	public static bool GotBuddies = false;

	/// <summary>
	/// Number of friend loads started and not yet finished; each network decrements it once when
	/// its load ends or fails.
	/// </summary>
	private int socialNetworks = 0;

	public static string[] Taunts = new string[]{"SEI PIU' BRAVO DEL 50% DEGLI ALTRI UTENTI!"};

	/// <summary>
	/// Set while a friend coroutine is changing bds; the other coroutine spins until it is cleared.
	/// </summary>
	private bool wait;

	/// <summary>
	/// Users gathered from every page of the current Twitter friends request.
	/// </summary>
	private JSONArray twitterJSON;

	private void Awake()
	{
		DebugEnabled = false;
		// The SDK setup runs once per process, but the event subscriptions and the second
		// GooglePlus.Init below run on every Awake.
		if (!alreadyInitialized)
		{
			TwitterCombo.init(AppData.Twitter.Key, AppData.Twitter.Secret);
			FB.Init(delegate
			{
			}, null);
			GooglePlus.Init();
			alreadyInitialized = true;
		}
		GooglePlusEventManager.OnLoginSucceded += OnLoginSucceded;
		GooglePlusEventManager.OnLogout += OnLogout;
		GooglePlusEventManager.OnLoginFailed += OnLoginFailed;
		Debug.Log("Call Init");
		GooglePlus.Init();
		// Index 0 is left as it is; only LoadBuddies with clear resets it.
		for (int i = 1; i <= 10; i++)
		{
			LoadedFriends[i] = false;
		}
	}

	/// <summary>
	/// The Google+ handlers subscribed in Awake only write to the log.
	/// </summary>
	private void OnLoginSucceded(string userID, string userName, string userPic)
	{
		Debug.Log("login succeded");
	}

	private void OnLogout()
	{
		Debug.Log("logout succeded");
	}

	private void OnLoginFailed(string error)
	{
		Debug.Log("login failed " + error);
	}

	/// <summary>
	/// Reads return the text "null" while logged out or when nothing is stored, so callers compare
	/// against that text rather than a null reference. Writes are stored whatever the login state.
	/// </summary>
	public static string FacebookID
	{
		get
		{
			if (!FB.IsLoggedIn)
			{
				return "null";
			}
			return BetterPrefs.GetString("FacebookID", "null");
		}
		set
		{
			BetterPrefs.SetString("FacebookID", value);
		}
	}

	public static string FacebookName
	{
		get
		{
			if (!FB.IsLoggedIn)
			{
				return "null";
			}
			return BetterPrefs.GetString("FacebookName", "null");
		}
		set
		{
			BetterPrefs.SetString("FacebookName", value);
		}
	}

	public static string FacebookPic
	{
		get
		{
			if (!FB.IsLoggedIn)
			{
				return "null";
			}
			return BetterPrefs.GetString("FacebookPic", "null");
		}
		set
		{
			BetterPrefs.SetString("FacebookPic", value);
		}
	}

	/// <summary>
	/// Same pattern as the Facebook properties, keyed on the Twitter login state.
	/// </summary>
	public static string TwitterID
	{
		get
		{
			if (!TwitterCombo.isLoggedIn())
			{
				return "null";
			}
			return BetterPrefs.GetString("TwitterID", "null");
		}
		set
		{
			BetterPrefs.SetString("TwitterID", value);
		}
	}

	public static string TwitterName
	{
		get
		{
			if (!TwitterCombo.isLoggedIn())
			{
				return "null";
			}
			return BetterPrefs.GetString("TwitterName", "null");
		}
		set
		{
			BetterPrefs.SetString("TwitterName", value);
		}
	}

	public static string TwitterPic
	{
		get
		{
			if (!TwitterCombo.isLoggedIn())
			{
				return "null";
			}
			return BetterPrefs.GetString("TwitterPic", "null");
		}
		set
		{
			BetterPrefs.SetString("TwitterPic", value);
		}
	}

	public void GetAndStoreFacebookData()
	{
		// Stored first because the request path below is built by reading FacebookID back from
		// BetterPrefs.
		FacebookID = FB.UserId;
		FB.API("/" + FacebookID + "?fields=name,picture", Facebook.HttpMethod.GET, delegate(FBResult result)
		{
			if (result.Error == null)
			{
				string l_name = JSON.Parse(result.Text)["name"].Value;
				FacebookName = l_name;
				string l_picture = JSON.Parse(result.Text)["picture"]["data"]["url"].Value;
				FacebookPic = l_picture;
				// A result of zero or more means the account was linked, and friends are then
				// loaded without a spinner; negative results are codes turned into a message
				// below.
				App42Manager.AddSocialNetwork(SocialNetwork.Facebook, FB.UserId, l_name, l_picture, delegate(int r)
				{
					if (r >= 0)
					{
						GoogleAnalyticsV3.instance.LogEvent("Social Connected", "Facebook", r.ToString(), r);
						GoogleAnalyticsV3.instance.LogSocial("Facebook", "Login " + r, string.Empty);
						App42Manager.RefreshConnectionsOnChangeUsername();
						LoadBuddies(true);
						AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.SocialLogin);
					}
					else
					{
						// On failure the cached profile is blanked and the session ended, so the
						// rejected account is not left signed in.
						if (FB.IsLoggedIn)
						{
							FacebookName = string.Empty;
							FacebookID = string.Empty;
							FacebookPic = string.Empty;
							FB.Logout();
						}
						string message = "IMPOSSIBILE AGGIUNGERE QUESTO SOCIAL NETWORK\n";
						// Codes -1, -2 and -3 report a conflict with a different Facebook, Twitter
						// or Google+ account, in that order; any code without a case gets a
						// generic unknown-error line.
						switch (r)
						{
						case -15:
							message += "IL SOCIAL NETWORK SELEZIONATO E' GIA' STATO COLLEGATO DA QUESTO DEVICE.";
							break;
						case -1:
							message += "L'ACCOUNT CON CUI STAI CERCANDO DI SINCRONIZZARTI E' COLLEGATO CON UN ACCOUNT FACEBOOK DIVERSO DA QUELLO PRESENTE SU QUESTO DEVICE.";
							break;
						case -2:
							message += "L'ACCOUNT CON CUI STAI CERCANDO DI SINCRONIZZARTI E' COLLEGATO CON UN ACCOUNT TWITTER DIVERSO DA QUELLO PRESENTE SU QUESTO DEVICE.";
							break;
						case -3:
							message += "L'ACCOUNT CON CUI STAI CERCANDO DI SINCRONIZZARTI E' COLLEGATO CON UN ACCOUNT GOOGLE+ DIVERSO DA QUELLO PRESENTE SU QUESTO DEVICE.";
							break;
						case -16:
							message += "L'ACCOUNT CON CUI STAI CERCANDO DI SINCRONIZZARTI E' GIA' COLLEGATO AD UN ACCOUNT DI QUESTO SOCIAL NETWORK DIVERSO DA QUELLO INSERITO.";
							break;
						default:
							message += "ERRORE SCONOSCIUTO";
							break;
						}
						UIManager.ShowError(message);
					}
				});
			}
			else
			{
				Debug.Log(result.Error);
			}
		});
	}

	/// <summary>
	/// The username argument is not used, because verify_credentials returns the signed-in account.
	/// These events are shared with every other Twitter request, so the first request to finish or
	/// fail after this call reaches these handlers.
	/// </summary>
	public void GetAndStoreTwitterData(string username)
	{
		TwitterManager.requestDidFinishEvent += GotMyTwitterData;
		TwitterManager.requestDidFailEvent += FailedMyTwitterData;
		Dictionary<string, string> parameters = null;
		TwitterCombo.performRequest("GET", "/1.1/account/verify_credentials.json", parameters);
	}

	private void GotMyTwitterData(object obj)
	{
		// Both handlers are removed first, so this runs for one response only.
		TwitterManager.requestDidFinishEvent -= GotMyTwitterData;
		TwitterManager.requestDidFailEvent -= FailedMyTwitterData;
		if (obj != null)
		{
			JSONNode j = JSON.Parse(obj.ToString());
			// The id is read from id_str, its text form, so it stays exact.
			string l_id = j["id_str"].Value;
			string l_name = j["name"].Value;
			string l_picture = j["profile_image_url"].Value;
			TwitterID = l_id;
			TwitterName = l_name;
			TwitterPic = l_picture;
			Instance.Log("Got my twitter data");
			// Same outcome handling as the Facebook path: success links the account and loads
			// friends silently; a negative code logs out, blanks the cached profile and shows the
			// matching message.
			App42Manager.AddSocialNetwork(SocialNetwork.Twitter, l_id, l_name, l_picture, delegate(int r)
			{
				if (r >= 0)
				{
					GoogleAnalyticsV3.instance.LogEvent("Social Connected", "Twitter", r.ToString(), r);
					GoogleAnalyticsV3.instance.LogSocial("Twitter", "Login " + r, string.Empty);
					App42Manager.RefreshConnectionsOnChangeUsername();
					AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.SocialLogin);
					LoadBuddies(true);
				}
				else
				{
					if (TwitterCombo.isLoggedIn())
					{
						TwitterCombo.logout();
						TwitterID = string.Empty;
						TwitterName = string.Empty;
						TwitterPic = string.Empty;
					}
					string message = "IMPOSSIBILE AGGIUNGERE QUESTO SOCIAL NETWORK\n";
					switch (r)
					{
					case -15:
						message += "IL SOCIAL NETWORK SELEZIONATO E' GIA' STATO COLLEGATO DA QUESTO DEVICE.";
						break;
					case -1:
						message += "L'ACCOUNT CON CUI STAI CERCANDO DI SINCRONIZZARTI E' COLLEGATO CON UN ACCOUNT FACEBOOK DIVERSO DA QUELLO PRESENTE SU QUESTO DEVICE.";
						break;
					case -2:
						message += "L'ACCOUNT CON CUI STAI CERCANDO DI SINCRONIZZARTI E' COLLEGATO CON UN ACCOUNT TWITTER DIVERSO DA QUELLO PRESENTE SU QUESTO DEVICE.";
						break;
					case -3:
						message += "L'ACCOUNT CON CUI STAI CERCANDO DI SINCRONIZZARTI E' COLLEGATO CON UN ACCOUNT GOOGLE+ DIVERSO DA QUELLO PRESENTE SU QUESTO DEVICE.";
						break;
					case -16:
						message += "L'ACCOUNT CON CUI STAI CERCANDO DI SINCRONIZZARTI E' GIA' COLLEGATO AD UN ACCOUNT DI QUESTO SOCIAL NETWORK DIVERSO DA QUELLO INSERITO.";
						break;
					default:
						message += "ERRORE SCONOSCIUTO";
						break;
					}
					UIManager.ShowError(message);
				}
			});
		}
	}

	// A failed request unsubscribes both handlers, so a later response is not taken as the profile.
	private void FailedMyTwitterData(string obj)
	{
		TwitterManager.requestDidFinishEvent -= GotMyTwitterData;
		TwitterManager.requestDidFailEvent -= FailedMyTwitterData;
		Instance.Log("failed twitter login " + obj);
	}

	/// <summary>
	/// Its parameters follow GplusLogin's callback order: id, name, picture. A negative result
	/// shows the raw code rather than the mapped messages used for the other networks.
	/// </summary>
	public void GotMyGoogleData(string id, string name, string pic)
	{
		Debug.Log("Unity - GOT GOOGLE DATA");
		Instance.Log("Got my google data");
		GoogleID = id;
		GoogleName = name;
		GooglePic = pic;
		App42Manager.AddSocialNetwork(SocialNetwork.GooglePlus, id, name, pic, delegate(int r)
		{
			if (r >= 0)
			{
				AchievementsManager.UnlockAchievement(AchievementsManager.Achievement.SocialLogin);
				GoogleAnalyticsV3.instance.LogEvent("Social Connected", "GooglePlus", r.ToString(), r);
				GoogleAnalyticsV3.instance.LogSocial("GooglePlus", "Login " + r, string.Empty);
				App42Manager.RefreshConnectionsOnChangeUsername();
				LoadBuddies(true);
			}
			else
			{
				if (GooglePlus.IsLoggedIn)
				{
					GooglePlus.Logout();
					GoogleID = string.Empty;
					GoogleName = string.Empty;
					GooglePic = string.Empty;
				}
				UIManager.ShowError("Error: " + r);
			}
		});
	}

	public static string ShareFromTaunt(int taunt)
	{
		return string.Empty;
	}

	public static string GenerateShareText(int taunt)
	{
		Debug.LogError("BRISCOLA FIX: GenerateShareText call");
		return "***SHARE TEXT MISSING***";
	}

	/// <summary>
	/// silent suppresses only the full-screen spinner; every multiplayer card still shows its own
	/// spinner until it is refreshed.
	/// </summary>
	public void LoadBuddies(bool silent = false, bool clear = false)
	{
		GotBuddies = false;
		if (!silent)
		{
			UIManager.ShowSpinner();
		}
		GameObject[] multiplayerDetailsCards = UIElements.MultiplayerDetailsCards;
		foreach (GameObject item in multiplayerDetailsCards)
		{
			item.GetComponent<MultiplayerCardUI>().ShowSpinner();
		}
		// Drops every cached friend and loaded flag and reloads the backend's buddy list, so both
		// networks are fetched again below.
		if (clear)
		{
			for (int j = 0; j < Instance.LoadedFriends.Length; j++)
			{
				Instance.LoadedFriends[j] = false;
			}
			bds.Clear();
			App42Manager.Buddies.Clear();
			App42Manager.LoadBuddies();
		}
		Instance.Log("Loading buddies");
		// socialNetworks is not reset, so this adds to any count still pending. Example: with
		// Facebook and Twitter both linked and neither loaded, the count goes from 0 to 2. The
		// Facebook result brings it to 1 and the last Twitter page to 0, which sends bds once.
		if (App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook) && !Instance.LoadedFriends[1])
		{
			Instance.Log("Will search FB buddies");
			socialNetworks++;
		}
		if (App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter) && !Instance.LoadedFriends[2])
		{
			Instance.Log("Will search Twitter buddies");
			socialNetworks++;
		}
		// Uses the same conditions as the count above, so each counted network starts one load.
		if (!Instance.LoadedFriends[1] && App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook))
		{
			if (SocialCommon.IsFacebookLoggedIn)
			{
				FB.API("/" + FacebookID + "/friends?fields=picture,id,name", Facebook.HttpMethod.GET, GotFBString);
			}
			else
			{
				// Logged out: the friends request is issued from a silent login's callback, so it
				// only runs after a successful login.
				SocialCommon.FacebookLogin(delegate
				{
					FB.API("/" + FacebookID + "/friends?fields=picture,id,name", Facebook.HttpMethod.GET, GotFBString);
				}, true);
			}
		}
		if (!Instance.LoadedFriends[2] && App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter))
		{
			if (SocialCommon.IsTwitterLoggedIn)
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("user_id", TwitterID);
				parameters.Add("include_user_entities", "false");
				parameters.Add("skip_status", "true");
				// Up to 200 friends per page; later pages are requested from _GotTwitterString.
				parameters.Add("count", "200");
				twitterJSON = new JSONArray();
				// Removing before adding keeps a single subscription even if LoadBuddies runs
				// again while a load is pending.
				TwitterManager.requestDidFinishEvent -= GotTwitterString;
				TwitterManager.requestDidFinishEvent += GotTwitterString;
				TwitterManager.requestDidFailEvent -= FailedTwitterString;
				TwitterManager.requestDidFailEvent += FailedTwitterString;
				TwitterCombo.performRequest("GET", "/1.1/friends/list.json", parameters);
			}
			else
			{
				SocialCommon.TwitterLogin(delegate(string s)
				{
					Dictionary<string, string> parameters2 = new Dictionary<string, string>();
					parameters2.Add("user_id", TwitterID);
					parameters2.Add("include_user_entities", "false");
					parameters2.Add("skip_status", "true");
					parameters2.Add("count", "200");
					twitterJSON = new JSONArray();
					TwitterManager.requestDidFinishEvent -= GotTwitterString;
					TwitterManager.requestDidFinishEvent += GotTwitterString;
					TwitterManager.requestDidFailEvent -= FailedTwitterString;
					TwitterManager.requestDidFailEvent += FailedTwitterString;
					TwitterCombo.performRequest("GET", "/1.1/friends/list.json", parameters2);
				}, true);
			}
		}
		// Nothing to fetch, so the load finishes at once; the cards are refreshed only while the
		// multiplayer details page is showing.
		if (socialNetworks == 0)
		{
			GotBuddies = true;
			UIManager.HideSpinner(false);
			if (UIManager.CurrentSubPage == UIManager.SubPage.MultiDetails)
			{
				GameObject[] multiplayerDetailsCards2 = UIElements.MultiplayerDetailsCards;
				foreach (GameObject obj in multiplayerDetailsCards2)
				{
					obj.GetComponent<MultiplayerCardUI>().Refresh();
				}
			}
		}
	}

	private void GotFBString(FBResult result)
	{
		Instance.Log("Got FB string. Error " + result.Error);
		if (result.Error == null)
		{
			JSONNode j = JSON.Parse(result.Text);
			StartCoroutine(_GotFBString(j));
		}
		// A failed request is no longer pending either; Facebook stays unloaded for the next load.
		else if (--socialNetworks == 0)
		{
			GotBuddies = true;
			RefreshBuddies(bds);
		}
	}

	private IEnumerator _GotFBString(JSONNode json)
	{
		// Checks once per frame until the other coroutine finishes, so bds and socialNetworks are
		// changed by one coroutine at a time.
		while (wait)
		{
			yield return 0;
		}
		wait = true;
		// Marked loaded even when the list is empty, so a later LoadBuddies without clear does not
		// ask Facebook again.
		Instance.LoadedFriends[1] = true;
		JSONArray friends = json["data"].AsArray;
		foreach (JSONNode j2 in friends)
		{
			bds.Add(new SocialProfile(SocialNetwork.Facebook, j2["id"].Value, j2["name"].Value, j2["picture"]["data"]["url"].Value));
		}
		// The last pending network to finish sends the merged list to the backend. If this
		// decrement never reaches zero, for example after a request that never answers, the spinner
		// stays up.
		if (--socialNetworks == 0)
		{
			GotBuddies = true;
			RefreshBuddies(bds);
		}
		wait = false;
	}

	/// <summary>
	/// Handles every finished Twitter request while subscribed, one page per call; a null response
	/// starts no coroutine.
	/// </summary>
	private void GotTwitterString(object obj)
	{
		if (obj != null)
		{
			JSONNode j = JSON.Parse(obj.ToString());
			StartCoroutine(_GotTwitterString(j));
		}
	}

	// A failed page ends the Twitter load as the last page does, but Twitter stays unloaded for the
	// next load.
	private void FailedTwitterString(string obj)
	{
		TwitterManager.requestDidFinishEvent -= GotTwitterString;
		TwitterManager.requestDidFailEvent -= FailedTwitterString;
		if (--socialNetworks == 0)
		{
			GotBuddies = true;
			RefreshBuddies(bds);
		}
	}

	private IEnumerator _GotTwitterString(JSONNode json)
	{
		while (wait)
		{
			yield return 0;
		}
		wait = true;
		foreach (JSONNode item in json["users"].AsArray)
		{
			twitterJSON.Add(item);
		}
		// A nonzero next_cursor means Twitter has more pages. The next page re-enters this method
		// through the same requestDidFinishEvent handler, accumulating into twitterJSON until the
		// cursor is 0. The cursor is a 64-bit value.
		long cursor;
		long.TryParse(json["next_cursor"].Value, out cursor);
		if (cursor != 0)
		{
			Dictionary<string, string> par = new Dictionary<string, string>();
			par.Add("user_id", TwitterID);
			par.Add("cursor", string.Empty + cursor);
			par.Add("include_user_entities", "false");
			par.Add("count", "200");
			par.Add("skip_status", "true");
			// Cleared before the next page is requested so that page's coroutine is not blocked.
			// Example: with 450 friends and full 200-user pages, three responses arrive. The first
			// two carry a nonzero cursor, and the third ends with cursor 0, leaving all 450 users
			// in twitterJSON.
			wait = false;
			TwitterCombo.performRequest("GET", "/1.1/friends/list.json", par);
		}
		else
		{
			// Unsubscribed on the last page so later Twitter requests, such as a share, do not
			// land here.
			TwitterManager.requestDidFinishEvent -= GotTwitterString;
			TwitterManager.requestDidFailEvent -= FailedTwitterString;
			Instance.LoadedFriends[2] = true;
			foreach (JSONNode i in twitterJSON)
			{
				bds.Add(new SocialProfile(SocialNetwork.Twitter, i["id_str"].Value, i["name"].Value, i["profile_image_url"].Value));
			}
			if (--socialNetworks == 0)
			{
				GotBuddies = true;
				RefreshBuddies(bds);
			}
			wait = false;
		}
	}

	/// <summary>
	/// Sends the whole accumulated list, not only the latest network's entries. When App42Manager
	/// reports completion, the spinner is hidden and every multiplayer card refreshes, whichever
	/// page is showing.
	/// </summary>
	private void RefreshBuddies(List<SocialProfile> bds)
	{
		Log("Refresh Buddies");
		App42Manager.AddSocialNetworkBuddies(bds, delegate
		{
			UIManager.HideSpinner(false);
			Log("added buddies");
			GameObject[] multiplayerDetailsCards = UIElements.MultiplayerDetailsCards;
			foreach (GameObject gameObject in multiplayerDetailsCards)
			{
				Log("Refresh List");
				gameObject.GetComponent<MultiplayerCardUI>().Refresh();
			}
		});
	}
}
