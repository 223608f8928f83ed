/*
 * Keeps the player's game statistics and credits, and updates them at the end of each hand.
 * Statistics has no fields of its own: every property reads or writes a BetterPrefs key named in
 * AppData.Prefs, so any instance sees the same stored values. Read-only totals add up the stored
 * counters. Three methods copy the values out to JSON or a dictionary, or back from JSON. Two more
 * compare snapshots by games played. StatisticsManager creates one static Statistics in Awake;
 * HandEnd then changes counters by game type and starting player count, saves prefs to disk and
 * sends the stats to storage, so Awake must have run before HandEnd.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Each getter calls BetterPrefs on every read, with no cache, so a read right after a set returns
/// the value just written.
/// </summary>
public class Statistics : AppWarpStatistics
{
	/// <summary>
	/// Adds the two stored counts, for example SinglePlayed2p 7 and SinglePlayed4p 3 give 10; there
	/// is no setter, so change the parts instead.
	/// </summary>
	public int SinglePlayed
	{
		get { return SinglePlayed2p + SinglePlayed4p; }
	}

	/// <summary>
	/// Only a two-player online counter exists, so the online total equals MultiPlayed2p.
	/// </summary>
	public int MultiPlayed
	{
		get { return MultiPlayed2p; }
	}

	public int SingleWon
	{
		get { return SingleWins2p + SingleWins4p; }
	}

	public int MultiWon
	{
		get { return MultiWins2p; }
	}

	/// <summary>
	/// Adds the two-, three- and four-player Bluetooth counts.
	/// </summary>
	public int BTPlayed 
	{
		get { return (BTPlayed2p + BTPlayed3p + BTPlayed4p); }
	}

	public int BTWon
	{
		get { return (BTWins2p + BTWins3p + BTWins4p); }
	}
	// -- BLUETOOTH --
	public int BTPlayed2p
	{
		// A key that has never been written reads as 0, so fresh installs start every counter at
		// zero.
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTPlayed2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTPlayed2p, value); }
	}

	public int BTPlayed3p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTPlayed3p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTPlayed3p, value); }
	}

	public int BTPlayed4p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTPlayed4p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTPlayed4p, value); }
	}	

	// -- BLUETOOTH --
	public int BTWins2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTWins2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTWins2p, value); }
	}

	public int BTWins3p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTWins3p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTWins3p, value); }
	}

	public int BTWins4p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTWins4p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTWins4p, value); }
	}

	// -- SINGLE PLAYER --
	public int SinglePlayed2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SinglePlayed2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SinglePlayed2p, value); }
	}

	public int SinglePlayed4p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SinglePlayed4p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SinglePlayed4p, value); }
	}	

	// -- MULTYPLAYER --
	public int MultiPlayed2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_MultiPlayed2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_MultiPlayed2p, value); }
	}

	public int SingleWins2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SingleWins2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SingleWins2p, value); }
	}

	public int SingleWins4p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SingleWins4p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SingleWins4p, value); }
	}

	public int MultiWins2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_MultiWins2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_MultiWins2p, value); }
	}

	public int SingleSetteEMezzo2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SingleSetteEMezzo2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SingleSetteEMezzo2p, value); }
	}

	public int SingleSetteEMezzo4p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SingleSetteEMezzo4p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SingleSetteEMezzo4p, value); }
	}
	
	public int MultiSetteEMezzo
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_MultiSetteEMezzo, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_MultiSetteEMezzo, value); }
	}
	
	// -- BLUETOOTH --	
	public int BTSetteEMezzo2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTSetteEMezzo2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTSetteEMezzo2p, value); }
	}
	
	public int BTSetteEMezzo3p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTSetteEMezzo3p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTSetteEMezzo3p, value); }
	}
	
	public int BTSetteEMezzo4p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTSetteEMezzo4p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTSetteEMezzo4p, value); }
	}
	
	// -- TOTAL --	
	public int SetteEMezzoTotal
	{
		// Adds the two single-player counts and the online count; the three Bluetooth counts are
		// not part of this sum.
		get { return (SingleSetteEMezzo2p + SingleSetteEMezzo4p + MultiSetteEMezzo); }
	}

	public int SingleSballato2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SingleSballato2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SingleSballato2p, value); }
	}

	public int SingleSballato4p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SingleSballato4p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SingleSballato4p, value); }
	}

	public int MultiSballato
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_MultiSballato, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_MultiSballato, value); }
	}

	public int BTSballato2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTSballato2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTSballato2p, value); }
	}

	public int BTSballato3p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTSballato3p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTSballato3p, value); }
	}

	public int BTSballato4p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_BTSballato4p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_BTSballato4p, value); }
	}

	/// <summary>
	/// Credit properties default to 10000 rather than 0 when unset. Unlike the counters, the setter
	/// passes a third argument of true to BetterPrefs.
	/// </summary>
	public int Credit_normal
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000); }
		set { BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, value, true); }
	}

	public int Credit_bluetooth
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 10000); }
		set { BetterPrefs.SetInt(AppData.Prefs.Credit_Bluetooth, value, true); }
	}

	public int WinStreak
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_WinStreak, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_WinStreak, value); }
	}
	/// <summary>
	/// SetteEMezzoStreak, the Bluetooth played counts and the Bluetooth win counts appear in
	/// neither export method. OverWriteStatsFromJSON therefore never changes them.
	/// </summary>
	public int SetteEMezzoStreak
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SetteEMezzoStreak, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SetteEMezzoStreak, value); }
	}

	public int SetteEMezzoReali
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SetteEMezzoReali, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SetteEMezzoReali, value); }
	}

	public int SingleGamesWon2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SingleGamesWon2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SingleGamesWon2p, value); }
	}	

	public int SingleGamesWon4p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_SingleGamesWon4p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_SingleGamesWon4p, value); }
	}

	public int MultiGamesWon2p
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_MultiGamesWon2p, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_MultiGamesWon2p, value); }
	}

	public int ScoreDraws
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_ScoreDraws, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_ScoreDraws, value); }
	}
	
	public int TotalGames
	{
		get { return BetterPrefs.GetInt(AppData.Prefs.Stats_TotalGames, 0); }
		set { BetterPrefs.SetInt(AppData.Prefs.Stats_TotalGames, value); }
	}
	
	/// <summary>
	/// Builds a snapshot with 27 entries, each keyed by the same AppData.Prefs string used for
	/// storage. That lets OverWriteStatsFromJSON and the comparison methods read a snapshot back by
	/// the same keys. Each property is read once, so the snapshot holds the values stored at call
	/// time.
	/// </summary>
	public JSONClass CreateStatsJSON()
	{
		JSONClass newStatsJSON = new JSONClass();
		
		newStatsJSON[AppData.Prefs.Stats_SinglePlayed2p].AsInt = SinglePlayed2p;
		newStatsJSON[AppData.Prefs.Stats_SinglePlayed4p].AsInt = SinglePlayed4p;
		newStatsJSON[AppData.Prefs.Stats_MultiPlayed2p].AsInt = MultiPlayed2p;
		newStatsJSON[AppData.Prefs.Stats_SingleWins2p].AsInt = SingleWins2p;
		newStatsJSON[AppData.Prefs.Stats_SingleWins4p].AsInt = SingleWins4p;
		newStatsJSON[AppData.Prefs.Stats_MultiWins2p].AsInt = MultiWins2p;
		newStatsJSON[AppData.Prefs.Stats_SingleSetteEMezzo2p].AsInt = SingleSetteEMezzo2p;
		newStatsJSON[AppData.Prefs.Stats_SingleSetteEMezzo4p].AsInt = SingleSetteEMezzo4p;
		newStatsJSON[AppData.Prefs.Stats_MultiSetteEMezzo].AsInt = MultiSetteEMezzo;
		newStatsJSON[AppData.Prefs.Stats_BTSetteEMezzo2p].AsInt = BTSetteEMezzo2p;
		newStatsJSON[AppData.Prefs.Stats_BTSetteEMezzo3p].AsInt = BTSetteEMezzo3p;
		newStatsJSON[AppData.Prefs.Stats_BTSetteEMezzo4p].AsInt = BTSetteEMezzo4p;
		newStatsJSON[AppData.Prefs.Stats_SingleSballato2p].AsInt = SingleSballato2p;
		newStatsJSON[AppData.Prefs.Stats_SingleSballato4p].AsInt = SingleSballato4p; 
		newStatsJSON[AppData.Prefs.Stats_MultiSballato].AsInt = MultiSballato;
		newStatsJSON[AppData.Prefs.Stats_BTSballato2p].AsInt = BTSballato2p;
		newStatsJSON[AppData.Prefs.Stats_BTSballato3p].AsInt = BTSballato3p;
		newStatsJSON[AppData.Prefs.Stats_BTSballato4p].AsInt = BTSballato4p;
		newStatsJSON[AppData.Prefs.Credit_Normal].AsInt = Credit_normal;
		newStatsJSON[AppData.Prefs.Credit_Bluetooth].AsInt = Credit_bluetooth;
		newStatsJSON[AppData.Prefs.Stats_WinStreak].AsInt = WinStreak;
		newStatsJSON[AppData.Prefs.Stats_SetteEMezzoReali].AsInt = SetteEMezzoReali;
		newStatsJSON[AppData.Prefs.Stats_SingleGamesWon2p].AsInt = SingleGamesWon2p;
		newStatsJSON[AppData.Prefs.Stats_SingleGamesWon4p].AsInt = SingleGamesWon4p;
		newStatsJSON[AppData.Prefs.Stats_MultiGamesWon2p].AsInt = MultiGamesWon2p;
		newStatsJSON[AppData.Prefs.Stats_ScoreDraws].AsInt = ScoreDraws;
		newStatsJSON[AppData.Prefs.Stats_TotalGames].AsInt = TotalGames;

		return newStatsJSON;
	}

	/// <summary>
	/// Holds the same 27 keys and values as CreateStatsJSON, but as boxed ints. Dictionary.Add
	/// throws on a repeated key, so every AppData.Prefs key used here must be distinct.
	/// </summary>
	public Dictionary<string, object> CreateStatsDictionary() {
		Dictionary<string, object> newStatsDic = new Dictionary<string, object>();

		newStatsDic.Add(AppData.Prefs.Stats_SinglePlayed2p, SinglePlayed2p);
		newStatsDic.Add(AppData.Prefs.Stats_SinglePlayed4p, SinglePlayed4p);
		newStatsDic.Add(AppData.Prefs.Stats_MultiPlayed2p, MultiPlayed2p);
		newStatsDic.Add(AppData.Prefs.Stats_SingleWins2p, SingleWins2p);
		newStatsDic.Add(AppData.Prefs.Stats_SingleWins4p, SingleWins4p);
		newStatsDic.Add(AppData.Prefs.Stats_MultiWins2p, MultiWins2p);
		newStatsDic.Add(AppData.Prefs.Stats_SingleSetteEMezzo2p, SingleSetteEMezzo2p);
		newStatsDic.Add(AppData.Prefs.Stats_SingleSetteEMezzo4p, SingleSetteEMezzo4p);
		newStatsDic.Add(AppData.Prefs.Stats_MultiSetteEMezzo, MultiSetteEMezzo);
		newStatsDic.Add(AppData.Prefs.Stats_BTSetteEMezzo2p, BTSetteEMezzo2p);
		newStatsDic.Add(AppData.Prefs.Stats_BTSetteEMezzo3p, BTSetteEMezzo3p);
		newStatsDic.Add(AppData.Prefs.Stats_BTSetteEMezzo4p, BTSetteEMezzo4p);
		newStatsDic.Add(AppData.Prefs.Stats_SingleSballato2p, SingleSballato2p);
		newStatsDic.Add(AppData.Prefs.Stats_SingleSballato4p, SingleSballato4p); 
		newStatsDic.Add(AppData.Prefs.Stats_MultiSballato, MultiSballato);
		newStatsDic.Add(AppData.Prefs.Stats_BTSballato2p, BTSballato2p);
		newStatsDic.Add(AppData.Prefs.Stats_BTSballato3p, BTSballato3p);
		newStatsDic.Add(AppData.Prefs.Stats_BTSballato4p, BTSballato4p);
		newStatsDic.Add(AppData.Prefs.Credit_Normal, Credit_normal);
		newStatsDic.Add(AppData.Prefs.Credit_Bluetooth, Credit_bluetooth);
		newStatsDic.Add(AppData.Prefs.Stats_WinStreak, WinStreak);
		newStatsDic.Add(AppData.Prefs.Stats_SetteEMezzoReali, SetteEMezzoReali);
		newStatsDic.Add(AppData.Prefs.Stats_SingleGamesWon2p, SingleGamesWon2p);
		newStatsDic.Add(AppData.Prefs.Stats_SingleGamesWon4p, SingleGamesWon4p);
		newStatsDic.Add(AppData.Prefs.Stats_MultiGamesWon2p, MultiGamesWon2p);
		newStatsDic.Add(AppData.Prefs.Stats_ScoreDraws, ScoreDraws);
		newStatsDic.Add(AppData.Prefs.Stats_TotalGames, TotalGames);

		return newStatsDic;
	}

	/// <summary>
	/// Writes every exported value straight into prefs through the setters, replacing local values
	/// whatever they were. In SimpleJSON a missing key reads as 0 through AsInt, so a partial
	/// snapshot zeroes the absent counters and even the credits, instead of using the getters'
	/// defaults. Nothing is saved to disk here.
	/// </summary>
	public void OverWriteStatsFromJSON(JSONNode json)
	{
		SinglePlayed2p = json[AppData.Prefs.Stats_SinglePlayed2p].AsInt;
		SinglePlayed4p = json[AppData.Prefs.Stats_SinglePlayed4p].AsInt;
		MultiPlayed2p = json[AppData.Prefs.Stats_MultiPlayed2p].AsInt;
		SingleWins2p = json[AppData.Prefs.Stats_SingleWins2p].AsInt;
		SingleWins4p = json[AppData.Prefs.Stats_SingleWins4p].AsInt;
		MultiWins2p = json[AppData.Prefs.Stats_MultiWins2p].AsInt;
		SingleSetteEMezzo2p = json[AppData.Prefs.Stats_SingleSetteEMezzo2p].AsInt;
		SingleSetteEMezzo4p = json[AppData.Prefs.Stats_SingleSetteEMezzo4p].AsInt;
		MultiSetteEMezzo = json[AppData.Prefs.Stats_MultiSetteEMezzo].AsInt;
		BTSetteEMezzo2p = json[AppData.Prefs.Stats_BTSetteEMezzo2p].AsInt;
		BTSetteEMezzo3p = json[AppData.Prefs.Stats_BTSetteEMezzo3p].AsInt;
		BTSetteEMezzo4p = json[AppData.Prefs.Stats_BTSetteEMezzo4p].AsInt;
		SingleSballato2p = json[AppData.Prefs.Stats_SingleSballato2p].AsInt;
		SingleSballato4p = json[AppData.Prefs.Stats_SingleSballato4p].AsInt; 
		MultiSballato = json[AppData.Prefs.Stats_MultiSballato].AsInt;
		BTSballato2p = json[AppData.Prefs.Stats_BTSballato2p].AsInt;
		BTSballato3p = json[AppData.Prefs.Stats_BTSballato3p].AsInt;
		BTSballato4p = json[AppData.Prefs.Stats_BTSballato4p].AsInt;
		Credit_normal = json[AppData.Prefs.Credit_Normal].AsInt;
		Credit_bluetooth = json[AppData.Prefs.Credit_Bluetooth].AsInt;
		WinStreak = json[AppData.Prefs.Stats_WinStreak].AsInt;
		SetteEMezzoReali = json[AppData.Prefs.Stats_SetteEMezzoReali].AsInt;
		SingleGamesWon2p = json[AppData.Prefs.Stats_SingleGamesWon2p].AsInt;
		SingleGamesWon4p = json[AppData.Prefs.Stats_SingleGamesWon4p].AsInt;
		MultiGamesWon2p = json[AppData.Prefs.Stats_MultiGamesWon2p].AsInt;
		ScoreDraws = json[AppData.Prefs.Stats_ScoreDraws].AsInt;
		TotalGames = json[AppData.Prefs.Stats_TotalGames].AsInt;
	}

	/// <summary>
	/// Returns true when the local single or online played count is higher than the snapshot's, for
	/// example local single 10 and online 3 against snapshot single 12 and online 1 gives true.
	/// Being behind on the other count doesn't change the result.
	/// </summary>
	public bool IsBetterThanJSON(JSONNode json)
	{
		int newSingle = json[AppData.Prefs.Stats_SinglePlayed2p].AsInt + json[AppData.Prefs.Stats_SinglePlayed4p].AsInt;
		int newMulti = json[AppData.Prefs.Stats_MultiPlayed2p].AsInt;

		return (newSingle < SinglePlayed || newMulti < MultiPlayed);
	}

	/// <summary>
	/// Returns null for a null or empty argument list. Otherwise it starts from the first snapshot
	/// and replaces the current pick with any later one that has more single or more online games
	/// played. The result can depend on argument order: with A (single 5, online 9) and B (single
	/// 6, online 2), passing A then B picks B. Passing B then A picks A.
	/// </summary>
	public JSONNode GetBetterStats(params JSONNode[] stats)
	{
		if (stats == null || stats.Length == 0) {
			return null;
		}

		JSONNode betterStats = stats[0];

		for (int i = 1; i < stats.Length; i++) {
			int newSingle = stats[i][AppData.Prefs.Stats_SinglePlayed2p].AsInt + stats[i][AppData.Prefs.Stats_SinglePlayed4p].AsInt;
			int newMulti = stats[i][AppData.Prefs.Stats_MultiPlayed2p].AsInt;

			int oldSingle = betterStats[AppData.Prefs.Stats_SinglePlayed2p].AsInt + betterStats[AppData.Prefs.Stats_SinglePlayed4p].AsInt;
			int oldMulti = betterStats[AppData.Prefs.Stats_MultiPlayed2p].AsInt;

			if (newSingle > oldSingle || newMulti > oldMulti) {
				betterStats = stats[i];
			}
		}

		return betterStats;
	}
}

public class StatisticsManager : BetterMonoBehaviour<StatisticsManager>
{
	/// <summary>
	/// Set only in Awake; it stays null until then. Because the values live in prefs, a new
	/// instance sees the same numbers.
	/// </summary>
	public static Statistics MyStatistics;

	void Awake() {
		MyStatistics = new Statistics();
	}

	/// <summary>
	/// Updates every statistic for the player in the CurrentPlayer seat. It reads that player's
	/// last outcome and hand, the referee's game type and game count, and the starting player
	/// count. It ends by saving prefs to disk and pushing the stats to storage.
	/// </summary>
	public void HandEnd(sc_GameReferee gameReferee)
	{
		Player currentPlayer = Players.GetOccupiedSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer).currentPlayer;

		Player.HandOutcome currentOutcome = currentPlayer.lastOutcome;
		bool hasSetteEMezzo = Rules.HasSetteEMezzo(currentPlayer);
		
		// TotalGames goes up only when the referee's numberOfGames is 0, not on every hand.
		if (gameReferee.numberOfGames == 0)
			MyStatistics.TotalGames++;

		// Mode counters are chosen by game type and starting player count. Combinations not
		// listed, such as three local players or four online, update no mode counter. The streaks,
		// draws and credits below still change for them.
		if (gameReferee.gameType == sc_GameReferee.GameType.Local)
		{
			if (Players.startingPlayers == 2)
			{
				MyStatistics.SinglePlayed2p++;
				if (currentOutcome == Player.HandOutcome.Won)
				{
					MyStatistics.SingleWins2p++;
					// The flag turns true as soon as one opponent still has money for the minimum
					// bet, or is a dealer whose pot still holds it (the referee keeps such a dealer
					// at the table). The game counts as won only when it stays false.
					bool gameWonWithNoOpponentsLeft = false;
					for (int i = 0; !gameWonWithNoOpponentsLeft && i < currentPlayer.opponents.Count; ++i)
					{
						if (currentPlayer.opponents[i].money >= Rules.GetMinBet() || currentPlayer.opponents[i].currentBet >= Rules.GetMinBet())
							gameWonWithNoOpponentsLeft = true;
					}
					// Reached only when every opponent is below the minimum bet in both money and
					// current bet.
					if (!gameWonWithNoOpponentsLeft)
					{
						MyStatistics.SingleGamesWon2p++;
					}
				}
				else if (currentOutcome == Player.HandOutcome.Busted)
				{
					MyStatistics.SingleSballato2p++;
				}
				if (hasSetteEMezzo)
				{
					MyStatistics.SingleSetteEMezzo2p++;
				}
			}
			else if (Players.startingPlayers == 4)
			{
				MyStatistics.SinglePlayed4p++;
				if (currentOutcome == Player.HandOutcome.Won)
				{
					MyStatistics.SingleWins4p++;
					// Uses the same test as the two-player branch; only the counter it raises
					// differs.
					bool gameWonWithNoOpponentsLeft = false;
					for (int i = 0; !gameWonWithNoOpponentsLeft && i < currentPlayer.opponents.Count; ++i)
					{
						if (currentPlayer.opponents[i].money >= Rules.GetMinBet() || currentPlayer.opponents[i].currentBet >= Rules.GetMinBet())
							gameWonWithNoOpponentsLeft = true;
					}
					if (!gameWonWithNoOpponentsLeft)
					{
						MyStatistics.SingleGamesWon4p++;
					}
				}
				else if (currentOutcome == Player.HandOutcome.Busted)
				{
					MyStatistics.SingleSballato4p++;
				}
				if (hasSetteEMezzo)
				{
					MyStatistics.SingleSetteEMezzo4p++;
				}
			}
		}
		else if (gameReferee.gameType == sc_GameReferee.GameType.Online)
		{
			// Only two-player online games are counted; other online player counts fall through
			// with no mode counter changed.
			if (Players.startingPlayers == 2)
			{
				MyStatistics.MultiPlayed2p++;
				if (currentOutcome == Player.HandOutcome.Won)
				{
					MyStatistics.MultiWins2p++;
					// Uses the same test as the local branches, for online games.
					bool gameWonWithNoOpponentsLeft = false;
					for (int i = 0; !gameWonWithNoOpponentsLeft && i < currentPlayer.opponents.Count; ++i)
					{
						if (currentPlayer.opponents[i].money >= Rules.GetMinBet() || currentPlayer.opponents[i].currentBet >= Rules.GetMinBet())
							gameWonWithNoOpponentsLeft = true;
					}
					if (!gameWonWithNoOpponentsLeft)
					{
						MyStatistics.MultiGamesWon2p++;
					}
				}
				else if (currentOutcome == Player.HandOutcome.Busted)
				{
					MyStatistics.MultiSballato++;
				}
				if (hasSetteEMezzo)
				{
					MyStatistics.MultiSetteEMezzo++;
				}
			}
		}
		else if (gameReferee.gameType == sc_GameReferee.GameType.BlueTooth)
		{ 
			// Bluetooth branches have no whole-game win test. They check won and busted with
			// separate ifs, so each outcome is counted on its own.
			if (Players.startingPlayers == 2)
			{
				MyStatistics.BTPlayed2p++;
				if (currentOutcome == Player.HandOutcome.Won)
				{
					MyStatistics.BTWins2p++;
				}
				if (currentOutcome == Player.HandOutcome.Busted)
				{ 
					MyStatistics.BTSballato2p++;
				}
				if (hasSetteEMezzo)
				{
					MyStatistics.BTSetteEMezzo2p++;
				}
			}
			else if (Players.startingPlayers == 3)
			{
				MyStatistics.BTPlayed3p++;
				if (currentOutcome == Player.HandOutcome.Won)
				{
					MyStatistics.BTWins3p++;
				}
				if (currentOutcome == Player.HandOutcome.Busted)
				{
					MyStatistics.BTSballato3p++;
				}
				if (hasSetteEMezzo)
				{
					MyStatistics.BTSetteEMezzo3p++;
				}
			}
			else if (Players.startingPlayers == 4)
			{
				MyStatistics.BTPlayed4p++;
				if (currentOutcome == Player.HandOutcome.Won)
				{
					MyStatistics.BTWins4p++;
				}
				if (currentOutcome == Player.HandOutcome.Busted)
				{
					MyStatistics.BTSballato4p++;
				}
				if (hasSetteEMezzo)
				{
					MyStatistics.BTSetteEMezzo4p++;
				}
			}
		}
		
		// WinStreak counts consecutive won hands. Lose and Busted reset it to 0, and any other
		// outcome leaves it unchanged.
		if (currentOutcome == Player.HandOutcome.Won)
		{
			MyStatistics.WinStreak++;
		}
		else if (currentOutcome == Player.HandOutcome.Lose ||
			currentOutcome == Player.HandOutcome.Busted)
		{
			MyStatistics.WinStreak = 0;
		}
		
		// Any hand without sette e mezzo resets this streak, whatever the outcome.
		if (hasSetteEMezzo)
		{
			MyStatistics.SetteEMezzoStreak++;
		}
		else
		{
			MyStatistics.SetteEMezzoStreak = 0;
		}

		// Draws are counted only for a player who is not the dealer while a dealer exists. The
		// hand values of the player's pool and the dealer's pool, both computed with false, must
		// be equal.
		if (!currentPlayer.isDealer && Players.GetDealer() != null)
		{
			if (Rules.CalculateHandValue(Players.GetPlayerPool(currentPlayer.name), false) == Rules.CalculateHandValue(Players.GetPlayerPool(Players.GetDealer().name), false))
				MyStatistics.ScoreDraws++;
		}


		if (Rules.HasSetteEMezzoReale(currentPlayer))
		{
			MyStatistics.SetteEMezzoReali++;
		}
		
		// Stored credit is the starting credit pref, default 10000, plus the player's money; for
		// example 10000 plus 2500 stores 12500. It overwrites the previous value every hand, and
		// local and online games share Credit_normal.
		if (gameReferee.gameType == sc_GameReferee.GameType.Local || gameReferee.gameType == sc_GameReferee.GameType.Online)
		{
			int startingCredit = BetterPrefs.GetInt(AppData.Prefs.StartingCredit, 10000);
			MyStatistics.Credit_normal = startingCredit + currentPlayer.money;
		}
		else if (gameReferee.gameType == sc_GameReferee.GameType.BlueTooth)
		{
			// Bluetooth keeps its credit under its own key, computed the same way.
			MyStatistics.Credit_bluetooth = BetterPrefs.GetInt(AppData.Prefs.StartingCredit, 10000) + currentPlayer.money;
		}

		// Runs after all setters, so the saved prefs include every change made in this call before
		// the stats go to storage.
		BetterPrefs.instance.SaveAllToDisk();
		App42Manager.SendStatsToStorage();
	}

}
