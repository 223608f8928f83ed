using UnityEngine;

/// <summary>
/// Button that will change the amount predisposed to a bet
/// </summary>
public class sc_Button_Fiche : MonoBehaviour {

    public Rules.BetValues betValue;        //The betValue associated to the button, used in the add/sub currentBet in the PlayerSeat referenced
    public sc_ChipsManager chipsManager;    //Reference to the relative chips Manager
    public BouncyScale pressEffect;
    private bool pressed = false;

    // Use this for initialization
    void Start() {
    }

    void Update() {
        // The press effect runs every frame until mouse button 0 is released.
        if(pressed) {
            pressEffect.Go();
            if(!Input.GetMouseButton(0)) {
                pressed = false;
                pressEffect.enabled = false;
            }
        }
    }

    /// <summary>
    /// On a button click, invoke the method for the player to store the amount in the fiche bet value
    /// </summary>
    void OnClick() {
        if (this.enabled) {
            // Only local human or debug players can bet through the chip buttons.
            if (Players.GetCurrentPlayerSeat().currentPlayer.playerType == Player.PlayerType.LocalHuman || Players.GetCurrentPlayerSeat().currentPlayer.playerType == Player.PlayerType.LocalDebug) {
                Players.current.PlaceBet(betValue, null, 0f);
            }
        }
    }

    void OnPress() {
        pressed = true;
        pressEffect.enabled = true;
    }
}
