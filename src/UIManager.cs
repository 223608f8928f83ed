/*
 * Runs the menu and in-game interface of a card game built on Unity and NGUI. It switches between
 * main-menu and gameplay panels, picks which tween groups the shared MainMenuTween, GameUITween
 * and PopupsTween play, and keeps the static CurrentSubPage in step with the screen. Most views
 * exist twice, one copy per orientation, so handlers write to both through the UIElements arrays.
 * Sub-pages such as Statistics, Settings or Info are loaded additively on first use, by a
 * coroutine that waits for menu animations to settle. It also handles ad banners and
 * interstitials, a counted spinner, toasts, confirms, invites, sharing, chat, social logins, and
 * the load and teardown of the game scene.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Daltebex;
using SocialNetwork = SocialCommon.SocialNetwork;

/// <summary>
/// Static helpers reach per-instance fields such as interstitial, defaultPic and the panel lists
/// through Instance, so they need this component to exist in the scene.
/// </summary>
public class UIManager : BetterMonoBehaviour<UIManager> {
	#region BRISCOLA

	/// <summary>
	/// Names of transforms looked up with Find or FindChild in the UI hierarchy. A renamed scene
	/// object makes those lookups return null. LOCAL is the name of the local-multiplayer card.
	/// </summary>
	private const string PORTRAIT = "Portrait";
	private const string LANDSCAPE = "Landscape";
	private const string SINGLE_PLAYER = "SinglePlayer";
	private const string MULTIPLAYER = "Multiplayer";
	private const string LOCAL = "Bluetooth";
	private const string SETTINGS = "Settings";
	private const string CARDS_BUTTONS = "Cards";

	/// <summary>
	/// Shared by every handler. Its integer value also serves as the MainMenuTween group to play,
	/// so changing the SubPage numbers changes which animations run.
	/// </summary>
	public static UIManager.SubPage CurrentSubPage = UIManager.SubPage.None;

	/// <summary>
	/// When false, a tap on the local-multiplayer card is treated as the Info sub-page by
	/// SubPageFromTransform.
	/// </summary>
	public static bool BLUETOOTH_IS_ENABLED;

	public List<GameObject> GameplayPanels;
	public List<GameObject> MainMenuPanels;

	public List<UIAtlas> CardsAtlases;

	public Texture2D defaultPic;

	/// <summary>
	/// Cleared at the end of GoBackToMainMenu, so it is true only until the first return from a
	/// match.
	/// </summary>
	public static bool firstRevertToMenu = true;

	/// <summary>
	/// Set by OnApplicationPause and read by AppCallback to tell whether a native app took over
	/// after a link was opened.
	/// </summary>
	private bool leftApp;

	/// <summary>
	/// True from StartSetteEMezzo until GoBackToMainMenu. SelectedElement reads it before leaving
	/// the multiplayer page on a lost connection.
	/// </summary>
	private static bool gameLoaded_;
	public static bool gameLoaded {
		get {
			return gameLoaded_;
		}
	}

	/// <summary>
	/// Linear search by exact atlas name. The first match wins if names repeat, and null comes back
	/// when no atlas has that name.
	/// </summary>
	public static UIAtlas GetAtlas(string deck) {
		foreach(UIAtlas atl in Instance.CardsAtlases) {
			if(atl.name.Equals(deck)) {
				return atl;
			}
		}
		return null;
	}

	/// <summary>
	/// Maps a menu card's transform name to its sub-page. Unknown names give None. The Local card
	/// becomes Info whenever Bluetooth is disabled.
	/// </summary>
	public static SubPage SubPageFromTransform(Transform t) {
		switch(t.name) {
		case SINGLE_PLAYER: return SubPage.Singleplayer;
		case MULTIPLAYER: return SubPage.MultiPlayer;
		case LOCAL: return BLUETOOTH_IS_ENABLED ? SubPage.Local : SubPage.Info;
		case SETTINGS: return SubPage.Settings;
		case "InfoPage": return SubPage.Info;
		default: return SubPage.None;
		}
	}

	/// <summary>
	/// Returns the matching card from each of the two MainMenu roots, index 0 then index 1, so
	/// callers can act on both orientation copies at once.
	/// </summary>
	public static Transform[] TransformfromSubPage(SubPage s) {
		try {
			switch(s) {
			case SubPage.None: return null;
			case SubPage.Singleplayer: return new Transform[2] { UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(SINGLE_PLAYER), UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(SINGLE_PLAYER) };
			case SubPage.MultiPlayer: return new Transform[2] { UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(MULTIPLAYER), UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(MULTIPLAYER) };
			case SubPage.Local: return new Transform[2] { UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(LOCAL), UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(LOCAL) };
			case SubPage.Settings: return new Transform[2] { UIElements.MainMenu[0].Find(CARDS_BUTTONS).Find(SETTINGS), UIElements.MainMenu[1].Find(CARDS_BUTTONS).Find(SETTINGS) };
			case SubPage.Info: return new Transform[2] { UIElements.MainMenu[0].Find("InfoPage"), UIElements.MainMenu[1].Find("InfoPage") };
			default: return null;
			}
		}
		catch {
			UIElements.Reset();
			return TransformfromSubPage(s);
		}
	}

	/// <summary>
	/// Reports MainMenu as soon as any non-null menu panel is active, and Game otherwise. Table and
	/// Introduction are never returned here.
	/// </summary>
	public static Page CurrentPage {
		get {
			foreach(GameObject go in UIManager.Instance.MainMenuPanels) {
				if(go != null && go.activeSelf) {
					return Page.MainMenu;
				}
			}
			return Page.Game;
		}
	}

	/// <summary>
	/// Order matters here. The menu is shown and its entrance tween started first, then the
	/// orientation handler is subscribed, the sliders are synced to the saved player count, price
	/// labels are written into every menu panel, and deck loading starts last.
	/// </summary>
	private void Awake() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Application.runInBackground = true;

		GoToMainMenu(false, true);
        OrientationManager.OnOrientationChange += OrientationChanged;

		//Setting Lengths Sliders
		foreach(UISlider slider in UIElements.MatchLengthSliders) {
			// Slider position 0 means two players and 1 means four. An unset pref defaults to 4,
			// which gives 1.
			slider.value = BetterPrefs.GetInt(AppData.Prefs.NumOfPlayers, 4) == 2 ? 0 : 1;
		}

		//Localizing Prices
		foreach(GameObject go in MainMenuPanels) {
			Transform slotSingleplayer = go.gameObject.transform.FindChild(CARDS_BUTTONS).FindChild(SINGLE_PLAYER).FindChild("Content").FindChild("Main").FindChild("Fast Match");
			slotSingleplayer.FindChild("2").FindChild("Label").GetComponent<UILabel>().text = 1000.ToString("N", ScoreFormatter.SCORE_FORMAT) + " €";
			slotSingleplayer.FindChild("3").FindChild("Label").GetComponent<UILabel>().text = 5000.ToString("N", ScoreFormatter.SCORE_FORMAT) + " €";
			slotSingleplayer.FindChild("4").FindChild("Label").GetComponent<UILabel>().text = 10000.ToString("N", ScoreFormatter.SCORE_FORMAT) + " " + "€";
			slotSingleplayer = go.gameObject.transform.FindChild(CARDS_BUTTONS).FindChild(SINGLE_PLAYER).FindChild("Content").FindChild("Main").FindChild("MinBets");
			slotSingleplayer.FindChild("0").FindChild("Value").GetComponent<UILabel>().text = 100.ToString("N", ScoreFormatter.SCORE_FORMAT) + " " + "€";
			slotSingleplayer.FindChild("1").FindChild("Value").GetComponent<UILabel>().text = 500.ToString("N", ScoreFormatter.SCORE_FORMAT) + " " + "€";
			slotSingleplayer.FindChild("2").FindChild("Value").GetComponent<UILabel>().text = 1000.ToString("N", ScoreFormatter.SCORE_FORMAT) + " " + "€";

			// The multiplayer slots fill only children "2" and "4" of Fast Match and "0" and "2"
			// of MinBets, unlike the single-player slots above.
			Transform slotMulti = go.gameObject.transform.FindChild(CARDS_BUTTONS).FindChild(MULTIPLAYER).FindChild("Content").FindChild("Main").FindChild("Fast Match");
			slotMulti.FindChild("2").FindChild("Label").GetComponent<UILabel>().text = 1000.ToString("N", ScoreFormatter.SCORE_FORMAT) + " " + "€";
			slotMulti.FindChild("4").FindChild("Label").GetComponent<UILabel>().text = 10000.ToString("N", ScoreFormatter.SCORE_FORMAT) + " " + "€";
			slotMulti = go.gameObject.transform.FindChild(CARDS_BUTTONS).FindChild(MULTIPLAYER).FindChild("Content").FindChild("Main").FindChild("MinBets");
			slotMulti.FindChild("0").FindChild("Value").GetComponent<UILabel>().text = 100.ToString("N", ScoreFormatter.SCORE_FORMAT) + " " + "€";
			slotMulti.FindChild("2").FindChild("Value").GetComponent<UILabel>().text = 1000.ToString("N", ScoreFormatter.SCORE_FORMAT) + " " + "€";
		}

		//START LOADING DECKS
		DeckSelection.LoadDecks();
	}

	/// <summary>
	/// Every popup root in UIElements.Popups must have a child named Beta.
	/// </summary>
	public void HideBeta() {
		foreach(Transform ta in UIElements.Popups) {
			ta.Find("Beta").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sends the player count as the event value, so reports can split matches by table size.
	/// </summary>
	private void HandleOnMatchStart(int numberOfPlayers) {
		GoogleAnalyticsV3.instance.LogEvent("Game", "Start ", "", numberOfPlayers);
	}

	private void HandleOnMatchEnd(int numberOfPlayers) {
		GoogleAnalyticsV3.instance.LogEvent("Game", "End", "", numberOfPlayers);
		GoogleAnalyticsV3.instance.LogScreen("Match Results");
	}

	#region Reset
	/// <summary>
	/// Maps each transform to a pair holding its local position and its local scale, captured by
	/// FillReset.
	/// </summary>
	private Dictionary<Transform, Vector3[]> reset = new Dictionary<Transform, Vector3[]>();
	
	private void FillReset() {
		foreach(Transform t in UIElements.GameUI) {
			FillReset(t);
		}
		foreach(Transform t in UIElements.MainMenu) {
			FillReset(t);
		}
	}

	/// <summary>
	/// Walks depth-first over t and all its descendants. Dictionary.Add throws on a repeated key,
	/// so the same subtree cannot be captured twice without clearing reset first.
	/// </summary>
	private void FillReset(Transform t) {
		reset.Add(t, new Vector3[2] { t.localPosition, t.localScale });
		foreach(Transform tt in t) {
			FillReset(tt);
		}
	}
	#endregion
	#region Banners
	/// <summary>
	/// One banner per orientation. Each is created lazily, and set back to null when destroyed so
	/// the next ShowBanner builds a fresh one.
	/// </summary>
	private static GoogleMobileAds.Api.BannerView pBanner;
	private static GoogleMobileAds.Api.BannerView lBanner;

	/// <summary>
	/// Landscape, or an "xlarge" device in any orientation, gets a SmartBanner; everything else
	/// gets the standard Banner. The size is fixed when a banner is created, so a banner that
	/// already exists keeps its original size and is only shown again.
	/// </summary>
	public static void ShowBanner(ScreenHelper.ScreenOrientation orientation) {
		GoogleMobileAds.Api.AdSize adsize = GoogleMobileAds.Api.AdSize.Banner;
		if(orientation == ScreenHelper.ScreenOrientation.Landscape || OrientationManager.DeviceSize.Equals("xlarge")) {
			adsize = GoogleMobileAds.Api.AdSize.SmartBanner;
		}

		if(orientation == ScreenHelper.ScreenOrientation.Portrait) {
			if(pBanner == null) {
				pBanner = new GoogleMobileAds.Api.BannerView(AppData.Ads.Banner, adsize, GoogleMobileAds.Api.AdPosition.Bottom);
				pBanner.AdLoaded += new EventHandler<EventArgs>(PortraitSucceded);
				pBanner.AdFailedToLoad += new EventHandler<GoogleMobileAds.Api.AdFailedToLoadEventArgs>(PortraitFailed);
				GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
				// The new banner stays hidden until its AdLoaded handler decides whether the
				// orientation still matches and shows it.
				pBanner.Hide();
				pBanner.LoadAd(request);
			}
			else {
				pBanner.Show();
			}
		}
		else {
			if(lBanner == null) {
				lBanner = new GoogleMobileAds.Api.BannerView(AppData.Ads.Banner, adsize, GoogleMobileAds.Api.AdPosition.Bottom);
				lBanner.AdLoaded += new EventHandler<EventArgs>(LandscapeSucceded);
				lBanner.AdFailedToLoad += new EventHandler<GoogleMobileAds.Api.AdFailedToLoadEventArgs>(LandscapeFailed);
				GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
				lBanner.Hide();
				lBanner.LoadAd(request);
			}
			else {
				lBanner.Show();
			}
		}
	}

	/// <summary>
	/// Hides the banner for the orientation the screen is leaving. Portrait hides the landscape
	/// banner, Landscape hides the portrait banner, and any other value hides both.
	/// </summary>
	public static void HideBanners(ScreenHelper.ScreenOrientation or) {
		if(or == ScreenHelper.ScreenOrientation.Portrait) {
			if(lBanner != null) {
				lBanner.Hide();
			}
		}
		else if(or == ScreenHelper.ScreenOrientation.Landscape) {
			if(pBanner != null) {
				pBanner.Hide();
			}
		}
		else {
			if(pBanner != null) {
				pBanner.Hide();
			}
			if(lBanner != null) {
				lBanner.Hide();
			}
		}
	}

	/// <summary>
	/// A successful load resets the failure count. If the device rotated while the ad loaded, the
	/// banner is destroyed instead of shown, so a later ShowBanner(Portrait) starts over.
	/// </summary>
	private static void PortraitSucceded(object sender, EventArgs e) {
		portraitFails = 0;
		if (OrientationManager.CurrentOrientation != ScreenHelper.ScreenOrientation.Portrait) {
			if (pBanner != null) {
				pBanner.Destroy();
				pBanner = null;
			}
		}
		else {
			if (pBanner != null) {
				pBanner.Show();
			}
		}
	}

	private static void LandscapeSucceded(object sender, EventArgs e) {
		landscapeFails = 0;
		if (OrientationManager.CurrentOrientation != ScreenHelper.ScreenOrientation.Landscape) {
			if (lBanner != null) {
				lBanner.Destroy();
				lBanner = null;
			}
		}
		else {
			if (lBanner != null) {
				lBanner.Show();
			}
		}
	}

	/// <summary>
	/// Counts failed loads since the last success. The handler retries while the count stays under
	/// 10, so ten attempts fail before retries stop, for example: failure 9 gives count 9 and a
	/// retry, failure 10 gives count 10 and no retry.
	/// </summary>
	private static int landscapeFails = 0;
	/// <summary>
	/// Retries only if the screen is still landscape. An explicit ShowBanner later still creates a
	/// banner, but once the count has passed 10 its failure does not retry.
	/// </summary>
	private static void LandscapeFailed(object sender, GoogleMobileAds.Api.AdFailedToLoadEventArgs e) {
		if(lBanner != null) {
			lBanner.Destroy();
		}
		lBanner = null;
		if((++landscapeFails) < 10) {
			if(OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Landscape) {
				ShowBanner(ScreenHelper.ScreenOrientation.Landscape);
			}
		}
	}

	private static int portraitFails = 0;
	/// <summary>
	/// Same retry rule as LandscapeFailed, for the portrait banner and its own counter.
	/// </summary>
	private static void PortraitFailed(object sender, GoogleMobileAds.Api.AdFailedToLoadEventArgs e) {
		if(pBanner != null) {
			pBanner.Destroy();
		}
		pBanner = null;
		if((++portraitFails) < 10) {
			if(OrientationManager.CurrentOrientation == ScreenHelper.ScreenOrientation.Portrait) {
				ShowBanner(ScreenHelper.ScreenOrientation.Portrait);
			}
		}
	}
	#endregion
	#region Ads
	private GoogleMobileAds.Api.InterstitialAd interstitial;
	
	/// <summary>
	/// Creates a new interstitial and starts loading it. StartMatch and StartSetteEMezzo call this
	/// so the ad can load during play.
	/// </summary>
	public static void RequestInterstitial() {
		Instance.interstitial = new GoogleMobileAds.Api.InterstitialAd(AppData.Ads.Interstitial);
		GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
		Instance.interstitial.LoadAd(request);
	}

	/// <summary>
	/// The ad is shown only if it finished loading. The reference is cleared either way, so an ad
	/// that has not loaded is dropped and another RequestInterstitial is needed.
	/// </summary>
	public static void ShowInterstitial() {
		if(Instance.interstitial != null && Instance.interstitial.IsLoaded()) {
			GoogleAnalyticsV3.instance.LogScreen("Interstitial Ad");
			Instance.interstitial.Show();
		}
		Instance.interstitial = null;
	}
	#endregion

	private int consecutiveMatches = 0;

	private void Update() {
	}

	//TWEENS
	private static void MatchPanels() {
		ResetMainMenu();
		foreach(Transform t in UIElements.GameUI) {
			ResetElement(t, 300, 600, 900, 1499, 1500);
		}

		foreach(GameObject go in Instance.MainMenuPanels) {
			if(go != null) {
				go.SetActive(false);
			}
		}
		foreach(GameObject go in Instance.GameplayPanels) {
			if(go != null) {
				go.SetActive(true);
			}
		}
	}

	/// <summary>
	/// resetOnPlay makes the next MainMenuTween.Play start from the beginning, so the entrance run
	/// by _GoToMainMenu replays fully.
	/// </summary>
	private static void MenuPanels() {
		foreach(GameObject go in Instance.GameplayPanels) {
			if(go != null) {
				go.SetActive(false);
			}
		}
		UIElements.MainMenuTween.resetOnPlay = true;
		foreach(GameObject go in Instance.MainMenuPanels) {
			if(go != null) {
				go.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Recursively calls ResetPosition on every UIScrollView in the subtree, t included.
	/// </summary>
	private static void ResetScrolls(Transform t) {
		UIScrollView scroll = t.GetComponent<UIScrollView>();
		if(scroll != null) {
			scroll.ResetPosition();
		}
		foreach(Transform tt in t) {
			ResetScrolls(tt);
		}
	}

	private static void ResetMainMenu() {
		Instance.StartCoroutine(_ResetMainMenu());
	}

	/// <summary>
	/// Three passes one frame apart: groups 111 and 112 (multiplayer details), then 100 to 103 (the
	/// first four sub-pages), then 10 (the menu entrance). When several groups tween the same
	/// property, the last pass decides its value, so group 10 wins.
	/// </summary>
	private static IEnumerator _ResetMainMenu() {
		foreach(Transform t in UIElements.MainMenu) {
			ResetElement(t, 111, 112);
		}

		yield return new WaitForEndOfFrame();
		
		foreach(Transform t in UIElements.MainMenu) {
			ResetElement(t, 100, 101, 102, 103);
		}
		
		yield return new WaitForEndOfFrame();
		
		foreach(Transform t in UIElements.MainMenu) {
			ResetElement(t, 10);
		}
	}

	/// <summary>
	/// Applies to the children of main and their descendants, not to main itself. Each tweener in a
	/// listed group puts its property back to its from value, and collider tweeners switch their
	/// collider off. Types are compared exactly with GetType, so a subclass of TweenPosition or the
	/// others is not reset.
	/// </summary>
	public static void ResetElement(Transform main, params int[] tweenGroups) {
		for(int i = 0; i < main.childCount; i++) {
			Transform tt = main.GetChild(i);
			UIWidget wid = tt.GetComponent<UIWidget>();
			BoxCollider bc = tt.GetComponent<BoxCollider>();
			BoxCollider2D bc2 = tt.GetComponent<BoxCollider2D>();
			UITweener[] tws = tt.GetComponents<UITweener>();
			if(tws != null) {
				foreach(UITweener tw in tws) {
					if(tweenGroups.Contains(tw.tweenGroup)) {
						if(tw.GetType() == typeof(TweenPosition)) {
							tt.localPosition = ((TweenPosition)tw).from;
						}
						else if(tw.GetType() == typeof(TweenScale)) {
							tt.localScale = ((TweenScale)tw).from;
						}
						else if(tw.GetType() == typeof(TweenRotation)) {
							tt.localEulerAngles = ((TweenRotation)tw).from;
						}
						else if(tw.GetType() == typeof(TweenHeight) && wid != null) {
							wid.height = (int)((TweenHeight)tw).from;
						}
						else if(tw.GetType() == typeof(TweenAlpha) && wid != null) {
							wid.alpha = ((TweenAlpha)tw).from;
						}
						else if(tw.GetType() == typeof(TweenCollider) && bc != null) {
							bc.enabled = false;
						}
						else if(tw.GetType() == typeof(TweenCollider2D) && bc2 != null) {
							bc2.enabled = false;
						}
					}
				}
			}	
			// This runs after the tweener loop for every child, so each child's first
			// BoxCollider2D ends up enabled even if a TweenCollider2D in the listed groups
			// disabled it just above.
			BoxCollider2D bc3 = main.GetChild(i).GetComponent<BoxCollider2D>();
			if(bc3 != null) {
				bc3.enabled = true;
			}
			ResetElement(main.GetChild(i), tweenGroups);
		}
	}

	#region OldAnimationManager

	private static IEnumerator DelayedInitMatch(float delay, int players) {
		float tT = Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - tT < delay) {
			yield return new WaitForEndOfFrame();
		}
		Debug.LogError("BRISCOLA FIX: inizio match delayed");
	}

	public static void ResetMatch() {
	}
	#endregion

	#region UI

	#region MainMenu

	/// <summary>
	/// Called by a slider's change event, with UIProgressBar.current as the slider that fired. A
	/// value of 0.5 or less means two players and anything higher means four; for example 0.5 gives
	/// 2 and 0.51 gives 4. The choice is saved and copied to the other sliders.
	/// </summary>
	public void SelectNumOfPlayers() {
		int newValue = UIProgressBar.current.value <= 0.5f ? 2 : 4;
		BetterPrefs.SetInt(AppData.Prefs.NumOfPlayers,	newValue);
		foreach(UISlider slider in UIElements.MatchLengthSliders) {
			if(slider != UIProgressBar.current) {
				slider.value = UIProgressBar.current.value;
			}
		}
		// Markers must be named with integers, or int.Parse throws. Marker "0" is shown for two
		// players and marker "2" for four; the unselected set shows the opposite.
		foreach(GameObject go in UIElements.MatchLengthSelected) {
			go.SetActive((int.Parse(go.name) == 0 && newValue == 2) || (int.Parse(go.name) == 2 && newValue == 4));
		}
		foreach(GameObject go in UIElements.MatchLengthUnselected) {
			go.SetActive((int.Parse(go.name) == 0 && newValue != 2) || (int.Parse(go.name) == 2 && newValue != 4));
		}
		// Start buttons are found under the slider's grandparent, so they must sit in that subtree
		// to pick up the new player count.
		foreach(sc_Button_StartGame but in UIProgressBar.current.transform.parent.transform.parent.GetComponentsInChildren<sc_Button_StartGame>()) {
			but.playerNumbers = newValue == 2 ? sc_RoomSetup.PlayersNumber.Two : sc_RoomSetup.PlayersNumber.Four;
		}
	}

	/// <summary>
	/// Shows the menu panels first, then the optional interstitial, then the analytics screen (only
	/// when the analytics instance exists). It clears the sub-page and starts the delayed entrance
	/// tween, and finally clears any pending room parameters.
	/// </summary>
	public static void GoToMainMenu(bool interstitial = false, bool leftMatch = true) {
		ResetMatch();
		MenuPanels();

		if(interstitial) ShowInterstitial();
		if(GoogleAnalyticsV3.instance != null) GoogleAnalyticsV3.instance.LogScreen("Home");

		Instance.consecutiveMatches = 0;

		CurrentSubPage = SubPage.None;

		Instance.StartCoroutine(_GoToMainMenu());
		if(Warp.roomParams != null) Warp.roomParams.Clear();
	}

	/// <summary>
	/// Rewinds group 201, then on the next frame groups 211 and 212, before showing the menu
	/// panels.
	/// </summary>
	private static IEnumerator _GoToMultiDetails() {
		foreach(Transform t in UIElements.MainMenu) {
			ResetElement(t, 201);
		}
		yield return new WaitForEndOfFrame();
		foreach(Transform t in UIElements.MainMenu) {
			ResetElement(t, 211, 212);
		}
		ResetMatch();
		MenuPanels();
	}

	/// <summary>
	/// Waits about 0.1 s of level time, then plays entrance group 10.
	/// </summary>
	private static IEnumerator _GoToMainMenu() {
		float tT = Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - tT < 0.1f) {
			// If timeSinceLevelLoad drops below the start mark, for example after a scene load
			// restarts that clock, the wait starts over. Without this, the loop would run until
			// the new clock caught up with the old mark.
			if(Time.timeSinceLevelLoad - tT < 0) tT = Time.timeSinceLevelLoad;
			yield return new WaitForEndOfFrame();
		}
		UIElements.MainMenuTween.tweenGroup = 10;
		UIElements.MainMenuTween.Play(true);
	}

	/// <summary>
	/// The interstitial is requested before the panels switch, so it can load while the match runs
	/// and be shown by GoToMainMenu(true) at the end.
	/// </summary>
	public static void StartMatch(int players, bool resetMatch = true) {
		GoogleAnalyticsV3.instance.LogScreen("Sette e mezzo game start");
		RequestInterstitial();
		MatchPanels();
		if(resetMatch) ResetMatch();
	}

	public void FacebookShareForFriends() {
		FB.AppRequest("messaggio", null, null, null, null, string.Empty, "titolo", null);
	}

	/// <summary>
	/// leftApp is cleared first, so only a pause that happens after the native link opens counts.
	/// AppCallback opens the web page if no pause comes within a second.
	/// </summary>
	public void FacebookHome() {
		leftApp = false;
		Application.OpenURL("fb://profile/000000000000000");
		StartCoroutine(AppCallback("https://www.facebook.com/examplestudio"));
	}

	public void TwitterHome() {
		leftApp = false;
		Application.OpenURL("twitter://user?screen_name=examplestudio");
		StartCoroutine(AppCallback("https://twitter.com/examplestudio"));
	}

	public void GooglePlusHome() {
		leftApp = false;
		Application.OpenURL("gplus://plus.google.com/app/basic/+examplestudio/posts?source=appredir");
		StartCoroutine(AppCallback("https://plus.google.com/000000000000000000000/posts"));
	}
	
	/// <summary>
	/// Waits one second of level time, one frame per step. If OnApplicationPause fired meanwhile, a
	/// native app took over and only the flag is cleared; otherwise the fallback URL is opened.
	/// </summary>
	private IEnumerator AppCallback(string url) {
		float time = Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - time < 1.0f) {
			yield return 0;
		}
		if(leftApp) {
			leftApp = false;
		}
		else {
			Application.OpenURL(url);
		}
	}

	/// <summary>
	/// The first call, while InfoPage is not in the scene, starts the additive load, records the
	/// request, and plays group 109 (Info). Once the load is done, later calls go through
	/// SelectedElement unless Info is already current. Calls made while the load is pending match
	/// neither branch and do nothing.
	/// </summary>
	public void Info() {
		if(GameObject.Find("UI Root").transform.Find("UI").Find(PORTRAIT).Find("Main Menu").Find("InfoPage") == null && !alreadyLoaded_infoLateElement && !alreadyRequested_infoLateElement) {
			StartCoroutine(_LoadLateMenuElement(sc_LateMenuElement.MenuElement.Info));
			alreadyRequested_infoLateElement = true;
			CurrentSubPage = SubPage.Info;
			UIElements.MainMenuTween.tweenGroup = (int)CurrentSubPage;
			UIElements.MainMenuTween.Play(true);
		}
		else if(alreadyLoaded_infoLateElement) {
			if(CurrentSubPage != SubPage.Info) {
				SelectedElement(TransformfromSubPage(SubPage.Info));
			}
		}
	}

	public void Quit() {
		Application.Quit();
	}

	/// <summary>
	/// Plays group 106 right away. The late scene is loaded only once, guarded by both the scene
	/// lookup and the flag, which is set before the coroutine starts.
	/// </summary>
	public void Statistics() {
		CurrentSubPage = SubPage.Statistics;

		GoogleAnalyticsV3.instance.LogScreen("Statistics");

		UIElements.MainMenuTween.tweenGroup = (int)CurrentSubPage;
		UIElements.MainMenuTween.Play(true);
		if(GameObject.Find("UI Root").transform.Find("UI").Find(PORTRAIT).Find("Main Menu").Find("Statistics") == null && !alreadyLoaded_statisticsLateElement) {
			alreadyLoaded_statisticsLateElement = true;
			StartCoroutine(_LoadLateMenuElement(sc_LateMenuElement.MenuElement.Statistics));
		}
	}

	/// <summary>
	/// One flag per late-loaded menu scene, so repeated taps never load a scene twice. Info has a
	/// separate requested flag because its loaded flag is set only after the scene has appeared and
	/// its animation has started.
	/// </summary>
	bool alreadyLoaded_settingsLateElement = false;
	bool alreadyLoaded_statisticsLateElement = false;
	bool alreadyLoaded_achievementsLateElement = false;
	bool alreadyLoaded_leaderboardsLateElement = false;
	bool alreadyLoaded_infoLateElement = false;
	bool alreadyRequested_infoLateElement = false;

	/// <summary>
	/// Nothing is loaded if the element already sits under the portrait Main Menu. Otherwise it
	/// waits at least 0.5 s, then until MainMenuTween has had no active animation for 0.15 s,
	/// giving up the wait at 5.1 s. For example, if the animations end at 0.3 s it still waits
	/// until 0.5 s; if they end at 2.0 s the load starts around 2.15 s.
	/// </summary>
	IEnumerator _LoadLateMenuElement(sc_LateMenuElement.MenuElement element) {
		bool alreadyLoaded = false;
		Transform menuRoot = GameObject.Find("UI Root").transform.Find("UI").Find(PORTRAIT).Find("Main Menu");
		switch(element) {
		case(sc_LateMenuElement.MenuElement.Statistics):
			if(menuRoot.Find("Statistics") != null) alreadyLoaded = true;
			break;
		case(sc_LateMenuElement.MenuElement.Achievements):
			if(menuRoot.Find("Achievements") != null) alreadyLoaded = true;
			break;
		case(sc_LateMenuElement.MenuElement.Leaderboards):
			if(menuRoot.Find("Leaderboards") != null) alreadyLoaded = true;
			break;
		case(sc_LateMenuElement.MenuElement.Settings):
			if(menuRoot.Find(SETTINGS) != null) alreadyLoaded = true;
			break;
		case(sc_LateMenuElement.MenuElement.Info):
			if(menuRoot.Find("InfoPage") != null) alreadyLoaded = true;
			break;
		}
		if(!alreadyLoaded) {
			float totalWaitedTime = 0f;
			float timeSinceNoAnimations = 0f;
			while(totalWaitedTime < 0.5f || (timeSinceNoAnimations < 0.15f && totalWaitedTime < 5.1f)) {
				totalWaitedTime += Time.deltaTime;
				if(UIElements.MainMenuTween.ActiveAnimations <= 0) {
					timeSinceNoAnimations += Time.deltaTime;
				}
				else {
					timeSinceNoAnimations = 0;
				}
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			// The scene name comes from the enum member, so Statistics loads "menu_statistics".
			// Each scene must be named to match.
			Application.LoadLevelAdditive("menu_" + element.ToString().ToLowerInvariant());

			// Info waits until its root exists, lets it settle for one frame, and then starts the
			// group-109 slide-in on both the portrait and the landscape copy. Both absolute paths
			// must exist, or Find returns null and the loop throws.
			if(element == sc_LateMenuElement.MenuElement.Info) {
				//WAIT FOR INFO ANIMATIONS
				while(GameObject.Find("InfoPage") == null) {
					yield return new WaitForEndOfFrame();
				}
				yield return new WaitForEndOfFrame();
				foreach(TweenPosition anim in GameObject.Find("/MainMenu/MenuInside/UI Root/UI/Portrait/Main Menu/InfoPage").GetComponents<TweenPosition>()) {
					if(anim.tweenGroup == 109) {
						anim.Play();
					}
				}
				foreach(TweenPosition anim in GameObject.Find("/MainMenu/MenuInside/UI Root/UI/Landscape/Main Menu/InfoPage").GetComponents<TweenPosition>()) {
					if(anim.tweenGroup == 109) {
						anim.Play();
					}
				}
				alreadyLoaded_infoLateElement = true;
			}
		}
		else {
			yield return 0;
		}
	}

	/// <summary>
	/// Same pattern as Statistics, using group 107 and the Achievements late scene.
	/// </summary>
	public void Achievements() {
		CurrentSubPage = SubPage.Achievements;

		GoogleAnalyticsV3.instance.LogScreen("Achievements");
		
		UIElements.MainMenuTween.tweenGroup = (int)CurrentSubPage;
		UIElements.MainMenuTween.Play(true);
		if(GameObject.Find("UI Root").transform.Find("UI").Find(PORTRAIT).Find("Main Menu").Find("Achievements") == null && !alreadyLoaded_achievementsLateElement) {
			StartCoroutine(_LoadLateMenuElement(sc_LateMenuElement.MenuElement.Achievements));
			alreadyLoaded_achievementsLateElement = true;
		}
	}

	/// <summary>
	/// Same pattern as Statistics, using group 108 and the Leaderboards late scene.
	/// </summary>
	public void Leaderboards() {
		CurrentSubPage = SubPage.Leaderboard;
		
		GoogleAnalyticsV3.instance.LogScreen("Leaderboard");
		
		UIElements.MainMenuTween.tweenGroup = (int)CurrentSubPage;
		UIElements.MainMenuTween.Play(true);
		if(GameObject.Find("UI Root").transform.Find("UI").Find(PORTRAIT).Find("Main Menu").Find("Leaderboards") == null && !alreadyLoaded_leaderboardsLateElement) {
			StartCoroutine(_LoadLateMenuElement(sc_LateMenuElement.MenuElement.Leaderboards));
			alreadyLoaded_leaderboardsLateElement = true;
		}
	}
	#endregion

	public void RepeatMatch() {
		Debug.LogError("BRISCOLA FIX: RepeatMatch call");
	}

	public void AILevelEasy() {}

	public void AILevelMid() {}

	public void AILevelHard() {}

	//singleplayer
	public void SinglePlayer2() {}

	public void SinglePlayer3() {
		Debug.LogError("BRISCOLA FIX: missing call");
	}
	
	public void SinglePlayer4() {}

	//multiplayer
	public void Multiplayer2() {
		Debug.LogError("BRISCOLA FIX: missing call");
	}

	public void Multiplayer3() {
		Debug.LogError("BRISCOLA FIX: missing call");
	}
	
	public void Multiplayer4() {
		Debug.LogError("BRISCOLA FIX: missing call");
	}
	#region Social
	/// <summary>
	/// Acts as a toggle. If the network is not linked on this device, it logs in when a connection
	/// exists or shows a toast when offline; if it is linked, it asks to unlink. The Twitter and
	/// Google+ handlers below follow the same rule.
	/// </summary>
	public void FacebookLogin() {
		if(!App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook)) {
			if(Application.internetReachability != NetworkReachability.NotReachable) {
				SocialCommon.FacebookLogin(SocialManager.Instance.GetAndStoreFacebookData);
			}
			else {
				ShowToast("Non sei connesso a Internet");
			}
		}
		else {			
			RemoveSNConfirm(SocialNetwork.Facebook);
		}
	}

	public void TwitterLogin() {
		if(!App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter)) {
			if(Application.internetReachability != NetworkReachability.NotReachable) {
				SocialCommon.TwitterLogin(SocialManager.Instance.GetAndStoreTwitterData);
			}
			else {
				ShowToast("Non sei connesso a Internet");
			}
		}
		else {
			RemoveSNConfirm(SocialNetwork.Twitter);
		}
	}
	
	public void GooglePlusLogin() {
		// Init is called before the linked check, so the Google+ client is set up on both the
		// login and the unlink path.
		GooglePlus.Init();
		if(!App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus)) {
			if(Application.internetReachability != NetworkReachability.NotReachable) {
				SocialCommon.GplusLogin(SocialManager.Instance.GotMyGoogleData);
			}
			else {
				ShowToast("Non sei connesso a Internet");
			}
		}
		else {
			RemoveSNConfirm(SocialNetwork.GooglePlus);
		}
	}
	#endregion
	#region Invite
	/// <summary>
	/// Writes the same title and details into every invite popup. The team suffix appears only for
	/// four players; for example 4 with friends gives "4 GIOCATORI - COMPAGNI", while 2 gives just
	/// "2 GIOCATORI". Only the popup at index 1 gets the inviter's picture. Group 9005 opens the
	/// popups.
	/// </summary>
	public static void ShowInvite(string name, string picURL, int number, bool friends) {
		ShowingInvitePopup = true;
		string title = "HAI RICEVUTO UN INVITO DA\n" + name;
		string text = number.ToString() + " GIOCATORI" + (number == 4 ? (friends ? " - COMPAGNI" : " - AVVERSARI") : string.Empty);
		foreach(Transform tt in UIElements.InvitePopups) {
			tt.Find("Title").GetComponent<UILabel>().text = title;
			tt.Find("Details").GetComponent<UILabel>().text = text;
			tt.Find("Yes").gameObject.SetActive(true);
		}
		Instance.StartCoroutine(_InvitePic(picURL, UIElements.InvitePopups[1].Find("Texture").GetComponent<UITexture>()));
		UIElements.PopupsTween.tweenGroup = 9005;
		UIElements.PopupsTween.Play(true);
	}

	/// <summary>
	/// A null, empty or "-" URL uses the default picture without any request. Otherwise the
	/// download counts as a success when it returns a texture and its error is null or the literal
	/// text "null".
	/// </summary>
	private static IEnumerator _InvitePic(string picURL, UITexture txt) {
		if(picURL == null || picURL.Equals(string.Empty) || picURL.Equals("-")) {
			txt.mainTexture = Instance.defaultPic;
		}
		else {
			WWW www = new WWW(picURL);
			yield return www;
			if((www.error == null || www.error.ToLowerInvariant().Equals("null")) && www.texture != null) {
				txt.mainTexture = www.texture;
			}
			else {
				txt.mainTexture = Instance.defaultPic;
			}
		}
	}

	/// <summary>
	/// Guards HideInvitePopup so the closing group 9105 plays once per opened invite.
	/// </summary>
	public static bool ShowingInvitePopup = false;

	public void HideInvitePopup() {
		if(ShowingInvitePopup) {
			ShowingInvitePopup = false;
			UIElements.PopupsTween.tweenGroup = 9105;
			UIElements.PopupsTween.Play(true);
		}
	}

	/// <summary>
	/// The invite is accepted before the popup starts closing.
	/// </summary>
	public void AcceptInvite() {
		AppWarpManager.AcceptInvite();
		HideInvitePopup();
	}

	/// <summary>
	/// Refuses the invite at the head of the queue, if there is one. The popup closes even when the
	/// queue is empty.
	/// </summary>
	public void RefuseInvite() {
		if(AppWarpManager.InvitesQueue.Count > 0) {
			AppWarpManager.RefuseInvite(AppWarpManager.InvitesQueue[0], true);
		}
		HideInvitePopup();
	}
	#endregion

	#region LocalMultiplayer

	/// <summary>
	/// Host and Join both request a four-player local session.
	/// </summary>
	public void HostGame() {
		LocalMultiplayerManager.Host(4);
	}

	public void JoinGame() {
		LocalMultiplayerManager.Join(4);
	}

	public void StartBTGame() {
		LocalMultiplayerManager.SendInitialize();
	}

	#endregion

	#region Confirms
	/// <summary>
	/// Builds the unlink question for the chosen network. On Yes it shows the spinner, asks
	/// App42Manager to remove the link, logs out of the Facebook or Twitter SDK if still logged in
	/// (Google+ has no logout step), and then reloads buddies.
	/// </summary>
	private void RemoveSNConfirm(SocialNetwork toRemove) {
		string text = "SEI SICURO DI VOLER\nSCOLLEGARE ";
		switch(toRemove) {
		case SocialNetwork.Facebook:
			text += "FACEBOOK?";
			break;
		case SocialNetwork.Twitter:
			text += "TWITTER?";
			break;
		case SocialNetwork.GooglePlus:
			text += "GOOGLE+?";
			break;
		}
		EventDelegate onYes = new EventDelegate(delegate() {
			ShowSpinner();
			App42Manager.RemoveSocialNetwork(toRemove, delegate(int r) {
				switch(toRemove) {
				case SocialNetwork.Facebook:
					if(SocialCommon.IsFacebookLoggedIn) {
						FB.Logout();
					}
					break;
				case SocialNetwork.Twitter:
					if(SocialCommon.IsTwitterLoggedIn) {
						TwitterCombo.logout();
					}
					break;
				case SocialNetwork.GooglePlus:
					break;
				}
				AfterLogout();
			});
		});
		ShowConfirm(text, onYes, null);
	}

	/// <summary>
	/// Reloads buddies with both flags set, so the lists reflect the network that was just removed.
	/// </summary>
	private void AfterLogout() {
		SocialManager.Instance.LoadBuddies(true, true);
	}
	#endregion
	#region Errors
	public void HideError() {
		foreach(GameObject g in UIElements.Errors) {
			g.SetActive(false);
		}
	}
	
	/// <summary>
	/// Every error object needs a child named Text that carries a UILabel. The same text is written
	/// to all of them.
	/// </summary>
	public static void ShowError(string text) {
		foreach(GameObject g in UIElements.Errors) {
			g.transform.Find("Text").GetComponent<UILabel>().text = text;
			g.SetActive(true);
		}
	}
	#endregion
	#region Toasts
	/// <summary>
	/// Sets the text on every toast label first, so the coroutine can re-anchor to the new size
	/// before showing it.
	/// </summary>
	public static void ShowToast(string text) {
		foreach(UILabel l in UIElements.Toasts) {
			l.text = text;
		}
		Instance.StartCoroutine(_ShowToast());
	}

	/// <summary>
	/// Waits two frames so the labels lay out their new text, then re-anchors each label's first
	/// child widget. If any label lacks that widget, toast group 8500 is not played at all.
	/// </summary>
	private static IEnumerator _ShowToast() {
		bool allOK = true;
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		foreach(UILabel l in UIElements.Toasts) {
			if(l.transform.childCount > 0 && l.transform.GetChild(0).GetComponent<UIWidget>() != null) {
				l.transform.GetChild(0).GetComponent<UIWidget>().ResetAndUpdateAnchors();
			}
			else {
				allOK = false;
			}
		}
		
		yield return new WaitForEndOfFrame();
		if(allOK) {
			UIElements.PopupsTween.tweenGroup = 8500;
			UIElements.PopupsTween.Play(true);
		}
	}
	#endregion
	#region Popups
	public static void HideConfirm() {
		foreach(ConfirmationPopup cP in UIElements.Confirmations) {
			cP.Hide();
		}
	}

	/// <summary>
	/// Every confirmation popup receives the same text and the same delegates.
	/// </summary>
	public static void ShowConfirm(string text, EventDelegate onYes, EventDelegate onNo) {
		foreach(ConfirmationPopup cP in UIElements.Confirmations) {
			cP.Show(text, onYes, onNo);
		}
	}
	#endregion
	#region Settings
	/// <summary>
	/// Plays group 105, the value of GraphicSettings. GeneralSettings below plays 104 the same way.
	/// </summary>
	public void GraphicSettings() {
		CurrentSubPage = SubPage.GraphicSettings;
		UIElements.MainMenuTween.tweenGroup = (int)CurrentSubPage;
		UIElements.MainMenuTween.Play(true);
	}
	
	public void GeneralSettings() {
		CurrentSubPage = SubPage.GeneralSettings;
		UIElements.MainMenuTween.tweenGroup = (int)CurrentSubPage;
		UIElements.MainMenuTween.Play(true);
	}	

	/// <summary>
	/// MultiDetails goes back to the multiplayer main cards. General or Graphic settings play their
	/// value plus 100 (204 or 205) and return to Settings. Local shows the local-multiplayer main
	/// view. Any other sub-page is left alone.
	/// </summary>
	public void BackSubPage() {
		if(CurrentSubPage == SubPage.MultiDetails) {
			MultiplayerMain();
		}
		else if(CurrentSubPage == SubPage.GeneralSettings || CurrentSubPage == SubPage.GraphicSettings) {
			UIElements.MainMenuTween.tweenGroup = (int)CurrentSubPage + 100;
			UIElements.MainMenuTween.Play(true);
			CurrentSubPage = SubPage.Settings;
		}
		else if(CurrentSubPage == SubPage.Local) {
			LocalMultiplayerUI.ShowMain();
		}
	}
	#endregion
	#region Spinners
	private IEnumerator BackFromTournament() {
		Debug.LogError("BRISCOLA FIX: BackFromTournament call");
		return null;
	}
	
	/// <summary>
	/// Nesting count for ShowSpinner and HideSpinner. Only the change from 0 to 1 sets up the
	/// spinners, so a nested call's cancel delegate and text are ignored. For example: Show, Show,
	/// Hide leaves the count at 1 and the spinner visible; one more Hide hides it.
	/// </summary>
	static int spinners = 0;
	
	/// <summary>
	/// Without a cancel delegate, the cancel button loses its old listeners and is hidden. With
	/// one, the button is shown with only that delegate.
	/// </summary>
	public static void ShowSpinner(EventDelegate canCancel = null, string text = null) {
		if(++spinners == 1) {
			for(int i = 0; i < UIElements.Spinners.Length; i++) {
				GameObject g = UIElements.Spinners[i];
				if(canCancel != null) {
					UIElements.SpinnersCancel[i].gameObject.SetActive(true);
					UIElements.SpinnersCancel[i].onClick.Clear();
					UIElements.SpinnersCancel[i].onClick.Add(canCancel);
				}
				else {
					if(UIElements.SpinnersCancel != null && UIElements.SpinnersCancel[i].gameObject != null) {
						UIElements.SpinnersCancel[i].onClick.Clear();
						UIElements.SpinnersCancel[i].gameObject.SetActive(false);
					}
				}
				if(text != null) {
					UIElements.SpinnersText[i].text = text;
					UIElements.SpinnersText[i].gameObject.SetActive(true);
				}
				else {
					UIElements.SpinnersText[i].text = string.Empty;
					UIElements.SpinnersText[i].gameObject.SetActive(false);
				}
				g.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Hides everything when the count reaches zero or force is set. The count is clamped back to
	/// 0, so extra Hide calls cannot push it negative.
	/// </summary>
	public static void HideSpinner(bool force = false) {
		if(--spinners <= 0 || force) {
			spinners = 0;
			for(int i = 0; i < UIElements.Spinners.Length; i++) {
				UIElements.Spinners[i].SetActive(false);
				UIElements.SpinnersText[i].text = string.Empty;
				UIElements.SpinnersText[i].gameObject.SetActive(false);
				UIElements.SpinnersCancel[i].onClick.Clear();
				UIElements.SpinnersCancel[i].gameObject.SetActive(false);
			}
		}
	}

	public static bool ShowingSpinner {
		get {
			return spinners > 0;
		}
	}
	
	/// <summary>
	/// Compares only the first spinner's text, which every spinner receives the same value of.
	/// </summary>
	public static bool ShowingSpinnerWithText(string text) {
		return ShowingSpinner && UIElements.SpinnersText[0].text.Equals(text);
	}
	#endregion
	#region Tournaments
	public void TournamentButton() {
		Instance.StartCoroutine(_TournamentButton());
	}
	
	private IEnumerator _TournamentButton() {
		Debug.LogError("BRISCOLA FIX: _TournamentButton call");
		return null;
	}

	public void BackTournamentPopup() {
		Debug.LogError("BRISCOLA FIX: BackTournamentPopup call");
	}

	public void Participate() {
		Debug.LogError("BRISCOLA FIX: Participate call");
	}

	private IEnumerator _ShowTournament() {
		Debug.LogError("BRISCOLA FIX: _ShowTournament call");
		return null;
	}
	#endregion

	#region Log

	/// <summary>
	/// The emoticon panel is closed first (EmoticonsButton toggles it), then group 300 opens the
	/// settings. InGameResume plays 350 to close them.
	/// </summary>
	public void InGameSettings() {
		if(emoticonsOpen) EmoticonsButton();
		inGameSettingsOpen = true;
		UIElements.GameUITween.tweenGroup = 300;
		UIElements.GameUITween.Play(true);
	}

	public void InGameResume() {
		GoogleAnalyticsV3.instance.LogScreen("Game resume");
		inGameSettingsOpen = false;
		UIElements.GameUITween.tweenGroup = 350;
		UIElements.GameUITween.Play(true);
	}

	/// <summary>
	/// Passes true so an interstitial is shown on the way back to the menu.
	/// </summary>
	public void InGameHome() {
		inGameSettingsOpen = false;
		GoToMainMenu(true);
	}

	[NonSerialized]
	public bool inGameSettingsOpen = false;
	[NonSerialized]
	public bool emoticonsOpen = false;

	/// <summary>
	/// Toggles the panel: group 600 opens it and 650 closes it. The flag flips after the tween
	/// starts.
	/// </summary>
	public void EmoticonsButton() {
		if(!emoticonsOpen) {
			UIElements.GameUITween.tweenGroup = 600; 
		}
		else {
			UIElements.GameUITween.tweenGroup = 650;
		}
		UIElements.GameUITween.Play(true);
		emoticonsOpen = !emoticonsOpen;
	}

	[NonSerialized]
	public bool shareOpen = false;

	/// <summary>
	/// Adds a one-shot onFinished delegate so the inputs are filled only after opening group 9002
	/// finishes. The flag stops a second tap from queuing another delegate.
	/// </summary>
	public void OpenShareWindow() {
		if(!shareOpen) {
			GoogleAnalyticsV3.instance.LogScreen("Share Result");
			shareOpen = true;
			EventDelegate ed = new EventDelegate(OnShareOpen);
			ed.oneShot = true;
			UIElements.PopupsTween.onFinished.Add(ed);
			UIElements.PopupsTween.tweenGroup = 9002;
			UIElements.PopupsTween.Play(true);
		}
	}

	/// <summary>
	/// Clears every input so the next opening starts from the text set by OnShareOpen. Group 9102
	/// closes the window.
	/// </summary>
	public void CloseShareWindow() {
		if(shareOpen) {
			shareOpen = false;
			foreach(UIInput input in UIElements.ShareInputs) {
				input.value = string.Empty;
			}
			UIElements.PopupsTween.tweenGroup = 9102;
			UIElements.PopupsTween.Play(true);
		}
	}

	/// <summary>
	/// Only the input on the current orientation's layer is selected, so keyboard focus lands on
	/// the visible copy. The network toggles are then synced from the saved prefs.
	/// </summary>
	private void OnShareOpen() {
		string text = "***MISSING SHARE TEXT***";
		foreach(UIInput input in UIElements.ShareInputs) {
			input.value = text;
			input.isSelected = input.gameObject.layer == OrientationManager.GetLayerFromOrientation(OrientationManager.CurrentOrientation);
		}
		SetShareActivateFB();
		SetShareActivateTwitter();
		SetShareActivateGplus();
	}

	/// <summary>
	/// OnShareChanged keeps every input holding the same text, so submitting the first non-empty
	/// one is enough.
	/// </summary>
	public void ShareSubmit() {
		if(shareOpen) {
			foreach(UIInput input in UIElements.ShareInputs) {
				if(input.value.Length > 0) {
					input.Submit();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Copies the text being edited into the other orientation's inputs. The source is skipped so
	/// it is not rewritten while typing.
	/// </summary>
	public void OnShareChanged() {
		if(shareOpen) {
			foreach(UIInput input in UIElements.ShareInputs) {
				if(UIInput.current != input) {
					input.value = UIInput.current.value;
				}
			}
		}
	}

	public void SelectShare(UIInput s) {
		s.isSelected = true;
	}

	/// <summary>
	/// Toggles the Facebook share pref. When not logged in, the toggle happens in the login
	/// callback. Toggles 0 and 1 are Facebook, 2 and 3 Twitter, and 4 and 5 Google+.
	/// </summary>
	public void ShareActivateFB() {
		if(SocialCommon.IsFacebookLoggedIn) {
			_ShareActivateFB();
		}
		else {
			SocialCommon.FacebookLogin(_ShareActivateFB);
		}
	}
	
	private void _ShareActivateFB() {
		BetterPrefs.ToggleBool("ShareFB");
		SetShareActivateFB();
	}
	
	private void SetShareActivateFB() {
		GameObject[] go = new GameObject[2] { UIElements.ShareToggles[0], UIElements.ShareToggles[1] };
		go[0].SetActive(BetterPrefs.GetBool("ShareFB"));
		go[1].SetActive(BetterPrefs.GetBool("ShareFB"));
	}
	
	public void ShareActivateTwitter() {
		if(SocialCommon.IsTwitterLoggedIn) {
			_ShareActivateTwitter(string.Empty);
		}
		else {
			SocialCommon.TwitterLogin(_ShareActivateTwitter);
		}
	}
	
	private void _ShareActivateTwitter(string username) {
		BetterPrefs.ToggleBool("ShareTwitter");
		SetShareActivateTwitter();
	}
	
	private void SetShareActivateTwitter() {
		GameObject[] go = new GameObject[2] { UIElements.ShareToggles[2], UIElements.ShareToggles[3] };
		go[0].SetActive(BetterPrefs.GetBool("ShareTwitter"));
		go[1].SetActive(BetterPrefs.GetBool("ShareTwitter"));
	}
	
	public void ShareActivateGplus() {
		Debug.LogError("FIXARE SHARE SU GPLUS!");
		if(SocialCommon.IsGooglePlusLoggedIn) {
			_ShareActivateGplus(string.Empty, string.Empty, string.Empty);
		}
		else {
			SocialCommon.GplusLogin(_ShareActivateGplus);
		}
	}
	
	/// <summary>
	/// Matches the three-string login callback that GplusLogin expects. The values are ignored and
	/// only the pref is toggled.
	/// </summary>
	private void _ShareActivateGplus(string a, string b, string c) {
		BetterPrefs.ToggleBool("ShareGplus");
		SetShareActivateGplus();
	}
	
	private void SetShareActivateGplus() {
		GameObject[] go = new GameObject[2] { UIElements.ShareToggles[4], UIElements.ShareToggles[5] };
		go[0].SetActive(BetterPrefs.GetBool("ShareGplus"));
		go[1].SetActive(BetterPrefs.GetBool("ShareGplus"));
	}

	/// <summary>
	/// Needs a non-empty input and at least one network enabled, or the window stays open. Facebook
	/// and Twitter are posted to and logged according to their prefs. ShareGplus counts toward the
	/// check, but nothing is posted for it here.
	/// </summary>
	public void OnShareSubmit() {
		if(UIInput.current != null && UIInput.current.value.Length > 0) {
			if(BetterPrefs.GetBool("ShareFB") || BetterPrefs.GetBool("ShareTwitter") || BetterPrefs.GetBool("ShareGplus")) {
				if(BetterPrefs.GetBool("ShareFB")) {
					GoogleAnalyticsV3.instance.LogEvent("Social Share", "Facebook", UIInput.current.value, 0);
					GoogleAnalyticsV3.instance.LogSocial("Facebook", "Share", string.Empty);
					SocialCommon.Share(SocialCommon.SocialNetwork.Facebook, UIInput.current.value, false, null);
				}
				if(BetterPrefs.GetBool("ShareTwitter")) {
					GoogleAnalyticsV3.instance.LogEvent("Social Share", "Twitter", UIInput.current.value, 0);
					GoogleAnalyticsV3.instance.LogSocial("Twitter", "Share", string.Empty);
					SocialCommon.Share(SocialCommon.SocialNetwork.Twitter, UIInput.current.value, false, null);
				}
				CloseShareWindow();
			}
		}
	}

	[NonSerialized]
	public bool chatOpen = false;

	/// <summary>
	/// Opening closes the emoticons, plays 900 and focuses the input on the current orientation's
	/// layer. Closing happens only while the on-screen keyboard is hidden; it clears focus on that
	/// input and plays 950.
	/// </summary>
	public void ChatButton() {
		if(!chatOpen) {
			if(emoticonsOpen) EmoticonsButton();
			UIElements.GameUITween.tweenGroup = 900;
			chatOpen = !chatOpen;
			foreach(UIInput input in UIElements.ChatInputs) {
				if(input.gameObject.layer == OrientationManager.GetLayerFromOrientation(OrientationManager.CurrentOrientation)) {
					input.isSelected = true;
					break;
				}
			}
			UIElements.GameUITween.Play(true);
		}
		else {
			UIElements.GameUITween.tweenGroup = 950;
			if(!TouchScreenKeyboard.visible) {
				foreach(UIInput input in UIElements.ChatInputs) {
					if(input.gameObject.layer == OrientationManager.GetLayerFromOrientation(OrientationManager.CurrentOrientation)) {
						input.isSelected = false;
					}
				}
				chatOpen = !chatOpen;
				UIElements.GameUITween.Play(true);
			}
		}
	}

	public void OrientationChanged(ScreenHelper.ScreenOrientation orientation) {
        StartCoroutine(_OrientationChanged(orientation));
    }

	/// <summary>
	/// Awake subscribes to the static OnOrientationChange event; this removes that handler.
	/// </summary>
	public void UnregisterFromOrientationManager() {
		OrientationManager.OnOrientationChange -= OrientationChanged;
	}

    /// <summary>
    /// The chat takes priority over the share window. The open one has all inputs deselected, waits
    /// one second of level time for the rotation, and then selects only the input on the new
    /// orientation's layer.
    /// </summary>
    private IEnumerator _OrientationChanged(ScreenHelper.ScreenOrientation orientation) {
		if(CurrentPage == Page.Game && chatOpen) {
			foreach(UIInput input in UIElements.ChatInputs) {
				input.isSelected = false;
			}
			float time = Time.timeSinceLevelLoad;
			while(Time.timeSinceLevelLoad - time < 1.0f) {
				yield return new WaitForEndOfFrame();
			}
			foreach(UIInput input in UIElements.ChatInputs) {
				input.isSelected = input.gameObject.layer == OrientationManager.GetLayerFromOrientation(OrientationManager.CurrentOrientation);
			}
		}
		else if(shareOpen) {
			foreach(UIInput input in UIElements.ShareInputs) {
				input.isSelected = false;
			}
			float time = Time.timeSinceLevelLoad;
			while(Time.timeSinceLevelLoad - time < 1.0f) {
				yield return new WaitForEndOfFrame();
			}
			foreach(UIInput input in UIElements.ShareInputs) {
				input.isSelected = input.gameObject.layer == OrientationManager.GetLayerFromOrientation(OrientationManager.CurrentOrientation);
			}
		}
    }

	public void SelectChat(UIInput chat) {
		chat.isSelected = true;
	}

	/// <summary>
	/// Mirrors the text being edited into the other chat inputs while the chat is open, skipping
	/// the source.
	/// </summary>
	public void ChatInputOnChange() {
		if(chatOpen) {
			foreach(UIInput input in UIElements.ChatInputs) {
				if(UIInput.current != input) {
					input.value = UIInput.current.value;
				}
			}
		}
	}

	public void ChatSubmit() {
		if(chatOpen) {
			foreach(UIInput input in UIElements.ChatInputs) {
				if(input.value.Length > 0) {
					input.Submit();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Sends the text of the input that fired, then clears every chat input so both orientation
	/// copies empty together.
	/// </summary>
	public void ChatSendButton() {
		if(UIInput.current != null && UIInput.current.value.Length > 0) {
			AppWarpManager.SendChatMessage(UIInput.current.value);
			foreach(UIInput input in UIElements.ChatInputs) {
				input.value = string.Empty;
			}
		}
	}

	public void EmoticonSelected(string emoticon) {}

	public static void ShowEmoticon(int player, string emoticon) {
		Debug.LogError("BRISCOLA FIX: ShowEmoticon call");
	}

	/// <summary>
	/// Unknown names return an empty string, which _ShowEmoticon treats as nothing to show.
	/// </summary>
	public static string EmoticonSpriteFromEmoticon(string emoticon) {
		switch(emoticon) {
		case "Vuoto": return "nessuna_briscola";
		case "Asso": return "asso_briscola";
		case "Carichi": return "carichi";
		case "Re": return "re_briscola";
		case "Fante": return "fante_briscola";
		case "Tre": return "tre_briscola";
		case "Fermini": return "stoppini";
		default: return string.Empty;
		}
	}

	//show Emoticon on Gameplay
	private static IEnumerator _ShowEmoticon(int player, string emoticon) {
		float time = Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - time < 0.3f) {
			yield return new WaitForEndOfFrame();
		}
		string spriteName = EmoticonSpriteFromEmoticon(emoticon);
		if(!spriteName.Equals(string.Empty)) {
			UISprite[] sprites = UIElements.GetEmoticonSprite(player);
			foreach(UISprite sprite in sprites) {
				sprite.spriteName = spriteName;
				sprite.MakePixelPerfect();
			}
			yield return new WaitForEndOfFrame();
			foreach(UISprite sprite in sprites) {
				float factor = OrientationManager.GetOrientationFromLayer(sprite.gameObject.layer).Equals(UIElements.Portrait) ? 1.0f : 2.0f;
				sprite.SetDimensions(Mathf.RoundToInt(sprite.width * 0.75f * factor), Mathf.RoundToInt(sprite.height * 0.75f * factor));
			}
			yield return new WaitForEndOfFrame();
			for(int i = 0; i < UIElements.Emoticons.Length; i++) {
				TweenAlpha tw = UIElements.Emoticons[i].Find("P" + (player + 1)).GetComponent<TweenAlpha>();
				tw.ResetToBeginning();
				tw.PlayForward();
			}
		}
	}
	#endregion

	/// <summary>
	/// The sub-page's cards are fetched before CurrentSubPage is cleared. The played group is the
	/// sub-page value plus 100, for example Settings 103 gives 203, and None gives 99. Sliders go
	/// back to the saved count, any online session is closed, and the cards and entrance tweeners
	/// are switched back on.
	/// </summary>
	public void DeselectedElement() {
		GoogleAnalyticsV3.instance.LogScreen("Home");
		Transform[] t = TransformfromSubPage(CurrentSubPage);
		if(CurrentSubPage == SubPage.Local) {
			LocalMultiplayerUI.ShowMain();
		}
		UIElements.MainMenuTween.tweenGroup = (int)CurrentSubPage + 100;
		CurrentSubPage = SubPage.None;
		foreach(UISlider slider in UIElements.MatchLengthSliders) {
			slider.value = BetterPrefs.GetInt(AppData.Prefs.NumOfPlayers, 4) == 2 ? 0 : 1;
		}
		if(AppWarpManager.AmOnline) {
			AppWarpManager.Disconnect();
		}
		UIElements.MainMenuTween.Play(true);
		if(t != null && t.Length > 0) {
			foreach(Transform ttt in t) {
				if(ttt.collider2D != null) {
					ttt.collider2D.enabled = true;
				}
				
				foreach(UITweener tw in GetEntranceTweeners(ttt)) {
					tw.gameObject.SetActive(true);
					if(tw.collider2D != null) {
						tw.collider2D.enabled = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The sub-page comes from the first transform's name. The cards, and the entrance tweeners of
	/// the other menu elements, lose their colliders so nothing else can be tapped while the
	/// transition runs. The Settings case also starts its late scene load once.
	/// </summary>
	public void SelectedElement(Transform[] element) {
		if(element == null || element.Length == 0) {
			return;
		}
		CurrentSubPage = SubPageFromTransform(element[0]);

		foreach(Transform ttt in element) {
			if(ttt.collider2D != null) {
				ttt.collider2D.enabled = false;
			}

			if(GoogleAnalyticsV3.instance != null) {
				switch(CurrentSubPage) {
				case(SubPage.Achievements):
					GoogleAnalyticsV3.instance.LogScreen("Achievements");
					break;
				case(SubPage.Info):
					GoogleAnalyticsV3.instance.LogScreen("Info");
					break;
				case(SubPage.Leaderboard):
					GoogleAnalyticsV3.instance.LogScreen("Leaderboard");
					break;
				case(SubPage.Local):
					GoogleAnalyticsV3.instance.LogScreen("Local Network");
					break;
				case(SubPage.MultiDetails):
					GoogleAnalyticsV3.instance.LogScreen("Multiplayer Details");
					break;
				case(SubPage.MultiPlayer):
					GoogleAnalyticsV3.instance.LogScreen(MULTIPLAYER);
					break;
				case(SubPage.Settings):
					if(GameObject.Find("UI Root").transform.Find("UI").Find(PORTRAIT).Find("Main Menu").Find(SETTINGS) == null && !alreadyLoaded_settingsLateElement) {
						StartCoroutine(_LoadLateMenuElement(sc_LateMenuElement.MenuElement.Settings));
						alreadyLoaded_settingsLateElement = true;
					}
					GoogleAnalyticsV3.instance.LogScreen(SETTINGS);
					break;
				case(SubPage.Singleplayer):
					GoogleAnalyticsV3.instance.LogScreen("Singleplayer");
					break;
				case(SubPage.Statistics):
					GoogleAnalyticsV3.instance.LogScreen("Statistics");
					break;
				}
			}

			foreach(UITweener tw in GetEntranceTweeners(ttt)) {
				if(tw.collider2D != null) {
					tw.collider2D.enabled = false;
				}
			}
		}
		// A Local card ends up on Info. Because CurrentSubPage is already Info when Info() runs,
		// the loaded branch there does not call SelectedElement again.
		if(CurrentSubPage != SubPage.MultiPlayer) {
			if(CurrentSubPage == SubPage.Local) {
				CurrentSubPage = SubPage.Info;
				Info();
			}
		}
		else {
			// Runs when the entrance tween finishes. It connects if online play is possible.
			// Without internet it hides the spinner, leaves the sub-page when no game is loaded,
			// and shows a toast.
			UIElements.MainMenuTween.onFinished.Add(new EventDelegate(delegate() {
				if(!AppWarpManager.AmOnline && Application.internetReachability != NetworkReachability.NotReachable) {
					if(!AppWarpManager.Instance.initializedOnline) {
						AppWarpManager.Instance.Initialize();
					}
					AppWarpManager.Connect();
				}
				else if(Application.internetReachability == NetworkReachability.NotReachable) {
					if(ShowingSpinner) {
						HideSpinner();
					}
					if((Instance != null) && !gameLoaded) {
						Instance.DeselectedElement();
					}
					ShowToast("Non sei connesso a Internet");
				}
			}));
			// The delegate just added is the last in the list. oneShot makes it run on the next
			// finish only.
			UIElements.MainMenuTween.onFinished[UIElements.MainMenuTween.onFinished.Count - 1].oneShot = true;
			
		}
		// Plays the group equal to the sub-page value, for example 101 for MultiPlayer.
		UIElements.MainMenuTween.tweenGroup = (int)CurrentSubPage;
		UIElements.MainMenuTween.Play(true);
	}

	/// <summary>
	/// Collects the EntranceTween lists of every MenuAnimationHelper in the same orientation root
	/// except the one on element itself. AddOnce keeps each tweener once even if several helpers
	/// share it.
	/// </summary>
	private List<UITweener> GetEntranceTweeners(Transform element) {
		Transform t = element;
		// Walks up the parent chain to the Portrait or Landscape node (or the root when there is
		// none); the entrance tweeners are then gathered from everything under the transform it
		// stops on.
		while(!t.name.Equals(UIManager.PORTRAIT) && !t.name.Equals(UIManager.LANDSCAPE)) {
			if(t.parent != null) {
				t = t.parent;
			}
			else break;
		}
		
		MenuAnimationHelper[] mahs = t.GetComponentsInChildren<MenuAnimationHelper>();
		List<UITweener> list = new List<UITweener>();
		foreach (MenuAnimationHelper m in mahs) {
			if(m.transform != element) {
				foreach (UITweener tt in m.EntranceTween) {
					list.AddOnce(tt);
				}
			}
		}
		return list;
	}
	#region Multiplayer

	/// <summary>
	/// First step of a chain. Group 111 plays, then MultiplayerDetailsPart2 swaps the cards and
	/// plays 112, then AfterMultiplayerDetailsEntrance loads buddies. Each step is a one-shot
	/// onFinished delegate, so it fires exactly once.
	/// </summary>
	public void MultiplayerDetails() {
		CurrentSubPage = SubPage.MultiDetails;

		GoogleAnalyticsV3.instance.LogScreen("Multiplayer Details");

		UIElements.MainMenuTween.onFinished.Add(new EventDelegate(MultiplayerDetailsPart2));
		UIElements.MainMenuTween.onFinished[UIElements.MainMenuTween.onFinished.Count - 1].oneShot = true;
		
		UIElements.MainMenuTween.tweenGroup = 111;
		UIElements.MainMenuTween.Play(true);
	}
	
	public void MultiplayerDetailsPart2() {
		foreach(GameObject go in UIElements.MultiplayerMainCards) {
			go.SetActive(false);
		}
		foreach(GameObject go in UIElements.MultiplayerDetailsCards) {
			go.SetActive(true);
		}
		
		UIElements.MainMenuTween.onFinished.Add(new EventDelegate(AfterMultiplayerDetailsEntrance));
		UIElements.MainMenuTween.onFinished[UIElements.MainMenuTween.onFinished.Count - 1].oneShot = true;

		UIElements.MainMenuTween.tweenGroup = 112;
		UIElements.MainMenuTween.Play(true);
	}
	
	/// <summary>
	/// Reverses the details chain: group 211 plays, then MultiplayerMain2 swaps the cards back and
	/// plays 212.
	/// </summary>
	public void MultiplayerMain() {
		CurrentSubPage = SubPage.MultiPlayer;

		UIElements.MainMenuTween.onFinished.Add(new EventDelegate(MultiplayerMain2));
		UIElements.MainMenuTween.onFinished[UIElements.MainMenuTween.onFinished.Count - 1].oneShot = true;

		UIElements.MainMenuTween.tweenGroup = 211;
		UIElements.MainMenuTween.Play(true);

		GoogleAnalyticsV3.instance.LogScreen(MULTIPLAYER);
	}
	
	public void MultiplayerMain2() {
		foreach(GameObject go in UIElements.MultiplayerMainCards) {
			go.SetActive(true);
		}
		foreach(GameObject go in UIElements.MultiplayerDetailsCards) {
			go.SetActive(false);
		}
		UIElements.MainMenuTween.tweenGroup = 212;
		UIElements.MainMenuTween.Play(true);
	}

	/// <summary>
	/// Player count for online matches. Invites of 2 or 3 go out directly, and 4 opens the
	/// friend-or-opponent chooser first.
	/// </summary>
	public static int MultiplayerNumber = 0;

	public void RandomOpponent() {
        AppWarpManager.LookForRandomMatch(MultiplayerNumber);
	}

	/// <summary>
	/// Buddies reload only when a linked network's friends are not loaded yet, with index 1 for
	/// Facebook and index 2 for Twitter.
	/// </summary>
	private void AfterMultiplayerDetailsEntrance() {
		bool shouldLoad = false;
		if(App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook) && !SocialManager.Instance.LoadedFriends[1]) {
			shouldLoad = true;
		}
		if(App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter) && !SocialManager.Instance.LoadedFriends[2]) {
			shouldLoad = true;
		}
		if(shouldLoad) {
			SocialManager.Instance.LoadBuddies(true, false);
		}
	}

	/// <summary>
	/// Finds the same friend row in the other orientation's grid. The id is the name of the first
	/// child, and the list type is the name of the ancestor four levels up. A portrait element
	/// searches MultiplayerDetailsCards[1] and any other searches [0]. It also opens the chooser on
	/// t.parent, and returns null when no row matches.
	/// </summary>
	private Transform GetOtherElement(Transform t) {
		string id = t.GetChild(0).name;
		string type = t.parent.parent.parent.parent.name;
		Transform grid = (t.gameObject.layer == OrientationManager.PortraitLayer) ? UIElements.MultiplayerDetailsCards[1].transform : UIElements.MultiplayerDetailsCards[0].transform;
		OpenChooser(t.parent);
		foreach(Transform ttt in grid.Find(type).Find("Scroll View").Find("Grid")) {
			if(ttt.Find("ID").GetChild(0).name.Equals(id)) {
				return ttt;
			}
		}
		return null;
	}

	/// <summary>
	/// Online status is read from the Online sprite being exactly green. Offline players get a push
	/// invite. For four players, both copies of the row switch to the chooser instead of inviting.
	/// </summary>
	public void InvitePlayer(Transform t) {
		bool isOnline = t.parent.Find("Pic").Find("Frame Online").Find("Online").GetComponent<UISprite>().color == Color.green;
		string id = t.GetChild(0).name;
		if(isOnline) {
			string shortID = AppWarpManager.GetShortID(id);
			string name = t.parent.Find("Name").GetComponent<UILabel>().text;
			
			if(MultiplayerNumber == 2 || MultiplayerNumber == 3) {
				AppWarpManager.SendInvite(MultiplayerNumber, shortID, name, false);
			}
			else if (MultiplayerNumber == 4) {
				OpenChooser(t.parent);
				OpenChooser(GetOtherElement(t));
			}
		}
		else {
			App42Manager.SendPushInvite(id);
		}
	}
	
	/// <summary>
	/// Sends a teammate invite (true). The choosers on both copies close two frames later.
	/// InviteOpponents is the same but sends false.
	/// </summary>
	public void InviteFriends(Transform t) {
		string id = t.GetChild(0).name;
		string shortID = AppWarpManager.GetShortID(id);
		string name = t.parent.Find("Name").GetComponent<UILabel>().text;
		StartCoroutine(_CloseChoosers(t.parent, GetOtherElement(t)));
		AppWarpManager.SendInvite(MultiplayerNumber, shortID, name, true);
	}
	
	public void InviteOpponents(Transform t) {
		string id = t.GetChild(0).name;
		string shortID = AppWarpManager.GetShortID(id);
		string name = t.parent.Find("Name").GetComponent<UILabel>().text;
		StartCoroutine(_CloseChoosers(t.parent, GetOtherElement(t)));
		AppWarpManager.SendInvite(MultiplayerNumber, shortID, name, false);
	}

	/// <summary>
	/// Waits two frames before restoring the rows. Null entries, such as a failed GetOtherElement
	/// lookup, are skipped by CloseChooser.
	/// </summary>
	private IEnumerator _CloseChoosers(params Transform[] t) {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		foreach(Transform tt in t) {
			CloseChooser(tt);
		}
	}

	/// <summary>
	/// Accepts either the row or one of its direct children, stepping up once when no Pic child is
	/// found. It hides the row's picture, name, button and optional Social node, and shows C, A and
	/// Closer. CloseChooser does the reverse.
	/// </summary>
	void OpenChooser(Transform t) {
		if(t == null) return;
		if(t.Find("Pic") == null) {
			t = t.parent;
		}
		if(t.Find("Pic") == null) return;
		t.Find("Pic").gameObject.SetActive(false);
		t.Find("Name").gameObject.SetActive(false);
		t.Find("Button").gameObject.SetActive(false);
		Transform t1 = t.Find("Social");
		if(t1 != null) {
			t1.gameObject.SetActive(false);
		}
		t.Find("C").gameObject.SetActive(true);
		t.Find("A").gameObject.SetActive(true);
		t.Find("Closer").gameObject.SetActive(true);
	}
	
	public void CloseChooser(Transform t) {
		if(t == null) return;
		if(t.Find("Pic") == null) {
			t = t.parent;
		}
		if(t.Find("Pic") == null) return;
		t.Find("Pic").gameObject.SetActive(true);
		t.Find("Name").gameObject.SetActive(true);
		t.Find("Button").gameObject.SetActive(true);
		Transform t1 = t.Find("Social");
		if(t1 != null) {
			t1.gameObject.SetActive(true);
		}
		t.Find("C").gameObject.SetActive(false);
		t.Find("A").gameObject.SetActive(false);
		t.Find("Closer").gameObject.SetActive(false);
	}
	#endregion Multiplayer

	/// <summary>
	/// Only pausing sets the flag. Resuming leaves it for AppCallback to read and clear.
	/// </summary>
	private void OnApplicationPause(bool paused) {
		if(paused) {
			leftApp = true;
		}
	}
		
	/// <summary>
	/// Hides the menu's first child and adds the "main" scene on top. It marks the game as loaded
	/// and requests an interstitial for the end of the match.
	/// </summary>
	public static void StartSetteEMezzo() {
		GameObject.Find("MainMenu").transform.GetChild(0).gameObject.SetActive(false);
		Application.LoadLevelAdditive("main");
		UIElements.ResetPopupRoot();
		gameLoaded_ = true;
		RequestInterstitial();
    }

	/// <summary>
	/// Tears the game down in order: the game's UI, logic and camera are disabled, the menu is
	/// re-enabled, the banners are swapped for the current orientation, the MainGame root is
	/// destroyed, and players, local server listeners and the selected table are reset. Then it
	/// optionally moves to or leaves a sub-page.
	/// </summary>
	public static void GoBackToMainMenu(bool changeSubPage, SubPage gotoSubPage = SubPage.None) {
		gameLoaded_ = false;
		GameObject.Find("/MainGame/MainInside/UI Root").SetActive(false);
		GameObject.Find("/MainGame/MainInside/Game Logic").SetActive(false);
		GameObject.Find("/MainGame/MainInside/Main Camera").SetActive(false);
		GameObject.Find("MainMenu").transform.GetChild(0).gameObject.SetActive(true);
		HideBanners(OrientationManager.CurrentOrientation);
		GameObject.Find("MainGame").transform.GetChild(0).gameObject.SetActive(false);
		ShowBanner(OrientationManager.CurrentOrientation);
		UIElements.ResetPopupRoot();
		// Destroy takes effect at the end of the frame, which is why the popup root is reset both
		// before and after the call.
		Destroy(GameObject.Find("MainGame"));
		UIElements.ResetPopupRoot();
		Players.Reset();

		AppWarpManager.Instance.UnregisterLocalSetteEMezzoServer();
		AppWarpManager.listeners.UnregisterLocalServer();

		TableSelection.selectedTableName = string.Empty;
		
        if (changeSubPage) {
            if (gotoSubPage != SubPage.None) {
                UIManager.Instance.SelectedElement(UIManager.TransformfromSubPage(gotoSubPage));
            }
            else {
                UIManager.Instance.DeselectedElement();
            }
        }

		firstRevertToMenu = false;
    }
	#endregion

    public static float SubPageChangeDuration = .3f;
    /// <summary>
    /// Each value is also the MainMenuTween group that opens that sub-page. Leaving plays the value
    /// plus 100, for example MultiPlayer 101 opens and 201 closes. MultiDetails 111 matches the
    /// group MultiplayerDetails plays.
    /// </summary>
    public enum SubPage {
        None = -1,
		Singleplayer = 100,
		MultiPlayer = 101,
		Local = 102,
		Settings = 103,
		GeneralSettings = 104,
		GraphicSettings = 105,
		Statistics = 106,
		Achievements = 107,
		Leaderboard = 108,
		Info = 109,
		MultiDetails = 111
	}
    #endregion
}

/// <summary>
/// CurrentPage only ever yields MainMenu or Game.
/// </summary>
public enum Page { MainMenu, Game, Table, Introduction }
