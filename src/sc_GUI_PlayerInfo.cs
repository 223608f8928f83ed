/*
 * Keeps one seat's info panel in step with its player each frame: hand value, bet, total money,
 * current-player highlight and the end-of-hand outcome, with matching sounds. Across frames it
 * keeps the previous hand value, so the sette e mezzo sound plays once, and the last bet seen, so
 * a remote player's bet label bounces when the bet rises. The plain hand value label, the sette e
 * mezzo label with its star and the outcome label share the panel, so each branch turns the others
 * off.
 */
using UnityEngine;
using BelbeRio.DataTypes;

public class sc_GUI_PlayerInfo : MonoBehaviour {
	public	 sc_PlayerSeat playerSeat;

	public	 UILabel label_handValue;
	public	 UILabel label_handValue_setteEMezzo;
	public	 UILabel label_currentBet;
	public	 UILabel label_totalMoney;
	public	 UILabel label_handOutcome;
	public	 UISprite sprite_currentPlayerHighlight;
	public	 UISprite backround;

	public   sc_VariableFontSize variableFontSizer_handValue;

	public	 AudioSource audioSource;
	public	 AudioClip audio_bust;
	public	 AudioClip audio_setteMezzo;
	public	 AudioClip audio_won;

	private Player player {
		get { return(playerSeat.currentPlayer); }
	}

	private int lastBetValue = 0;
	private float lastHandValue = 0f;

	private NumberFollower moneyFollower = new NumberFollower(0, 0.5f);

	void Start() {
		
	}

	void Update() {
		// Without a player the panel, its anchor container and the highlight are hidden only once
		// the seat itself is inactive.
		if(player == null || playerSeat == null || playerSeat.currentPlayer == null) {
			if(playerSeat.gameObject.activeSelf == false) {
				gameObject.SetActive(false);
				GetComponent<UIAnchor>().container.gameObject.SetActive(false);
				sprite_currentPlayerHighlight.gameObject.SetActive(false);
			}
		}
		else {
			//Disable background for two players
			if(Players.startingPlayers == 2) {
				backround.enabled = false;
			}
			else {
				backround.enabled = true;
			}

			moneyFollower.ClampToTarget(player.money);
			moneyFollower.Update(Time.deltaTime);

			bool hadSetteEMezzo = Rules.HasSetteEMezzo(player);
			
			label_handValue.text = Rules.CalculateHandValue(playerSeat.cardPool, true).ToString();
			
			// Comparing with the previous frame's value makes the sound play once, when the hand
			// reaches 7.5, rather than on every frame it stays there.
			if(hadSetteEMezzo == true && lastHandValue != 7.5f && Options.audio_soundFX) {
				audioSource.clip = audio_setteMezzo;
				if(Options.audio_soundFX) {
					audioSource.Play();
				}
			}
			
			lastHandValue = Rules.CalculateHandValue(playerSeat.cardPool, true);
			
			// A bust is checked before sette e mezzo, and in both cases the plain value label is
			// turned off.
			if(Rules.HasBusted(player) == true) {
				label_handValue.color = ColorDictionary.TEXT_BUSTED;
				label_handValue.enabled = false;
			}
			else if(Rules.HasSetteEMezzo(player) == true) {
				label_handValue.color = ColorDictionary.TEXT_SETTEEMEZZO;

				if(label_handValue_setteEMezzo.gameObject.activeSelf == false) {
					label_handValue_setteEMezzo.gameObject.SetActive(true);

				}

				label_handValue.enabled = false;
			}
			else {
				label_handValue.color = ColorDictionary.DEFAULT_TEXT;
				label_handValue_setteEMezzo.gameObject.SetActive(false);

				// The plain value stays hidden while an outcome is showing.
				if(label_handOutcome.gameObject.activeSelf == false) {
					label_handValue.enabled = true;
				}
				else {
					label_handValue.enabled = false;
				}
			}
			
			label_currentBet.text = (player.isDealer == false) ? player.currentBet.ToString("N", ScoreFormatter.SCORE_FORMAT) : "Mazziere";
			label_currentBet.color = (player.isDealer == false) ? ColorDictionary.DEFAULT_TEXT : ColorDictionary.HIGHLIGHT_TEXT;

			// Only remote non-dealer seats get the bounce and the under-minimum warning colour;
			// other seats keep the colours set just above.
			if(Players.GetPlayerSeat(player.name).seatType == sc_PlayerSeat.SeatType.Remote && player.isDealer == false) {
				// A bounce fires only when the bet rises; a bet of 0 resets the tracker, so the
				// next bet bounces again.
				if(player.currentBet > lastBetValue) {
					label_currentBet.GetComponent<BouncyScale>().Go();
					lastBetValue = player.currentBet;
				}
				else if(player.currentBet == 0) {
					lastBetValue = 0;
				}
				
				int otherPlayersBetSum = 0;
				int bustingBet = 0;
				if(Players.GetDealer() != null) {
					for(int a = 0; a < Players.players.Count; a++) {
						if(Players.players[a].isDealer == false) {
							otherPlayersBetSum += Players.players[a].currentBet;
						}
					}
		
					// Bank still open to bets: the dealer's bet minus all other bets, so 1000
					// against bets of 300 and 200 leaves 500.
					bustingBet = Players.GetDealer().currentBet - otherPlayersBetSum;
				}

				// The warning colour goes only to the player whose turn it is, with a bet under
				// the minimum while the bank still has room.
				if(player.currentBet < Rules.GetMinBet() && bustingBet > 0 && Players.current == player) {
					label_currentBet.color = ColorDictionary.TEXT_BUSTED;
				}
				else {
					label_currentBet.color = ColorDictionary.DEFAULT_TEXT;
				}
			}
			
			// Negative money is shown as 0.
			label_totalMoney.text = Mathf.Max(player.money, 0).ToString("N", ScoreFormatter.SCORE_FORMAT);
			
			if(Players.current == player) {
				// Two-player games other than online ones show no highlight, even for the current
				// player.
				if(Players.startingPlayers == 2 && GameRefereeHelper.instance.gameType != sc_GameReferee.GameType.Online) {
					sprite_currentPlayerHighlight.gameObject.SetActive(false);
				}
				else {
					sprite_currentPlayerHighlight.gameObject.SetActive(true);
				}
			}
			else {
				sprite_currentPlayerHighlight.gameObject.SetActive(false);
			}


			// The outcome label is filled in once, on the frame an outcome first appears; later
			// frames only keep the other labels off until the outcome goes back to Null.
			if(label_handOutcome.gameObject.activeSelf == false) {	
				if(player.lastOutcome != Player.HandOutcome.Null) {	
					label_handOutcome.gameObject.SetActive(true);	
					label_handValue_setteEMezzo.gameObject.SetActive(false);
					label_handValue_setteEMezzo.transform.Find("icon_star").gameObject.SetActive(false);
					label_handValue.enabled = false;

					switch(player.lastOutcome) {
					case Player.HandOutcome.Won:
						label_handOutcome.text = "Vinto!";
						label_handOutcome.color = Color.green;
						if(player.playerType == Player.PlayerType.LocalHuman) {
							audioSource.clip = audio_won;
							if(Options.audio_soundFX) {
								audioSource.Play();
							}
						}
						break;
					case Player.HandOutcome.Busted:
						label_handOutcome.text = "Sballato!";
						label_handOutcome.color = Color.red;
						audioSource.clip = audio_bust;
						break;
					case Player.HandOutcome.Lose:
						label_handOutcome.text = "Perso";
						label_handOutcome.color = Color.red;
						break;
					case Player.HandOutcome.Passed:
						label_handOutcome.text = "Passato";
						label_handOutcome.color = Color.white;
						break;
					}
				}
			}
			else {
				if(player.lastOutcome != Player.HandOutcome.Null) {
					if(label_handValue_setteEMezzo.gameObject.activeSelf == true) {
						label_handValue_setteEMezzo.gameObject.SetActive(false);
					}

					if(label_handValue.enabled == true) {
						label_handValue.enabled = false;
					}
				}
				else {
					// Outcome cleared for a new hand: the value label comes back and the outcome
					// label is hidden.
					label_handValue.enabled = true;
					label_handOutcome.gameObject.SetActive(false);
				}
			}


			if(label_handValue_setteEMezzo.gameObject.activeSelf == true) {
				if(Rules.HasSetteEMezzoReale(player) == true) {
					// The star's rotation is reset and enabled only when the star first appears,
					// so it is not restarted every frame.
					if(label_handValue_setteEMezzo.transform.Find("icon_star").gameObject.activeSelf == false) {
						label_handValue_setteEMezzo.transform.Find("icon_star").gameObject.SetActive(true);
						label_handValue_setteEMezzo.transform.Find("icon_star").gameObject.GetComponent<sc_ContinuosRotation>().Reset();
						label_handValue_setteEMezzo.transform.Find("icon_star").gameObject.GetComponent<sc_ContinuosRotation>().enabled = true;
					}
				}
				else {
					label_handValue_setteEMezzo.transform.Find("icon_star").gameObject.SetActive(false);
				}
			}
		}
	}
}
