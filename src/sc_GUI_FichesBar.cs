/*
 * Shows the betting chips and the confirm and cancel buttons only when a local, non-dealer player
 * may bet now. Start writes the four chip values from Rules into their labels. Update decides
 * visibility each frame from the referee's phases and the shared Players state. Any active object
 * in hideIfActive hides the chips again afterwards.
 */
using UnityEngine;

public class sc_GUI_FichesBar : MonoBehaviour
{
		public sc_GameReferee gameReferee;
		public GameObject[] fichesObjects;
		public UILabel label_Chip_Min, label_Chip_Low, label_Chip_Mid, label_Chip_High;
	

		public UIButton button_confirmBet;
		public UIButton button_cancelBet;

		public GameObject[] hideIfActive;

		// Use this for initialization
		void Start ()
		{
				label_Chip_Min.text = Rules.GetBetValue (Rules.BetValues.Min, null).ToString ();
				label_Chip_Low.text = Rules.GetBetValue (Rules.BetValues.Low, null).ToString ();
				label_Chip_Mid.text = Rules.GetBetValue (Rules.BetValues.Mid, null).ToString ();
				label_Chip_High.text = Rules.GetBetValue (Rules.BetValues.High, null).ToString ();
		}
	

		
		// Update is called once per frame
		void Update ()
		{
		        // Local and Bluetooth games need the WaitingBet hand phase. Online games only need
		        // the Playing phase and a current player with no bet or an unconfirmed one.
		        bool show_fiches = false;

				//Is Local or Bluetooth
				if (gameReferee.gameType == sc_GameReferee.GameType.Local || gameReferee.gameType == sc_GameReferee.GameType.BlueTooth) {
						//Is playing and waiting bet
						if (gameReferee.currentPhase == sc_GameReferee.GamePhases.Playing && gameReferee.handPhase == sc_GameReferee.HandPhases.WaitingBet)
								//Is a local player
								if (Players.GetCurrentPlayerSeat ().currentPlayer.playerType == Player.PlayerType.LocalHuman || Players.GetCurrentPlayerSeat ().currentPlayer.playerType == Player.PlayerType.LocalDebug) {
										if (!Players.current.isDealer) {
												show_fiches = true;
										}
								}
				} else {//Is Online
						if (gameReferee.currentPhase == sc_GameReferee.GamePhases.Playing) {
								if (Players.current.currentBet == 0 || !Players.current.confirmedBet)
										if (Players.GetCurrentPlayerSeat ().currentPlayer.playerType == Player.PlayerType.LocalHuman || Players.GetCurrentPlayerSeat ().currentPlayer.playerType == Player.PlayerType.LocalDebug) {
												if (!Players.current.isDealer) {
														show_fiches = true;
												}
										}
						}
				}
		

				//Visualize fiches
				if (show_fiches) {
						// The first chip stands in for the whole set, so the chips and their
						// anchors are switched on once per showing.
						if (!fichesObjects [0].activeSelf) {
								foreach (var fiche in fichesObjects) {
										fiche.SetActive (true);
										fiche.GetComponent<UIAnchor> ().enabled = true;
								}
						}


						if (Players.current.currentBet > 0) //If player put at least 1 fiche
						{
								int totalBet = 0;
								for (int i = 0; i < Players.players.Count; i++) {
										if (!Players.players [i].isDealer)
												totalBet += Players.players [i].currentBet;
								}
								// How much the non-dealer players still need to stake to equal the
								// dealer's bet. Example: a dealer bet of 1000 and other bets
								// totalling 1000 give 0, so confirm appears even below the minimum
								// bet.
								int missingBetFromTavolo = Players.GetDealer ().currentBet - totalBet;

								if (Players.current.currentBet >= Rules.GetMinBet () || missingBetFromTavolo == 0) {
										button_confirmBet.gameObject.SetActive (true);
								} else {
										button_confirmBet.gameObject.SetActive (false);
								}
								button_cancelBet.gameObject.SetActive (true);
						} else {
								button_confirmBet.gameObject.SetActive (false);
								button_cancelBet.gameObject.SetActive (false);
						}
				} else {
						// Hiding also keys off the first chip's state, and it hides both buttons
						// with the chips.
						if (fichesObjects [0].activeSelf) {
								foreach (var fiche in fichesObjects) {
										fiche.SetActive (false);
								}
								button_confirmBet.gameObject.SetActive (false);
								button_cancelBet.gameObject.SetActive (false);

						}
				}

				// Runs after the show logic, so any active hideIfActive item overrides it and
				// leaves the chips hidden.
				if (gameObject.activeSelf) {
						foreach (var item in hideIfActive) {
								if (item.activeSelf) {
										foreach (var fiche in fichesObjects) {
												fiche.SetActive (false);
										}
								} 
						}
				}

		}
}
