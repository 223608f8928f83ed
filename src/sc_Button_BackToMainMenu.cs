using UnityEngine;

/// <summary>
/// Button that will exit the game status and go back to the main menu
/// </summary>
public class sc_Button_BackToMainMenu : MonoBehaviour {

    public sc_GameReferee gameReferee;              //Reference to the game referee
    public sc_ScreenResManager screenResManager;    //Reference to the screen resolution manager in the scene
    private static int backCount = 0;               //Counter of times gone back to the menu

    // Use this for initialization
    void Start() {
    }

    /// <summary>
    /// On a button click, destroy the core contents and go back to the main menu, showing the needed content
    /// </summary>
    void OnClick() {

        //If no game was played restore the backup credit (unless the match is still in its initial setup, before the entry fee was taken), else give back the dealer's bet to a local dealer
        if (gameReferee.gameType != sc_GameReferee.GameType.BlueTooth) {
            // 10000 is used when no credit is stored. Bluetooth matches skip all credit changes.
            int credit = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);
            if (gameReferee.numberOfGames == 0 && gameReferee.currentPhase != sc_GameReferee.GamePhases.InitialSetup) {
                BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, BetterPrefs.GetInt(AppData.Prefs.BackupCredit, 0), true);
                App42Manager.SendSingleStatToStorage(AppData.Prefs.Credit_Normal, BetterPrefs.GetInt(AppData.Prefs.BackupCredit, 0));
            }
            else {
                // The dealer's bet is refunded only when the local player is the dealer and the
                // match is not online.
                if (Players.GetOccupiedSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer) != null)
                    if (Players.GetOccupiedSeatOfType(sc_PlayerSeat.SeatType.CurrentPlayer).currentPlayer.isDealer && gameReferee.gameType != sc_GameReferee.GameType.Online) {
                        credit += Players.GetDealer().currentBet;
                        BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, credit, true);
                        App42Manager.SendSingleStatToStorage(AppData.Prefs.Credit_Normal, credit);
                    }
            }
        }

        //Clear all player seatss
        Players.ClearPlayerSeats();

        //If the game is online
        //Unsubscribe from the room finder and leave the room
        if (gameReferee.gameType == sc_GameReferee.GameType.Online && AppWarpManager.WC != null) {
            // The client unsubscribes from the room before leaving it and then disconnects.
            AppWarpManager.WC.UnsubscribeRoom(AppWarpManager.CurrentRoomID);
            AppWarpManager.LeaveRoom();

            //If the game is ended, disconnect from service 
            AppWarpManager.Disconnect();
        }

        // Any count modulo 1 is 0, so the interstitial shows on every return.
        if (backCount % 1 == 0) {
            UIManager.ShowInterstitial();
        }
        backCount++;
        //Destroy the game
        UIManager.GoBackToMainMenu(true, UIManager.SubPage.None);
    }

}
