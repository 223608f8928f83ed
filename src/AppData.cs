/*
 * Groups the program's fixed strings by topic into nested classes that hold only static fields.
 * Prefs holds key names; the other classes hold leaderboard names, service identifiers, share-link
 * text, ad unit identifiers and the app's name and version. Nothing here is computed, so the
 * string values are all that other code receives when it reads these fields. Every field is static
 * readonly except LinkCaption_argument0, which can be reassigned at run time.
 */
using UnityEngine;

/// <summary>
/// Acts only as a container: neither it nor its nested classes declare instance members, so an
/// instance would carry no data.
/// </summary>
public class AppData {

	/// <summary>
	/// Each field's value, not its name, is the key text. Renaming a field changes nothing at run
	/// time, but editing a value sends every reader of that field to a different key.
	/// </summary>
	public class Prefs{
		public static readonly string AnimationSpeed = "AnimationSpeed";	
		public static readonly string AILevel = "AILevel";	
		public static readonly string DownloadedDecks = "DownloadedDecks";
		
        public static readonly string Orientation = "Orientation";	
		public static readonly string LeftHanded = "LeftHanded";
		public static readonly string ReorderHand = "ReorderHand";
		public static readonly string RotateOnTable = "RotateOnTable";

        /// <summary>
        /// The values use lowercase suffixes ("Credit_normal", "Credit_bluetooth"), so text built
        /// from the field names would not match them.
        /// </summary>
        public static readonly string Credit_Normal = "Credit_normal";
		public static readonly string Credit_Bluetooth = "Credit_bluetooth";
		public static readonly string StartingCredit = "StartingCredit";
        public static readonly string BackupCredit = "BackupCredit";
		public static readonly string LastDailyBonus = "LastDailyBonus";

		public static readonly string NumOfPlayers = "NumOfPlayers";

        public static readonly string PushDeviceID = "PushDeviceID";
		public static readonly string RegisteredPush = "RegisteredPush";
		public static readonly string LastPushMessage = "LastPushMessage";

		public static readonly string TournamentsList = "TournamentsList";
		public static readonly string MyTournamentData = "MyTournamentData";
		/// <summary>
		/// Field name and value differ: the key text is "TournamentExpiry", not the field name.
		/// </summary>
		public static readonly string TournamentsExpirationDate = "TournamentExpiry";
		
		public static readonly string Deck = "Deck";
        public static readonly string Table = "Table";
		public static readonly string Chat = "Chat";
		public static readonly string Emoticon = "Emoticon";

        /// <summary>
        /// Counters are split by a mode prefix (Single, Multi, BT) and a player-count suffix, but
        /// the set is uneven. Only BT has 3p keys, Multi mostly has only 2p, and some keys have no
        /// suffix at all. Any pairing of mode and count without its own field has no key here.
        /// </summary>
        public static readonly string Stats_SingleWins = "SingleWins";
        public static readonly string Stats_SingleWins2p = "SingleWins2p";
        public static readonly string Stats_SingleWins4p = "SingleWins4p";
        public static readonly string Stats_MultiWins = "MultiWins";
        public static readonly string Stats_MultiWins2p = "MultiWins2p";
        public static readonly string Stats_WinStreak = "WinStreak";

        public static readonly string Stats_BTWins = "BTWins";
        public static readonly string Stats_BTWins2p = "BTWins2p";
        public static readonly string Stats_BTWins3p = "BTWins3p";
        public static readonly string Stats_BTWins4p = "BTWins4p";

        public static readonly string Stats_SinglePlayed2p = "SinglePlayed2p";
        public static readonly string Stats_SinglePlayed4p = "SinglePlayed4p";

        public static readonly string Stats_MultiPlayed2p = "MultiPlayed2p";

        public static readonly string Stats_BTPlayed = "BTPlayed";
        public static readonly string Stats_BTPlayed2p = "BTPlayed2p";
        public static readonly string Stats_BTPlayed3p = "BTPlayed3p";
        public static readonly string Stats_BTPlayed4p = "BTPlayed4p";

        /// <summary>
        /// The values drop the "E" that the field names contain: for example,
        /// Stats_SingleSetteEMezzo2p holds "SingleSetteMezzo2p".
        /// </summary>
        public static readonly string Stats_SingleSetteEMezzo2p = "SingleSetteMezzo2p";
        public static readonly string Stats_SingleSetteEMezzo4p = "SingleSetteMezzo4p";

        public static readonly string Stats_SingleSballato2p = "SingleSballato2p";
        public static readonly string Stats_SingleSballato4p = "SingleSballato4p";

        /// <summary>
        /// These two values do not follow their field names ("MultiTrumps", "MultiCarichi"). The
        /// string is what identifies the stat, so changing it to match the name would change the
        /// key.
        /// </summary>
        public static readonly string Stats_MultiSetteEMezzo = "MultiTrumps";
        public static readonly string Stats_MultiSballato = "MultiCarichi";

        public static readonly string Stats_BTSetteEMezzo2p = "BTSetteMezzo2p";
        public static readonly string Stats_BTSetteEMezzo3p = "BTSetteMezzo3p";
        public static readonly string Stats_BTSetteEMezzo4p = "BTSetteMezzo4p";

        public static readonly string Stats_BTSballato2p = "BTSballato2p";
        public static readonly string Stats_BTSballato3p = "BTSballato3p";
        public static readonly string Stats_BTSballato4p = "BTSballato4p";

        public static readonly string Stats_SingleTotalWinnings = "SingleTotalWinnings";
        public static readonly string Stats_MultiTotalWinnings = "MultiTotalWinnings";
         
        public static readonly string Stats_SetteEMezzoReali = "SetteEMezzoReali";

        public static readonly string Stats_SingleGamesWon2p = "SingleGamesWon2p";
        public static readonly string Stats_SingleGamesWon4p = "SingleGamesWon4p";
        public static readonly string Stats_MultiGamesWon2p = "MultiGamesWon2p";
         
        public static readonly string Stats_ScoreDraws = "ScoreDraws";
         
        public static readonly string Stats_TotalGames = "TotalGames";

        public static readonly string Stats_SetteEMezzoStreak = "SetteEMezzoStreak"; 

		/// <summary>
		/// Ten numbered groups, 1 to 10, each with the same four keys (ID, Name, Pic, Devices). The
		/// keys are linked only by the shared number in their names. There is no eleventh group, so
		/// a number above ten has no key here.
		/// </summary>
		public static readonly string Social1ID 			= "Social1ID";
		public static readonly string Social1Name 			= "Social1Name";
		public static readonly string Social1Pic 			= "Social1Pic";
		public static readonly string Social1Devices 		= "Social1Devices";
		public static readonly string Social2ID 			= "Social2ID";
		public static readonly string Social2Name 			= "Social2Name";
		public static readonly string Social2Pic 			= "Social2Pic";
		public static readonly string Social2Devices 		= "Social2Devices";
		public static readonly string Social3ID 			= "Social3ID";
		public static readonly string Social3Name 			= "Social3Name";
		public static readonly string Social3Pic 			= "Social3Pic";
		public static readonly string Social3Devices 		= "Social3Devices";
		public static readonly string Social4ID 			= "Social4ID";
		public static readonly string Social4Name 			= "Social4Name";
		public static readonly string Social4Pic 			= "Social4Pic";
		public static readonly string Social4Devices 		= "Social4Devices";
		public static readonly string Social5ID 			= "Social5ID";
		public static readonly string Social5Name 			= "Social5Name";
		public static readonly string Social5Pic 			= "Social5Pic";
		public static readonly string Social5Devices 		= "Social5Devices";
		public static readonly string Social6ID 			= "Social6ID";
		public static readonly string Social6Name 			= "Social6Name";
		public static readonly string Social6Pic 			= "Social6Pic";
		public static readonly string Social6Devices 		= "Social6Devices";
		public static readonly string Social7ID 			= "Social7ID";
		public static readonly string Social7Name 			= "Social7Name";
		public static readonly string Social7Pic 			= "Social7Pic";
		public static readonly string Social7Devices 		= "Social7Devices";
		public static readonly string Social8ID 			= "Social8ID";
		public static readonly string Social8Name 			= "Social8Name";
		public static readonly string Social8Pic 			= "Social8Pic";
		public static readonly string Social8Devices 		= "Social8Devices";
		public static readonly string Social9ID 			= "Social9ID";
		public static readonly string Social9Name 			= "Social9Name";
		public static readonly string Social9Pic 			= "Social9Pic";
		public static readonly string Social9Devices 		= "Social9Devices";
		public static readonly string Social10ID 			= "Social10ID";
		public static readonly string Social10Name 			= "Social10Name";
		public static readonly string Social10Pic 			= "Social10Pic";
		public static readonly string Social10Devices 		= "Social10Devices";
		
		public static readonly string SoundEffects = "SoundEffects";
		public static readonly string SoundMusic = "SoundMusic";
	}
	
	public class Leaderboards{
		/// <summary>
		/// The values are the names themselves, spaces and capitals included, so "Single Player"
		/// differs from "SinglePlayer".
		/// </summary>
		public static readonly string LEADERBOARD_SINGLE = "Single Player";
		public static readonly string LEADERBOARD_MULTI = "Multiplayer";
		public static readonly string LEADERBOARD_SETTEEMEZZO = "SetteEMezzo";
	}
	
	public class AppWarp{
		public static readonly string GoogleProjectNo = "YOUR_GOOGLE_PROJECT_NUMBER";
	}
	
	public class Twitter{
		public static readonly string Key = "YOUR_TWITTER_CONSUMER_KEY";
		public static readonly string Secret = "YOUR_TWITTER_CONSUMER_SECRET";
	}

	public class Links{
		public static readonly string ShareURL = "share.example/app";
		
		public static readonly string LinkName = "Scaricalo gratis!";
		/// <summary>
		/// A composite format string with one placeholder, {0}, so string.Format must be given at
		/// least one argument. For example, formatting it with 150 puts "150" where {0} stands,
		/// just before the euro sign; the rest of the text is fixed.
		/// </summary>
		public static readonly string LinkCaption = "Ho appena vinto {0} €  a Sette E Mezzo! Pensi di saper fare di meglio?";
        /// <summary>
        /// Not readonly, unlike every other field in these classes, so it can be changed at run
        /// time. It starts as string.Empty; passed unchanged as the {0} argument to LinkCaption, it
        /// would leave the amount blank.
        /// </summary>
        public static string LinkCaption_argument0 = string.Empty;
	}
	
	public class Ads{
		public static readonly string Banner = "YOUR_BANNER_AD_UNIT_ID";
		public static readonly string Interstitial = "YOUR_INTERSTITIAL_AD_UNIT_ID";
	}
	
	public class Misc{
		public static readonly string APPNAME = "Sette e mezzo";
		public static readonly string VERSION = "1.0a";
	}
}
