/*
 * Holds online-session data keyed by string IDs: joined players, bots, deck, card distribution,
 * dealer, outcomes, winnings and balances. The collections start null.
 */
using System.Collections.Generic;

public class WarpConnectorCache {
    public bool newDeck;
    public List<Player> joinedPlayers;
    public List<string> botIDs;
    public string deckID = string.Empty;
    public Dictionary<string, List<string>> cardDistribution;
    public string newDealerID = string.Empty;
    public Dictionary<string, Player.HandOutcome> playersOutcome;
    public Dictionary<string, int> amountWon;
    public Dictionary<string, int> playersMoney;
}
