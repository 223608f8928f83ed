using UnityEngine;

/// <summary>
/// Button that will trigger an input move mod for the current player seat
/// </summary>
public class sc_Button_PlayerMove : MonoBehaviour {

    public MoveModifier moveModifier;   //Modifier of the button
    public sc_PlayerSeat playerSeat;    //Reference to the player seat of the current player
    public sc_Deck deck;                //Reference to the main game deck


    /// <summary>
    /// -1 means no hit is being timed.
    /// </summary>
    private float timer_ClickDelay = -1f;
    private const float DELAY_BETWEEN_HIT_CLICKS_MIN = 0.7f;
    private const float DELAY_BETWEEN_HIT_CLICKS_MAX = 1.5f;

    // Use this for initialization
    void Start() {

    }

    void Update() {
        if (timer_ClickDelay != -1f) {
            timer_ClickDelay += Time.deltaTime;
            // Once 1.5 s pass, the throttle is off, so the next hit counts as the first.
            if (timer_ClickDelay >= DELAY_BETWEEN_HIT_CLICKS_MAX) {
                timer_ClickDelay = -1f;
            }
        }
    }

    /// <summary>
    /// Check and apply the modifier for the current player seat
    /// </summary>
    void OnClick() {
        //Enabled bool check is used because unity cannot disable colliders and monobehaviours also.

        if (this.enabled) {
            playerSeat = Players.GetCurrentPlayerSeat();
            switch (moveModifier) {
                case sc_Button_PlayerMove.MoveModifier.Hit:
                    bool found = false;
                    //Check if any are moving otherwise hit
                    for (int i = 0; !found && i < deck.cards.Count; i++) { if (deck.cards[i].GetComponent<sc_Lerper>().enabled) found = true; }
                    // No hit is allowed while any card's Lerper is enabled.
                    if (!found) {
                        // Hits must be more than 0.7 s apart. Example: a click at 0.5 s is dropped
                        // and a click at 0.8 s goes through.
                        if (timer_ClickDelay == -1 || timer_ClickDelay > DELAY_BETWEEN_HIT_CLICKS_MIN) {
                            playerSeat.currentPlayer.SetMove(Player.Moves.Hit);
                            timer_ClickDelay = 0;
                        }
                    }
                    break;
                case sc_Button_PlayerMove.MoveModifier.Stand:
                    // Stand is not throttled.
                    playerSeat.currentPlayer.SetMove(Player.Moves.Stand);
                    break;
                default:
                    break;
            }
        }

    }

    /// <summary>
    /// Hit or stand
    /// </summary>
    public enum MoveModifier {
        Hit,        //Hit the deck
        Stand,      //Status; Do not allow any income move, wait for other players
    }
}
