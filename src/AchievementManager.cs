/*
 * Tracks each achievement's progress as a fraction from 0 to 1, where 1 means unlocked. The values
 * live in a static dictionary shared by every instance and are stored in device preferences, one
 * key per achievement. UpdateProgressables turns StatisticsManager counters into these fractions
 * through UpdateProgressable, which passes any that reach 1 to UnlockAchievement; that logs an
 * analytics event and queues a popup. The queue is shown one entry at a time: NextPopup fills the
 * portrait and landscape widgets from the queue head, and _FillPopup animates the bar, waits,
 * removes the head and calls NextPopup again until the queue is empty.
 */
using System.Collections;
using System.Collections.Generic;
using Daltebex;
using UnityEngine;
using IO = System.IO;
using Extensions = Daltebex.Extensions;
using System;
using SocialNetwork = SocialCommon.SocialNetwork;

/// <summary>
/// Plain holder pairing a social network with an account's ID, name and pic string; the constructor
/// stores the four arguments unchanged.
/// </summary>
public class SocialProfile { 
	public SocialNetwork network;
	public string ID;
	public string name;
	public string pic;
	public SocialProfile(SocialNetwork network, string ID, string name, string pic)
	{ 
		this.network = network;
		this.ID = ID; 
		this.name = name; 
		this.pic = pic;
	}
}

public static class Extension
{
	/// <summary>
	/// Linear scan that reports whether any profile in the list belongs to the given network; an
	/// empty list gives false.
	/// </summary>
	public static bool Contains(this List<SocialProfile> SNs, SocialNetwork network)
	{
		foreach(SocialProfile SN in SNs)
		{
			if(SN.network == network)
			{
				return true;
			}
		}

		return false;
	}
}

public class AchievementsManager : BetterMonoBehaviour<AchievementsManager>
{
	/// <summary>
	/// Numeric values run from 0 through 26 with no gaps, whatever the declaration order, and
	/// AchievementsUI casts grid indices to this enum, so value i must match element i. Member
	/// names also build the preference keys and localization keys, so a renamed member reads its
	/// progress from a new key and starts at 0.
	/// </summary>
	public enum Achievement
	{
		SetteEMezzo_10 = 4,
		SetteEMezzo_50 = 5,
		SetteEMezzo_100 = 6,
		SetteEMezzoReale_1 = 10,
		SetteEMezzoReale_10 = 11,
		SetteEMezzoReale_50 = 12,
		WinHands_10 = 0,
		WinHands_50 = 1,
		WinHands_100 = 2,
		Win3HandsRow = 3,
		Bust_10 = 7,
		Bust_50 = 8,
		Bust_100 = 9,
		Play1Multiplayer = 15,
		OneMillion = 13,
		SocialLogin = 14,
		AllInAndWin = 16,
		Play_10 = 17,
		Play_50 = 18,
		Play_100 = 19,
		WinGames_3 = 20,
		WinGames_15 = 21,
		WinGames_50 = 22,
		Draw_5 = 23,
		Draw_15 = 24,
		Draw_30 = 25,
		SetteEMezzoTwoInARow = 26
	}

	/// <summary>
	/// Display data for one achievement, built fresh on each request: the title and description
	/// come from localization, and spriteName and iconText come from the switch below. Achievements
	/// without a count, such as OneMillion or SocialLogin, leave iconText null.
	/// </summary>
	private class AchievementGraphics
	{
		public string title;
		public string description;
		public string spriteName;
		public string iconText;

		public AchievementGraphics(Achievement a)
		{
			this.title = GetLocalizedString_title(a);
			this.description = GetLocalizedString_description(a);

			switch(a)
			{
				case AchievementsManager.Achievement.Bust_10:
					this.spriteName = "sballa_n_volte";
					this.iconText = "x 10";
					break;
				
				case AchievementsManager.Achievement.Bust_100:
					this.spriteName = "sballa_n_volte";
					this.iconText = "x 100";
					break;
				
				case AchievementsManager.Achievement.Bust_50:
					this.spriteName = "sballa_n_volte";
					this.iconText = "x 50";
					break;
				
				case AchievementsManager.Achievement.OneMillion:
					this.spriteName = "raggiungi_1000000";
					break;
				
				case AchievementsManager.Achievement.Play1Multiplayer:
					this.spriteName = "gioca_multiplayer";
					break;
				
				case AchievementsManager.Achievement.SetteEMezzo_10:
					this.spriteName = "7mezzo_n_volte";
					this.iconText = "x 10";
					break;
				
				case AchievementsManager.Achievement.SetteEMezzo_100:
					this.spriteName = "7mezzo_n_volte";
					this.iconText = "x 100";
					break;
				
				case AchievementsManager.Achievement.SetteEMezzo_50:
					this.spriteName = "7mezzo_n_volte";
					this.iconText = "x 50";
					break;
				
				case AchievementsManager.Achievement.SetteEMezzoReale_1:
					this.spriteName = "settemezzo_reale";
					this.iconText = "x 1";
					break;
				
				case AchievementsManager.Achievement.SetteEMezzoReale_10:
					this.spriteName = "settemezzo_reale";
					this.iconText = "x 10";
					break;
				
				case AchievementsManager.Achievement.SetteEMezzoReale_50:
					this.spriteName = "settemezzo_reale";
					this.iconText = "x 50";
					break;
				
				case AchievementsManager.Achievement.SocialLogin:
					this.spriteName = "social";
					break;
				
				case AchievementsManager.Achievement.Win3HandsRow:
					this.spriteName = "vinci_3_mani";
					break;
				
				case AchievementsManager.Achievement.WinHands_10:
					this.spriteName = "vinci_n_mani";
					this.iconText = "x 10";
					break;
				
				case AchievementsManager.Achievement.WinHands_50:
					this.spriteName = "vinci_n_mani";
					this.iconText = "x 50";
					break;
				
				case AchievementsManager.Achievement.WinHands_100:
					this.spriteName = "vinci_n_mani";
					this.iconText = "x 100";
					break;
				
				case AchievementsManager.Achievement.AllInAndWin:
					this.spriteName = "vinci_all_in";
					break;
				
				case AchievementsManager.Achievement.Play_10:
					this.spriteName = "gioca_n_partite";
					this.iconText = "x 10";
					break;
				
				case AchievementsManager.Achievement.Play_50:
					this.spriteName = "gioca_n_partite";
					this.iconText = "x 50";
					break;
				
				case AchievementsManager.Achievement.Play_100:
					this.spriteName = "gioca_n_partite";
					this.iconText = "x 100";
					break;
				
				case AchievementsManager.Achievement.WinGames_3:
					this.spriteName = "vinci_n_partite";
					this.iconText = "x 3";
					break;
				
				case AchievementsManager.Achievement.WinGames_15:
					this.spriteName = "vinci_n_partite";
					this.iconText = "x 15";
					break;
				
				case AchievementsManager.Achievement.WinGames_50:
					this.spriteName = "vinci_n_partite";
					this.iconText = "x 50";
					break;
				
				case AchievementsManager.Achievement.Draw_5:
					this.spriteName = "pareggia_n_volte";
					this.iconText = "x 5";
					break;
				
				case AchievementsManager.Achievement.Draw_15:
					this.spriteName = "pareggia_n_volte";
					this.iconText = "x 15";
					break;
				
				case AchievementsManager.Achievement.Draw_30:
					this.spriteName = "pareggia_n_volte";
					this.iconText = "x 30";
					break;
				
				case AchievementsManager.Achievement.SetteEMezzoTwoInARow:
					this.spriteName = "7mezzo_2_consecutive";
					break;
				// Reached only for values outside the named members, such as an integer above 26
				// cast to the enum; both fields then stay null.
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Popup widgets, where index 0 is the portrait layout and 1 the landscape one. NextPopup
	/// reassigns them on every call and _FillPopup reads them, so they must be filled before that
	/// coroutine runs.
	/// </summary>
	private UILabel[] popupTitles;
	private UILabel[] popupDescriptions;
	private UILabel[] popupPercents;
	private UISprite[] popupIcons;
	private UISprite[] popupBars;
	private UISprite[] popupBacks;

	/// <summary>
	/// Fraction complete per achievement, from 0 to 1, where exactly 1 means unlocked. It is
	/// static, so the static unlock path, the UI and every instance share one copy.
	/// </summary>
	public static Dictionary<Achievement, float> Progress = null;
	/// <summary>
	/// True from the moment NextPopup shows an entry until the queue runs dry; ShowPopup checks it
	/// so that it never starts a second display sequence.
	/// </summary>
	public static bool ShowingPopup = false;
	/// <summary>
	/// Pending popups; element 0 is the one on screen and is removed only after its display
	/// finishes.
	/// </summary>
	private static List<AchievementGraphics> popupsToShow = new List<AchievementGraphics>();

	void Awake()
	{
		bool doload = false;

		// Only the first Awake creates the dictionary and loads saved values; later ones keep the
		// in-memory progress, which may be newer than the copy on the device.
		if(Progress == null)
		{
			Progress = new Dictionary<Achievement, float>();
			doload = true;
		}

		// Gives every enum member a key, so the indexer lookups in this class and in
		// AchievementsUI find an entry.
		foreach(Achievement a in System.Enum.GetValues(typeof(Achievement)))
		{
			if(!Progress.ContainsKey(a))
				Progress.Add(a, 0f);
		}

		if(doload)
			LoadFromDevice();
	}

	void LoadFromDevice()
	{
		// Without a BetterPrefs instance nothing is read and every entry stays at 0. Keys are
		// "Achievement" plus the member name, for example AchievementBust_10.
		if(BetterPrefs.instance != null)
		{
			foreach(Achievement a in System.Enum.GetValues(typeof(Achievement)))
			{
				Progress[a] = BetterPrefs.GetFloat("Achievement" + a.ToString(), 0f);
			}
		}
	}

	/// <summary>
	/// Writes one float per member under the keys LoadFromDevice reads; it relies on Awake having
	/// added every member, because the indexer throws on a missing key.
	/// </summary>
	void SaveOnDevice()
	{
		foreach(Achievement a in System.Enum.GetValues(typeof(Achievement)))
		{
			BetterPrefs.SetFloat("Achievement" + a.ToString(), Progress[a], true);
		}
	}

	void OnApplicationQuit()
	{
		SaveOnDevice();
	}

	/// <summary>
	/// Saving happens on pause, as the system may end a paused app without a quit.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			OnApplicationQuit();
		}
	}

	void LastHand(int lastTrumpTaker)
	{
	}

	/// <summary>
	/// Sets each count-based achievement to its counter total divided by its threshold, with
	/// single-player and multiplayer counters summed. For example, 7 busts in total give Bust_10
	/// 0.7, Bust_50 0.14 and Bust_100 0.07. SocialLogin and AllInAndWin are not updated here.
	/// </summary>
	public void UpdateProgressables()
	{
		UpdateProgressable(Achievement.Bust_10, (StatisticsManager.MyStatistics.MultiSballato + StatisticsManager.MyStatistics.SingleSballato2p + StatisticsManager.MyStatistics.SingleSballato4p) / 10f, true);
		UpdateProgressable(Achievement.Bust_50, (StatisticsManager.MyStatistics.MultiSballato + StatisticsManager.MyStatistics.SingleSballato2p + StatisticsManager.MyStatistics.SingleSballato4p) / 50f, true);
		UpdateProgressable(Achievement.Bust_100, (StatisticsManager.MyStatistics.MultiSballato + StatisticsManager.MyStatistics.SingleSballato2p + StatisticsManager.MyStatistics.SingleSballato4p) / 100f, true);
		
		UpdateProgressable(Achievement.SetteEMezzo_10, (StatisticsManager.MyStatistics.MultiSetteEMezzo + StatisticsManager.MyStatistics.SingleSetteEMezzo2p + StatisticsManager.MyStatistics.SingleSetteEMezzo4p) / 10f, true);
		UpdateProgressable(Achievement.SetteEMezzo_100, (StatisticsManager.MyStatistics.MultiSetteEMezzo + StatisticsManager.MyStatistics.SingleSetteEMezzo2p + StatisticsManager.MyStatistics.SingleSetteEMezzo4p) / 100f, true);
		UpdateProgressable(Achievement.SetteEMezzo_50, (StatisticsManager.MyStatistics.MultiSetteEMezzo + StatisticsManager.MyStatistics.SingleSetteEMezzo2p + StatisticsManager.MyStatistics.SingleSetteEMezzo4p) / 50f, true);
		
		UpdateProgressable(Achievement.SetteEMezzoReale_1, StatisticsManager.MyStatistics.SetteEMezzoReali / 1f, true);
		UpdateProgressable(Achievement.SetteEMezzoReale_10, StatisticsManager.MyStatistics.SetteEMezzoReali / 10f, true);
		UpdateProgressable(Achievement.SetteEMezzoReale_50, StatisticsManager.MyStatistics.SetteEMezzoReali / 50f, true);
		
		// Progress follows the current streak, so it can fall as well as rise until it is reached:
		// a streak of 2 stores about 0.67, and a later streak of 0 stores 0.
		UpdateProgressable(Achievement.Win3HandsRow, (float)StatisticsManager.MyStatistics.WinStreak / 3f, true);

		UpdateProgressable(Achievement.WinHands_10, (StatisticsManager.MyStatistics.SingleWon + StatisticsManager.MyStatistics.MultiWon) / 10f, true);
		UpdateProgressable(Achievement.WinHands_100, (StatisticsManager.MyStatistics.SingleWon + StatisticsManager.MyStatistics.MultiWon) / 100f, true);
		UpdateProgressable(Achievement.WinHands_50, (StatisticsManager.MyStatistics.SingleWon + StatisticsManager.MyStatistics.MultiWon) / 50f, true);
		
		// Progress toward one million credits; 250000 credits store 0.25.
		UpdateProgressable(Achievement.OneMillion, StatisticsManager.MyStatistics.Credit_normal / 1000000f, true);

		UpdateProgressable(Achievement.Play_10, StatisticsManager.MyStatistics.TotalGames / 10f, true);
		UpdateProgressable(Achievement.Play_50, StatisticsManager.MyStatistics.TotalGames / 50f, true);
		UpdateProgressable(Achievement.Play_100, StatisticsManager.MyStatistics.TotalGames / 100f, true);

		UpdateProgressable(Achievement.WinGames_3, (StatisticsManager.MyStatistics.SingleGamesWon2p + StatisticsManager.MyStatistics.SingleGamesWon4p + StatisticsManager.MyStatistics.MultiGamesWon2p) / 3f, true);
		UpdateProgressable(Achievement.WinGames_15, (StatisticsManager.MyStatistics.SingleGamesWon2p + StatisticsManager.MyStatistics.SingleGamesWon4p + StatisticsManager.MyStatistics.MultiGamesWon2p) / 15f, true);
		UpdateProgressable(Achievement.WinGames_50, (StatisticsManager.MyStatistics.SingleGamesWon2p + StatisticsManager.MyStatistics.SingleGamesWon4p + StatisticsManager.MyStatistics.MultiGamesWon2p) / 50f, true);

		UpdateProgressable(Achievement.Draw_5, StatisticsManager.MyStatistics.ScoreDraws / 5f, true);
		UpdateProgressable(Achievement.Draw_15, StatisticsManager.MyStatistics.ScoreDraws / 15f, true);
		UpdateProgressable(Achievement.Draw_30, StatisticsManager.MyStatistics.ScoreDraws / 30f, true);

		UpdateProgressable(Achievement.SetteEMezzoTwoInARow, StatisticsManager.MyStatistics.SetteEMezzoStreak / 2f, true);

		
		// Play1Multiplayer has no fraction and unlocks directly once MultiPlayed2p reaches 1.
		if(StatisticsManager.MyStatistics.MultiPlayed2p >= 1)
		{
			UnlockAchievement(Achievement.Play1Multiplayer, true);
		}
	}

	/// <summary>
	/// True once the achievement is unlocked, meaning its progress has reached 1; values outside
	/// the switch return false. Every case reads Progress, so the key must already exist, which
	/// Awake ensures.
	/// </summary>
	public static bool IsVisible(AchievementsManager.Achievement a)
	{
		switch(a)
		{
			case AchievementsManager.Achievement.Bust_10:
				return Progress[Achievement.Bust_10] >= 1f;
			case AchievementsManager.Achievement.Bust_100:
				return Progress[Achievement.Bust_100] >= 1f;
			case AchievementsManager.Achievement.Bust_50:
				return Progress[Achievement.Bust_50] >= 1f;
			case AchievementsManager.Achievement.Win3HandsRow:
				return Progress[Achievement.Win3HandsRow] >= 1f;
			case AchievementsManager.Achievement.SetteEMezzo_10:
				return Progress[Achievement.SetteEMezzo_10] >= 1f;
			case AchievementsManager.Achievement.SetteEMezzo_100:
				return Progress[Achievement.SetteEMezzo_100] >= 1f;
			case AchievementsManager.Achievement.SetteEMezzo_50:
				return Progress[Achievement.SetteEMezzo_50] >= 1f;
			case AchievementsManager.Achievement.SetteEMezzoReale_1:
				return Progress[Achievement.SetteEMezzoReale_1] >= 1f;
			case AchievementsManager.Achievement.SetteEMezzoReale_10:
				return Progress[Achievement.SetteEMezzoReale_10] >= 1f;
			case AchievementsManager.Achievement.SetteEMezzoReale_50:
				return Progress[Achievement.SetteEMezzoReale_50] >= 1f;
			case AchievementsManager.Achievement.OneMillion:
				return Progress[Achievement.OneMillion] >= 1f;
			case AchievementsManager.Achievement.Play1Multiplayer:
				return Progress[Achievement.Play1Multiplayer] >= 1f;
			case AchievementsManager.Achievement.SocialLogin:
				return Progress[Achievement.SocialLogin] >= 1f;
			case AchievementsManager.Achievement.WinHands_10:
				return Progress[Achievement.WinHands_10] >= 1f;
			case AchievementsManager.Achievement.WinHands_50:
				return Progress[Achievement.WinHands_50] >= 1f;
			case AchievementsManager.Achievement.WinHands_100:
				return Progress[Achievement.WinHands_100] >= 1f;
			case AchievementsManager.Achievement.AllInAndWin:
				return Progress[Achievement.AllInAndWin] >= 1f;
			case AchievementsManager.Achievement.Play_10:
				return Progress[Achievement.Play_10] >= 1f;
			case AchievementsManager.Achievement.Play_50:
				return Progress[Achievement.Play_50] >= 1f;
			case AchievementsManager.Achievement.Play_100:
				return Progress[Achievement.Play_100] >= 1f;
			case AchievementsManager.Achievement.WinGames_3:
				return Progress[Achievement.WinGames_3] >= 1f;
			case AchievementsManager.Achievement.WinGames_15:
				return Progress[Achievement.WinGames_15] >= 1f;
			case AchievementsManager.Achievement.WinGames_50:
				return Progress[Achievement.WinGames_50] >= 1f;
			case AchievementsManager.Achievement.Draw_5:
				return Progress[Achievement.Draw_5] >= 1f;
			case AchievementsManager.Achievement.Draw_15:
				return Progress[Achievement.Draw_15] >= 1f;
			case AchievementsManager.Achievement.Draw_30:
				return Progress[Achievement.Draw_30] >= 1f;
			case AchievementsManager.Achievement.SetteEMezzoTwoInARow:
				return Progress[Achievement.SetteEMezzoTwoInARow] >= 1f;
			default:
				return false;
		}
	}

	void UpdateProgressable(Achievement achievement, float newValue, bool showPopup = true)
	{
		// Once progress is 1 the achievement is final, and further updates are ignored.
		bool accomplish = Progress[achievement] < 1f;

		if(!accomplish)
			return;

		// Clamps to 0..1: 12 busts over a threshold of 10 give 1.2, clamped to 1, which unlocks; 4
		// give 0.4, stored as is; a negative value becomes 0.
		newValue = Mathf.Clamp01(newValue);

		if(newValue >= 1f)
		{
			// UnlockAchievement then raises this entry to 1.
			Progress[achievement] = 0f;
			UnlockAchievement(achievement, showPopup);
		}
		else
		{
			Progress[achievement] = newValue;
		}
	}

	/// <summary>
	/// Static entry point for unlocking an achievement. Unknown achievements and those already at 1
	/// return early, so the analytics event and the popup happen at most once while progress stays
	/// at 1.
	/// </summary>
	public static void UnlockAchievement(Achievement achievement, bool showPopup = true)
	{
		if(!Progress.ContainsKey(achievement))
		{
			return;
		}

		if(Progress[achievement] >= 1f)
		{
			return;
		}

		// Analytics is optional; without an instance the unlock still goes ahead.
		if(GoogleAnalyticsV3.instance != null)
		{
			GoogleAnalyticsV3.instance.LogEvent("Achievement", "Unlocked", achievement.ToString(), 0);
		}

		Progress[achievement] = 1f;

		// Passing false records the unlock without a popup.
		if(showPopup)
		{
			ShowPopup(achievement);
		}
	}

	/// <summary>
	/// Queues the graphics and starts the display sequence only when none is running; a running
	/// sequence reaches this entry after the earlier ones are removed. A live AchievementsManager
	/// instance is required.
	/// </summary>
	private static void ShowPopup(Achievement achievement)
	{
		popupsToShow.AddOnce(new AchievementGraphics(achievement));

		if(!ShowingPopup)
			BetterMonoBehaviour<AchievementsManager>.Instance.NextPopup();
	}

	/// <summary>
	/// Looks up the portrait and landscape popup widgets on every call, so both must exist under
	/// UIElements.Popups with the child names used below.
	/// </summary>
	void NextPopup()
	{
		popupTitles = new UILabel[2];
		popupDescriptions = new UILabel[2];
		popupPercents = new UILabel[2];
		popupIcons = new UISprite[2];
		popupBars = new UISprite[2];
		popupBacks = new UISprite[2];

		Transform t = UIElements.Popups.Find(UIElements.Portrait).Find("Achievement");

		Transform t2 = t.Find("Element");
		popupTitles[0] = t2.Find("Title").GetComponent<UILabel>();
		popupDescriptions[0] = t2.Find("Description").GetComponent<UILabel>();
		popupPercents[0] = t2.Find("Progress").Find("Percent").GetComponent<UILabel>();
		popupIcons[0] = t2.Find("Icon").GetComponent<UISprite>();
		popupBars[0] = t2.Find("Progress").GetComponent<UISprite>();
		popupBacks[0] = t2.Find("Back").GetComponent<UISprite>();

		t = UIElements.Popups.Find(UIElements.Landscape).Find("Achievement");
		t2 = t.Find("Element");
		popupTitles[1] = t2.Find("Title").GetComponent<UILabel>();
		popupDescriptions[1] = t2.Find("Description").GetComponent<UILabel>();
		popupPercents[1] = t2.Find("Progress").Find("Percent").GetComponent<UILabel>();
		popupIcons[1] = t2.Find("Icon").GetComponent<UISprite>();
		popupBars[1] = t2.Find("Progress").GetComponent<UISprite>();
		popupBacks[1] = t2.Find("Back").GetComponent<UISprite>();
		
		// Shows the queue head without removing it; _FillPopup removes it after the display time.
		if(popupsToShow.Count > 0)
		{
			ShowingPopup = true;

			AchievementGraphics graphics = popupsToShow[0];

			for(int i = 0; i < 2; i++)
			{
				// Puts both layouts in the unfinished look, with an empty bar, 0% and the starting
				// colors; _FillPopup later swaps these for the completed look.
				popupBars[i].fillAmount = 0f;
				popupBars[i].spriteName = "caricamento";
				popupDescriptions[i].text = graphics.description;
				popupIcons[i].spriteName = graphics.spriteName;
				popupPercents[i].text = "0%";
				popupPercents[i].color = new Color(0f, 60f/255f, 139f/255f);
				popupTitles[i].text = graphics.title;
				popupBacks[i].color = new Color(239f/255f, 239f/255f, 239f/255f);
			}

			// Plays the popup tweens of group 9000, while FillPopup uses group 9001.
			UIElements.PopupsTween.tweenGroup = 9000;
			UIElements.PopupsTween.Play(true);

			StartCoroutine(_FillPopup());
		}
		else
		{
			ShowingPopup = false;
		}
	}
	
	/// <summary>
	/// Plays tween group 9001 and runs another fill animation on the widgets NextPopup last looked
	/// up, so NextPopup must have run first.
	/// </summary>
	public void FillPopup()
	{
		UIElements.PopupsTween.tweenGroup = 9001;
		UIElements.PopupsTween.Play(true);

		StartCoroutine(_FillPopup());
	}
	
	/// <summary>
	/// Full display of one popup: a 0.5 s wait, then a bar fill of 0.05 per frame (0.05, 0.10 and
	/// so on), with the last step clamped so it ends on exactly 1 after about 20 frames. Then come
	/// the completed colors, a three-phase scale pulse and a 1.7 s hold. Finally the queue head is
	/// removed, and either the next popup starts or ShowingPopup is cleared.
	/// </summary>
	IEnumerator _FillPopup()
	{
		float tt = Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - tt < 0.5f)
		{
			yield return 0;
		}

		float v = 0f;
		float step = 0.05f;

		while(v < 1f)
		{
			if(v + step < 1f)
			{
				v += step;
			}
			else
			{
				v = 1f;
			}

			for(int i = 0; i < 2; i++)
			{
				popupBars[i].fillAmount = v;
				popupPercents[i].text = Mathf.RoundToInt(v*100f).ToString() + "%";
			}

			yield return 0;
		}

		for(int i = 0; i < 2; i++)
		{
			popupBars[i].spriteName = "caricamento_completo";
			popupPercents[i].color = Color.white;
			popupBacks[i].color = new Color(200f/255f, 1f, 169f/255f);
		}

		//Animazione
		float _totalTime = 0.15f;
		float _index = 0f;
		
		// Each phase lasts about 0.15 s because _index grows by frame time over 0.15; at 60 fps
		// that is about 0.11 per frame, roughly 9 frames. The scale goes from 1 to 1.2, then from
		// 1.2 to 0.9, then back to 1 on x and y, with z kept at 1.
		while(_index < 1f)
		{
			_index += Time.deltaTime / _totalTime;
			for(int i = 0; i < 2; i++)
				popupBars[i].transform.localScale = Vector3.Lerp(Vector3.one, new Vector3(1.2f, 1.2f, 1f), _index);
			
			yield return 0;
		}

		_index = 0f;
		
		while(_index < 1f)
		{
			_index += Time.deltaTime / _totalTime;
			for(int i = 0; i < 2; i++)
				popupBars[i].transform.localScale = Vector3.Lerp(new Vector3(1.2f, 1.2f, 1f), new Vector3(0.9f, 0.9f, 1f), _index);
			
			yield return 0;
		}

		_index = 0f;

		while(_index < 1f)
		{
			_index += Time.deltaTime / _totalTime;
			for(int i = 0; i < 2; i++)
				popupBars[i].transform.localScale = Vector3.Lerp(new Vector3(0.9f, 0.9f, 1f), Vector3.one, _index);
			
			yield return 0;
		}

		// Sets the exact resting scale after the last phase.
		for(int i = 0; i < 2; i++)
			popupBars[i].transform.localScale = Vector3.one;

		float t = Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - t < 1.7f)
		{
			yield return 0;
		}
		
		// Removes the finished entry, and the count check keeps an empty queue from throwing.
		if(popupsToShow.Count > 0)
		{
			popupsToShow.RemoveAt(0);
		}
		
		if(popupsToShow.Count > 0)
		{
			NextPopup();
		}
		else
		{
			ShowingPopup = false;
		}
	}

	/// <summary>
	/// Another way to advance the queue: after a 0.5 s wait it removes the current head and shows
	/// the next popup or clears ShowingPopup, the same ending as _FillPopup.
	/// </summary>
	public void AfterPopup()
	{
		StartCoroutine(_AfterPopup());
	}

	IEnumerator _AfterPopup()
	{
		float t = Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad - t < 0.5f)
		{
			// WaitForEndOfFrame sets the pace of the wait, but the elapsed time decides when it
			// ends.
			yield return new WaitForEndOfFrame();
		}
		
		if(popupsToShow.Count > 0)
		{
			popupsToShow.RemoveAt(0);
		}
		
		if(popupsToShow.Count > 0)
		{
			NextPopup();
		}
		else
		{
			ShowingPopup = false;
		}
	}

	/// <summary>
	/// Builds throwaway graphics only to read the localized title and description, so each call
	/// queries localization again.
	/// </summary>
	public static void GetAchievementDescription(Achievement a, out string Title, out string Description)
	{
		AchievementGraphics graphics = new AchievementGraphics(a);

		Title = graphics.title;
		Description = graphics.description;
	}

	/// <summary>
	/// Returns the sprite name and passes out the count label, which is null for achievements
	/// without one.
	/// </summary>
	public static string GetAchievementSpriteName(Achievement a, out string iconText)
	{
		AchievementGraphics graphics = new AchievementGraphics(a);
		
		iconText = graphics.iconText;
		return graphics.spriteName;
	}

	private static string GetLocalizedString_title(Achievement achievement)
	{
		// Key format is achievement_<member>_title, for example achievement_Bust_10_title.
		string s = "achievement_" + achievement.ToString() + "_title";
		return LocalizationManager.getString(s);
	}

	private static string GetLocalizedString_description(Achievement achievement)
	{
		string s = "achievement_" + achievement.ToString() + "_description";
		return LocalizationManager.getString(s);
	}
}
