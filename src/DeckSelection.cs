/*
 * Lets the user pick a card deck from a centring carousel, storing the choice in prefs and the
 * downloaded asset bundles in a static dictionary shared by every instance. LoadDecks fills that
 * dictionary from the saved deck list and starts cache loads as coroutines on the UI manager.
 * Start waits for that before deciding whether the saved deck needs a download button. Selected
 * reacts to user centring and mirrors it to the paired carousels, and DownloadDeck fetches the
 * centred deck's bundle and records it on success.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DeckSelection : MonoBehaviour {

	private const bool LOCAL_DOWNLOADABLE_DECKS = false;
	public UICenterOnChild centerOnChild;
	public List<UICenterOnChild> centersOnChild;

	private List<GameObject> downloadButtons=new List<GameObject>();
	private List<UISprite> downloadSprites=new List<UISprite>();
	private List<UIButton> downloadUIButtons=new List<UIButton>();

	private static bool DecksLoaded = false;
	public static Dictionary<string, AssetBundle> DownloadedDecks = null;

	ScreenHelper.ScreenOrientation myOrientation;
	/// <summary>
	/// The built-in Napoletane deck comes from Resources. Any other deck is loaded as
	/// "&lt;name&gt;Prefab" from its bundle, looked up by lowercase name. A missing key, a bundle
	/// not loaded yet, or a missing prefab all fall back to Napoletane.
	/// </summary>
	public static GameObject SelectedDeckPrefab
	{
		get
		{
			// settaggio deck corrente: cercarlo sia tra i default sia tra i scaricati
			string deck = BetterPrefs.GetString(AppData.Prefs.Deck, "Napoletane");
			if (deck.Equals("Napoletane"))
			{
				return Resources.Load<GameObject>("Cards/Napoletane");
			}
			else
			{
				if (DownloadedDecks.ContainsKey(deck.ToLowerInvariant()) && DownloadedDecks[deck.ToLowerInvariant()] != null)
				{
					GameObject prefab = DownloadedDecks[deck.ToLowerInvariant()].Load(deck + "Prefab") as GameObject;
					if (prefab != null)
						return DownloadedDecks[deck.ToLowerInvariant()].Load(deck + "Prefab") as GameObject;
					else
						return Resources.Load<GameObject>("Cards/Napoletane");
				}
				else
				{
					// default vars if the deck he saved in the playerPrefs has been deleted
					return Resources.Load<GameObject>("Cards/Napoletane");
				}
			}
		}
	}

	void Awake()
	{
		// Only a portrait-layer instance loads, and only while the dictionary is null, so other
		// instances reuse the static result.
		if ( gameObject.layer == OrientationManager.PortraitLayer && DownloadedDecks == null) { // portrait layer
			LoadDecks();


		}

		// Gathers this carousel's download panel and its first child's sprite and button, then the
		// same for each paired carousel that has such a panel, so later updates reach all of them.
		Transform downloadPanel = transform.parent.Find("Download Button Panel");
		downloadButtons.Add(downloadPanel.gameObject);
		Transform downloadButton = downloadPanel.GetChild(0);
		downloadSprites.Add(downloadButton.GetComponent<UISprite>());
		downloadUIButtons.Add(downloadButton.GetComponent<UIButton>());

		
		foreach(var a in centersOnChild)
		{
			Transform downloadPanel2 = a.transform.parent.Find("Download Button Panel");
			if (downloadPanel2 != null)
			{
				downloadButtons.Add(downloadPanel2.gameObject);
				Transform downloadButton2 = downloadPanel2.GetChild(0);
				downloadSprites.Add(downloadButton2.GetComponent<UISprite>());
				downloadUIButtons.Add(downloadButton2.GetComponent<UIButton>());
			}
		}

		// Lets Selected ignore centring from the carousel whose orientation isn't current.
		myOrientation = OrientationManager.GetOrientationFromLayer(gameObject.layer).Equals(UIElements.Portrait)?ScreenHelper.ScreenOrientation.Portrait:ScreenHelper.ScreenOrientation.Landscape;
	}

	/// <summary>
	/// Reads the ';'-separated pref (default "Napoletane") and gives each non-empty name a null
	/// entry; any name other than Napoletane also starts a cache load. For example,
	/// "Napoletane;deckA" gives two keys and one load. An empty pref leaves the dictionary empty.
	/// DecksLoaded turns true once the keys exist, before the loads finish.
	/// </summary>
	public static void LoadDecks()
	{
		DecksLoaded = false;
		// fetching downloaded bundle
		DownloadedDecks = new Dictionary<string, AssetBundle>();
		string DecksStored = BetterPrefs.GetString(AppData.Prefs.DownloadedDecks, "Napoletane");
		string[] Decks = DecksStored.Split(new char[]{ ';' });
		if (DecksStored.Equals(string.Empty))
		{
			DecksLoaded = true;
			return;
		}
		foreach(var a in Decks)
		{
			if (!a.Equals(string.Empty))
			{
				DownloadedDecks.Add(a, null);
				if (!a.Equals("Napoletane"))
					LoadFromCache(a);

			}
		}
		DecksLoaded = true;
	}

	private static void LoadFromCache(string deck)
	{
		BetterMonoBehaviour<UIManager>.Instance.StartCoroutine(_LoadFromCache(deck));
	}

	private static IEnumerator _LoadFromCache(string deck)
	{
		// Version 1 is also used by _DownloadDeck, so a bundle downloaded there is found in the
		// cache here.
		var w = WWW.LoadFromCacheOrDownload(AssetUrl(deck), 1);
		
		yield return w;

		// An error text of "null" counts as no error. Success stores the bundle under the key as
		// passed; otherwise the key is dropped, so the deck reads as not downloaded.
		if (w.error == null || w.error.ToLowerInvariant().Equals("null"))
		{
			if (w.assetBundle != null)
			{
				DownloadedDecks[deck] = w.assetBundle;
				yield break;

			}
		}
		if (DownloadedDecks.ContainsKey(deck))
		{
			DownloadedDecks.Remove(deck);
		}
	}

	/// <summary>
	/// Writes every key back, including Napoletane and keys whose bundles are still loading; for
	/// example, keys Napoletane and deckA give "Napoletane;deckA".
	/// </summary>
	private void SaveDecks()
	{
		string decks=string.Empty;
		foreach(KeyValuePair<string, AssetBundle> pair in DownloadedDecks)
		{
			decks+=pair.Key+";";
		}
		decks = decks.TrimEnd(new char[]{';'});
		BetterPrefs.SetString(AppData.Prefs.DownloadedDecks, decks);
	}


	IEnumerator Start()
	{
		// Selected is detached for 0.1 s of level time and the first centring, so the initial
		// centring on the saved deck logs nothing and writes no prefs.
		centerOnChild.onCenter-=Selected;
		var t=Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - t < 0.1f)
			yield return 0;

		// Setting onFinished to null makes this handler run once, and it also drops any other
		// onFinished listeners.
		centerOnChild.onFinished+=delegate {
			centerOnChild.onFinished = null;
			centerOnChild.onCenter+=Selected;
		};
		// The saved name is parsed as an Options.DeckStyles value, and the child named by its
		// integer is centred; for example, value 2 centres child "2".
		var sel = transform.Find(((int)Enum.Parse(typeof(Options.DeckStyles), BetterPrefs.GetString(AppData.Prefs.Deck, "Napoletane"))).ToString());
		centerOnChild.CenterOn(sel);

		// LoadDecks may run on another instance, so this waits until the keys are in place.
		while(!DecksLoaded)
			yield return 0;

		int gameTypeChooser;
		// TryParse gives 0 for a non-numeric name, which passes the check below.
		int.TryParse(sel.name, out gameTypeChooser);
		string deckName = Enum.ToObject(typeof(Options.DeckStyles), gameTypeChooser).ToString();
		
		if ( gameTypeChooser >=0) {

			// Unlike Selected, a key whose bundle is still loading counts as available here;
			// otherwise the download panels are shown full and enabled.
			if (deckName.Equals("Napoletane") || DownloadedDecks.ContainsKey(deckName.ToLowerInvariant())) {
				BetterPrefs.SetString(AppData.Prefs.Deck, deckName);
				foreach(var g in downloadButtons) {
					if (g.gameObject!= null)
						g.SetActive(false);
				}
			} else {						
				
				foreach(var g in downloadButtons) {
					g.SetActive(true);
				}
				foreach(var s in downloadSprites) {
					s.fillAmount = 1f;
				}
				foreach(var b in downloadUIButtons) {
					if (b != null)
						b.isEnabled = true;
				}
			}
		}
	}
	
	void Selected(GameObject obj)
	{
		// Centring is ignored while this instance's orientation isn't current or the main menu
		// isn't showing.
		if (OrientationManager.CurrentOrientation != myOrientation || UIManager.CurrentPage != Page.MainMenu) return;
		int gameTypeChooser;
		int.TryParse(obj.name, out gameTypeChooser);
		string deckName = Enum.ToObject(typeof(Options.DeckStyles), gameTypeChooser).ToString();
		
		if ( gameTypeChooser >=0) {						
			// A deck counts here only once its bundle has loaded; the choice is then logged,
			// saved, and the download panels hidden.
			if (deckName.Equals("Napoletane") || (DownloadedDecks.ContainsKey(deckName.ToLowerInvariant()) && DownloadedDecks[deckName.ToLowerInvariant()] != null)) {
				GoogleAnalyticsV3.instance.LogEvent("Settings", "Deck", deckName, 0);
				BetterPrefs.SetString(AppData.Prefs.Deck, deckName);
				foreach(var g in downloadButtons) {
					if (g.gameObject!= null)
						g.SetActive(false);
				}
			} else {
				
				foreach(var g in downloadButtons) {
					if (g!= null)
						g.SetActive(true);
				}
				foreach(var s in downloadSprites) {
					if (s!= null)
						s.fillAmount = 1f;
				}
				foreach(var b in downloadUIButtons) {
					if (b != null && b != null)
						b.isEnabled = true;
				}
			}
			// Paired carousels centre on the child with the same name, so they all show the same
			// deck.
			foreach(var cc in centersOnChild) {
				if (cc!=null)
					cc.CenterOn(cc.transform.Find(obj.name));
			}
		}
	}

	/// <summary>
	/// With no network reachability, only a toast is shown; otherwise the download runs as a
	/// coroutine on this object.
	/// </summary>
	public void DownloadDeck()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			UIManager.ShowToast("Nessuna connessione a internet");
		}
		else
			StartCoroutine(_DownloadDeck());
	}
	
	/// <summary>
	/// For example, deck "Foo" maps to the fixed base plus "android/cards_foo.unity3d".
	/// </summary>
	private static string AssetUrl(string deckName) {

		string platformPath = string.Empty;
		platformPath += "android/";
		
		return "http://decks.example/assets/"+platformPath+"cards_"+deckName.ToLowerInvariant()+".unity3d";
	}
	
	private IEnumerator _DownloadDeck()
	{
		// Buttons are disabled and sprites emptied first, so a second download can't be started
		// meanwhile.
		foreach(var b in downloadUIButtons) {
			if (b != null)
				b.isEnabled = false;
		}
		foreach(var s in downloadSprites) {
			if (s!= null)
				s.fillAmount = 0f;
		}
		
		int gameTypeChooser;
		// The deck is the object centred in this carousel when the download starts.
		int.TryParse(centerOnChild.centeredObject.name, out gameTypeChooser);
		string deckName = Enum.ToObject(typeof(Options.DeckStyles), gameTypeChooser).ToString();
		
		if ( gameTypeChooser >=0) {
			var w = WWW.LoadFromCacheOrDownload(AssetUrl(deckName), 1);
			foreach(var s in downloadSprites) {
			if (s!= null)
				s.invert = true;
			}
			// Each sprite's fill bounces between 0 and 1 at 2 per second, flipping invert at
			// either end, so one sweep takes about 0.5 s.
			while(!w.isDone)
			{
				foreach(var s in downloadSprites) {
					if (s== null)
						continue;
					if (s.invert)
					{
						if (s.fillAmount < 1f)
							s.fillAmount+=Time.deltaTime*2f;
						else
							s.invert = false;
					}else
					{
						if (s.fillAmount > 0f)
							s.fillAmount-=Time.deltaTime*2f;
						else
							s.invert=true;
					}
				}
				yield return 0;
			}
					
			if (w.error == null || w.error.ToLowerInvariant().Equals("null"))
			{
				if (w.assetBundle != null)
				{
					// The bundle is stored under the lowercase name, the key list is persisted,
					// and the deck becomes the saved choice.
					DownloadedDecks[deckName.ToLowerInvariant()] = w.assetBundle;
					SaveDecks();
					foreach(var g in downloadButtons) {
						if (g!= null)
							g.SetActive(false);
					}
					GoogleAnalyticsV3.instance.LogEvent("Settings", "Deck", deckName, 0);
					BetterPrefs.SetString(AppData.Prefs.Deck, deckName);

					UIManager.ShowToast("Download completato");
					yield break;
				}
			}
			// On failure, the full, enabled download buttons come back and the error text is shown
			// in a toast.
			foreach(var g in downloadButtons) {
				if (g != null)
					g.SetActive(true);
			}
			foreach(var s in downloadSprites) {
				if (s!= null)
					s.fillAmount = 1f;
			}
			foreach(var b in downloadUIButtons) {
				if (b != null && b != null)
					b.isEnabled = true;
			}

			UIManager.ShowToast("Errore nel download "+w.error);
		}
	}

}
