using System;
using UnityEngine;

/// <summary>
/// Represents and helds all the game rules that are of 
/// global nature.
/// The rules can (and might be) changed according 
/// to game options and customisations
/// </summary>
public static class Rules {

    public static int playersNumber;
    public enum BetValues
    {
        Min,
        Low,
        Mid,
        High,
        AllIn,
    }

    public const int TABLE_ENTRY_LOW = 1000;
    public const int TABLE_ENTRY_MID = 5000;
    public const int TABLE_ENTRY_HIGH = 10000;
    public const int TABLE_MINBET_LOW = 100;
    public const int TABLE_MINBET_MID = 500;
    public const int TABLE_MINBET_HIGH = 1000;
    /// <summary>
    /// Chip values indexed by BetValues order Min to High; AllIn does not use this table.
    /// </summary>
    public static int[] betValues = { 10, 20, 30, 40, 50};

    public const float BUST_SCORE = 7.5f;

    public static float CalculateHandValue(sc_CardPool cardPool, bool considerOnlyVisibleCards) {
        float sum = 0;
        bool jollyCard = false;
        foreach(sc_Card card in cardPool.cards) {
            if (!considerOnlyVisibleCards || card.currentStatus == sc_Card.CardStatus.Visible || card.currentStatus == sc_Card.CardStatus.FlippingToVisible) {
                bool jr;
                sum+= CalculateCardValue(card, out jr);
                if (jr) {
                    jollyCard = true;
                }
            }
        }
    
        if (jollyCard) {
            // Try to assign a value... if not 0.5
            float newValue = Math.Min(BUST_SCORE - sum, 7f);
            if (newValue <= 0) {
                newValue = 0.5f;
            }
            if (newValue >= 0.5f && newValue <= 7f && newValue != 0.5f) {
                // Truncation keeps the wildcard at a whole number, so a 0.5 remainder is left for
                // the rest of the hand.
                newValue = (int)newValue;
            }
            sum += newValue;
        }
    
        return sum;
    }
    public static float CalculateCardValue(sc_Card card, out bool JollyCard) {
        JollyCard = false;
        switch(card.symbol) {
        case sc_Card.Symbols.Fante:                                        // matto
            return 0.5f;
        case sc_Card.Symbols.Cavallo:                                      // semola
            return 0.5f;
        case sc_Card.Symbols.Re:                                           // re
            if (card.suit == sc_Card.Suits.Denari) {
                JollyCard = true;
                // Returns 0 here; CalculateHandValue adds the wildcard value afterwards.
                return 0;
            } else {
                return 0.5f;
            }
        case sc_Card.Symbols.Ace:                                          // 1
            return 1;
        case sc_Card.Symbols.Two:                                          // 2
            return 2;
        case sc_Card.Symbols.Three:                                        // 3
            return 3;
        case sc_Card.Symbols.Four:                                         // 4
            return 4;
        case sc_Card.Symbols.Five:                                         // 5
            return 5;
        case sc_Card.Symbols.Six:                                          // 6
            return 6;
        case sc_Card.Symbols.Seven:                                        // 7
            return 7;
        }
        return 0;
    }

    /// <summary>
    /// Deermines if the player is busted, that is > 7 1/2
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance has busted the specified player; otherwise, <c>false</c>.
    /// </returns>
    /// <param name='player'>
    /// Player loose.
    /// </param>
    public static bool HasBusted(Player player) {
        if (Rules.CalculateHandValue(Players.GetPlayerSeat(player.name).cardPool, false) > BUST_SCORE) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Determines if the specified player beats the dealer
    /// </summary>
    public static bool BeatsDealer(Player player) {
        // The checks run in order: a dealer bust, a higher unbusted hand, then a two-card 7.5 that
        // contains the Re di Denari. A tie on a plain 7.5 goes to the dealer.
        if (HasBusted(Players.GetDealer()) && !HasBusted(player)) { // Se il banco sballa 
            return true;
        } else if (!HasBusted(player) && Rules.CalculateHandValue(Players.GetPlayerSeat(player.name).cardPool, false) > Rules.CalculateHandValue(Players.GetPlayerSeat(Players.GetDealer().name).cardPool, false)) { // Se tu non sballi e hai punteggio maggiore del banco
            return true;
        } else if ((Rules.HasSetteEMezzoReale(player))) { // Sette e mezzo reale
            
            foreach (sc_Card c in Players.GetPlayerSeat(player.name).cardPool.cards) {
                if (c.symbol == sc_Card.Symbols.Re && c.suit == sc_Card.Suits.Denari) {
                    if (!Rules.HasSetteEMezzoReale(Players.GetDealer())) {
                        return true;
                    } else {
                        return false;
                    }
                    
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Determines if the player has a set e mezzo hand
    /// </summary>
    public static bool HasSetteEMezzo(Player player) {
        if (Rules.CalculateHandValue(Players.GetPlayerSeat(player.name).cardPool, false) == BUST_SCORE) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Determines if the player has a set e mezzo reale hand
    /// </summary>
    public static bool HasSetteEMezzoReale(Player player) {
        // A reale hand is 7.5 made with exactly two cards.
        if (Rules.HasSetteEMezzo(player) && Players.GetPlayerSeat(player.name).cardPool.cards.Count == 2) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Gets a bet value
    /// </summary>
    /// <param name="betValue"></param>
    /// <returns></returns>
    public static int GetBetValue(BetValues betValue, Player player = null) {
        switch (betValue) {
			case BetValues.Min:
				return betValues[0];
			case BetValues.Low:
				return betValues[1];
			case BetValues.Mid:
				return betValues[2];
			case BetValues.High:
				return betValues[3];
            case BetValues.AllIn:
              int playersBet = 0;
              for (int i = 0; i < Players.players.Count; i++)
              {
                  if (!Players.players[i].isDealer)
                  {
                      playersBet += Players.players[i].currentBet; 
                  }
                  
              }
                // All-in is capped by the player's remaining money and by the dealer's stake that
                // other players have not yet covered.
                return Math.Min(player.money - player.currentBet, Players.GetDealer().currentBet - playersBet);
		}
        return 0;

		
	}
    
    public static int GetMinBet() {
        // Twice the Min tier; with the default table that is 20.
        return GetBetValue(BetValues.Min, null) * 2;
    }

}
