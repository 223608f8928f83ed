/*
 * Each frame decides whether the local player may act and shows or hides the Hit and Stand buttons
 * to match, placing them by screen orientation and handedness. The decision reads the game
 * referee's type and phases and the current seat's player. An open in-game settings popup or any
 * active object in hideIfActive hides the buttons even when acting is allowed.
 */
using UnityEngine;

public class sc_GUI_PlayControls : MonoBehaviour {
	public	 sc_GameReferee gameReferee;

	public	 GameObject inGameSettingsPopup;

	public	 UIButton button_Hit;
	public	 UIButton button_Stand;
	public	 sc_ScreenResManager screenResManager;
	public	 Vector2 position_Hit_Portrait_RightHanded;
	public	 Vector2 position_Hit_Landscape_RightHanded;
	public	 Vector2 position_Hit_Portrait_LeftHanded;
	public	 Vector2 position_Hit_Landscape_LeftHanded;
	public	 Vector2 position_Stand_Portrait_RightHanded;
	public	 Vector2 position_Stand_Landscape_RightHanded;
	public	 Vector2 position_Stand_Portrait_LeftHanded;
	public	 Vector2 position_Stand_Landscape_LeftHanded;

	public	 GameObject[] hideIfActive;

	// ========================================================================================

	void Start() {
	
	}

	void Update() {
		//Assign locking checks for the push button
		bool activeCondition = false;

		// Local and Bluetooth games need only the HitStand hand phase and a local human or debug
		// player in the current seat.
		if(gameReferee.gameType == sc_GameReferee.GameType.Local || gameReferee.gameType == sc_GameReferee.GameType.BlueTooth) {
			if(gameReferee.handPhase == sc_GameReferee.HandPhases.HitStand) {
				if(Players.GetCurrentPlayerSeat().currentPlayer.playerType == Player.PlayerType.LocalHuman || Players.GetCurrentPlayerSeat().currentPlayer.playerType == Player.PlayerType.LocalDebug) {
					activeCondition = true;
				}
			}
		}
		else {
			// Every other game type instead needs the Playing phase, a confirmed bet or dealer
			// role for Players.current, no move already sent, and a local human or debug player in
			// the current seat.
			if(gameReferee.currentPhase == sc_GameReferee.GamePhases.Playing) {
				if(Players.current.confirmedBet || Players.current.isDealer) {
					if(!gameReferee.onlineChecks_moveSent) {
						if(Players.GetCurrentPlayerSeat().currentPlayer.playerType == Player.PlayerType.LocalHuman || Players.GetCurrentPlayerSeat().currentPlayer.playerType == Player.PlayerType.LocalDebug) {
							activeCondition = true;
						}
					}
				}
			}
		}

		//pusblic controls availability
		if(activeCondition == true) {
			if(inGameSettingsPopup.activeSelf == false) {
				button_Hit.gameObject.SetActive(true);
				button_Stand.gameObject.SetActive(true);
			}
			else {
				button_Hit.gameObject.SetActive(false);
				button_Stand.gameObject.SetActive(false);
			}

			// Positions are reassigned on every frame the player may act, so an orientation or
			// handedness change applies on the next Update even while the settings popup keeps the
			// buttons hidden.
			if(screenResManager.currentMode == sc_ScreenResManager.ScreenMode.Portrait) {
                if(Options.handMode == Options.HandMode.RightHanded) {
					button_Hit.gameObject.transform.localPosition = position_Hit_Portrait_RightHanded;
					button_Stand.gameObject.transform.localPosition = position_Stand_Portrait_RightHanded;						
				}
				else {
					button_Hit.gameObject.transform.localPosition = position_Hit_Portrait_LeftHanded;
					button_Stand.gameObject.transform.localPosition = position_Stand_Portrait_LeftHanded;						
				}
			}
			else {
                if(Options.handMode == Options.HandMode.RightHanded) {
					button_Hit.gameObject.transform.localPosition = position_Hit_Landscape_RightHanded;
					button_Stand.gameObject.transform.localPosition = position_Stand_Landscape_RightHanded;						
				}
				else {
					button_Hit.gameObject.transform.localPosition = position_Hit_Landscape_LeftHanded;
					button_Stand.gameObject.transform.localPosition = position_Stand_Landscape_LeftHanded;						
				}	
			}


			if(gameObject.activeSelf == true) {
				// Checked last so it overrides the settings-popup result: a single active entry is
				// enough to hide both buttons.
				for(int a = 0; a < hideIfActive.Length; a++) {
					if(hideIfActive[a].activeSelf == true) {
						button_Hit.gameObject.SetActive(false);
						button_Stand.gameObject.SetActive(false);
					}
				}
			}
		}
		else {
			// When the player may not act, both buttons are hidden whatever the popup or
			// orientation.
			button_Hit.gameObject.SetActive(false);
			button_Stand.gameObject.SetActive(false);
		}
	}
}
