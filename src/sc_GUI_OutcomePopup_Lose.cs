/*
 * Result popup for a lost local or Bluetooth match. Show records the game type, sets animation
 * targets for the player's sette e mezzo and sballato counts, and writes the rank, money change
 * and credit. Update then animates the two counts, refreshes the credit and hides the replay
 * button when credit is below Options.playerEnterMoney.
 */
using UnityEngine;
using System.Text;
using BelbeRio.DataTypes;

public class sc_GUI_OutcomePopup_Lose : MonoBehaviour
{
		const float FOLLOWER_SPEED_MULTIPLIER = 2.0f;
		const float MONEYTRANSFERDELAY = 1.6f;
		public UILabel rankLabel;
		/// <summary>
		/// Both followers start at 0 with speed multiplier 2, so each count animates up from zero.
		/// </summary>
		NumberFollower follower_setteEMezzo = new NumberFollower (0, FOLLOWER_SPEED_MULTIPLIER);
		NumberFollower follower_Sballato = new NumberFollower (0, FOLLOWER_SPEED_MULTIPLIER);
		public UILabel label_setteEMezzo, label_Sballato, label_moneyLost, label_totalCredit;

		public UIButton ReplayButton;

		bool creditBuyPopupAlreadyShown = false;

		sc_GameReferee.GameType gameType;

		System.Text.StringBuilder SB = new StringBuilder ();

		// Use this for initialization
		void Start ()
		{
		}
	
		// Update is called once per frame
		void Update ()
		{

				follower_setteEMezzo.Update (Time.deltaTime);
				follower_Sballato.Update (Time.deltaTime);
		
				// One builder is reused for both labels; setting Length to 0 empties it before
				// each value.
				SB.Length = 0;
				SB.Append (follower_setteEMezzo.Value);
				label_setteEMezzo.text = SB.ToString ();
		
				SB.Length = 0;
				SB.Append (follower_Sballato.Value);
				label_Sballato.text = SB.ToString ();

				// The credit pool of the match that Show was given: Bluetooth has its own.
				int playerCredit = BetterPrefs.GetInt (gameType == sc_GameReferee.GameType.BlueTooth ? AppData.Prefs.Credit_Bluetooth : AppData.Prefs.Credit_Normal, 10000);
				label_totalCredit.text = playerCredit.ToString ("N", ScoreFormatter.SCORE_FORMAT);

				// Options.playerEnterMoney holds the entry amount of the last match started, so
				// replaying needs at least that much credit.
				if (playerCredit < Options.playerEnterMoney) 
						ReplayButton.gameObject.SetActive (false);
				else
						ReplayButton.gameObject.SetActive (true);
		}

		public void Show (Player localPlayer, sc_GameReferee.GameType gameType, int playerRank)
		{

				gameObject.SetActive (true);
				this.gameType = gameType;
		
				follower_setteEMezzo.targetValue = localPlayer.currentGameStats.setteEMezzo;
				follower_Sballato.targetValue = localPlayer.currentGameStats.sballato;

				int playerCredit = BetterPrefs.GetInt (AppData.Prefs.Credit_Normal, 10000);
				if (gameType == sc_GameReferee.GameType.BlueTooth)
						playerCredit = BetterPrefs.GetInt (AppData.Prefs.Credit_Bluetooth, 10000);

				// Change over the match: the current credit minus the BackupCredit pref, which
				// defaults to 0. A backup of 5000 and a credit of 3500 show -1500.
				int matchTotalGain = playerCredit - BetterPrefs.GetInt (AppData.Prefs.BackupCredit, 0);
				label_moneyLost.text = (matchTotalGain).ToString ("N", ScoreFormatter.SCORE_FORMAT);
				label_totalCredit.text = playerCredit.ToString ("N", ScoreFormatter.SCORE_FORMAT);

				rankLabel.text = playerRank.ToString ();
		}
}
