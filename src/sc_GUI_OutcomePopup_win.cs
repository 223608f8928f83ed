/*
 * Drives an end-of-game popup: Show activates it, reads the stored credit for the game type and
 * shows that credit and the amount won, then hands two game stats to number followers that Update
 * animates into their labels. Update also keeps every chip generator cycling. An empty generator
 * gets one bet chip with random value, delay and duration, and an existing chip fades as it
 * travels toward the bet pool until its generator is cleared.
 */
using UnityEngine;
using System;
using System.Text;
using BelbeRio.Helpers;
using BelbeRio.DataTypes;

public class sc_GUI_OutcomePopup_win : MonoBehaviour {
	private const float FOLLOWER_SPEED_MULTIPLIER					= 2f;
	private const float MONEYTRANSFERDELAY							= 1.6f;

	private NumberFollower follower_moneyWon 						= new NumberFollower(0, FOLLOWER_SPEED_MULTIPLIER);
	private NumberFollower follower_totalCredit 					= new NumberFollower(0, FOLLOWER_SPEED_MULTIPLIER);
	private NumberFollower follower_setteEMezzo 					= new NumberFollower(0, FOLLOWER_SPEED_MULTIPLIER);
	private NumberFollower follower_Sballato 						= new NumberFollower(0, FOLLOWER_SPEED_MULTIPLIER);

	public	 UILabel label_setteEMezzo;
	public	 UILabel label_Sballato;
	public	 UILabel label_moneyWon;
	public	 UILabel label_totalCredit;

	public	 sc_ChipsManager[] chipsGenerators;
	private	 float timer_moneyTransferDelay;
	public	 float chipsGeneratorScaleMultiplier			= 1f;

	private StringBuilder SB 								= new StringBuilder();
	private readonly string str_SetteEMezzo					= "Sette e mezzo:";
	private readonly string str_Sballato					= "Sballato:";
	private readonly string str_Spacer						= "         ";

	void OnEnable() {
		if(follower_setteEMezzo != null) {
			follower_setteEMezzo.ClampToTarget(0);
		}

		if(follower_Sballato != null) {
			follower_Sballato.ClampToTarget(0);
		}
	}

	void Start() {	
		
	}
	
	/// <summary>
	/// Followers advance before their values are read, so each label shows this frame's value;
	/// setting Length to 0 lets the one builder serve both labels.
	/// </summary>
	void Update() {
		timer_moneyTransferDelay += Time.deltaTime;
		
		follower_setteEMezzo.Update(Time.deltaTime);
		follower_Sballato.Update(Time.deltaTime);

		SB.Length = 0;
		SB.Append(follower_setteEMezzo.Value);
		label_setteEMezzo.text = SB.ToString();

		SB.Length = 0;
		SB.Append(follower_Sballato.Value);
		label_Sballato.text = SB.ToString();

		#region Pregasi di non toccare o muovere qualsiasi riga di codice tra questo markup, rischierete il voltastomaco
		for(int a = 0; a < chipsGenerators.Length; a++) {
			if(chipsGenerators[a].chipsCount < 1) {
				Rules.BetValues randomBet = Rules.BetValues.Min;
				// With integer bounds Random.Range excludes the maximum, so 0 to 3 are drawn with
				// equal chance and every case below is reachable.
				switch(UnityEngine.Random.Range(0, 4)) {
				case 0:
					randomBet = Rules.BetValues.Min;
					break;
				case 1:
					randomBet = Rules.BetValues.Mid;
					break;
				case 2:
					randomBet = Rules.BetValues.Low;
					break;
				case 3:
					randomBet = Rules.BetValues.High;
					break;
				}

				chipsGenerators[a].Bet(randomBet, null, UnityEngine.Random.Range(0.02f, 0.5f), UnityEngine.Random.Range(1f, 2f));
				// The chip just created by Bet is taken as the last entry of instantiatedChips, so
				// the edits that follow apply to that chip alone.
				chipsGenerators[a].instantiatedChips[chipsGenerators[a].instantiatedChips.Count-1].layer = 12;
				chipsGenerators[a].instantiatedChips[chipsGenerators[a].instantiatedChips.Count-1].transform.GetChild(0).gameObject.SetActive(false);
				chipsGenerators[a].instantiatedChips[chipsGenerators[a].instantiatedChips.Count-1].GetComponent<sc_Lerper>().lerpMode = sc_Lerper.LerpMode.StartToFinish;

				chipsGenerators[a].instantiatedChips[chipsGenerators[a].instantiatedChips.Count-1].transform.localScale *= chipsGeneratorScaleMultiplier;
				chipsGenerators[a].instantiatedChips[chipsGenerators[a].instantiatedChips.Count-1].transform.GetChild(0).transform.localScale *= chipsGeneratorScaleMultiplier;
			}
			else {
				if(chipsGenerators[a].instantiatedChips[chipsGenerators[a].instantiatedChips.Count-1].gameObject != null) {
					// Ratio of the distance travelled to the full spawn-to-pool distance: a chip
					// halfway along gives 0.5 and so an alpha of 0.5 below, while at the spawn
					// point it is fully opaque.
					float distanceRateo = (chipsGenerators[a].instantiatedChips[chipsGenerators[a].instantiatedChips.Count-1].transform.position - chipsGenerators[a].spawnPoint.position).magnitude / 
										  (chipsGenerators[a].betPool.position - chipsGenerators[a].spawnPoint.position).magnitude;

					chipsGenerators[a].instantiatedChips[chipsGenerators[a].instantiatedChips.Count-1].GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, (1f-distanceRateo));

					// Near the pool the generator's bets are cleared; if that leaves chipsCount
					// under 1, a later frame spawns a fresh chip in the branch above.
					if(distanceRateo >= 0.95f) {
						chipsGenerators[a].ClearBets();
					}
				}
			}
		}
		#endregion
	}

	public void Show(Player localPlayer, sc_GameReferee.GameType gameType) {
		Debug.Log("SHOW!");
		// Activating first lets OnEnable make its ClampToTarget(0) calls before the new targets
		// are assigned, so the counters run from that starting point each time the popup appears.
		gameObject.SetActive(true);

		follower_setteEMezzo.targetValue = localPlayer.currentGameStats.setteEMezzo;
		follower_Sballato.targetValue = localPlayer.currentGameStats.sballato;

		// Credit falls back to 10000 when nothing is stored; Bluetooth games read their own key
		// instead.
		int totalCredit = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);
		if(gameType == sc_GameReferee.GameType.BlueTooth) {
			totalCredit = BetterPrefs.GetInt(AppData.Prefs.Credit_Bluetooth, 10000);
		}

		// Winnings are measured against the backup credit: credit 12000 and backup 10000 give
		// 2000, a loss gives a negative number, and with no backup stored the whole credit counts.
		int moneyWon = totalCredit - BetterPrefs.GetInt(AppData.Prefs.BackupCredit, 0);

		// The won amount also goes to AppData.Links as a caption argument, as plain digits rather
		// than the formatted text used on the labels.
		AppData.Links.LinkCaption_argument0 = moneyWon.ToString();

		label_totalCredit.text = totalCredit.ToString("N", ScoreFormatter.SCORE_FORMAT);
		label_moneyWon.text = moneyWon.ToString("N", ScoreFormatter.SCORE_FORMAT);
		timer_moneyTransferDelay = 0f;
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
}
