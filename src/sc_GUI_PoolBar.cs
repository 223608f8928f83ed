/*
 * Shows the bank still open to bets, the dealer's bet minus every other player's bet, animated by
 * a NumberFollower: 1000 against bets of 400 shows 600. Nothing updates while the player list or
 * the dealer is missing.
 */
using UnityEngine;
using BelbeRio.DataTypes;

public class sc_GUI_PoolBar : MonoBehaviour {
	public	 UILabel label_Banco;
	
	public	 sc_ScreenResManager screenResManager;
	public	 UIAnchor anchor;
	public	 UIWidget currentPlayerZoneBackground;
	public	 UIWidget NGUIWIdget;

	private NumberFollower numberFollower = new NumberFollower(0, 1f);

	private bool firstUpdate = true;

	void Start() {
		
	}

	void Update() {
		if(Players.players == null || Players.GetDealer() == null) {
			return;
		}

		int otherPlayersBetSum = 0;
		for(int a = 0; a < Players.players.Count; a++) {
			if(Players.players[a].isDealer == false) {
				otherPlayersBetSum += Players.players[a].currentBet;
			}
		}

		numberFollower.targetValue = Players.GetDealer().currentBet - otherPlayersBetSum;
		numberFollower.Update(Time.deltaTime);
		label_Banco.text = numberFollower.Value.ToString("N", ScoreFormatter.SCORE_FORMAT);

		// From the second frame on, landscape anchors the bar to the current player's zone
		// background and portrait clears the anchor.
		if(firstUpdate == false) {
			if(screenResManager.currentMode == sc_ScreenResManager.ScreenMode.Landscape) {
				anchor.container = currentPlayerZoneBackground.gameObject;
			}
			else {
				anchor.container = null;
			}
		}

		firstUpdate = false;
	}
}
