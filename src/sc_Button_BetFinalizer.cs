using UnityEngine;

/// <summary>
/// Button that will finalize or cancel the bet, based on modifier
/// </summary>
public class sc_Button_BetFinalizer : MonoBehaviour {

    public sc_Button_BetFinalizer.BetModifier betModifier;      //Modifier of the button
    public sc_PlayerSeat playerSeat;                            //Reference to the running player seat
    
    // Use this for initialization
    void Start() {
    }

    /// <summary>
    /// On a button click, check and apply the modifier content to the player seat
    /// </summary>
    void OnClick() {

        // The seat is read again on every click, which overwrites the inspector reference. A null
        // current player makes this throw.
        playerSeat = Players.GetCurrentPlayerSeat();

        // Clicks can still arrive while the component is disabled, so enabled gates them.
        if (this.enabled) {
            sc_ChipsManager chipsManager;
            switch (betModifier) {
                case sc_Button_BetFinalizer.BetModifier.ConfirmBet:
                    //Confirm the bet, do not allow other changes and set the bet spot active
                    playerSeat.currentPlayer.confirmedBet = true;

                    //Display the chips with a movement to the bet spot
                    chipsManager = Players.GetCurrentPlayerSeat().GetComponentInChildren<sc_ChipsManager>();

                    // The bet is split into chips, with one Bet call per chip and the third
                    // argument growing with the chip's index.
                    System.Collections.Generic.List<Rules.BetValues> displayBetChips = chipsManager.GetFichesToAmount(playerSeat.currentPlayer.currentBet);
                    for (int i = 0; i < displayBetChips.Count; i++) {
                        chipsManager.Bet(displayBetChips[i], playerSeat.currentPlayer, i * 1, 1);
                    }


                    break;
                case sc_Button_BetFinalizer.BetModifier.CancelBet:
                    //Cancel the bet, enabling changes and disabled the back spot
                    playerSeat.currentPlayer.confirmedBet = false;
                    // The amount is zeroed along with the chips, so a later confirm starts from 0.
                    playerSeat.currentPlayer.currentBet = 0;

                    //Destroy the chips
                    chipsManager = playerSeat.GetComponentInChildren<sc_ChipsManager>();
                    chipsManager.ClearBets();

                    break;
                default:
                    break;
            }
        }

    }

    /// <summary>
    /// Confirm or cancel the current Player's bet
    /// </summary>
    public enum BetModifier {
        ConfirmBet,     //Confirm the Player's bet
        CancelBet,      //Cancel the Player's bet
    }
}
