/*
 * Keeps a player's identity, leaderboard scores, statistics, achievements, linked social accounts,
 * buddies and push registration in step between device preferences and the App42 user, storage,
 * scoreboard and push services. One persistent MonoBehaviour builds the services. On start it
 * either creates a fresh user named by the device ID or reloads saved data and fetches the stats
 * document. Remote calls are asynchronous: each gets a small callback object whose Request tag
 * picks what to do with the reply, and these callbacks write into shared static state such as
 * MyUsername, MyScores, SocialNetworksOnDevice and the ready flag. Multi-step operations clear
 * ready while they run, and most public entry points start coroutines that wait up to
 * waitReadyTimeout seconds for it. Linking or unlinking a social network can merge two cloud
 * accounts or split this device off, re-saving scores under new IDs and retiring old ones by
 * setting them to -1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using SimpleJSON;
using Daltebex;
using App42 = com.shephertz.app42.paas.sdk.csharp.App42API;
using App42Service = com.shephertz.app42.paas.sdk.csharp.App42Service;
using App42Response = com.shephertz.app42.paas.sdk.csharp.App42Response;
using App42CallBack = com.shephertz.app42.paas.sdk.csharp.App42CallBack;
using App42Exception = com.shephertz.app42.paas.sdk.csharp.App42Exception;
using Query = com.shephertz.app42.paas.sdk.csharp.storage.Query;
using Operator = com.shephertz.app42.paas.sdk.csharp.storage.Operator;
using QueryBuilder = com.shephertz.app42.paas.sdk.csharp.storage.QueryBuilder;
using Storage = com.shephertz.app42.paas.sdk.csharp.storage.Storage;
using UserService = com.shephertz.app42.paas.sdk.csharp.user.UserService;
using User = com.shephertz.app42.paas.sdk.csharp.user.User;
using StorageService = com.shephertz.app42.paas.sdk.csharp.storage.StorageService;
using ScoreBoardService = com.shephertz.app42.paas.sdk.csharp.game.ScoreBoardService;
using Game = com.shephertz.app42.paas.sdk.csharp.game.Game;
using Score = com.shephertz.app42.paas.sdk.csharp.game.Game.Score;
using PushNotificationService = com.shephertz.app42.paas.sdk.csharp.pushNotification.PushNotificationService;
using SocialNetwork = SocialCommon.SocialNetwork;

public class App42Manager : BetterMonoBehaviour<App42Manager> {
	#region Singleton
	/// <summary>
	/// Static readiness flag shared by the manager and all nested callback and request classes. It
	/// is false while user creation, a stats load, an account merge or a score resubmission is in
	/// flight, and the callback that finishes the step sets it back to true.
	/// </summary>
	private static bool ready = false;
	public static bool Ready {
		get {
			return ready;
		}
	}
	/// <summary>
	/// Base time for Now. GetToday replaces it with the fetched time, or with the device clock when
	/// the fetch or the parse fails.
	/// </summary>
	public static DateTime Today = DateTime.Now;
	public static DateTime Now {
		get {
			// Adds the seconds elapsed since the application started, not since Today was
			// assigned. Example: with Today at 10:00:00 and realtimeSinceStartup at 90, Now reads
			// 10:01:30.
			return Today.AddSeconds(Time.realtimeSinceStartup);
		}
	}
	#endregion
	
	#region App42
	private static UserService userService;
	private static StorageService storageService;
	public static ScoreBoardService scoreBoardService;
	private static PushNotificationService pushService;
	#endregion
	
	#region Social
	/// <summary>
	/// Social profiles linked on this device, at most one per network. LoggedOneSN,
	/// PreferredLocalSocialData and the add and remove requests read it, and
	/// Load/SaveSocialNetworksOnDevice mirror it into preferences.
	/// </summary>
	public static List<SocialProfile> SocialNetworksOnDevice = new List<SocialProfile>();
	#endregion
	
	#region Data
	/// <summary>
	/// Set once connectivity has been seen, either in Awake or by the first online Update, so the
	/// late stats load runs at most once per run.
	/// </summary>
	private bool lateConnectChecck_alreadyManaged;
	private NetworkReachability lastNetworkStatus;
	
	private AppWarpStatistics Statistics;
	/// <summary>
	/// Seconds that the waiting coroutines poll for Ready before giving up and reporting a timeout.
	/// </summary>
	private float waitReadyTimeout = 3f;
	/// <summary>
	/// Maps each leaderboard name to its reset period. Its keys decide which entries MyScores, the
	/// stats JSON and the Leaderboard&lt;name&gt;... preference keys carry.
	/// </summary>
	private Dictionary<string, LeaderboardType> Leaderboards = new Dictionary<string, LeaderboardType>();
	
	/// <summary>
	/// Friends list whose score field doubles as a marker. It is 0 for buddies added by hand or
	/// restored from preferences, and the network's integer value for buddies found through
	/// AddSocialNetworkBuddies. Unlinking a network removes only the buddies carrying its value,
	/// and SaveBuddies keeps only the score-0 ones.
	/// </summary>
	public static List<LeaderboardElement> Buddies = new List<LeaderboardElement>();
	/// <summary>
	/// Cached score, score ID and date for each leaderboard. A score ID of "-" means no remote
	/// score exists yet, so SendScore saves a new score instead of editing one.
	/// </summary>
	public static Dictionary<string, ScoreData> MyScores = new Dictionary<string, ScoreData>();
	
	public static string MyUsername;
	/// <summary>
	/// Username as it was before an add or remove social network request. Push reset unsubscribes
	/// and deletes the device token under this name.
	/// </summary>
	public static string OldUsername = string.Empty;
	private static string DeviceID = string.Empty;
	
	/// <summary>
	/// Profile handed from the first-network branch of AddSocialNetworkRequest to InitStorage,
	/// which writes it into the new social document and then sets it back to null.
	/// </summary>
	private static SocialProfile initStorageData = null;
	
	/// <summary>
	/// Preference keys. The two object ID keys hold "-" whenever no storage document ID is cached.
	/// </summary>
	public static readonly string 
		App42Inited					= "App42Inited",
		App42SocialObjectID			= "App42SocialObjectID",
		App42StatsObjectID			= "App42StatsObjectID",
		App42Username				= "App42Username",
		App42Buddies				= "App42Buddies";
	
	public static readonly string Key = "YOUR_APP42_API_KEY";
	public static readonly string Secret = "YOUR_APP42_SECRET_KEY";
	/// <summary>
	/// Storage database and its two collections. Each username gets one social document and one
	/// stats document, both found by the "username" key.
	/// </summary>
	private static readonly string DBName = "SetteEMezzoDB", SocialCollection = "SocialData", StatsCollection = "StatsData";
	#endregion
	
	private static AndroidJavaObject testobj = null;
	private static AndroidJavaObject playerActivityContext =   null;
	
	/// <summary>
	/// Runs before OnStart. It builds the App42 services, registers the leaderboards and detaches
	/// the object so it survives scene loads.
	/// </summary>
	private void Awake () {
		DeviceID = SystemInfo.deviceUniqueIdentifier;
		DebugEnabled = true;
		
		App42.Initialize(Key, Secret);
		userService = App42.BuildUserService();
		storageService = App42.BuildStorageService();
		scoreBoardService = App42.BuildScoreBoardService();
		pushService = App42.BuildPushNotificationService();
		
		Statistics = StatisticsManager.MyStatistics;
		
		Leaderboards = new Dictionary<string, LeaderboardType>();
		// All three boards are registered as Normal, so GetLimitDates returns null for them and no
		// period-based reset applies.
		Leaderboards.Add(AppData.Leaderboards.LEADERBOARD_SINGLE, LeaderboardType.Normal);
		Leaderboards.Add(AppData.Leaderboards.LEADERBOARD_MULTI, LeaderboardType.Normal);
		Leaderboards.Add(AppData.Leaderboards.LEADERBOARD_SETTEEMEZZO, LeaderboardType.Normal);

		
		ready = false;
		// The object is unparented first because DontDestroyOnLoad keeps only root objects across
		// loads.
		transform.parent = null;
		DontDestroyOnLoad(gameObject);
		
		// Already online: the late-connect check is marked handled, because OnStart does the stats
		// load itself.
		if (Application.internetReachability != NetworkReachability.NotReachable) {
			lateConnectChecck_alreadyManaged = true;
			lastNetworkStatus = Application.internetReachability;
		}
	}
	private void Update () {
		// Covers starting offline. The first frame that sees connectivity loads the stats
		// document, once.
		if (!lateConnectChecck_alreadyManaged && Application.internetReachability != NetworkReachability.NotReachable) {
			LoadStatsFromStorage();
			lateConnectChecck_alreadyManaged = true;
		}
	}
	
	public static void RefreshConnectionsOnChangeUsername () {
		Instance.StartCoroutine(_RefreshConnectionsOnChangeUsername());
	}
	/// <summary>
	/// Polls each frame end until Ready, so a username set by a merge or a lookup has settled.
	/// Then, if the name differs from OldUsername, it reconnects AppWarp and redoes the push
	/// registration under the new name.
	/// </summary>
	private static IEnumerator _RefreshConnectionsOnChangeUsername () {
		while (!Ready) {yield return new WaitForEndOfFrame();}
		
		if (!OldUsername.Equals(MyUsername)) {
			Instance.Log("Username changed, refresh push and appwarp");
			AppWarpManager.RefreshConnection();
			ResetPush();
		}
	}
	
	/// <summary>
	/// Needs the Statistics object from Awake. On a first run (App42Inited unset) it creates the
	/// user, and that callback sets Inited and ready. Later runs restore networks, scores and
	/// buddies from preferences. With a linked network and connectivity, ready stays false until
	/// the stats document has been parsed; otherwise it is set at once.
	/// </summary>
	public override void OnStart () {		
		if (Statistics == null) {
			Debug.LogError("Specify the Statistics object.");
			return;
		}
		// The username defaults to the device ID until a user has been created or adopted.
		MyUsername = BetterPrefs.GetString(App42Username, DeviceID);
		// The time fetch runs alongside the rest. Until it completes, Today is the clock value
		// from class load.
		StartCoroutine(GetToday());
		SubscriteToPushService();
		if (!BetterPrefs.GetBool(App42Inited, false)) {
			InitUser();
			LoadScoresFromDevice();
		} else {
			LoadSocialNetworksOnDevice();
			LoadScoresFromDevice();
			LoadBuddies();
			if (LoggedOneSN && Application.internetReachability != NetworkReachability.NotReachable) {
				LoadStatsFromStorage();
			} else {
				ready = true;
			}
		}
	}
	
	#region Push Notifications
	public static void SubscriteToPushService () {
		Instance.StartCoroutine(Instance.SubscribeToPushes());
	}
	public static void ResetPush () {
		Instance.StartCoroutine(_ResetPush());
	}
	/// <summary>
	/// Undoes the registration made for OldUsername. It unsubscribes from the All channel, deletes
	/// the stored token if the registered flag is set and clears that flag, then waits 3 seconds of
	/// level time before subscribing again under the current username.
	/// </summary>
	private static IEnumerator _ResetPush () {
		pushService.UnsubscribeFromChannel("All", OldUsername, new PushCallback(PushCallback.Request.ResetAll));
		if (BetterPrefs.GetBool(AppData.Prefs.RegisteredPush, false)) {
			pushService.DeleteDeviceToken(OldUsername, BetterPrefs.GetString(AppData.Prefs.PushDeviceID, string.Empty), new PushCallback(PushCallback.Request.None));
			BetterPrefs.SetBool(AppData.Prefs.RegisteredPush, false, false);
		}
		float t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < 3.0f) {
			yield return new WaitForEndOfFrame();
		}
		SubscriteToPushService();
	}
	 
	
	/// <summary>
	/// Waits for Ready so that MyUsername is final, and sets it as the App42 logged-in user. It
	/// then asks the Android push plugin to register. unityParam carries this GameObject's name and
	/// the method names onPushNotificationsReceived and RegisterPush, so the plugin can reach them
	/// by name.
	/// </summary>
	private IEnumerator SubscribeToPushes () {
		while (!Ready) { yield return 0; }

		Instance.Log("Push - Start Subscribing");
		
		App42.SetLoggedInUser(MyUsername);
		yield return 0;
		
		object[] googleProjectNo = new object[]{AppData.AppWarp.GoogleProjectNo};
		object[] unityParam = new object[] {"onPushNotificationsReceived", Instance.gameObject.name, "RegisterPush"};
		
		
		//Android
		using (AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			playerActivityContext = actClass.GetStatic<AndroidJavaObject>("currentActivity");
			using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.shephertz.app42.android.pushservice.App42PushService")){
				if(pluginClass!=null){
					testobj = pluginClass.CallStatic<AndroidJavaObject>("instance", playerActivityContext);
					testobj.Call("setProjectNo", googleProjectNo);
					testobj.Call("registerForNotification", unityParam);
				}
			}
		}
	}
	/// <summary>
	/// Receives the device token from the plugin and handles three cases. Never registered: the
	/// token is stored, and on success PushCallback records the username in regPush and subscribes
	/// to All. Registered for another username: the old subscription is dropped and the token
	/// deleted. Registered for this username: the plugin is asked for its last message.
	/// </summary>
	private void RegisterPush (string deviceID) {
		Instance.Log("Push - Start Registering", deviceID);
		BetterPrefs.SetString(AppData.Prefs.PushDeviceID, deviceID, false);
		
		if (!BetterPrefs.GetBool(AppData.Prefs.RegisteredPush, false)) {
			pushService.StoreDeviceToken(MyUsername, deviceID, "Android", new PushCallback(PushCallback.Request.Subscribe));	
		} else {
			// regPush is written only by PushCallback when a Subscribe request succeeds, so it
			// names the user the token was stored for.
			if (!PlayerPrefs.GetString("regPush").Equals(MyUsername)) {
				pushService.UnsubscribeFromChannel("All", MyUsername, new PushCallback(PushCallback.Request.DeleteToken));
			} else {
				GetLastMessage();
			}
		}
	}
	/// <summary>
	/// Sets fromLast so that the next onPushNotificationsReceived call is handled as the plugin's
	/// reply to getLastMessage.
	/// </summary>
	private void GetLastMessage () {
		Instance.Log("Push - Get Last Message");
		fromLast = true;
		//Android
		using (AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")){
			playerActivityContext = actClass.GetStatic<AndroidJavaObject>("currentActivity");
			using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.shephertz.app42.android.pushservice.App42PushService")){
				if(pluginClass!=null){
					testobj = pluginClass.CallStatic<AndroidJavaObject>("instance", playerActivityContext);
					testobj.Call("getLastMessage");
				}
			}
		}
	}

	/// <summary>
	/// A payload equal to the last stored one is ignored, so each distinct message is acted on
	/// once. Only a message that arrives as the reply to GetLastMessage and has type 2 opens the
	/// multiplayer page. fromLast is cleared on every call, duplicate or not.
	/// </summary>
	public void onPushNotificationsReceived(string pushMessageString) {
		if (!BetterPrefs.GetString(AppData.Prefs.LastPushMessage, string.Empty).Equals(pushMessageString)) {
			Instance.Log("Push - Message Received: "+pushMessageString);
			BetterPrefs.SetString(AppData.Prefs.LastPushMessage, pushMessageString, false);
			
			if (fromLast) {
				JSONNode json = JSON.Parse(pushMessageString);
				int type = json["type"].AsInt;
				if (type == 2) {
					StartCoroutine(ReceivedPushInvite());
				}
			}
		}
		
		fromLast = false;
	}
	/// <summary>
	/// Shows the spinner and waits one second of level time. It then waits until Ready is set and
	/// the main menu tween has stopped before selecting the multiplayer sub-page.
	/// </summary>
	private IEnumerator ReceivedPushInvite () {
		UIManager.ShowSpinner(null);
		float t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < 1.0f) {
			yield return new WaitForEndOfFrame();
		}
		while(!Ready || UIElements.MainMenuTween.IsPlaying) {yield return new WaitForEndOfFrame();}
		UIManager.Instance.SelectedElement(UIManager.TransformfromSubPage(UIManager.SubPage.MultiPlayer));
	}
	/// <summary>
	/// Sends an invite with type 2, the value onPushNotificationsReceived reacts to, and puts the
	/// sender's username in link.
	/// </summary>
	public static void SendPushInvite (string id) {
		JSONClass params_ = new JSONClass();
		params_["type"].AsInt = 2;
		// Unix time in whole seconds: UTC now minus the epoch, truncated to int.
		params_["date"].AsInt = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		params_["title"] = "Briscola HD";
		params_["text"] = AppWarpManager.AppWarpName + " vuole giocare con te a briscola!";
		params_["link"] = MyUsername;
		
		pushService.SendPushMessageToUser (
			id, 
			params_.ToString().Replace("\"", "\\\""), 
			new PushCallback(PushCallback.Request.SendPushInvite));
	}
	/// <summary>
	/// Follow-up chosen by the Request tag. Subscribe success records the registration and joins
	/// the All channel. DeleteToken chains a token delete tagged StoreToken on both success and
	/// failure. ResetAll deletes OldUsername's token if the flag is still set. SendPushInvite shows
	/// a toast. None and StoreToken only log.
	/// </summary>
	private class PushCallback : App42CallBack {
		public enum Request {
			Subscribe,
			DeleteToken,
			StoreToken,
			ResetAll,
			SendPushInvite,
			None
		}
		
		Request request;
		public PushCallback (Request req) {
			request = req;
		}
		public void OnSuccess (object response) {
			Instance.Log("Push", request, "success");
			if (request == Request.Subscribe) {
				BetterPrefs.SetBool(AppData.Prefs.RegisteredPush, true, false);
				PlayerPrefs.SetString("regPush", MyUsername);
				pushService.SubscribeToChannel("All", MyUsername, new PushCallback(Request.None));
			} else if (request == Request.DeleteToken) {
				pushService.DeleteDeviceToken(MyUsername, BetterPrefs.GetString(AppData.Prefs.PushDeviceID, string.Empty), new PushCallback(Request.StoreToken));
			} else if (request == Request.StoreToken) {
			} else if (request == Request.ResetAll) {
				if (BetterPrefs.GetBool(AppData.Prefs.RegisteredPush, false)) {
					pushService.DeleteDeviceToken(OldUsername, BetterPrefs.GetString(AppData.Prefs.PushDeviceID, string.Empty), new PushCallback(PushCallback.Request.None));
					BetterPrefs.SetBool(AppData.Prefs.RegisteredPush, false, false);
				}
			} else if (request == Request.SendPushInvite) {
				UIManager.ShowToast("Invito spedito");
			}
		}
		public void OnException (Exception e) {
			Instance.Log("Push", request, "fail", e.ToString());
			if (request == Request.DeleteToken) {
				pushService.DeleteDeviceToken(MyUsername, BetterPrefs.GetString(AppData.Prefs.PushDeviceID, string.Empty), new PushCallback(Request.StoreToken));
			} else if (request == Request.ResetAll) {
				if (BetterPrefs.GetBool(AppData.Prefs.RegisteredPush, false)) {
					pushService.DeleteDeviceToken(OldUsername, BetterPrefs.GetString(AppData.Prefs.PushDeviceID, string.Empty), new PushCallback(PushCallback.Request.None));
					BetterPrefs.SetBool(AppData.Prefs.RegisteredPush, false, false);
				}
			} else if (request == Request.SendPushInvite) {
				UIManager.ShowToast("Impossibile spedire l'invito");
			}
		}
	}
	#endregion
	
	#region Date
	/// <summary>
	/// An error of null, or the text "null", counts as success. The body must match yyyy-MM-dd
	/// HH:mm:ss exactly in the invariant culture; otherwise Today falls back to the device clock.
	/// </summary>
	private IEnumerator GetToday () {
		WWW w = new WWW("http://timeserver.example/api/current_time.php");
		yield return w;
		if (w.error == null || w.error.ToLowerInvariant().Equals("null")) {
			DateTime d = DateTime.Now;
			if (DateTime.TryParseExact(w.text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) {
				Today = d;
			} else {
				Today = DateTime.Now;
			}
		} else {
			Today = DateTime.Now;
		}
	}
	#endregion
	
	#region Social
	/// <summary>
	/// Debug dump of the username, the linked profiles and the buddy IDs. OnStart and InitDone log
	/// it.
	/// </summary>
	public override string ToString () {
		string s = String.Format("===== AppWarp =====\nUsername:\n{0, -15}\nSocial Networks On Device:\n", MyUsername);
		foreach (SocialProfile sp in SocialNetworksOnDevice) {
			s += String.Format("{0, -10}ID: {1, -15} Name: {2, -15} URL: {3, -15}\n", sp.network.ToString(), sp.ID, sp.name, sp.pic);
		}
		s += String.Format("Buddies:\n");
		foreach (LeaderboardElement l in Buddies) {
			s += String.Format("{0, -15}\n", l.id);
		}
		s += String.Format("===================");
		return s;
	}
	public static bool LoggedOneSN {
		get {return SocialNetworksOnDevice.Count > 0;}
	}
	/// <summary>
	/// "-" is the sentinel for no cached document ID, and every reset in this class writes it.
	/// </summary>
	private static bool HaveSocialObjectID {
		get {return !BetterPrefs.GetString(App42SocialObjectID, "-").Equals("-");}
	}
	private static bool HaveStatsObjectID {
		get {return !BetterPrefs.GetString(App42StatsObjectID, "-").Equals("-");}
	}
	
	/// <summary>
	/// Returns the first linked profile in the order Facebook, GooglePlus, Twitter, or null when
	/// none of these is linked.
	/// </summary>
	private SocialProfile PreferredLocalSocialData () {
		if (SocialNetworksOnDevice.Contains(SocialNetwork.Facebook)) {
			return GetLocalProfile(SocialNetwork.Facebook);
		} else if (SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus)) {
			return GetLocalProfile(SocialNetwork.GooglePlus);
		} else if (SocialNetworksOnDevice.Contains(SocialNetwork.Twitter)) {
			return GetLocalProfile(SocialNetwork.Twitter);
		}
		return null;
	}
	
	
	/// <summary>
	/// Chooses which slot of a remote social document to display. It first takes a network that is
	/// both linked here and filled in the document, in the order Facebook, GooglePlus, Twitter.
	/// Failing that it takes any filled slot in the same order, and it returns -1 when all three
	/// are "-". Example: only Twitter linked, document with Facebook and Twitter names, result
	/// Twitter.
	/// </summary>
	private int PreferredSocialNetwork (JSONNode json) {
		if (SocialNetworksOnDevice.Contains(SocialNetwork.Facebook) && !json["Social"+(int)SocialNetwork.Facebook+"Name"].Value.Equals("-")) {
			return (int)SocialNetwork.Facebook;
		} else if (SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus) && !json["Social"+(int)SocialNetwork.GooglePlus+"Name"].Value.Equals("-")) {
			return (int)SocialNetwork.GooglePlus;
		} else if (SocialNetworksOnDevice.Contains(SocialNetwork.Twitter) && !json["Social"+(int)SocialNetwork.Twitter+"Name"].Value.Equals("-")) {
			return (int)SocialNetwork.Twitter;
		} else if (!json["Social"+(int)SocialNetwork.Facebook+"Name"].Value.Equals("-")) {
			return (int)SocialNetwork.Facebook;
		} else if (!json["Social"+(int)SocialNetwork.GooglePlus+"Name"].Value.Equals("-")) {
			return (int)SocialNetwork.GooglePlus;
		} else if (!json["Social"+(int)SocialNetwork.Twitter+"Name"].Value.Equals("-")) {
			return (int)SocialNetwork.Twitter;
		}
		return -1;
	}
	
	/// <summary>
	/// Linear search by network. Returns null when the network is not linked on this device.
	/// </summary>
	public static SocialProfile GetLocalProfile (SocialNetwork network) {
		for (int i=0; i<SocialNetworksOnDevice.Count; i++) {
			if (SocialNetworksOnDevice[i].network == network) {
				return SocialNetworksOnDevice[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Uses the same preference order as PreferredLocalSocialData, exposed as a public static
	/// lookup.
	/// </summary>
	public static SocialProfile GetPreferredProfile () {
		SocialProfile r = GetLocalProfile(SocialNetwork.Facebook);
		if (r != null) {return r;}
		r = GetLocalProfile(SocialNetwork.GooglePlus);
		if (r != null) {return r;}
		r = GetLocalProfile(SocialNetwork.Twitter);
		if (r != null) {return r;}
		
		return null;
	}
	
	/// <summary>
	/// Adapts a storage find to a (document, docId) callback. On success the callback runs only
	/// when at least one document came back, and it receives only the first one. On failure it
	/// receives (null, null), which callers treat as no document.
	/// </summary>
	private class GetJSONCallback : App42CallBack {
		System.Action<JSONNode, string> callback;
		public GetJSONCallback (System.Action<JSONNode, string> callback) {
			this.callback = callback;
		}
		public void OnSuccess (object response) {
            Storage storage = (Storage) response;
            IList<Storage.JSONDocument> jsonDocList = storage.GetJsonDocList();
            if (jsonDocList.Count > 0 && callback != null) {
				callback(JSON.Parse(jsonDocList[0].jsonDoc), jsonDocList[0].docId);
			}
		}
		public void OnException (Exception e) {
			if (callback != null) {callback(null, null);}
		}
	}
	/// <summary>
	/// Reads this account's document by cached ID when one is known and no username is given.
	/// Otherwise it searches by the username key, defaulting to MyUsername. Passing a username
	/// always searches by key, so another account's document is never looked up through this
	/// device's cached ID.
	/// </summary>
	private static void GetSocialJSON (System.Action<JSONNode, string> callback, string username = "") {
		
		if (HaveSocialObjectID && username.Equals(string.Empty)) {
			//get from ID
			Instance.Log("GetSocialJSON from ID");
			storageService.FindDocumentById(DBName, SocialCollection, BetterPrefs.GetString(App42SocialObjectID, "-"), new GetJSONCallback(callback));
		} else {
			//get from username
			string un = username.Equals(string.Empty) ? MyUsername : username;
			Instance.Log("GetSocialJSON from key", un);
			storageService.FindDocumentByKeyValue(DBName, SocialCollection, "username", un, new GetJSONCallback(callback));
		}
	}
	/// <summary>
	/// Same lookup rules as GetSocialJSON, applied to the stats collection and the cached stats ID.
	/// </summary>
	private static void GetStatsJSON (System.Action<JSONNode, string> callback, string username = "") {
		if (HaveStatsObjectID && username.Equals(string.Empty)) {
			//get from ID
			Instance.Log("GetStatsJSON from ID");
			storageService.FindDocumentById(DBName, StatsCollection, BetterPrefs.GetString(App42StatsObjectID, "-"), new GetJSONCallback(callback));
		} else {
			//get from username
			string un = username.Equals(string.Empty) ? MyUsername : username;
			Instance.Log("GetStatsJSON from key", un);
			storageService.FindDocumentByKeyValue(DBName, StatsCollection, "username", un, new GetJSONCallback(callback));
		}
	}
	#endregion
	
	#region Leaderboards
	public enum LeaderboardType {
		Normal,
		ResetDaily,
		ResetWeekly,
		ResetMonthly
	}
	public class ScoreData {
		public string scoreID;
		public int score;
		public DateTime date;
		
		public ScoreData(string id, int s, DateTime d) {
			scoreID = id; score = s; date = d;
		}
		/// <summary>
		/// Reads the Leaderboard&lt;name&gt;ScoreID, Score and Date fields that
		/// CreateLeaderboardJSON writes. Dates are written in the round-trip "o" format, so the
		/// first parse normally succeeds. DateTime.Parse is the fallback and throws on text it
		/// cannot read.
		/// </summary>
		public ScoreData(string leaderboard, JSONNode json) {
			scoreID = json["Leaderboard"+leaderboard+"ScoreID"].Value;
			score = json["Leaderboard"+leaderboard+"Score"].AsInt;
			string d = json["Leaderboard"+leaderboard+"Date"].Value;
			if (!DateTime.TryParse(d, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date)) {date = DateTime.Parse(d);}
		}
	}
	/// <summary>
	/// Handles every scoreboard reply. The constructor used decides whether a bool or a list
	/// callback is stored, and data carries the ScoreData that was sent so the reply can date the
	/// cached entry.
	/// </summary>
	private class LeaderboardCallback : App42CallBack {
		public enum Request {
			SetScore,
			SetScoreT,
			MergeEdit,
			GetMe,
			GetScores,
			MyScores,
			Test
		}
		
		private Request request;
		private ScoreData data;
			
		private System.Action<bool> boolCallback;
		private System.Action<List<LeaderboardElement>> listCallback;
		
		public LeaderboardCallback (Request request, ScoreData data, System.Action<bool> callback) {
			this.request = request;
			this.boolCallback = callback;
			this.data = data;
			this.listCallback = null;
		}
		public LeaderboardCallback (Request request, System.Action<bool> callback) {
			this.request = request;
			this.boolCallback = callback;
			this.listCallback = null;
		}
		public LeaderboardCallback(Request request, System.Action<List<LeaderboardElement>> callback) {
			this.request = request;
			this.listCallback = callback;
			this.data = null;
			this.boolCallback = null;
		}

		public void OnSuccess (object response) {
            Instance.Log("Leaderboard Request", request, "success");
			
			Game game = (Game) response;
			
			// Caches the score ID and value the server returns under the game name, dated with the
			// send time. For SaveUserScore the ID is new; for an edit it is the same. ready is set
			// even when the list is empty, but the bool callback fires only when a score came
			// back.
			if (request == Request.SetScore) {
				if (game.scoreList.Count > 0) {
					Score sc = game.scoreList[0];
					if (MyScores.ContainsKey(game.name)) {
						MyScores[game.name].scoreID = sc.scoreId;
						MyScores[game.name].score = (int)sc.value;
						MyScores[game.name].date = data.date;
					} else {
						MyScores.Add(game.name, new ScoreData(sc.scoreId, (int)sc.value, data.date));
					}
                    if (boolCallback != null) {boolCallback(true);}
				}
				ready = true;
            } else if (request == Request.SetScoreT) {
				ready = true;
				if (game.scoreList.Count > 0) {
					if (boolCallback != null) {boolCallback(true);}
				}
            } else if (request == Request.MergeEdit) {
				if (boolCallback != null) {boolCallback(true);}
			} else if (request == Request.GetScores) {
				IList<Score> scores = game.scoreList;
				List<LeaderboardElement> returnScores = new List<LeaderboardElement>();
				DateTime[] limits = GetLimitDates(game.name);
				for (int i=0; i<scores.Count; i++) {
					Score s = scores[i];
					DateTime date = s.createdOn; 
					// Keeps scores inside the board's period, or all scores when the board has no
					// period. Only positive values are kept, which drops scores retired by setting
					// them to -1.
					if (limits == null || limits.Length <= 1 || (date >= limits[0] && date <= limits[1])) {
						if (s.value > 0) {
							int score = (int)s.value;
							// Fallback display name: "Player " plus at most the first 8 characters
							// of the username.
							string name = "Player " + (s.userName.Length >= 8 ? s.userName.Substring(0, 8) : s.userName);
							string pic = null;
							
							// jsonDocList holds the social documents attached by the SetQuery call
							// in _GetScores. The one whose username matches supplies the name and
							// picture of its preferred network, provided that network index is 1
							// to 10.
							for (int j=0; j<s.jsonDocList.Count; j++) {
								JSONNode json = JSON.Parse(s.jsonDocList[j].ToString());
								if (json["username"].Value.Equals(s.userName)) {
									int sn = Instance.PreferredSocialNetwork(json);
									if (sn > 0 && sn <= 10) {
										name = json["Social"+sn+"Name"].Value;
										pic = json["Social"+sn+"Pic"].Value;
										break;
									}
								}
							}
							
							returnScores.Add(new LeaderboardElement(score, s.userName, name, pic));
						}
					}
				}
				ready = true;
				if (listCallback != null) {listCallback(returnScores);}
			} else if (request == Request.GetMe) {
				IList<Score> scores = game.scoreList;
				LeaderboardElement myScore = null;
				
				// Returns an empty list when the board is not registered or has no cached entry.
				if (!MyScores.ContainsKey(game.name) || !Instance.Leaderboards.ContainsKey(game.name)) {
					if (listCallback != null) {listCallback(new List<LeaderboardElement>());}
					return;
				}
				
				SocialProfile local = Instance.PreferredLocalSocialData();
				string pic = string.Empty;
				if (local != null) {
					pic = local.pic;
				}
				
				DateTime[] limits = GetLimitDates(game.name);
				// Keeps the highest score, limited to the period when there is one. The element's
				// id field holds the rank string from GetRank, and "IO" is the display name.
				for (int i=0; i<scores.Count; i++) {
					Score s = scores[i];
					if (limits != null && limits.Length > 1) {
						DateTime date = s.createdOn;
						if (date >= limits[0] && date <= limits[1]) {
							if (myScore == null || s.value > myScore.score) {
								myScore = new LeaderboardElement((int)s.value, s.GetRank(), "IO", pic);
							}
						}
					} else {
						if (myScore == null || s.value > myScore.score) {
							myScore = new LeaderboardElement((int)s.value, s.GetRank(), "IO", pic);
						}
					}
				}
				
				if (listCallback != null) {
					List<LeaderboardElement> list2ret = new List<LeaderboardElement>();
					if (myScore != null) {
						list2ret.Add(myScore);
					}
					listCallback(list2ret); 
				}
			} else if (request == Request.MyScores) {
				// Finds the best positive score and caches its ID with score 0 and a date one
				// month back. For a period-limited board that date lies before the period start,
				// so HaveToResetScore reports true and the next SendScore does not add to the old
				// value.
				IList<Score> scores = game.scoreList;
				Score best = null;
				for (int i=0; i<scores.Count; i++) {
					Score s = scores[i];
					if (s.value > 0) {
						if (best == null || s.value > best.value) {
							best = s;
						}
					}
				}
				if (best != null) {
					if (MyScores.ContainsKey(game.name)) {
						MyScores[game.name] = new ScoreData(best.scoreId, 0, DateTime.Now.AddMonths(-1));
					} else {
						MyScores.Add(game.name, new ScoreData(best.scoreId, 0, DateTime.Now.AddMonths(-1)));
					}
				}
            } else if (request == Request.Test) {
				// Debug aid: counts the returned scores per username and logs each count.
				Dictionary<string, int> ds = new Dictionary<string, int>();
				Dictionary<string, List<string>> ls = new Dictionary<string, List<string>>();
				IList<Score> scores = game.scoreList;
				Debug.Log(scores.Count);
				for (int i=0; i<scores.Count; i++) {
					if (ds.ContainsKey(scores[i].userName)) {
						ds[scores[i].userName]++;
						ls[scores[i].userName].Add(scores[i].createdOn.ToString());
					} else {
						ds.Add(scores[i].userName, 1);
						ls.Add(scores[i].userName, new List<string>{scores[i].createdOn.ToString()});
					}
				}
				foreach(KeyValuePair<string, int> p in ds) {
					if (p.Value > 0) {
						Debug.Log(p.Key+" "+p.Value);
					}
				}
			}
		}
		public void OnException (Exception e) {
			// With app error code 3020 on SetScore, the cached entry whose ID matches the one sent
			// is reset to "-", so the next SendScore saves a new score. SetScore and MergeEdit
			// report false, and GetScores and GetMe report an empty list. ready is set in every
			// case.
			App42Exception ae = (App42Exception)e;
			Instance.Log("Leaderboard Request", request, "fail", ae.GetMessage());
			if (ae.GetAppErrorCode() == 3020) {
				if (request == Request.SetScore) {
					if (data != null) {
						foreach (KeyValuePair<string, ScoreData> sd in MyScores) {
							if (sd.Value.scoreID.Equals(data.scoreID)) {
								sd.Value.scoreID = "-";
								break;
							}
						}
					}
				}
			}
			if (request == Request.SetScore) {
				if (boolCallback != null) {boolCallback(false);}
			} else if (request == Request.GetScores) {
				if (listCallback != null) {listCallback(new List<LeaderboardElement>());}
			} else if (request == Request.MergeEdit) {
				if (boolCallback != null) {boolCallback(false);}
			} else if (request == Request.GetMe) {
				if (listCallback != null) {listCallback(new List<LeaderboardElement>());}
			}
			ready = true;
		}
	}
	
	
	/// <summary>
	/// True only between GetLastMessage and the next onPushNotificationsReceived call.
	/// </summary>
	private bool fromLast;
	/// <summary>
	/// InitStorage's counters for score re-saves. The stats document is inserted when
	/// leaderboardsInited reaches leaderboardsToInit.
	/// </summary>
	private int leaderboardsToInit, leaderboardsInited;
	
	public static void GetScores (string leaderboard, System.Action<List<LeaderboardElement>> callback, int maxScores = 150) {
		Instance.StartCoroutine(_GetScores(leaderboard, callback, maxScores));
	}
	
	public static void Test () {
	}
	/// <summary>
	/// Polls each frame, up to waitReadyTimeout, for Ready, then asks for the top maxScores.
	/// SetDbName plus SetQuery, a username LIKE query on the social collection, makes the reply
	/// carry social documents that LeaderboardCallback reads for names and pictures. A timeout or a
	/// period that cannot be computed gives the callback an empty list.
	/// </summary>
	private static IEnumerator _GetScores (string leaderboard, System.Action<List<LeaderboardElement>> callback, int maxScores) {
		
		float timeOut = Time.timeSinceLevelLoad;
		bool timedOut = false;
		
		while (!Ready && !timedOut) {
			if (Time.timeSinceLevelLoad - timeOut < Instance.waitReadyTimeout) {
				yield return 0;
			} else {
				timedOut = true;
			}
		}
		if (!timedOut) {
			Instance.Log("Getting scores");
			App42.SetDbName(DBName);
			
			Query q = QueryBuilder.Build("username", string.Empty, Operator.LIKE);
			scoreBoardService.SetQuery(SocialCollection, q);
			
			// Unregistered names are treated as Normal and read over a fixed range that ends now.
			if (!Instance.Leaderboards.ContainsKey(leaderboard) || Instance.Leaderboards[leaderboard] == LeaderboardType.Normal) {
				scoreBoardService.GetTopNRankers(leaderboard, new DateTime(2014, 8, 20), DateTime.Now, maxScores, 
					new LeaderboardCallback(LeaderboardCallback.Request.GetScores, callback));
			} else {
				DateTime[] limits = GetLimitDates(leaderboard);
				if (limits != null && limits.Length > 1) {
					scoreBoardService.GetTopNRankers(leaderboard, limits[0], limits[1], maxScores, 
						new LeaderboardCallback(LeaderboardCallback.Request.GetScores, callback));
				} else {
					Instance.Log("Can't calculate date limits for leaderboard");
					if (callback != null) {callback(new List<LeaderboardElement>());}
				}
			}
		} else {
			Instance.Log("Get Scores timed out while waiting for other operations to finish.");
			if (callback != null) {callback(new List<LeaderboardElement>());}
		}
	}
	
	/// <summary>
	/// Returns [start, end] for the current period, based on Today, or null for Normal or unknown
	/// boards. Daily: Today to Today plus one day, keeping Today's time of day. Monthly: midnight
	/// on the 1st to midnight on the 1st of the next month; for a 30-day month that is the 30th
	/// plus one day. Weekly: GetFirstDayOfWeek(Today) to seven days later.
	/// </summary>
	private static DateTime[] GetLimitDates (string leaderboard) {
		if (!Instance.Leaderboards.ContainsKey(leaderboard)) {return null;}
		if (Instance.Leaderboards[leaderboard] == LeaderboardType.ResetDaily) {
			return new DateTime[]{Today, Today.AddDays(1.0f)};
		} else if (Instance.Leaderboards[leaderboard] == LeaderboardType.ResetMonthly) {
			return new DateTime[]{new DateTime(Today.Year, Today.Month, 1),
								new DateTime(Today.Year, Today.Month, DateTime.DaysInMonth(Today.Year, Today.Month)).AddDays(1.0f)};
		} else if (Instance.Leaderboards[leaderboard] == LeaderboardType.ResetWeekly) {
			return new DateTime[]{GetFirstDayOfWeek(Today), GetFirstDayOfWeek(Today).AddDays(7.0f)};
		}
		return null;
	}
	/// <summary>
	/// Indexes MyScores for every registered board, so each board must have an entry.
	/// LoadScoresFromDevice and ParseScoreData both fill all of them.
	/// </summary>
	private JSONClass CreateLeaderboardJSON () {
		JSONClass params_ = new JSONClass();
		foreach (KeyValuePair<string, LeaderboardType> kvp in Leaderboards) {
            params_["Leaderboard"+kvp.Key+"ScoreID"] = MyScores[kvp.Key].scoreID;
            params_["Leaderboard"+kvp.Key+"Score"].AsInt = MyScores[kvp.Key].score;
            params_["Leaderboard"+kvp.Key+"Date"] = MyScores[kvp.Key].date.ToString("o", CultureInfo.InvariantCulture);
		}
		return params_;
	}
	
	
	
	public static void SearchMyScores () {
	}
	
	/// <summary>
	/// If the player appears in the list, the rank is the 1-based index. Otherwise a cached
	/// positive score inside the period gives the rank as Count followed by "+"; for example, 150
	/// entries give "150+". Any other case, and any exception in the lookup, gives score -1 and
	/// rank "-".
	/// </summary>
	public static LeaderboardElement GetMyPosition (string leaderboardName, List<LeaderboardElement> leaderboard) {
		SocialProfile sp = Instance.PreferredLocalSocialData();
		string pic = string.Empty;
		if (sp != null) {pic = sp.pic;}
		for (int i=0; i<leaderboard.Count; i++) {
			if (leaderboard[i].id.Equals(MyUsername)) {
				return new LeaderboardElement(leaderboard[i].score,(i+1)+"", "IO", pic);
			}
		}
		try{
            if (Instance.Leaderboards.ContainsKey(leaderboardName) && MyScores.ContainsKey(leaderboardName)) {
				if (MyScores[leaderboardName].score > 0) {
					DateTime[] limits = GetLimitDates(leaderboardName);
					if (limits != null && limits.Length > 1) {
						if (MyScores[leaderboardName].date >= limits[0] && MyScores[leaderboardName].date <= limits[1]) {
							return new LeaderboardElement(MyScores[leaderboardName].score, (leaderboard.Count)+"+", "IO", pic);
						} else {
							return new LeaderboardElement(-1, "-", "IO", pic);
						}
					} else {	
						return new LeaderboardElement(MyScores[leaderboardName].score, (leaderboard.Count)+"+", "IO", pic);
					}
				} else {
					return new LeaderboardElement(-1, "-", "IO", pic);
				}
			} else {
				return new LeaderboardElement(-1, "-", "IO", pic);
			}
		}catch{
			return new LeaderboardElement(-1, "-", "IO", pic);
		}
	}
	
	private static IEnumerator _GetMe (string leaderboard, System.Action<List<LeaderboardElement>> callback) {
		yield return 0;
	}
	
	/// <summary>
	/// An ID counts only when it is neither "-" nor empty.
	/// </summary>
	private static bool HaveScoreID (string leaderboardName) {
		return MyScores.ContainsKey(leaderboardName) && !MyScores[leaderboardName].scoreID.Equals("-") && !MyScores[leaderboardName].scoreID.Equals(string.Empty);
	}
	
	/// <summary>
	/// Reads from the "leaderboard" sub-object that stats documents carry, not from the document
	/// root.
	/// </summary>
	private static string GetScoreID (string leaderboard, JSONNode json) {
		return json["leaderboard"]["Leaderboard"+leaderboard+"ScoreID"].Value;
	}
	private static int GetScore (string leaderboard, JSONNode json) {
		return json["leaderboard"]["Leaderboard"+leaderboard+"Score"].AsInt;
	}
	
	/// <summary>
	/// With resetID the entry is replaced by ("-", 0, Now); without it the ID is kept and only the
	/// score and date are reset. Boards with no entry are left alone.
	/// </summary>
	private static void ResetScoreData (string leaderboard, bool resetID) {
		if (MyScores.ContainsKey(leaderboard)) {
			if (resetID) {
				MyScores[leaderboard] = new ScoreData("-", 0, Now);
			} else {
				MyScores[leaderboard].score = 0;
				MyScores[leaderboard].date = Now;
			}
		}
	}
	/// <summary>
	/// Scores accumulate: the value is added to the cached one unless the period has expired.
	/// Example: cached 40 and score 15 send 55; with isFinalScore they send 15; in an expired
	/// period they also send 15. A score of zero or less without force reports false. With a stored
	/// ID the existing score is edited in place; otherwise a new score is saved under username and
	/// the reply caches its ID.
	/// </summary>
	public static void SendScore (string leaderboardName, int score, System.Action<bool> callback = null, bool force = false, bool isFinalScore = false, string username = "") {
		int scoreToSend = score;
        if (!HaveToResetScore(leaderboardName)) {
			if (score <= 0 && !force) {if (callback != null) {callback(false);} return;}
	        if (MyScores.ContainsKey(leaderboardName)) {
				scoreToSend += MyScores[leaderboardName].score;
			}
		}
		if (isFinalScore) {scoreToSend = score;}
		
		if (username.Equals(string.Empty)) {
			username = MyUsername;
		}
		// Returns without calling the callback when no username is known.
		if (username == null || username.Equals(string.Empty)) {return;}
		
		// Nothing is sent for a board with no cached entry, and the callback is not called.
		if (MyScores.ContainsKey(leaderboardName)) {
			if (HaveScoreID(leaderboardName)) {
				Instance.Log("Already sent score for leaderboard", leaderboardName,"score will be", scoreToSend ,"from scoreID", MyScores[leaderboardName].scoreID);
				scoreBoardService.EditScoreValueById(MyScores[leaderboardName].scoreID, scoreToSend, 
					new LeaderboardCallback(LeaderboardCallback.Request.SetScore, new ScoreData(MyScores[leaderboardName].scoreID, scoreToSend, Now), callback));
			} else {
				Instance.Log("Never sent score for leaderboard", leaderboardName,"score will be", scoreToSend ,"and saving scoreID");
				scoreBoardService.SaveUserScore(leaderboardName, username, scoreToSend, 
					new LeaderboardCallback(LeaderboardCallback.Request.SetScore, new ScoreData("-", scoreToSend, Now), callback));
			}
		}
	}
      
	public static void SendTournamentScore (int score, System.Action<bool> callback, bool force = false, bool isFinalScore = false, string username = "") {
        Debug.LogError("BRISCOLA FIX: SendTournamentScore call");
    }
	#region Misc
    /// <summary>
    /// Steps back to Monday, keeping the time of day. DayOfWeek counts Sunday as 0, so (0+6)%7=6
    /// steps back from Sunday and (3+6)%7=2 steps back from Wednesday.
    /// </summary>
    private static DateTime GetFirstDayOfWeek(DateTime from) {
        return from.AddDays(-((((int) from.DayOfWeek) + 6) % 7));
    }
    /// <summary>
    /// True when the cached score belongs to a past period: Now is after the period end, or the
    /// cached date is before its start. Normal and unregistered boards never reset.
    /// </summary>
    private static bool HaveToResetScore (string leaderboard) {
		if (!MyScores.ContainsKey(leaderboard) || !Instance.Leaderboards.ContainsKey(leaderboard) ||
			Instance.Leaderboards[leaderboard] == LeaderboardType.Normal) {return false;}
		DateTime[] limits = GetLimitDates(leaderboard);
		if (limits != null && limits.Length > 1) {
			return Now > limits[1] || MyScores[leaderboard].date < limits[0];
		}
		return false;
    }
	#endregion 
	#endregion
	
	/// <summary>
	/// Result 0 means two social documents can be merged; -i means network slot i blocks the merge.
	/// If both documents fill slot i with different IDs, the result is -i at once. Otherwise one
	/// query ORs, for each slot filled in social1, "same ID and a username other than social2's"
	/// and runs against the stats collection. A hit sharing an ID gives -j, no hit gives 0, and no
	/// filled slots give 0 at once.
	/// </summary>
	private static void CompatibilityCheck (JSONNode social1, JSONNode social2, System.Action<int> callback) {
		for (int i=1; i<=10; i++) {
			string someID = social1["Social"+i+"ID"].Value;
			string otherID = social2["Social"+i+"ID"].Value;
			if (!someID.Equals(otherID) && !someID.Equals("-") && !otherID.Equals("-")) {
				if (callback != null) {callback(-i);} return;
			}
		}
		List<Query> queries = new List<Query>();
		for (int i=1; i<=10; i++) {
			string s1 = social1["Social"+i+"ID"].Value;
			if (!s1.Equals("-")) {
				Query q1 = QueryBuilder.Build("Social"+i+"ID", s1, Operator.EQUALS);
				Query q2 = QueryBuilder.Build("username", social2["username"].Value, Operator.NOT_EQUALS);
				queries.Add(QueryBuilder.CompoundOperator(q1, Operator.AND, q2));
			}
		}
		if (queries.Count > 0) {
			Query q = queries[0];
			for (int i=1; i<queries.Count; i++) {
				q = QueryBuilder.CompoundOperator(q, Operator.OR, queries[i]);
			}
			storageService.FindDocumentsByQuery(DBName, StatsCollection, q, new CompatibilityCheckCallback(social1, callback));
		} else {
			if (callback != null) {callback(0);}
		}
	}
	/// <summary>
	/// Scans the returned documents slot by slot for an ID shared with social1. A failed query
	/// reports 0.
	/// </summary>
	private class CompatibilityCheckCallback : App42CallBack {
		private System.Action<int> callback;
		private JSONNode social1;
		public CompatibilityCheckCallback (JSONNode social1, System.Action<int> callback) {
			this.social1 = social1;
			this.callback = callback;
		}
		public void OnSuccess (object response) {
            Storage storage = (Storage) response;
            IList<Storage.JSONDocument> jsonDocList = storage.GetJsonDocList();
			if (jsonDocList.Count > 0 && callback != null) {
				for (int i=0; i<jsonDocList.Count; i++) {
					JSONNode json = JSON.Parse(jsonDocList[i].jsonDoc);
					for (int j=1; j<=10; j++) {
						string socialOne = social1["Social"+j+"ID"].Value;
						string socialTwo = json["Social"+j+"ID"].Value;
						if (!socialOne.Equals("-") && !socialTwo.Equals("-") && socialOne.Equals(socialTwo)) {
							if (callback != null) {callback(-j);} return;
						}
					}
				}
				if (callback != null) {callback(0);}
			}
		}
		public void OnException (Exception e) {
			if (callback != null) {callback(0);}
		}
	}
	
	#region Users and Storage
	/// <summary>
	/// The deletePermanent header is set on the user service before the delete. deleteStorage also
	/// removes both of the user's documents.
	/// </summary>
	private static void DeleteUser (string username, bool deleteStorage = true) {
		if (deleteStorage) {
			DeleteStorage(username);
		}
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("deletePermanent", "true");
		userService.SetOtherMetaHeaders(headers);
		userService.DeleteUser(username, new UserCallback(UserCallback.Request.Delete));
	}
	private static void DeleteStorage (string username) {
		storageService.DeleteDocumentsByKeyValue(DBName, SocialCollection, "username", username, new StorageCallback(StorageCallback.Request.Delete));
		storageService.DeleteDocumentsByKeyValue(DBName, StatsCollection, "username", username, new StorageCallback(StorageCallback.Request.Delete));
	}
	/// <summary>
	/// Reads by username when no stats ID is cached, otherwise by ID. StorageCallback parses the
	/// document and sets ready, or calls IAmLost on app error 2600 or 2601.
	/// </summary>
	private void LoadStatsFromStorage () {
		if (!HaveStatsObjectID) {
			Log("Load Stats from key value");
			storageService.FindDocumentByKeyValue(DBName, StatsCollection, "username", MyUsername, new StorageCallback(StorageCallback.Request.LoadStats));
		} else {
			Log("Load Stats from doc id", BetterPrefs.GetString(App42StatsObjectID, "-"));
			storageService.FindDocumentById(DBName, StatsCollection, BetterPrefs.GetString(App42StatsObjectID, "-"), new StorageCallback(StorageCallback.Request.LoadStats));
		}
	}
	
	/// <summary>
	/// Rebuilds the list from slots 1 to 10. A slot counts only when its ID, name and picture are
	/// all set. The slot index is cast straight to SocialNetwork, so slot numbers must equal the
	/// enum values.
	/// </summary>
	public static void LoadSocialNetworksOnDevice () {
		SocialNetworksOnDevice = new List<SocialProfile>();
		Instance.Log("Load Social Networks on device");
		for (int i=1; i<=10; i++) {
			string id = BetterPrefs.GetString("Social"+i+"ID", "-");
			string name = BetterPrefs.GetString("Social"+i+"Name", "-");
			string pic = BetterPrefs.GetString("Social"+i+"Pic", "-");
			if (!id.Equals("-") && !name.Equals("-") && !pic.Equals("-")) {
				SocialNetwork network = (SocialNetwork)i;
				if (!SocialNetworksOnDevice.Contains(network)) {
					SocialNetworksOnDevice.Add(new SocialProfile(network, id, name, pic));
				}
			}
		}
		Instance.Log(Instance.ToString());
	}
	/// <summary>
	/// Writes each complete profile to its network's slot. The slots of networks not present are
	/// reset to "-", so an unlinked network is wiped from preferences.
	/// </summary>
	public static void SaveSocialNetworksOnDevice () {
		List<int> toClear = new List<int>{1, 2, 3, 4, 5, 6, 7, 8, 9, 10};
		foreach (SocialProfile sp in SocialNetworksOnDevice) {
			string id = sp.ID;
			string name = sp.name;
			string pic = sp.pic;
			if (id != null && !id.Equals("-") && name != null && !name.Equals("-") && pic != null && !pic.Equals("-")) {
				BetterPrefs.SetString("Social"+(int)sp.network+"ID", id, true);
				BetterPrefs.SetString("Social"+(int)sp.network+"Name", name, true);
				BetterPrefs.SetString("Social"+(int)sp.network+"Pic", pic, true);
				if (toClear.Contains((int)sp.network)) {
					toClear.Remove((int)sp.network);
				}
			}
		}
		foreach (int i in toClear) {
			BetterPrefs.SetString("Social"+i+"ID", "-", true);
			BetterPrefs.SetString("Social"+i+"Name", "-", true);
			BetterPrefs.SetString("Social"+i+"Pic", "-", true);
		}
	}
	
	private void OnApplicationQuit () {
		SaveBuddies();
		SaveScoresOnDevice();
		SaveSocialNetworksOnDevice();
	}
	/// <summary>
	/// Pausing saves the same data as quitting, because on mobile a paused app can be stopped
	/// without a quit callback.
	/// </summary>
	private void OnApplicationPause (bool paused) {
		if (paused) {
			OnApplicationQuit();
		}
	}
	
	/// <summary>
	/// When not merging, local statistics that beat the document are pushed to storage; otherwise
	/// the document overwrites them. Scores and achievements are always taken from the document,
	/// and ready is set at the end.
	/// </summary>
	public void ParseStatsJSON (JSONNode json, bool merge) {
		if (!merge) {
			if (Statistics.IsBetterThanJSON(json)) {
				SendStatsToStorage();
			} else {
				Statistics.OverWriteStatsFromJSON(json);
			}
		}
		ParseScoreData(json);
		ParseAchievements(json["achievements"]);
		ready = true;
	}
	/// <summary>
	/// One float per Achievement enum value, keyed by the value's name. ParseAchievements reads the
	/// same layout.
	/// </summary>
	private JSONNode CreateAchievementsJSON () {
		JSONClass params_ = new JSONClass();
		foreach (AchievementsManager.Achievement a in Enum.GetValues(typeof(AchievementsManager.Achievement))) {
			params_[a.ToString()].AsFloat = AchievementsManager.Progress[a];
		}
		return params_;
	}
	/// <summary>
	/// Achievements missing from the JSON are reset to 0 rather than keeping their local progress.
	/// </summary>
	private void ParseAchievements (JSONNode json) {
		foreach (AchievementsManager.Achievement a in Enum.GetValues(typeof(AchievementsManager.Achievement))) {
			if (json[a.ToString()] != null) {
				AchievementsManager.Progress[a] = json[a.ToString()].AsFloat;
			} else {
				AchievementsManager.Progress[a] = 0f;
			}
		}
	}
	/// <summary>
	/// Replaces MyScores with a new dictionary holding one entry per registered board, read from
	/// the "leaderboard" sub-object.
	/// </summary>
	public void ParseScoreData (JSONNode json) {
		MyScores = new Dictionary<string, ScoreData>();
		JSONNode leaderboard = json["leaderboard"];
		foreach (KeyValuePair<string, LeaderboardType> l in Leaderboards) {
			MyScores.Add(l.Key, new ScoreData(l.Key, leaderboard));
		}
	}
	/// <summary>
	/// Defaults are ID "-", score 0 and the current time, so a board never saved starts with no
	/// remote score.
	/// </summary>
	private void LoadScoresFromDevice () {
		MyScores.Clear();
		foreach (KeyValuePair<string, LeaderboardType> l in Leaderboards) {
			MyScores.Add(l.Key, new ScoreData(BetterPrefs.GetString("Leaderboard"+l.Key+"ScoreID", "-"), BetterPrefs.GetInt("Leaderboard"+l.Key+"Score", 0), BetterPrefs.GetDateTime("Leaderboard"+l.Key+"Date", DateTime.Now)));
		}
	}
	private void SaveScoresOnDevice () {
		foreach (KeyValuePair<string, LeaderboardType> l in Leaderboards) {
			if (MyScores.ContainsKey(l.Key)) {
				BetterPrefs.SetString("Leaderboard"+l.Key+"ScoreID", MyScores[l.Key].scoreID, true);
				BetterPrefs.SetInt("Leaderboard"+l.Key+"Score", MyScores[l.Key].score, true);
				BetterPrefs.SetDateTime("Leaderboard"+l.Key+"Date", MyScores[l.Key].date, true);
			}
		}
	}
	
	public static void SendStatsToStorage () {
		Instance.Log("Sending stats to Storage");
		Instance.StartCoroutine(_SendStatsToStorage());
	}
	/// <summary>
	/// Sends a full snapshot: the statistics plus leaderboard and achievements sub-objects, written
	/// into the cached stats document with AddOrUpdateKeys. It does nothing when no stats document
	/// ID is cached, and a timeout only logs.
	/// </summary>
	private static IEnumerator _SendStatsToStorage () {
		float timeOut = Time.timeSinceLevelLoad;
		bool timedOut = false;
		
		while (!Ready && !timedOut) {
			if (Time.timeSinceLevelLoad - timeOut < Instance.waitReadyTimeout) {
				yield return 0;
			} else {
				timedOut = true;
			}
		}
		if (!timedOut) {
			if (HaveStatsObjectID) {
				Dictionary<string, object> stats = Instance.Statistics.CreateStatsDictionary();
				stats["leaderboard"] = Instance.CreateLeaderboardJSON();
				stats["achievements"] = Instance.CreateAchievementsJSON();
				storageService.AddOrUpdateKeys(DBName, StatsCollection, BetterPrefs.GetString(App42StatsObjectID, "-"), stats, new StorageCallback(StorageCallback.Request.UpdateStats));
			}
		} else {
			Instance.Log("Send stats to storage timed out waiting for other operations to finish");
		}
	}
	public static void SendSingleStatToStorage (string statID, object statValue) {
		Instance.StartCoroutine(_SendSingleStatToStorage(statID, statValue));
	}
	/// <summary>
	/// Same wait as _SendStatsToStorage, but writes one key and passes no callback.
	/// </summary>
	private static IEnumerator _SendSingleStatToStorage (string statID, object statValue) {
		float timeOut = Time.timeSinceLevelLoad;
		bool timedOut = false;
		
		while (!Ready && !timedOut) {
			if (Time.timeSinceLevelLoad - timeOut < Instance.waitReadyTimeout) {
				yield return new WaitForEndOfFrame();
			} else {
				timedOut = true;
			}
		}
		if (!timedOut) {
			if (HaveStatsObjectID) {
				Dictionary<string, object> stats = new Dictionary<string, object>();
				stats.Add(statID, statValue);
				storageService.AddOrUpdateKeys(DBName, StatsCollection, BetterPrefs.GetString(App42StatsObjectID, "-"), stats, null);
			}
		} else {
			Instance.Log("Send single stat to storage timed out waiting for other operations to finish");
		}
	}
	#endregion
	
	#region Buddies
	/// <summary>
	/// The saved JSON has the form {"buddies":[{id,name,picURL},...]}. Each entry goes back through
	/// AddBuddy, so restored buddies get score 0 and incomplete entries are dropped.
	/// </summary>
	public static void LoadBuddies () {
		string saved = BetterPrefs.GetString(App42Buddies, string.Empty);
		Buddies = new List<LeaderboardElement>();
		if (saved.Equals(string.Empty)) {return;}
		JSONArray buddies = JSON.Parse(saved)["buddies"].AsArray;
		foreach (JSONNode b in buddies) {
			AddBuddy(b["id"].Value, b["name"].Value, b["picURL"].Value);
		}
	}
	/// <summary>
	/// Only complete, hand-added buddies (score 0) are written. i counts the written entries so
	/// they fill consecutive array positions. An empty list stores an empty string, which
	/// LoadBuddies treats as no buddies.
	/// </summary>
	public static void SaveBuddies () {
		if (Buddies == null || Buddies.Count == 0) {
			BetterPrefs.SetString(App42Buddies, string.Empty, false);
			return;
		}
		JSONClass params_ = new JSONClass();
		int i = 0;
		foreach (LeaderboardElement b in Buddies) {
			if (b != null && b.score == 0 && b.id != null && !b.id.Equals(string.Empty) && b.name != null && !b.name.Equals(string.Empty) && b.picURL != null && !b.picURL.Equals(string.Empty)) {
				params_["buddies"][-1]["id"] = b.id;
				params_["buddies"][i]["name"] = b.name;
				params_["buddies"][i]["picURL"] = b.picURL;
				i++;
			}
		}
		BetterPrefs.SetString(App42Buddies, params_.ToString(), true);
	}
	/// <summary>
	/// Needs a non-empty ID, name and picture. Duplicates are not checked, and the buddy is added
	/// with score 0.
	/// </summary>
	public static void AddBuddy (string id, string name, string picURL) {
		if (id == null || id.Equals(string.Empty) || name == null || name.Equals(string.Empty) || picURL == null || picURL.Equals(string.Empty)) {return;}
		if (Buddies == null) {
			Buddies = new List<LeaderboardElement>();
		}
		Buddies.Add(new LeaderboardElement(0, id, name, picURL));
	}
	/// <summary>
	/// Scans from the end and removes only the last entry with a matching ID.
	/// </summary>
	public static void RemoveBuddy (string id) {
		if (id == null || id.Equals(string.Empty)) {return;}
		if (Buddies == null || Buddies.Count == 0) {return;}
		for (int i=Buddies.Count-1; i>=0; i--) {
			if (Buddies[i].id.Equals(id)) {
				Buddies.RemoveAt(i);
				return;
			}
		}
	}
	/// <summary>
	/// Builds one OR query over the friends' IDs in the stored form "network name followed by ID";
	/// Twitter with ID 42, for example, becomes "Twitter42". It then searches the social collection
	/// and BuddiesCallback adds the matches. An empty list calls back at once.
	/// </summary>
	public static void AddSocialNetworkBuddies (List<SocialProfile> people, System.Action callback) {
		List<Query> queries = new List<Query>();
		for (int i=0; i<people.Count; i++) {
			queries.Add(QueryBuilder.Build("Social"+(int)people[i].network+"ID", people[i].network.ToString()+people[i].ID, Operator.EQUALS));
		}
		if (queries.Count == 0) {
			if (callback != null) {callback();}
			return;
		}
		Query q = queries[0];
		for (int i=1; i<queries.Count; i++) {
			q = QueryBuilder.CompoundOperator(q, Operator.OR, queries[i]);
		}
		Instance.Log("Created query to add sn buddies, making call");
		storageService.FindDocumentsByQuery(DBName, SocialCollection, q, new BuddiesCallback(people, callback));
	}
	#endregion
	
	#region Init
	/// <summary>
	/// Writes the chosen username (the device ID when none is given) to preferences before creating
	/// the user, so UserCallback's fallback on error 2001 reads the same name. The password and
	/// email are derived from that name. Success sets MyUsername from the reply and calls InitDone.
	/// </summary>
	private void InitUser (string username = "") {
		ready = false;
		Log("Init User");
		BetterPrefs.SetString(App42Username, username.Equals(string.Empty) ? DeviceID : username, false);
		userService.CreateUser(BetterPrefs.GetString(App42Username, string.Empty), "pwd", BetterPrefs.GetString(App42Username, string.Empty) + "@email.com", new UserCallback(UserCallback.Request.CreateOrUpdate, InitDone));
	}
	/// <summary>
	/// Same as InitUser, but continues with InitStorage, which creates the documents and then calls
	/// InitDone.
	/// </summary>
	private void InitUserWithStorage (string username = "") {
		ready = false;
		Log("Init User");
		BetterPrefs.SetString(App42Username, username.Equals(string.Empty) ? DeviceID : username, false);
		userService.CreateUser(BetterPrefs.GetString(App42Username, string.Empty), "pwd", BetterPrefs.GetString(App42Username, string.Empty) + "@email.com", new UserCallback(UserCallback.Request.CreateOrUpdate, InitStorage));
	}
	/// <summary>
	/// Creates the cloud documents for MyUsername, which UserCallback has just set. The social
	/// document gets all ten slots as "-" with empty device arrays. The pending initStorageData
	/// profile, if any, fills its slot and lists this device.
	/// </summary>
	private void InitStorage () {
		Log("Init Storage");
		JSONClass social = new JSONClass();
		social["username"] = MyUsername;
		for (int i=1; i<=10; i++) {
			social["Social"+i+"ID"] = "-";
			social["Social"+i+"Name"] = "-";
			social["Social"+i+"Pic"] = "-";
			social["Social"+i+"Devices"] = new JSONArray();
		}
		if (initStorageData != null) {
			social["Social"+(int)initStorageData.network+"ID"] = initStorageData.network.ToString()+initStorageData.ID;
			social["Social"+(int)initStorageData.network+"Name"] = initStorageData.name;
			social["Social"+(int)initStorageData.network+"Pic"] = initStorageData.pic;
			social["Social"+(int)initStorageData.network+"Devices"].Add(DeviceID);
			initStorageData = null;
		}
		storageService.InsertJSONDocument(DBName, SocialCollection, social.ToString(), new StorageCallback(StorageCallback.Request.CreateSocial));
		
		// Scores that still carry an ID belong to the previous user. Each one is set to -1 on the
		// server so leaderboards hide it, its cached ID is cleared, and SendScore with force saves
		// the cached value as a new score for MyUsername. The stats document is inserted after all
		// of those replies arrive, so it carries the new IDs; with none pending it is inserted at
		// once.
		leaderboardsToInit = 0;
		leaderboardsInited = 0;
		foreach (KeyValuePair<string, LeaderboardType> l in Leaderboards) {
			if (MyScores.ContainsKey(l.Key) && !MyScores[l.Key].scoreID.Equals("-")) {
				leaderboardsToInit++;
			}
		}
		if (leaderboardsToInit > 0) {
			foreach (KeyValuePair<string, LeaderboardType> l in Leaderboards) {
				if (MyScores.ContainsKey(l.Key) && !MyScores[l.Key].scoreID.Equals("-")) {
					scoreBoardService.EditScoreValueById(MyScores[l.Key].scoreID, -1d);
					MyScores[l.Key] = new ScoreData("-", MyScores[l.Key].score, MyScores[l.Key].date);
					SendScore(l.Key, 0, InitStorageAfterLeaderboard, true, false);
				}
			}
		} else {
			JSONClass stats = Statistics.CreateStatsJSON();
			stats["username"] = MyUsername;
			stats["leaderboard"] = CreateLeaderboardJSON();
			stats["achievements"] = CreateAchievementsJSON();
			storageService.InsertJSONDocument(DBName, StatsCollection, stats.ToString(), new StorageCallback(StorageCallback.Request.CreateStats, InitDone));
		}
	}
	/// <summary>
	/// Counts every reply, whether or not it succeeded. The last one inserts the stats document and
	/// resets both counters.
	/// </summary>
	private void InitStorageAfterLeaderboard (bool success) {
		leaderboardsInited++;
		if (leaderboardsInited == leaderboardsToInit) {
			JSONClass stats = Statistics.CreateStatsJSON();
			stats["username"] = MyUsername;
			stats["leaderboard"] = CreateLeaderboardJSON();
			stats["achievements"] = CreateAchievementsJSON();
			storageService.InsertJSONDocument(DBName, StatsCollection, stats.ToString(), new StorageCallback(StorageCallback.Request.CreateStats, InitDone));
			leaderboardsInited = 0;
			leaderboardsToInit = 0;
		}
	}
	/// <summary>
	/// App42Inited is what OnStart checks to skip user creation on later runs.
	/// </summary>
	private void InitDone () {
		Log("Done");
		BetterPrefs.SetBool(App42Inited, true, true);
		ready = true;
		Log(ToString());
	}
	#endregion
	
	#region Social Network Management
	/// <summary>
	/// Shows the spinner and saves the current name as OldUsername. The request object starts its
	/// own coroutine from its constructor.
	/// </summary>
	public static void AddSocialNetwork (SocialNetwork network, string id, string name, string pic, System.Action<int> callback = null) {
		UIManager.ShowSpinner(null);
		OldUsername = MyUsername;
		new AddSocialNetworkRequest(new SocialProfile(network, id, name, pic), callback);
	}
	/// <summary>
	/// Runs when the cached stats document cannot be found. With linked networks it searches social
	/// documents by any of their IDs and adopts the first match through UpdateMyself. With none it
	/// clears the cached IDs and creates a fresh user named by the device ID. ready stays false
	/// throughout.
	/// </summary>
	public static void IAmLost () {
		ready = false;
		List<Query> queries = new List<Query>();
		foreach (SocialProfile sp in SocialNetworksOnDevice) {
			queries.Add(QueryBuilder.Build("Social"+(int)sp.network+"ID", sp.network.ToString()+sp.ID, Operator.EQUALS));
		}
		if (queries.Count > 0) {
			Query q = queries[0];
			for (int i=1; i<queries.Count; i++) {
				q = QueryBuilder.CompoundOperator(q, Operator.OR, queries[i]);
			}
			storageService.FindDocumentsByQuery(DBName, SocialCollection, q, new StorageCallback(StorageCallback.Request.FindMyself));
		} else {
			Instance.Log("I am lost but have no social networks on device to find myself. Re-initing user with no sync.");
			MyUsername = DeviceID;
			BetterPrefs.SetString(App42Username, MyUsername, false);
			BetterPrefs.SetString(App42SocialObjectID, "-", false);
			BetterPrefs.SetString(App42StatsObjectID, "-", false);
			SocialNetworksOnDevice = new List<SocialProfile>();
			Instance.InitUser();
		}
	}
	/// <summary>
	/// Adopts the found document's username and clears the cached stats ID, so GetStatsJSON
	/// searches by the new username. It also refreshes AppWarp and push once Ready is set.
	/// </summary>
	private void UpdateMyself (JSONNode newSocialJSON) {
		Instance.Log("Updating my social data");
		MyUsername = newSocialJSON["username"].Value;
		BetterPrefs.SetString(App42Username, MyUsername, false);
		BetterPrefs.SetString(App42StatsObjectID, "-", false);
		RefreshConnectionsOnChangeUsername();
		GetStatsJSON(UpdateMyselfStats);
	}
	/// <summary>
	/// ready is set before parsing, because ParseStatsJSON may call SendStatsToStorage, which waits
	/// for Ready. With no stats document, the stats ID stays "-".
	/// </summary>
	private void UpdateMyselfStats (JSONNode newStatsJSON, string newStatsID) {
		if (newStatsJSON != null && newStatsID != null) {
			Instance.Log("Updating my stats data");
			BetterPrefs.SetString(App42StatsObjectID, newStatsID, false);
			ready = true;
			ParseStatsJSON(newStatsJSON, false);
		} else {
			BetterPrefs.SetString(App42StatsObjectID, "-", false);
			ready = true;
		}
	}
	/// <summary>
	/// Reports -15 when the network is not linked on this device.
	/// </summary>
	public static void RemoveSocialNetwork (SocialNetwork network, System.Action<int> callback = null) {
		OldUsername = MyUsername;
		SocialProfile toRemove = null;
		foreach (SocialProfile sp in SocialNetworksOnDevice) {
			if (sp.network == network) {
				toRemove = sp;
				break;
			}
		}
		if (toRemove != null) {
			new RemoveSocialNetworkRequest(toRemove, callback);
		} else {
			if (callback != null) {callback(-15);}
		}
	}
	#endregion
	
	/// <summary>
	/// Adds each matched friend as a buddy, with the network's integer value in the score field.
	/// CorrespondingPerson removes a friend from people once matched, so each friend is added at
	/// most once. The caller's callback runs on success and on failure.
	/// </summary>
	private class BuddiesCallback : App42CallBack {
		System.Action callback;
		List<SocialProfile> people = new List<SocialProfile>();
		public BuddiesCallback (List<SocialProfile> people, System.Action callback = null) {
			this.callback = callback;
			this.people = people;
		}
		public void OnSuccess (object response) {
			Instance.Log("Add Buddies search success");
			Storage storage = (Storage) response;
            IList<Storage.JSONDocument> jsonDocList = storage.GetJsonDocList();
			for (int i=0; i<jsonDocList.Count; i++) {
				JSONNode json = JSON.Parse(jsonDocList[i].jsonDoc);
				SocialProfile person = CorrespondingPerson(json);
				if (person != null) {
					Buddies.Add(new LeaderboardElement((int)person.network, json["username"].Value, person.name, person.pic));
				}
			}
			if (callback != null) {callback();}
		}
		private int ContainsBuddy (string username) {
			for (int i=0; i<Buddies.Count; i++) {
				if (Buddies[i].id.Equals(username) && Buddies[i].score == 0) {
					return -i;
				}
			}
			return 1;
		}
		/// <summary>
		/// Searches people from the end and compares each of the document's ten slot IDs with
		/// "network name followed by ID".
		/// </summary>
		private SocialProfile CorrespondingPerson (JSONNode json) {
			for (int i=people.Count-1; i>=0; i--) {
				for (int j=1; j<=10; j++) {
					if ((people[i].network.ToString()+people[i].ID).Equals(json["Social"+j+"ID"].Value)) {
						SocialProfile person = people[i];
						people.RemoveAt(i);
						return person;
					}
				}
			}
			return null;
		}
		public void OnException (Exception e) {
			Instance.Log("Add Buddies search fail", ((App42Exception)e).GetMessage());
			if (callback != null) {callback();}
		}
	}
	
	/// <summary>
	/// Links a network. Callback codes: -30 timeout, -15 already linked here, -16 account holds
	/// this network with another ID, -20 storage failure or missing data, -i incompatible on slot
	/// i, 0 merged keeping this account, 1 merged into the other account, 2 first network moved to
	/// a new user, 3 network added, 4 device added. It first looks for a social document already
	/// carrying the new ID. None found leads to the first branch; one owned by another username
	/// leads to the merge branch. IsRunning is cleared on the paths that report a code.
	/// </summary>
	public class AddSocialNetworkRequest {
		public static bool IsRunning = false;
		private System.Action<int> callback;
		private SocialProfile toAdd;
		
		/// <summary>
		/// sync* fields describe the other account found through the new ID; this* fields describe
		/// the account currently on this device.
		/// </summary>
		private JSONNode syncAccountData;
		private JSONNode syncAccountStats;
		private string syncAccountSocialDocID;
		private string syncAccountStatsDocID;
		
		private JSONNode thisAccountData;
		private JSONNode thisAccountStats;
		private string thisAccountSocialDocID;
		private string thisAccountStatsDocID;
		
		private string accountToDeleteOnMerge;
		private JSONNode finalStats;
		
		/// <summary>
		/// Score IDs to set to -1 once the surviving account has re-saved its scores under new IDs.
		/// </summary>
		private List<string> scoresToRemove;
		
		/// <summary>
		/// Counts the two storage writes of a merge (stats and social). MergeDone acts on the
		/// second.
		/// </summary>
		private int mergesDone;
		private int scoresUpdated;
		private int scoresToUpdate;
		private bool kept;
		
		public AddSocialNetworkRequest (SocialProfile toAdd, System.Action<int> callback) {
			IsRunning = true;
			this.toAdd = toAdd;
			this.callback = callback;
			this.mergesDone = 0;
			this.syncAccountData = new JSONNode();
			this.thisAccountData = new JSONNode();
			this.syncAccountSocialDocID = null;
			this.syncAccountStatsDocID = null;
			this.thisAccountSocialDocID = null;
			this.thisAccountStatsDocID = null;
			this.finalStats = null;
			this.accountToDeleteOnMerge = null;
			this.scoresToRemove = null;
			if (toAdd == null) {return;}
			Instance.StartCoroutine(_AddSocialNetwork());
		}
		private IEnumerator _AddSocialNetwork () {
			float timeOut = Time.timeSinceLevelLoad;
			bool timedOut = false;
			
			while (!Ready && !timedOut) {
				if (Time.timeSinceLevelLoad - timeOut < Instance.waitReadyTimeout) {
					yield return 0;
				} else {
					timedOut = true;
				}
			}
			if (!timedOut) {
				if (!SocialNetworksOnDevice.Contains(toAdd.network)) {
					ready = false;
					Instance.Log("Starting add social network process");
					
					// IDs are stored as the network's name followed by its ID, so the same numeric
					// ID on two networks cannot collide.
					storageService.FindDocumentByKeyValue(DBName, SocialCollection, "Social"+(int)toAdd.network+"ID", toAdd.network.ToString()+toAdd.ID, new SNCallback(SNCallback.Request.CheckIfPresent, this));
				} else {
					UIManager.HideSpinner(false);
					AddSocialNetworkRequest.IsRunning = false;
					if (callback != null) {callback(-15);}
				}
			} else {
				UIManager.HideSpinner(false);
				AddSocialNetworkRequest.IsRunning = false;
				if (callback != null) {callback(-30);}
			}
		}
		
		#region FirstBranch
		private void NotFoundOnDB () {
			Instance.Log("New ID not found on db, proceed");
			if (toAdd != null) {
				// No other account links this ID and no network is linked here. The device-ID user
				// is deleted (its storage kept), the cached document IDs are cleared, and a new
				// user "<deviceID>_<millisecond>" is created with storage, its social document
				// holding the new network. For example, at millisecond 417 the name ends in
				// "_417".
				if (!LoggedOneSN) {
					Instance.Log("First SN, reinit user with storage");
					
					DeleteUser(MyUsername, false);
					
					BetterPrefs.SetString(App42SocialObjectID, "-", false);
					BetterPrefs.SetString(App42StatsObjectID, "-", false);
					
					initStorageData = new SocialProfile(toAdd.network, toAdd.ID, toAdd.name, toAdd.pic);
					
					// The current score IDs are collected here and set to -1 further down, after
					// the re-saves are sent.
					scoresToRemove = new List<string>();
					foreach (KeyValuePair<string, LeaderboardType> l in Instance.Leaderboards) {
                        if (MyScores.ContainsKey(l.Key)) {
							string oldScoreID = MyScores[l.Key].scoreID;
							if (!oldScoreID.Equals("-") && !oldScoreID.Equals(string.Empty)) {
								scoresToRemove.AddOnce(oldScoreID);
							}
						}
					}
					
					string username = DeviceID + "_" + System.DateTime.Now.Millisecond;
					Instance.InitUserWithStorage(username);
					// Positive scores that have an ID get their ID cleared and are re-saved under
					// the new username. ScoreUpdated counts these replies against scoresToUpdate.
					foreach (KeyValuePair<string, LeaderboardType> l in Instance.Leaderboards) {
						if (MyScores[l.Key].score > 0 && !MyScores[l.Key].scoreID.Equals("-")) {
							scoresToUpdate++;
						}
					}
					if (scoresToUpdate > 0) {
						foreach (KeyValuePair<string, LeaderboardType> l in Instance.Leaderboards) {
							if (MyScores[l.Key].score > 0 && !MyScores[l.Key].scoreID.Equals("-")) {
								MyScores[l.Key].scoreID = "-";
								string localUsername = username;
								SendScore(l.Key, 0, ScoreUpdated, true, false, localUsername);
							}
						}
					}
					if (scoresToRemove != null) {
						foreach (string scoreIDToRemove in scoresToRemove) {
							if (!scoreIDToRemove.Equals(string.Empty) && !scoreIDToRemove.Equals("-")) {
								scoreBoardService.EditScoreValueById(scoreIDToRemove, -1, 
										new LeaderboardCallback(LeaderboardCallback.Request.MergeEdit, new ScoreData(scoreIDToRemove, -1, DateTime.Now), null));
							}
						}
					}
					scoresToRemove = null;
					if (!SocialNetworksOnDevice.Contains(toAdd.network)) {
						SocialNetworksOnDevice.Add(toAdd);
					}	
					
					UIManager.HideSpinner(false);
					AddSocialNetworkRequest.IsRunning = false;
					if (callback != null) {callback(2);}
				} else {
					// Other networks are already linked, so the new one is checked against this
					// account's own social document.
					Instance.Log("Not first SN, check if compatible");
					GetSocialJSON(CheckIfPresentOnAccount);
				}
			}
		}
		/// <summary>
		/// Three cases for the new network's slot. Empty: the ID, name, picture and this device are
		/// written in (code 3). Same ID: this device is added to the slot's device list if missing
		/// (code 4). Different ID: the request fails with -16.
		/// </summary>
		private void CheckIfPresentOnAccount (JSONNode socialData, string socialDocID) {
			if (socialData == null) {
				Instance.Log("The new account doesn't have social data? impossible.");
				ready = true;
				UIManager.HideSpinner(false);
				AddSocialNetworkRequest.IsRunning = false;
				if (callback != null) {callback(-20);}
				return;
			}
			
			thisAccountSocialDocID = socialDocID;
			
			string id = socialData["Social"+(int)toAdd.network+"ID"];
			if (id.Equals("-")) {
				Instance.Log("This SN was not found for this account, adding");
				JSONClass obj = new JSONClass();
				obj["Social"+(int)toAdd.network+"ID"] = toAdd.network.ToString()+toAdd.ID;
				obj["Social"+(int)toAdd.network+"Name"] = toAdd.name;
				obj["Social"+(int)toAdd.network+"Pic"] = toAdd.pic;
				obj["Social"+(int)toAdd.network+"Devices"] = new JSONArray();
				obj["Social"+(int)toAdd.network+"Devices"].Add(DeviceID);
				
				storageService.AddOrUpdateKeys(DBName, SocialCollection, thisAccountSocialDocID, obj.ToString(), new SNCallback(SNCallback.Request.AddSocial, this));
			} else if (id.Equals(toAdd.network.ToString()+toAdd.ID)) {
				Instance.Log("This SN was found for this account with same ID, add this device");
				JSONClass obj = new JSONClass();
				obj["Social"+(int)toAdd.network+"Devices"] = socialData["Social"+(int)toAdd.network+"Devices"];
				if (!obj["Social"+(int)toAdd.network+"Devices"].AsArray.Contains(DeviceID)) {
					obj["Social"+(int)toAdd.network+"Devices"].Add(DeviceID);
				}
				storageService.AddOrUpdateKeys(DBName, SocialCollection, thisAccountSocialDocID, obj.ToString(), new SNCallback(SNCallback.Request.AddDevice, this));
			} else {
				ready = true;
				Instance.Log("This SN was found for this account with another ID, error");
				UIManager.HideSpinner(false);
				AddSocialNetworkRequest.IsRunning = false;
				if (callback != null) {callback(-16);}
			}
		}
		#endregion
		#region SecondBranch
		/// <summary>
		/// The ID belongs to another account. Its social data is kept, and this account's social
		/// document is read next.
		/// </summary>
		private void FoundOnDB (JSONNode syncSocialData, string syncSocialDocID) {
			Instance.Log("New ID found on db, start merging process");
			syncAccountData = syncSocialData;
			syncAccountSocialDocID = syncSocialDocID;
			GetSocialJSON(HaveToSync_GotMyAccountData);
		}
		/// <summary>
		/// If this account has no social document, it has nothing to merge, so it is folded into
		/// the other one. Otherwise both documents go through CompatibilityCheck.
		/// </summary>
		private void HaveToSync_GotMyAccountData (JSONNode mySocialData, string mySocialDocID) {
			if (mySocialData == null || mySocialDocID == null) {
				Instance.Log("This is my first SN, copying this one in the other one and deleting this one");
				GetStatsJSON(HaveToSync_GotStatsFirstSN, syncAccountData["username"].Value);
			} else {
				Instance.Log("Got my socials list, check if the accounts are compatible");
				thisAccountData = mySocialData;
				thisAccountSocialDocID = mySocialDocID;
				CompatibilityCheck(thisAccountData, syncAccountData, HaveToSync_CompatibilityCheck);
			}
		}
		private void HaveToSync_CompatibilityCheck (int result) {
			if (result == 0) {
				Instance.Log("The accounts are compatible, look who has more devices");
				
				HaveToSync_GetBestStats();
			} else {
				Instance.Log("The accounts are not compatible");
				
				ready = true;
				UIManager.HideSpinner(false);
				AddSocialNetworkRequest.IsRunning = false;
				if (callback != null) {callback(result);}
			}
		}
		/// <summary>
		/// Requests both stats documents at once. Replies can arrive in either order, and
		/// HaveToSync_GotStats sorts them by username.
		/// </summary>
		private void HaveToSync_GetBestStats () {
			statsData = new List<JSONNode>();
			GetStatsJSON(HaveToSync_GotStats, MyUsername);
			GetStatsJSON(HaveToSync_GotStats, syncAccountData["username"].Value);
		}
		private List<JSONNode> statsData = new List<JSONNode>();
		/// <summary>
		/// Adds one entry per reply to statsData, with null for a miss. This account's entry is
		/// replaced by a fresh snapshot of local stats when those are better. When both replies are
		/// in, GetBetterStats picks from the non-null ones, and every leaderboard and tournament
		/// score ID found is queued for retirement, because MergeDone re-saves the surviving scores
		/// under new IDs.
		/// </summary>
		private void HaveToSync_GotStats (JSONNode stats, string statsDocID) {
			Instance.Log("HaveToSync_GotStats", stats);
			if (stats == null || statsDocID == null) {
				statsData.Add(null);
			} else {
				statsData.Add(stats);
				if (stats["username"].Value.Equals(thisAccountData["username"].Value)) {
					if (Instance.Statistics.IsBetterThanJSON(stats)) {
						thisAccountStats = Instance.Statistics.CreateStatsJSON();
						thisAccountStats["leaderboard"] = Instance.CreateLeaderboardJSON();
						thisAccountStats["achievements"] = Instance.CreateAchievementsJSON();
						thisAccountStatsDocID = statsDocID;
					} else {
						thisAccountStats = stats;
						thisAccountStatsDocID = statsDocID;
					}
				} else {
					syncAccountStats = stats;
					syncAccountStatsDocID = statsDocID;
				}
			}
			if (statsData.Count == 2) {
				List<JSONNode> ableStats = new List<JSONNode>();
				foreach (JSONNode n in statsData) {
					if (n != null) {ableStats.Add(n);}
				}
				JSONNode temp = Instance.Statistics.GetBetterStats(ableStats.ToArray());
				scoresToRemove = new List<string>();
				foreach (KeyValuePair<string, LeaderboardType> l in Instance.Leaderboards) {
					foreach (JSONNode json in ableStats) {
						string scoreID = GetScoreID(l.Key, json);
						if (!scoreID.Equals("-") && !scoreID.Equals(string.Empty)) {
							scoresToRemove.AddOnce(scoreID);
						}
					}
				}
				foreach (JSONNode json in ableStats) {
					if (json["tournament"] != null && json["tournament"]["tournaments"] != null) {
						foreach (JSONNode tour in json["tournament"]["tournaments"].AsArray) {
							string tourScoreID = tour["scoreID"].Value;
							if (!tourScoreID.Equals("-") && !tourScoreID.Equals(string.Empty)) {
								scoresToRemove.AddOnce(tourScoreID);
							}
						}
					}
				}
				
				HaveToSync_Merge(temp);
			}
		}
		
		/// <summary>
		/// Compares a local snapshot with the other account's stats, or uses the snapshot alone
		/// when there are none. It queues the board and tournament score IDs from both for
		/// retirement.
		/// </summary>
		private void HaveToSync_GotStatsFirstSN (JSONNode stats, string statsDocID) {
			JSONNode temp = new JSONNode();
			Instance.Log("HaveToSync_GotStatsFirstSN", stats);
			
			JSONClass localStats = Instance.Statistics.CreateStatsJSON();
			localStats["leaderboard"] = Instance.CreateLeaderboardJSON();
			localStats["achievements"] = Instance.CreateAchievementsJSON();
			thisAccountStats = localStats;
			
			if (stats != null) {
				syncAccountStatsDocID = statsDocID;
				syncAccountStats = stats;
				temp = Instance.Statistics.GetBetterStats(new JSONNode[]{stats, localStats});
			} else {
				temp = localStats;
			}
			scoresToRemove = new List<string>();
			foreach (KeyValuePair<string, LeaderboardType> l in Instance.Leaderboards) {
				string scoreID = stats != null ? GetScoreID(l.Key, stats) : "-";
				string scoreIDLocal = GetScoreID(l.Key, localStats);
				if (!scoreID.Equals("-") && !scoreID.Equals(string.Empty)) {
					scoresToRemove.AddOnce(scoreID);
				}
				if (!scoreIDLocal.Equals("-") && !scoreIDLocal.Equals(string.Empty)) {
					scoresToRemove.AddOnce(scoreIDLocal);
				}
			}
			if (stats != null && stats["tournament"] != null && stats["tournament"]["tournaments"] != null) {
				foreach (JSONNode tour in stats["tournament"]["tournaments"].AsArray) {
					string tourScoreID = tour["scoreID"].Value;
					if (!tourScoreID.Equals("-") && !tourScoreID.Equals(string.Empty)) {
						Instance.Log("found to r", tourScoreID);
						scoresToRemove.AddOnce(tourScoreID);
					}
				}
			}
			if (localStats != null && localStats["tournament"] != null && localStats["tournament"]["tournaments"] != null) {
				foreach (JSONNode tour in localStats["tournament"]["tournaments"].AsArray) {
					string tourScoreID = tour["scoreID"].Value;
					if (!tourScoreID.Equals("-") && !tourScoreID.Equals(string.Empty)) {
						scoresToRemove.AddOnce(tourScoreID);
					}
				}
			}
			HaveToSync_MergeFirstSN(temp);
		}
		/// <summary>
		/// This account has no social document, so the other account survives. It receives the best
		/// stats under its own username, and its social document gains this device in the new
		/// network's slot. Both writes insert when no document ID is known, and both end in
		/// MergeDone.
		/// </summary>
		private void HaveToSync_MergeFirstSN (JSONNode bestStats) {
			Instance.Log("Start merging this account (no cloud data) with sync account");
			
			accountToDeleteOnMerge = MyUsername;
			bestStats["username"] = syncAccountData["username"].Value;
			
			JSONNode newSNData = MergeSocialData(syncAccountData, null);
			newSNData["username"] = syncAccountData["username"].Value;
			finalStats = bestStats;
			if (syncAccountStatsDocID != null) {
				storageService.AddOrUpdateKeys(DBName, StatsCollection, syncAccountStatsDocID, finalStats.ToString(), new SNCallback(SNCallback.Request.MergeAccounts, this));
			} else {
				storageService.InsertJSONDocument(DBName, StatsCollection, finalStats.ToString(), new SNCallback(SNCallback.Request.MergeAccountsStats, this));
			} if (syncAccountSocialDocID != null) {
				storageService.AddOrUpdateKeys(DBName, SocialCollection, syncAccountSocialDocID, newSNData.ToString(), new SNCallback(SNCallback.Request.MergeAccounts, this));
			} else {
				storageService.InsertJSONDocument(DBName, SocialCollection, newSNData.ToString(), new SNCallback(SNCallback.Request.MergeAccountsSocial, this));
			}
		}
		/// <summary>
		/// The account with more distinct devices across all ten slots survives and absorbs the
		/// other's social slots and devices; a tie goes to the other account. Example: 3 devices
		/// here and 2 there keep this account; 2 and 2 keep the other one. Each side makes two
		/// writes that end in MergeDone.
		/// </summary>
		private void HaveToSync_Merge (JSONNode bestStats) {
			List<string> thisAccountDevices = new List<string>();
			List<string> syncAccountDevices = new List<string>();
			
			for (int i=1; i<=10; i++) {
				foreach (JSONNode d in syncAccountData["Social"+i+"Devices"].AsArray) {
					syncAccountDevices.AddOnce(d.Value);
				}
				foreach (JSONNode d in thisAccountData["Social"+i+"Devices"].AsArray) {
					thisAccountDevices.AddOnce(d.Value);
				}
			}
			
			mergesDone = 0;
			Instance.Log("This account has "+thisAccountDevices.Count+" devices, the other one "+syncAccountDevices.Count);
			if (thisAccountDevices.Count > syncAccountDevices.Count) {
				Instance.Log("Copying the other one in this and deleting it");
				accountToDeleteOnMerge = syncAccountData["username"].Value;
				
				bestStats["username"] = thisAccountData["username"].Value;
				finalStats = bestStats;
				
				JSONNode newSNData = MergeSocialData(thisAccountData, syncAccountData);
				newSNData["username"] = thisAccountData["username"].Value;
				
				if (thisAccountStatsDocID != null) {
					storageService.AddOrUpdateKeys(DBName, StatsCollection, thisAccountStatsDocID, finalStats.ToString(), new SNCallback(SNCallback.Request.MergeAccounts, this));
				} else {
					storageService.InsertJSONDocument(DBName, StatsCollection, finalStats.ToString(), new SNCallback(SNCallback.Request.MergeAccountsStats, this));
				} if (thisAccountSocialDocID != null) {
					storageService.AddOrUpdateKeys(DBName, SocialCollection, thisAccountSocialDocID, newSNData.ToString(), new SNCallback(SNCallback.Request.MergeAccounts, this));
				} else {
					storageService.InsertJSONDocument(DBName, SocialCollection, newSNData.ToString(), new SNCallback(SNCallback.Request.MergeAccountsSocial, this));
				}
			} else {
				Instance.Log("Copying this one in the other one and deleting this one");
				accountToDeleteOnMerge = thisAccountData["username"].Value;
				
				bestStats["username"] = syncAccountData["username"].Value;
				finalStats = bestStats;
				
				JSONNode newSNData = MergeSocialData(syncAccountData, thisAccountData);
				newSNData["username"] = syncAccountData["username"].Value;
				
				if (syncAccountStatsDocID != null) {
					storageService.AddOrUpdateKeys(DBName, StatsCollection, syncAccountStatsDocID, finalStats.ToString(), new SNCallback(SNCallback.Request.MergeAccounts, this));
				} else {
					storageService.InsertJSONDocument(DBName, StatsCollection, finalStats.ToString(), new SNCallback(SNCallback.Request.MergeAccountsStats, this));
				} if (syncAccountSocialDocID != null) {
					storageService.AddOrUpdateKeys(DBName, SocialCollection, syncAccountSocialDocID, newSNData.ToString(), new SNCallback(SNCallback.Request.MergeAccounts, this));
				} else {
					storageService.InsertJSONDocument(DBName, SocialCollection, newSNData.ToString(), new SNCallback(SNCallback.Request.MergeAccountsSocial, this));
				}
			}
			
		}
		/// <summary>
		/// Acts on the second write. It permanently deletes the losing account with its storage and
		/// points the username and cached document IDs at the survivor. It then overwrites local
		/// stats and scores with the merged stats, re-saves positive scores under new IDs and sets
		/// every queued old ID to -1.
		/// </summary>
		private void  MergeDone () {
			Instance.Log("Finished one merging");
			
			mergesDone++;
			if (mergesDone == 2) {
				bool kept = false;
				scoresToUpdate = 0;
				scoresUpdated = 0;
				if (accountToDeleteOnMerge != null) {
					DeleteUser(accountToDeleteOnMerge);
					
					// kept is true when the surviving account is the one this device was already
					// using; it becomes callback code 0, and false becomes 1.
					kept  = !accountToDeleteOnMerge.Equals(MyUsername);

					if (!kept) {
						//il current è da cancellare, aggiorno local con quello new
						MyUsername = syncAccountData["username"].Value;
						BetterPrefs.SetString(App42Username, MyUsername, false);
						BetterPrefs.SetString(App42SocialObjectID, syncAccountSocialDocID, false);
						BetterPrefs.SetString(App42StatsObjectID, syncAccountStatsDocID, false);
					} else {
						MyUsername = thisAccountData["username"].Value;
						BetterPrefs.SetString(App42Username, MyUsername, false);
						BetterPrefs.SetString(App42SocialObjectID, thisAccountSocialDocID, false);
						BetterPrefs.SetString(App42StatsObjectID, thisAccountStatsDocID, false);
					}
				
					if (finalStats != null) {
						//scrivere i migliori dati in locale
						
						Instance.Statistics.OverWriteStatsFromJSON(finalStats);
						Instance.ParseScoreData(finalStats);
						foreach (KeyValuePair<string, LeaderboardType> l in Instance.Leaderboards) {
							if (MyScores[l.Key].score > 0 && !MyScores[l.Key].scoreID.Equals("-")) {
								scoresToUpdate++;
							}
						}
						this.kept = kept;
						if (scoresToUpdate > 0) {
							foreach (KeyValuePair<string, LeaderboardType> l in Instance.Leaderboards) {
								if (MyScores[l.Key].score > 0 && !MyScores[l.Key].scoreID.Equals("-")) {
									MyScores[l.Key].scoreID = "-";
									SendScore(l.Key, 0, ScoreUpdated, true, false);
								}
							}
						}
						if (scoresToRemove != null) {
							foreach (string scoreIDToRemove in scoresToRemove) {
								if (!scoreIDToRemove.Equals(string.Empty) && !scoreIDToRemove.Equals("-")) {
									scoreBoardService.EditScoreValueById(scoreIDToRemove, -1, 
											new LeaderboardCallback(LeaderboardCallback.Request.MergeEdit, new ScoreData(scoreIDToRemove, -1, DateTime.Now), null));
								}
							}
						}
						scoresToRemove = null;
						finalStats = null; //reset
					}
				}
				accountToDeleteOnMerge = null;
				// With no scores to re-save, the request finishes here. Otherwise ScoreUpdated
				// finishes it after the last reply.
				if (scoresToUpdate == 0) {
					if (!SocialNetworksOnDevice.Contains(toAdd.network)) {
						SocialNetworksOnDevice.Add(toAdd);
					}
					
					Instance.Log("All merging done, add social network operation completed succesfully");
					ready = true;
					UIManager.HideSpinner(false);
					AddSocialNetworkRequest.IsRunning = false;
					if (callback != null) {
						callback(kept ? 0 : 1);
					}
				}
			}
		}
		/// <summary>
		/// Keeps ready false until the last re-save reply arrives. It then sets ready and pushes
		/// the stats, which now hold the new score IDs.
		/// </summary>
		private void ScoreUpdated (bool result) {
			scoresUpdated++;
			Instance.Log("Score updated " + scoresUpdated + "/" + scoresToUpdate);
			if (scoresUpdated == scoresToUpdate) {
				ready = true;
				SendStatsToStorage();
				
				if (!SocialNetworksOnDevice.Contains(toAdd.network)) {
					SocialNetworksOnDevice.Add(toAdd);
				}
				
				Instance.Log("All merging done, add social network operation completed succesfully and scores updated, saving storage");
				UIManager.HideSpinner(false);
				AddSocialNetworkRequest.IsRunning = false;
				if (callback != null) {
					callback(kept ? 0 : 1);
				}
			} else {
				ready = false;
			}
		}
		/// <summary>
		/// Edits baseSocial in place and returns it. Without newSocial it only adds this device to
		/// the new network's slot. With newSocial, slots that base lacks are copied over whole, and
		/// the device lists of shared slots are combined without duplicates.
		/// </summary>
		private JSONNode MergeSocialData (JSONNode baseSocial, JSONNode newSocial) {
			if (baseSocial == null) {
				Instance.Log("MergeSocialData baseSocial == null");
				return null;
			}
			if (newSocial == null) {
				for (int i=1; i<=10; i++) {
					if (i == (int)toAdd.network && !baseSocial["Social"+i+"Devices"].AsArray.Contains(DeviceID)) {
						baseSocial["Social"+i+"Devices"].Add(DeviceID);
					}
				}
			} else {
				for (int i=1; i<=10; i++) {
					// Only slots filled in newSocial, plus the new network's slot, are considered.
					if (!newSocial["Social"+i+"ID"].Value.Equals("-") || i == (int)toAdd.network) {
						if (baseSocial["Social"+i+"ID"].Value.Equals("-")) {
							//the base social doesn't have SN i, copying from new
							baseSocial["Social"+i+"ID"] = newSocial["Social"+i+"ID"];
							baseSocial["Social"+i+"Name"] = newSocial["Social"+i+"Name"];
							baseSocial["Social"+i+"Pic"] = newSocial["Social"+i+"Pic"];
							baseSocial["Social"+i+"Devices"] = newSocial["Social"+i+"Devices"];
						} else {
							//copy all the new device ids in current without double
							foreach (JSONNode d in newSocial["Social"+i+"Devices"].AsArray) {
								if (!baseSocial["Social"+i+"Devices"].AsArray.Contains(d.Value)) {
									baseSocial["Social"+i+"Devices"].Add(d);
								}
							}
						}
					}
				}
			}
			return baseSocial;
		}
		#endregion
		
		/// <summary>
		/// Routes storage replies back into the owning request. MergeAccounts, MergeAccountsStats
		/// and MergeAccountsSocial all end in MergeDone; the insert variants first record the new
		/// document ID.
		/// </summary>
		private class SNCallback : App42CallBack {
			public enum Request {
				CheckIfPresent,
				AddSocial,
				AddDevice,
				MergeAccounts,
				MergeAccountsStats,
				MergeAccountsSocial
			}
			
			Request request;
			AddSocialNetworkRequest main;
			
			public SNCallback (Request req, AddSocialNetworkRequest main) {
				this.request = req;
				this.main = main;
			}
			
			public void OnSuccess (object response) {
				Instance.Log("Add Social Network", request, "success");
				Storage storage = (Storage) response;
				if (request == Request.CheckIfPresent) {
					IList<Storage.JSONDocument> jsonDocList = storage.GetJsonDocList();
					for (int i=0; i<jsonDocList.Count; i++) {
						JSONNode json = JSON.Parse(jsonDocList[i].GetJsonDoc());
						// A document with this account's own username is not a conflict. The first
						// one owned by another username starts the merge.
						if (!json["username"].Value.Equals(MyUsername)) {
							main.FoundOnDB(json, jsonDocList[i].docId);
							return;
						}
					}
					main.NotFoundOnDB();
				} else if (request == Request.AddSocial) {
					IList<Storage.JSONDocument> jsonDocList = storage.GetJsonDocList();
					if(jsonDocList.Count > 0) {
						if (main.toAdd != null && !SocialNetworksOnDevice.Contains(main.toAdd.network)) {
							SocialNetworksOnDevice.Add(main.toAdd);
						}
					}
					
					ready = true;
					UIManager.HideSpinner(false);
					AddSocialNetworkRequest.IsRunning = false;
					if (main.callback != null) {main.callback(3);}
				} else if (request == Request.AddDevice) {
					IList<Storage.JSONDocument> jsonDocList = storage.GetJsonDocList();
					if(jsonDocList.Count > 0) {
						if (main.toAdd != null && !SocialNetworksOnDevice.Contains(main.toAdd.network)) {
							SocialNetworksOnDevice.Add(main.toAdd);
						}
					}
					
					ready = true;
					UIManager.HideSpinner(false);
					AddSocialNetworkRequest.IsRunning = false;
					if (main.callback != null) {main.callback(4);}
				} else if (request == Request.MergeAccounts) {
					main.MergeDone();
				} else if (request == Request.MergeAccountsSocial) {
					IList<Storage.JSONDocument> jsonDocList = storage.GetJsonDocList();
					if(jsonDocList.Count > 0) {
						// accountToDeleteOnMerge equal to MyUsername means the other account
						// survives, so the inserted document belongs to it.
						if (main.accountToDeleteOnMerge.Equals(MyUsername)) {
							main.syncAccountSocialDocID = jsonDocList[0].docId;
						} else {
							main.thisAccountSocialDocID = jsonDocList[0].docId;
						}
					}
					main.MergeDone();
				} else if (request == Request.MergeAccountsStats) {
					IList<Storage.JSONDocument> jsonDocList = storage.GetJsonDocList();
					if(jsonDocList.Count > 0) {
						if (main.accountToDeleteOnMerge.Equals(MyUsername)) {
							main.syncAccountStatsDocID = jsonDocList[0].docId;
						} else {
							main.thisAccountStatsDocID = jsonDocList[0].docId;
						}
					}
					main.MergeDone();
				}
			}
			public void OnException (Exception e) {
				App42Exception ae = (App42Exception)e;
				Instance.Log("Add Social Network", request, "fail", ae.GetMessage());
				
				if (request == Request.CheckIfPresent) {
					// App error 2601 from the lookup is handled like a search with no match,
					// leading to the first branch.
					if (ae.GetAppErrorCode() == 2601) {
						main.NotFoundOnDB();
					} else {
						ready = true;
						UIManager.HideSpinner(false);
						AddSocialNetworkRequest.IsRunning = false;
						if (main.callback != null) {main.callback(-20);}
					}
				} else {
					ready = true;
					UIManager.HideSpinner(false);
					AddSocialNetworkRequest.IsRunning = false;
					if (main.callback != null) {main.callback(-20);}
				}
			}
		}
	}
	
	/// <summary>
	/// Unlinks a network from this device. Callback codes: 0 account document updated, 1 account
	/// reused with its storage deleted, 2 device split off to a new user, -20 missing data or
	/// storage failure, -30 timeout. On the failure paths the network and its buddies are still
	/// removed locally and the cached document IDs are cleared.
	/// </summary>
	public class RemoveSocialNetworkRequest {
		private System.Action<int> callback;
		private SocialProfile toRemove;
		
		public RemoveSocialNetworkRequest (SocialProfile toRemove, System.Action<int> callback) {
			this.toRemove = toRemove;
			this.callback = callback;
			if (toRemove == null) {return;}
			Instance.StartCoroutine(_RemoveSocialNetwork());
		}
		
		private IEnumerator _RemoveSocialNetwork () {
			float timeOut = Time.timeSinceLevelLoad;
			bool timedOut = false;
			
			while (!Ready && !timedOut) {
				if (Time.timeSinceLevelLoad - timeOut < Instance.waitReadyTimeout) {
					yield return 0;
				} else {
					timedOut = true;
				}
			}
			if (!timedOut) {
				
				ready = false;
				Instance.Log("Starting remove social network process");
				GetSocialJSON(GotSocialData);
			} else {
				if (callback != null) {callback(-30);}
			}
		}
		
		/// <summary>
		/// This device is removed from the network's device list, and the slot is cleared when no
		/// device is left. If other networks stay linked here, only the document is updated.
		/// Otherwise the outcome depends on whether any filled slot lists a device other than this
		/// one.
		/// </summary>
		private void GotSocialData (JSONNode socialData, string socialDocID) {
			if (socialData != null && socialDocID != null) {
				JSONClass newSocialData = new JSONClass();
				
				BetterPrefs.SetString(App42SocialObjectID, socialDocID, false);
				
				// This device is not listed under the network: it is unlinked locally only, and
				// the cached IDs are cleared so the next load searches by username.
				if (!socialData["Social"+(int)toRemove.network+"Devices"].AsArray.Contains(DeviceID)) {
					Instance.Log("For some reason this device is not in the list for this network");
					ready = true;
					if (SocialNetworksOnDevice.Contains(toRemove)) {
						SocialNetworksOnDevice.Remove(toRemove); 
					}
					for (int i=Buddies.Count-1; i>=0; i--) {
						if (Buddies[i].score == (int)toRemove.network) {
							Buddies.RemoveAt(i);
						}
					}
					BetterPrefs.SetString(App42SocialObjectID, "-", false);
					BetterPrefs.SetString(App42StatsObjectID, "-", false);
					if (callback != null) {callback(-20);} return;
				}
				
				newSocialData["Social"+(int)toRemove.network+"Devices"] = socialData["Social"+(int)toRemove.network+"Devices"].AsArray;
				for (int i=newSocialData["Social"+(int)toRemove.network+"Devices"].AsArray.Count-1; i>=0; i--) {
					if (newSocialData["Social"+(int)toRemove.network+"Devices"].AsArray[i].Value.Equals(DeviceID)) {
						newSocialData["Social"+(int)toRemove.network+"Devices"].AsArray.Remove(i);
					}
				}
				if (newSocialData["Social"+(int)toRemove.network+"Devices"].AsArray.Count == 0) {
					Instance.Log("Removed devices from devices list and no devices left, removed network from account");
					newSocialData["Social"+(int)toRemove.network+"ID"] = "-";
					newSocialData["Social"+(int)toRemove.network+"Name"] = "-";
					newSocialData["Social"+(int)toRemove.network+"Pic"] = "-";
				} else {
					Instance.Log("Removed devices from devices list");
				}
				
				if (SocialNetworksOnDevice.Count > 1) {
					Instance.Log("I have other networks on this device, updating data on server and I'm done");
					
					UpdateDataOnServer(newSocialData);
				} else {
					for (int i=1; i<=10; i++) {
						if (!socialData["Social"+i+"ID"].Value.Equals("-")) {
							foreach (JSONNode device in socialData["Social"+i+"Devices"].AsArray) {
								if (!device.Value.Equals(DeviceID)) {
									NoOtherSNOnDevice(true); 
									return;
								}
							}
						}
					}
					NoOtherSNOnDevice(false);
				}
			} else {
				Instance.Log("For some reason I got no social data");
				ready = true;
				if (SocialNetworksOnDevice.Contains(toRemove)) {
					SocialNetworksOnDevice.Remove(toRemove); 
				}
				for (int i=Buddies.Count-1; i>=0; i--) {
					if (Buddies[i].score == (int)toRemove.network) {
						Buddies.RemoveAt(i);
					}
				}
				BetterPrefs.SetString(App42SocialObjectID, "-", false);
				BetterPrefs.SetString(App42StatsObjectID, "-", false);
				if (callback != null) {callback(-20);}
			}
		}
		/// <summary>
		/// When other devices use the account, this device leaves it and gets a fresh user named by
		/// its device ID, leaving the account intact for the others (code 2). When it is the only
		/// device, the same user is kept and its documents are deleted (code 1).
		/// </summary>
		private void NoOtherSNOnDevice (bool otherDevices) {
			if (otherDevices) {
				Instance.Log("I don't have any other networks on this device, there are other devices on this account. Just separating me w/o storage");
				Instance.InitUser(DeviceID);
				
				if (SocialNetworksOnDevice.Contains(toRemove)) {
					SocialNetworksOnDevice.Remove(toRemove);
				}
				
				for (int i=Buddies.Count-1; i>=0; i--) {
					if (Buddies[i].score == (int)toRemove.network) {
						Buddies.RemoveAt(i);
					}
				}
				if (UIManager.CurrentSubPage == UIManager.SubPage.MultiDetails) {
					foreach (GameObject g in UIElements.MultiplayerDetailsCards) {
						g.GetComponent<MultiplayerCardUI>().Refresh();
					}
				}
				if (SocialNetworksOnDevice.Contains(toRemove)) {
					SocialNetworksOnDevice.Remove(toRemove);
				}
				
				BetterPrefs.SetString(App42SocialObjectID, "-", false);
				BetterPrefs.SetString(App42StatsObjectID, "-", false);
				if (callback != null) {callback(2);}
			} else {
				Instance.Log("I don't have any other networks on this device, and there are no other devices on this account. Reusing this account by deleting storage");
				
				ready = true;
				DeleteStorage(MyUsername);
				
				if (SocialNetworksOnDevice.Contains(toRemove)) {
					SocialNetworksOnDevice.Remove(toRemove);
				}
				BetterPrefs.SetString(App42SocialObjectID, "-", false);
				BetterPrefs.SetString(App42StatsObjectID, "-", false);
				for (int i=Buddies.Count-1; i>=0; i--) {
					if (Buddies[i].score == (int)toRemove.network) {
						Buddies.RemoveAt(i);
					}
				}
				if (UIManager.CurrentSubPage == UIManager.SubPage.MultiDetails) {
					foreach (GameObject g in UIElements.MultiplayerDetailsCards) {
						g.GetComponent<MultiplayerCardUI>().Refresh();
					}
				}
				if (callback != null) {callback(1);}
			}
		}
		
		
		/// <summary>
		/// Writes the updated device list and slot with AddOrUpdateKeys into the cached social
		/// document. With no cached ID it unlinks locally and reports -20.
		/// </summary>
		private void UpdateDataOnServer (JSONNode newSocialData) {
			if (HaveSocialObjectID) {
				storageService.AddOrUpdateKeys(DBName, SocialCollection, BetterPrefs.GetString(App42SocialObjectID, "-"), newSocialData.ToString(), new SNCallback(SNCallback.Request.RemoveSocial, this));
			} else {
				Instance.Log("For some reason I'm missing the SocialObjectID");
				ready = true;
				if (SocialNetworksOnDevice.Contains(toRemove)) {
					SocialNetworksOnDevice.Remove(toRemove); 
				}
				for (int i=Buddies.Count-1; i>=0; i--) {
					if (Buddies[i].score == (int)toRemove.network) {
						Buddies.RemoveAt(i);
					}
				}
				BetterPrefs.SetString(App42SocialObjectID, "-", false);
				BetterPrefs.SetString(App42StatsObjectID, "-", false);
				if (callback != null) {callback(-20);}
			}
		}
		
		/// <summary>
		/// Separate from AddSocialNetworkRequest's SNCallback; the name resolves to this nested
		/// class inside RemoveSocialNetworkRequest. Success unlinks locally, refreshes the
		/// multiplayer cards and reports 0.
		/// </summary>
		private class SNCallback : App42CallBack {
			public enum Request {
				RemoveSocial
			}
			
			Request request;
			RemoveSocialNetworkRequest main;
			
			public SNCallback (Request req, RemoveSocialNetworkRequest main) {
				this.request = req;
				this.main = main;
			}
			
			public void OnSuccess (object response) {
				Instance.Log("Remove Social Network", request, "success");
				if (request == Request.RemoveSocial) {
					if (SocialNetworksOnDevice.Contains(main.toRemove)) {
						SocialNetworksOnDevice.Remove(main.toRemove); 
					}
					for (int i=Buddies.Count-1; i>=0; i--) {
						if (Buddies[i].score == (int)main.toRemove.network) {
							Buddies.RemoveAt(i);
						}
					}
					if (UIManager.CurrentSubPage == UIManager.SubPage.MultiDetails) {
						foreach (GameObject g in UIElements.MultiplayerDetailsCards) {
							g.GetComponent<MultiplayerCardUI>().Refresh();
						}
					}
					
					ready = true;
					if (main.callback != null) {main.callback(0);}
				}
			}
			public void OnException (Exception e) {
				App42Exception ae = (App42Exception)e;
				Instance.Log("Remove Social Network", request, "fail", ae.GetMessage());
				
				if (SocialNetworksOnDevice.Contains(main.toRemove)) {
					SocialNetworksOnDevice.Remove(main.toRemove); 
				}
				for (int i=Buddies.Count-1; i>=0; i--) {
					if (Buddies[i].score == (int)main.toRemove.network) {
						Buddies.RemoveAt(i);
					}
				}
				ready = true;
				if (main.callback != null) {main.callback(-20);}
			}
		}
	}
	
	/// <summary>
	/// Sets MyUsername from the returned user on create or load, then runs the optional
	/// continuation.
	/// </summary>
	public class UserCallback : App42CallBack {
		public enum Request {
			CreateOrUpdate,
			Load,
			Delete
		}
		System.Action callback;
		private Request request;
		public UserCallback(Request req, System.Action call = null) {
			request = req;
			callback = call;
		}
		
		public void OnSuccess (object response) {
            Instance.Log("User", request, "success");
            User user = (User) response;
			if (request == Request.CreateOrUpdate) {
				MyUsername = user.userName;
			} else if (request == Request.Load) {
				MyUsername = user.userName;
			}
			if(callback != null)
				callback();
		}
		public void OnException (Exception e) {
			App42Exception ae = (App42Exception) e;
            Instance.Log("User", request, "fail", ae.GetMessage());
            if (request == Request.CreateOrUpdate) {
				// On app error 2001 when creating, the manager marks itself initialized, keeps the
				// username already in preferences and clears the cached document IDs. Any other
				// failure only sets ready, and the continuation is not run on either failure.
				if (ae.GetAppErrorCode() == 2001) {
                    BetterPrefs.SetBool(App42Inited, true, false);
                    MyUsername = BetterPrefs.GetString(App42Username, DeviceID);
                    BetterPrefs.SetString(App42SocialObjectID, "-", false);
                    BetterPrefs.SetString(App42StatsObjectID, "-", false);
                    ready = true;
					SearchMyScores();
				} else {
					ready = true;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Handles storage replies by Request tag. The optional continuation runs after every success
	/// branch but never on failure.
	/// </summary>
	public class StorageCallback : App42CallBack {
		public enum Request {
			CreateSocial,
			LoadSocial,
			UpdateSocial,
			CreateStats,
			MergeStats,
			LoadStats,
			UpdateStats,
			FindMyself,
			Delete
		}
		System.Action callback;
		private Request request;
		public StorageCallback(Request req, System.Action call = null) {
			request = req;
			callback = call;
		}
		
		public void OnSuccess (object response) {
            Instance.Log("Storage", request, "success");
            Storage storageObj = (Storage) response;
			// Each returned document ID is written in turn, so the last one is kept.
			if (request == Request.CreateSocial) {
				IList<Storage.JSONDocument> jsonDocList = storageObj.GetJsonDocList();
				for(int i = 0; i<jsonDocList.Count; i++) {
					BetterPrefs.SetString(App42SocialObjectID, jsonDocList[i].GetDocId(), false);
				}
			} else if (request == Request.LoadSocial) {
				IList<Storage.JSONDocument> jsonDocList = storageObj.GetJsonDocList();
				if(jsonDocList.Count > 0) {
					BetterPrefs.SetString(App42SocialObjectID, jsonDocList[0].GetDocId(), false);
				} else {
					// An empty result means this user has no social document yet, so the documents
					// are created.
					Instance.InitStorage();
				}
			} else if (request == Request.UpdateSocial) {
			} else if (request == Request.CreateStats) {
				IList<Storage.JSONDocument> jsonDocList = storageObj.GetJsonDocList();
				for(int i = 0; i<jsonDocList.Count; i++) {
					BetterPrefs.SetString(App42StatsObjectID, jsonDocList[i].GetDocId(), false);
				}
			} else if (request == Request.MergeStats) {
				IList<Storage.JSONDocument> jsonDocList = storageObj.GetJsonDocList();
				if(jsonDocList.Count > 0) {
					BetterPrefs.SetString(App42StatsObjectID, jsonDocList[0].GetDocId(), false);
					Instance.ParseStatsJSON(JSON.Parse(jsonDocList[0].GetJsonDoc()), true);
				}
			} else if (request == Request.LoadStats) {
				IList<Storage.JSONDocument> jsonDocList = storageObj.GetJsonDocList();
				if(jsonDocList.Count > 0) {
					BetterPrefs.SetString(App42StatsObjectID, jsonDocList[0].GetDocId(), false);
					Instance.ParseStatsJSON(JSON.Parse(jsonDocList[0].GetJsonDoc()), false);
				}
			} else if (request == Request.UpdateStats) {
			} else if (request == Request.FindMyself) {
				IList<Storage.JSONDocument> jsonDocList = storageObj.GetJsonDocList();
				if (jsonDocList.Count > 0) {
					BetterPrefs.SetString(App42SocialObjectID, jsonDocList[0].docId, false);
					Instance.UpdateMyself(JSON.Parse(jsonDocList[0].GetJsonDoc()));
				}
			}

			if (callback != null) {callback();}
		}
		public void OnException (Exception e) {
            App42Exception ae = (App42Exception) e;
            Instance.Log("Storage", request, "fail", ae.GetMessage());
            // App error 2600 or 2601 while loading stats leads to IAmLost, which tries to find the
            // account through the linked networks. Other errors only set ready.
            if (request == Request.LoadStats) {
                if (ae.GetAppErrorCode() == 2600 || ae.GetAppErrorCode() == 2601) {
                    IAmLost();
				} else {
					ready = true;
				}
			} else if (request == Request.FindMyself) {
				ready = true;
			}
		}
	}
}
