/*
 * Fills and lays out two player lists, recent players and friends, from the App42Manager buddy
 * list, and places a share block under the friends. Each buddy with score 0 goes to the recents
 * rows and any other score to the friends rows, and in both lists buddies in
 * AppWarpManager.PlayersInLobby come first. The _OnEnable coroutine runs on enable or on Refresh:
 * it waits until the managers are ready and online, fills rows and hides unused ones, and its
 * enabling flag keeps a second pass from starting until the first ends. Every live instance sits
 * in a static list so UpdateOnlineStatus can recolor and reorder rows, and the social indicators
 * are polled every 0.1 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Daltebex;
using SocialNetwork = SocialCommon.SocialNetwork;

public class MultiplayerCardUI : MonoBehaviour {
	public Transform recentsT;
	public Transform friendsT;

	/// <summary>
	/// Row transforms taken from the children of recentsT and friendsT in Awake; friends also grows
	/// when _OnEnable instantiates extra rows, while recents never grows.
	/// </summary>
	public List<Transform> recents;
	public List<Transform> friends;
	
	public GameObject recentsScroll;
	public GameObject recentsVoid;
	public GameObject friendsScroll;
	public GameObject friendsVoid;
	
	public int cellHeight;
	
	public GameObject facebookLogged;
	public GameObject twitterLogged;
	public GameObject googleLogged;
	
	public GameObject facebookShare;
	public GameObject twitterShare;
	public GameObject googleShare;
	public Transform mainShare;
	private UIGrid gridShare;
	
	public GameObject spinner;
	
	public Texture2D defaultPic;
	
	private UIScrollView friendsScrollView;
	private UIScrollView recentsScrollView;
	private UIPanel friendsScrollPanel;
	
	/// <summary>
	/// Set after a pass that had buddies; while true, later passes leave the friends rows and the
	/// share block alone and only refill recents.
	/// </summary>
	private bool filled;
	/// <summary>
	/// True while an _OnEnable pass runs; a new pass waits a frame at a time until it clears.
	/// </summary>
	private bool enabling;
	
	
	/// <summary>
	/// Created by the first Awake and shared by every instance; UpdateOnlineStatus walks it and
	/// OnDestroy removes from it.
	/// </summary>
	public static List<MultiplayerCardUI> Instances = null;
	
	void Awake() {
		if (Instances == null) Instances = new List<MultiplayerCardUI>();
		Instances.AddOnce(this);
		
		friendsScrollView = friendsScroll.GetComponent<UIScrollView>();
		friendsScrollPanel = friendsScroll.GetComponent<UIPanel>();
		recentsScrollView = recentsScroll.GetComponent<UIScrollView>();
		
		recents = new List<Transform>();
		foreach (Transform t in recentsT) recents.Add(t);
		
		friends = new List<Transform>();
		foreach (Transform t in friendsT) friends.Add(t);
		
		enabling = false;
		
		gridShare = mainShare.Find("Grid").GetComponent<UIGrid>();
		// Polled rather than driven by events, so login changes show within about 0.1 seconds.
		InvokeRepeating("SocialsActive", 0.1f, 0.1f);
	}
	
	/// <summary>
	/// A logged indicator needs both a login and that network in
	/// App42Manager.SocialNetworksOnDevice; of the share buttons only Facebook can ever show.
	/// </summary>
	void SocialsActive () {
		facebookLogged.SetActive(SocialCommon.IsFacebookLoggedIn && App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook));
		twitterLogged.SetActive(SocialCommon.IsTwitterLoggedIn && App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Twitter));
		googleLogged.SetActive(SocialCommon.IsGooglePlusLoggedIn && App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.GooglePlus));
		
		facebookShare.SetActive(SocialCommon.IsFacebookLoggedIn && App42Manager.SocialNetworksOnDevice.Contains(SocialNetwork.Facebook));
		twitterShare.SetActive(false);
		googleShare.SetActive(false);
	}
	
	/// <summary>
	/// Matches rows by short ID in every instance, skipping inactive rows, which may still hold the
	/// ID of an earlier fill. Each instance is then reordered so lobby players move to the top.
	/// </summary>
	public static void UpdateOnlineStatus(string name, bool online) {
		foreach (MultiplayerCardUI ui in Instances) {
			Transform t = ui.GetElementFromID(ui.recents, name);
			if (t != null && t.gameObject.activeSelf) t.Find("Pic").Find("Frame Online").GetChild(0).GetComponent<UISprite>().color = online ? Color.green : Color.red;
			
			t = ui.GetElementFromID(ui.friends, name);
			if (t != null && t.gameObject.activeSelf) t.Find("Pic").Find("Frame Online").GetChild(0).GetComponent<UISprite>().color = online ? Color.green : Color.red;
			
			ui.UpdateOrder();
		}
	}
	
	/// <summary>
	/// Only moves existing rows without refilling them. Two passes put in-lobby buddies before the
	/// others; rows step down by cellHeight, so with cellHeight 100 the third recent row gets y =
	/// -2*100 - 0.1 = -200.1. Buddies without a row are skipped and do not advance the counter.
	/// </summary>
	void UpdateOrder() {
		int lastR = 0;
		int lastF = 0;
		foreach (LeaderboardElement e in App42Manager.Buddies) {
			var tmpID = AppWarpManager.GetShortID(e.id);
			if (AppWarpManager.PlayersInLobby.Contains(tmpID)) {
				if (e.score == 0) {
					var tar = GetElementFromID(recents, tmpID);
					if (tar != null) {
						tar.localPosition = new Vector3(0, -lastR * cellHeight - 0.1f, 0);
						lastR++;
					}
				} else {
					var tar = GetElementFromID(friends, tmpID);
					if (tar != null) {
						tar.localPosition = new Vector3(0, -lastF * cellHeight - 0.1f, 0);
						lastF++;
					}
				}
			}
		}
		
		foreach (LeaderboardElement e in App42Manager.Buddies) {
			var tmpID = AppWarpManager.GetShortID(e.id);
			if (!AppWarpManager.PlayersInLobby.Contains(tmpID)) {
				if (e.score == 0) {
					var tar = GetElementFromID(recents, tmpID);
					if (tar != null) {
						tar.localPosition = new Vector3(0, -lastR * cellHeight - 0.1f, 0);
						lastR++;
					}
				} else {
					var tar = GetElementFromID(friends, tmpID);
					if (tar != null) {
						tar.localPosition = new Vector3(0, -lastF * cellHeight - 0.1f, 0);
						lastF++;
					}
				}
			}
		}
	}
	
	public void ShowSpinner() {
		spinner.SetActive(true);
	}
	
	public void HideSpinner() {
		spinner.SetActive(false);
	}
	
	void OnDestroy() {
		Instances.Remove(this);
	}
	
	/// <summary>
	/// Clearing filled makes the pass started here rebuild the friends rows and move the share
	/// block again.
	/// </summary>
	public void Refresh() {
		filled = false;
		StartCoroutine(_OnEnable());
	}
	
	void OnEnable() {
		StartCoroutine(_OnEnable());
	}
	
	// Disabling stops a running pass, so its flag is cleared here and OnEnable starts it again.
	void OnDisable() {
		enabling = false;
	}

	/// <summary>
	/// Compares the short form of the ID that FillElement stores as the name of the row's ID child,
	/// returning the first match or null.
	/// </summary>
	private Transform GetElementFromID(List<Transform> main, string id) {
		foreach (Transform t in main) {
			if (AppWarpManager.GetShortID(t.Find("ID").GetChild(0).name).Equals(id)) return t;
		}
		return null;
	}
	
	private IEnumerator _OnEnable() {
		while (enabling) yield return new WaitForEndOfFrame();
		enabling = true;
		
		bool setDefault = false;
		ShowSpinner();
		// Placeholders are set once, on the first waiting frame, so a list that is not ready shows
		// as empty instead of with stale rows.
		while(!App42Manager.Ready) {
			if (!setDefault) {
				setDefault = true;
				recentsScroll.SetActive(false);
				recentsVoid.SetActive(true);
				friendsScroll.SetActive(false);
				friendsVoid.SetActive(true);
			}
			yield return new WaitForEndOfFrame();
		}
		bool gotBuddies = SocialManager.GotBuddies;
		// With no social network logged in no buddies are awaited, so this pass is allowed to set
		// filled.
		if (!App42Manager.LoggedOneSN) {
			gotBuddies = true;
			HideSpinner();
		}
		while (!AppWarpManager.AmOnline) { yield return new WaitForEndOfFrame(); };
		
		int lastR = 0;
		int lastF = 0;
		bool gotRecent = false;
		bool gotFriend = false;
		foreach (LeaderboardElement e in App42Manager.Buddies) {
			if (AppWarpManager.PlayersInLobby.Contains(AppWarpManager.GetShortID(e.id))) {
				if (e.score == 0) { // Era? na sala e nao jogou? Recent
					gotRecent = true;
					Transform t = null;
					// Recent rows are only reused; once lastR reaches the child count, further
					// recent buddies are left out.
					if (lastR < recentsT.childCount) t = recentsT.GetChild(lastR);
					if (t != null) {
						FillElement(t, e.id, e.name, e.picURL, e.score);
						t.localPosition = new Vector3(0, -lastR * cellHeight - 0.1f, 0);
						lastR++;
					}
				} else if (!filled) { // Era um vlw, jogou e ta na sala? Friend
					gotFriend = true;
					Transform t = null;
					if (lastF < friendsT.childCount) t = friendsT.GetChild(lastF);
					else {
						// When friend rows run out, a prefab chosen by the layer's orientation is
						// added, and the new row is kept in friends so lookups find it.
						t = NGUITools.AddChild(friendsT.gameObject, (GameObject)Resources.Load("Friends/" + OrientationManager.GetOrientationFromLayer(recentsScroll.layer))).transform;
						friends.Add(t);
					}
					FillElement(t, e.id, e.name, e.picURL, e.score);
					t.localPosition = new Vector3(0, -lastF * cellHeight - 0.1f, 0);
					lastF++;
				}
			}
		}
		foreach (LeaderboardElement e in App42Manager.Buddies) {
			if (!AppWarpManager.PlayersInLobby.Contains(AppWarpManager.GetShortID(e.id))) {
				if (e.score == 0) { // Era? na sala e nao jogou? Recent
					gotRecent = true;
					Transform t = null;
					if (lastR < recentsT.childCount) t = recentsT.GetChild(lastR);
					if (t != null) {
						FillElement(t, e.id, e.name, e.picURL, e.score);
						t.localPosition = new Vector3(0, -lastR * cellHeight - 0.1f, 0);
						lastR++;
					}
				} else if (!filled) { // Era um vlw, jogou e ta na sala? Friend
					gotFriend = true;
					Transform t = null;
					if (lastF < friendsT.childCount) t = friendsT.GetChild(lastF);
					else {
						t = NGUITools.AddChild(friendsT.gameObject, (GameObject)Resources.Load("Friends/" + OrientationManager.GetOrientationFromLayer(recentsScroll.layer))).transform;
						friends.Add(t);
					}
					FillElement(t, e.id, e.name, e.picURL, e.score);
					t.localPosition = new Vector3(0, -lastF * cellHeight - 0.1f, 0);
					lastF++;
				}				
			}
		}
		
		if (!gotRecent) {
			recentsScroll.SetActive(false);
			recentsVoid.SetActive(true);
		} else {
			// Rows past the last filled index still hold earlier data, so they are hidden.
			for (int i = lastR; i < recentsT.childCount; ++i) {
				recentsT.GetChild(i).gameObject.SetActive(false);
			}
			
			recentsScroll.SetActive(true);
			recentsVoid.SetActive(false);
			// Waiting a frame lets the newly enabled scroll view lay out before its position is
			// reset.
			yield return new WaitForEndOfFrame();
			recentsScrollView.ResetPosition();
		}
		
		if (!filled) {
			// The friends area stays visible, even with no friend rows, while any social network
			// is logged in.
			if (!gotFriend && !SocialCommon.IsFacebookLoggedIn && !SocialCommon.IsTwitterLoggedIn && !SocialCommon.IsGooglePlusLoggedIn) {
				friendsScroll.SetActive(false);
				friendsVoid.SetActive(true);
			} else {
				for (int i = lastF; i < friendsT.childCount; ++i) {
					friendsT.GetChild(i).gameObject.SetActive(false);
				}
				
				friendsScroll.SetActive(true);
				friendsVoid.SetActive(false);
				yield return new WaitForEndOfFrame();
				friendsScrollView.ResetPosition();
				RefreshAnchors(mainShare);
				gridShare.Reposition();
				yield return new WaitForEndOfFrame();
				
				// An x of 1000 marks that no row has been taken yet; the scan keeps the active row
				// with the lowest y.
				Vector3 lastPos = new Vector3(1000,1000,1000);
				bool found = false;
				for (int i = friendsT.childCount - 1; i >= 0; --i) {
					Transform t = friendsT.GetChild(i);
					if (t.gameObject.activeSelf) found = true;
					if (t.gameObject.activeSelf) {
						if (t.localPosition.y < lastPos.y || lastPos.x == 1000) {
							lastPos = t.localPosition;
						}
					}
				}
				Debug.Log("found? " + found + " pos " + mainShare.transform.localPosition);
				// The share block goes one cell below the lowest row, for example lowest y -200.1
				// with cellHeight 100 gives y -300.1, aligned to the clip region's x.
				if (found) mainShare.transform.localPosition = new Vector3(friendsScrollPanel.baseClipRegion.x, lastPos.y - cellHeight, 0);
				else mainShare.transform.localPosition -= new Vector3(0, 0.5f, 0);
			}
		}
		
		// Without buddies yet, filled stays false so the next pass rebuilds the friends list.
		if (gotBuddies) filled = true;
		
		HideSpinner();
		
		enabling = false;
	}
	
	/// <summary>
	/// Repeats the layout steps _OnEnable runs after showing the friends, without moving the share
	/// block.
	/// </summary>
	void OnFriendsReposition() {
		friendsScrollView.ResetPosition();
		
		RefreshAnchors(mainShare);
		gridShare.Reposition();
	}
	
	/// <summary>
	/// Goes depth first through the whole hierarchy under t, so anchors of nested widgets are
	/// rebuilt too.
	/// </summary>
	void RefreshAnchors(Transform t) {
		UIWidget w = t.GetComponent<UIWidget>();
		if (w != null) {
			w.ResetAndUpdateAnchors();
		}
		
		foreach (Transform c in t) {
			RefreshAnchors(c);
		}
	}
	
	/// <summary>
	/// The social argument receives the buddy's score, read as a network code by
	/// SocialToSpriteIcon; a value of 0 leaves the row's previous icon in place.
	/// </summary>
	void FillElement(Transform t, string id, string name, string pic, int social) {
		t.gameObject.SetActive(true);
		t.Find("Name").GetComponent<UILabel>().text = name.ToUpperInvariant();
		StartCoroutine(SetPic(t.Find("Pic").GetComponent<UITexture>(), pic));
		// The full ID is stored as this child's name, and GetElementFromID reads it back.
		t.Find("ID").GetChild(0).name = id;
		BetterMonoBehaviour<UIManager>.Instance.CloseChooser(t);
		SetOnline(t.Find("Pic").Find("Frame Online").Find("Online").GetComponent<UISprite>(), t.Find("Button").GetComponent<UIButton>(), AppWarpManager.GetShortID(id));
		if (social > 0) {
			t.Find("Social").GetComponent<UISprite>().spriteName = SocialToSpriteIcon(social);
		}
	}
	
	IEnumerator SetPic(UITexture txt, string pic) {
		// A null, empty or "-" URL uses defaultPic without a download.
		if (pic == null || pic.Equals(string.Empty) || pic.Equals(@"-")) txt.mainTexture = defaultPic;
		else {
			WWW w = new WWW(pic);
			yield return w;
			// An error text of literal "null" also counts as success; a failed download or a
			// missing texture falls back to defaultPic.
			if (w.error == null || w.error.ToLowerInvariant().Equals("null")) {
				if (w.texture != null) {
					txt.mainTexture = w.texture;
					yield break;
				}
			}
			txt.mainTexture = defaultPic;
		}
	}
	
	void SetOnline(UISprite s, UIButton b, string id) {
		if (AppWarpManager.PlayersInLobby.Contains(id)) {
			s.color = Color.green;
		} else {
			s.color = Color.red;
		}
	}
	
	/// <summary>
	/// Codes 1, 2 and 3 map to sprite names; any other code gives an empty name.
	/// </summary>
	string SocialToSpriteIcon(int network) {
		switch (network) {
			case 1:
				return "facebook";
			case 2:
				return "twitter";
			case 3:
				return "google";
			default:
				return string.Empty;
		}
	}
}
