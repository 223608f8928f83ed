/*
 * Holds the per-player state that message handlers and betting code change: money, current bet,
 * type, dealer flag, AI brain and game stats. PlaceBet checks a bet against the player's
 * uncommitted money and against the dealer's cover, then raises currentBet and may animate chips.
 * ChangePlayerType builds an AI brain on a switch to LocalCPU and primes it with every card
 * already shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player {

	private string name_;
	public string onlineID;
    public int playOrder;
	public const int STARTING_DEFAULT_CREDIT_NORMAL = 10000;
	public const int STARTING_DEFAULT_CREDIT_BLUETOOTH = 10000;
	
	public enum PlayerType{LocalHuman, LocalCPU, RemoteHuman, RemoteCPU, LocalDebug}
	
	private PlayerType playerType_;	
	
	/// <summary>
	/// Built by ChangePlayerType. MessageManager feeds it new decks, and also dealt cards when the
	/// player is LocalCPU.
	/// </summary>
	public AIBrain AIBrain;
	/// <summary>
	/// Money already committed to the current hand. PlaceBet treats money minus currentBet as what
	/// is left to bet.
	/// </summary>
	public int currentBet;
	public bool confirmedBet;

    private Moves lastMove_;
	public List<Player> opponents = new List<Player>();

    public Player.HandOutcome lastOutcome;

    public Player(string name, PlayerType playerType, string onlineID = "")
    {
		name_ = name;
		playerType_ = playerType;
		money = Options.playerEnterMoney;
        currentGameStats = new CurrentGameStats();
        this.onlineID = onlineID;
    }

    public string name { get { return name_; } }

    /// <summary>
    /// The constructor overwrites this 300 with Options.playerEnterMoney, because field
    /// initializers run before the constructor body.
    /// </summary>
    public int money = 300;

    public CurrentGameStats currentGameStats;

    public enum HandOutcome { Null, Won, Lose, Passed, Busted };

    public Moves lastMove { get { return lastMove_; } }

    public void SetMove(Moves move)
    {
        lastMove_ = move;
    }

    public enum Moves { Null, Hit, Stand };

    public PlayerType playerType { get { return playerType_; } }

	public bool inPlay = true;
	public bool isDealer;
	public bool isMaster;

    /// <summary>
    /// Same as the full overload with allowNegativeMoney false.
    /// </summary>
    public void PlaceBet(Rules.BetValues betValue, sc_ChipsManager chipManager, float chipsDelay = 0f)
    {
        PlaceBet(betValue, chipManager, chipsDelay, false);
    }
    /// <summary>
    /// A bet is taken only if uncommitted money covers it (unless allowNegativeMoney is set) and
    /// the total of the non-dealer bets stays within the dealer's currentBet (the dealer's own bet
    /// has no such limit). Example: with the dealer at 1000 and others at 900, a 200 bet is refused
    /// with no message. Throws if there is no dealer.
    /// </summary>
    public void PlaceBet(Rules.BetValues betValue, sc_ChipsManager chipManager, float chipDelay, bool allowNegativeMoney)
    {
        if (allowNegativeMoney || money - currentBet >= Rules.GetBetValue(betValue, this))
        {
            int totalBets = 0;
            // The total includes this player's own current bet unless this player is the dealer.
            for (int i = 0; i < Players.players.Count; i++)
            {
                if (!Players.players[i].isDealer)
                {
                    totalBets += Players.players[i].currentBet;
                }
            }
            if (isDealer || totalBets + Rules.GetBetValue(betValue, this) <= Players.GetDealer().currentBet)
            {
                // A dealer's bet raises currentBet but never animates chips, and a null
                // chipManager also skips the animation.
                if (chipManager != null && !isDealer)
                {
                    chipManager.Bet(betValue, this, chipDelay, 1.0f);
                }
                currentBet += Rules.GetBetValue(betValue, this);
            }
        }
    }

	public void ChangePlayerType(PlayerType newPlayerType, sc_GameReferee gameReferee){
		playerType_ = newPlayerType;
		
		// A brain is built only once, and only when a referee is given. Switching away and back
		// keeps the old brain and its memory.
		if (newPlayerType == PlayerType.LocalCPU && AIBrain == null && gameReferee != null) {
			AIBrain = new AIBrain(this, AIProfile.template_high(), gameReferee);
			AIBrain.NewDeck(gameReferee.deck);
			// Primes the new brain with the discard pool and with every card that is visible or
			// turning visible in any player's pool. Covered cards are not recorded.
			foreach (sc_Card card in gameReferee.dumpPool.cards) {
				AIBrain.RemeberPlayedCard(card, false);
			}
			foreach (Player player in Players.players) {
				foreach (sc_Card card in Players.GetPlayerPool(player.name).cards) {
					if (card.currentStatus == sc_Card.CardStatus.Visible || card.currentStatus == sc_Card.CardStatus.FlippingToVisible) {
						AIBrain.RemeberPlayedCard(card, false);
					}
				}
			}

		}
		
		
	}
}

/// <summary>
/// Per-game counters; each Player gets a fresh set from its constructor.
/// </summary>
public class CurrentGameStats
{
    public int creditAtStartOfGame = 0;
    public int setteEMezzo = 0;
    public int setteEMezzoStreak = 0;
    public int sballato = 0;
    public int moneyWon = 0;
}
