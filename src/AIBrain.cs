using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Implements machine intelligence for a game player,
/// which is AIProfile-controlled and AIRairoot driven.
/// It contains all the routines to calculate AI moves 
/// and know how to act wirhing the game environment
/// </summary>
public class AIBrain {

    // Private fields
    AIProfile profile_;
    /// <summary>
    /// Cards this AI believes are still in the deck; reset by NewDeck and shrunk by
    /// RemeberPlayedCard, so a forgotten card keeps counting toward the odds.
    /// </summary>
    List<sc_Card> knowledge_CardsInDeck;
    List<sc_Card> knowledge_CardsPlayed;
    sc_GameReferee gameReferee;
    Player owner_;
    float moveDelay; // probability related on the level of delay for move decisions
	// Constructors
	public AIBrain(Player owner, AIProfile profile, sc_GameReferee gameReferee) {
		profile_ = profile;
		knowledge_CardsInDeck = new List<sc_Card>();
		knowledge_CardsPlayed = new List<sc_Card>();
		this.gameReferee = gameReferee;
        owner_ = owner;
        // Initial delay is uniform in [moveDelay - range, moveDelay + range]; with defaults 1 and
        // 0.2 that is 0.8 to 1.2 seconds.
        moveDelay = profile_.moveDelay + (float) (-profile_.moveDelay_range + new System.Random().NextDouble() * profile_.moveDelay_range * 2);
	}	
	public Player owner {
		get { return owner_;}
	}
	
	/// <summary>
	/// External message handlers. This enable interaction with external objects or entities
	/// </summary>
	public void Update(float elapsedTime) {
		// The AI acts only on its own turn and only while the referee is in the Playing phase;
		// otherwise the delay does not count down.
		if (Players.current == owner_ && gameReferee.currentPhase == sc_GameReferee.GamePhases.Playing) {
  
			// A decision is taken only once the countdown reaches zero, after which a fresh random
			// delay is drawn.
			if (moveDelay <= 0) {
              switch(gameReferee.gameType) {
                  case sc_GameReferee.GameType.Local:
            		// if I'm playing in a Standard Game Mode
            		switch (gameReferee.handPhase) {
            			case sc_GameReferee.HandPhases.WaitingBet:
                            if (!owner_.confirmedBet)
                            {
                             // calc bet
                                List<Rules.BetValues> bets = CalculateBet();
                                sc_ChipsManager fm = Players.GetPlayerSeat(owner_.name).GetComponentInChildren<sc_ChipsManager>();

                                // Sum the chosen bet tiers into one amount so it can be clamped
                                // before chips are placed.
                                int tempBetVal = 0;
                                for(int i = 0; i < bets.Count; i++)
                                {
                                    tempBetVal += Rules.GetBetValue(bets[i], null);
                                }

                                // GetMinBet is twice the Min tier, so with the default table this
                                // floor is 20.
                                if (tempBetVal < Rules.GetMinBet())
                                {
                                    tempBetVal = Rules.GetMinBet();
                                }

                                int otherPlayersBet = 0;
                                for(int i = 0; i < Players.players.Count; i++)
                                {
                                    if(!Players.players[i].isDealer)
                                    {
                                        otherPlayersBet += Players.players[i].currentBet;
                                    }
                                }

                                // Cap the bet at what the dealer has put up minus what other
                                // players already staked; if others have covered it, the cap can
                                // reach zero or below.
                                if(tempBetVal > Players.GetDealer().currentBet - otherPlayersBet)
                                { // do not let the player bet more than the dealer, or breaks the game logic
                                    tempBetVal = Players.GetDealer().currentBet - otherPlayersBet;
                                }

                                // Re-express the clamped amount as chips; each chip is placed one
                                // second after the previous one.
                                bets = fm.GetFichesToAmount(tempBetVal);
                                for (int i = 0; i < bets.Count; i++)
                                {
                                    owner_.PlaceBet(bets[i], fm, i * 1f, true);
                                }

                                // If nothing was placed, for example because the cap was zero, two
                                // Min chips are forced so the player never confirms an empty bet.
                                if(owner_.currentBet == 0)
                                {
                                    owner_.PlaceBet(Rules.BetValues.Min, fm, 0, true);
                                    owner_.PlaceBet(Rules.BetValues.Min, fm, 0.8f, true);
                                }

                                // Marking the bet confirmed stops the bet phase from running again
                                // for this player.
                                owner_.confirmedBet = true;
                            }
            			break;
            			case sc_GameReferee.HandPhases.HitStand:
            				// Only move when no move is pending, so one decision is made per turn.
            				if (owner_.lastMove == Player.Moves.Null) {
								// Call AI function to make his moves
								owner_.SetMove(CalculateNextMove(owner_.isDealer));
							}
            				break;
            		}
            		moveDelay = profile_.moveDelay + (float) (-profile_.moveDelay_range + new System.Random().NextDouble() * profile_.moveDelay_range * 2); // calcolo nuovo delay casuale
                      break;
                  default:
            		// In non-Standard modes the dealer never bets; a player who already has a
            		// stake skips straight to confirming.
            		if (!owner_.confirmedBet && !owner_.isDealer)
                    {
                        if (owner_.currentBet == 0)
                        {
                            // calc bet
                            List<Rules.BetValues> bets = CalculateBet();
                            sc_ChipsManager fm = Players.GetPlayerSeat(owner_.name).GetComponentInChildren<sc_ChipsManager>();

                            int tempBetVal = 0;
                            for (int i = 0; i < bets.Count; i++)
                            {
                                tempBetVal += Rules.GetBetValue(bets[i], null);
                            }

                            if (tempBetVal < Rules.GetMinBet())
                            {
                                tempBetVal = Rules.GetMinBet();
                            }

                            int otherPlayersBet = 0;
                            for (int i = 0; i < Players.players.Count; i++)
                            {
                                if (!Players.players[i].isDealer)
                                {
                                    otherPlayersBet += Players.players[i].currentBet;
                                }
                            }

                            if (tempBetVal > Players.GetDealer().currentBet - otherPlayersBet)
                            { // do not let the player bet more than the dealer, or breaks the game logic
                                tempBetVal = Players.GetDealer().currentBet - otherPlayersBet;
                            }

                            bets = fm.GetFichesToAmount(tempBetVal);
                            for (int i = 0; i < bets.Count; i++)
                            {
                                owner_.PlaceBet(bets[i], fm, i * 1f, true);
                            }

                            if (owner_.currentBet == 0)
                            {
                                owner_.PlaceBet(Rules.BetValues.Min, fm, 0, true);
                                owner_.PlaceBet(Rules.BetValues.Min, fm, 0.8f, true);
                            }
                        }
            			owner_.confirmedBet = true;
            		} else {
                        if (owner_.lastMove == Player.Moves.Null) {
							// Call AI function to make his moves
							owner_.SetMove(CalculateNextMove(owner_.isDealer));
						}
            		}
            		// if I'm playing in an Luegetsu Game Mode
            		moveDelay = profile_.moveDelay + (float) (-profile_.moveDelay_range + new System.Random().NextDouble() * profile_.moveDelay_range * 2); // calcolo nuovo delay casuale
            	break;
              }
			} else {
				// Count the delay down by real frame time until the next decision.
				moveDelay-=elapsedTime;
			}
		}
	}
	
	/// <summary>
	/// Calculates how much the player wants to bet, using AI procedure
	/// </summary>
	/// <returns>
	/// The bet.
	/// </returns>
	List<Rules.BetValues> CalculateBet() {
		
		List<Rules.BetValues> bets = new List<Rules.BetValues>(); 
		
		// Returns bet tiers, not amounts; callers sum them with Rules.GetBetValue. The Random
		// policy returns an empty list.
		switch (profile_.betPolicy) {
			case AIProfile.BetPolicy.PlayMin:
				// Always bet minimum
				bets.Add(Rules.BetValues.Min);
				break;
			case AIProfile.BetPolicy.Random:
				// Bet a random amount 
				
				break;
			case AIProfile.BetPolicy.CalculateOdds:
				// AI calculated bet
				float bustProb = CalculateBustProbability();
				float winProb = CalculatePerfectScoreProbability();
				
				// Both the win check and the bust check can add a tier, so the result may hold two
				// entries that get summed.
				if (winProb >= profile_.MIN_WIN_ACCEPTANCE) {
					// Try to bet a lot
					if (UnityEngine.Random.Range(0f,1f) < profile_.BLUFF_PROBABILITY) {
						if (UnityEngine.Random.Range(0f,1f) < 0.8f) {
							bets.Add(TryBet(Rules.BetValues.Mid));
						} else {
							bets.Add(TryBet(Rules.BetValues.Low));
						}
					} else {
						bets.Add(TryBet(Rules.BetValues.High));
					} 
				} 
				if (bustProb >= profile_.MAX_RISK_ACCEPTANCE) {
					// I'm risky, So I try to bet low
					if (UnityEngine.Random.Range(0f,1f) < profile_.BLUFF_PROBABILITY) {
						if (UnityEngine.Random.Range(0f,1f) < 0.8f) {
							bets.Add(TryBet(Rules.BetValues.Low));
						} else {
							bets.Add(TryBet(Rules.BetValues.Mid));
						}
					} else {
						bets.Add(TryBet(Rules.BetValues.Min));
					}
				} else {
					
					if (UnityEngine.Random.Range(0f, 1f) < profile_.BLUFF_PROBABILITY) {
						if (UnityEngine.Random.Range(0f,1f) < 0.8f) {
							bets.Add(TryBet(Rules.BetValues.Mid));
						} else {
							bets.Add(TryBet(Rules.BetValues.Low));
						}
					} else {
						if (UnityEngine.Random.Range(0f,1f) < 0.5f) {
							bets.Add(TryBet(Rules.BetValues.Mid));
						} else if (UnityEngine.Random.Range(0f,1f) < 0.5f) {
							bets.Add(TryBet(Rules.BetValues.High));
						} else {
							bets.Add(TryBet(Rules.BetValues.Low));
						}
					}
				}
				
				// Never return an empty list under CalculateOdds.
				if (bets.Count == 0) {
					bets.Add(Rules.BetValues.Min);
				}
				break;

            case AIProfile.BetPolicy.OldSetteEMezzoGame:
                int totalAmount;
                // bet rate cost on base of the precentage of the player money
                if (owner_.money > Rules.GetMinBet() * 2)
                {
                    // when his money is robust, he is possible to carefully think on how much he will bet
                    float amountBetRate = getBetK(Players.GetPlayerPool(owner_.name).cards[0]);
                    // Stake a card-dependent fraction of money, with a floor at the table minimum.
                    // With betK 1, a 7 as first card and 1000 money, that is 300.
                    totalAmount = (int)Mathf.Round(Mathf.Max(amountBetRate * owner_.money, Rules.GetMinBet()));
                } else
                {
                    // when his money is not more that 2 bet shot, he will bet all his money to follow suit
                    float amountBetRate = getBetK(Players.GetPlayerPool(owner_.name).cards[0]) * 3;
                    // A short stack triples the rate but caps at all money, with a floor of three
                    // minimum bets or all money, whichever is smaller.
                    totalAmount = (int)Mathf.Round(Mathf.Max(Mathf.Min(amountBetRate * owner_.money, owner_.money), Mathf.Min(owner_.money, 3 * Rules.GetMinBet())));
                }

                sc_ChipsManager chipsManager = Players.GetPlayerSeat(owner_.name).GetComponentInChildren<sc_ChipsManager>();
                bets = chipsManager.GetFichesToAmount(totalAmount);
			break;
		}
		 
		return bets;
	}
	
	/// <summary>
	/// Calculates the next move to make
	/// </summary>
	/// <returns>
	/// The move made
	/// </returns>
	Player.Moves CalculateNextMove(bool dealer) {

        // Temp variable storing all current attempts
		float risk = CalculateBustProbability();
		float win  = CalculatePerfectScoreProbability();
        
        Debug.Log("AI -> Prob. to bust: " + risk + " Prob. to 7 e 1/2: " + win);
        
        // When the cheat roll succeeds, the real top card overrides the estimated odds with
        // certainty.
        sc_Card nextCard = ForeseeNextCard();
        if (nextCard != null)
        {
            bool b;
            float val = Rules.CalculateHandValue(Players.GetPlayerSeat(owner_.name).cardPool, false);
            float ncv = Rules.CalculateCardValue(nextCard, out b);
            
            // Knowing the next card busts forces risk to 1; knowing it lands exactly on 7.5 forces
            // win to 1.
            if (val + ncv > 7.5f)
            {
                risk = 1;
            }
            else if (val + ncv == 7.5f)
            {
                win = 1;
            }
        }
	        
		if (!dealer) {
            // Low hands hit with decreasing chance: always at 0.5 or less, then 90%, 60%, 50%, 25%
            // and 20% up to 5.
            if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 0.5)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 1 && UnityEngine.Random.Range(0f, 1f) <= 0.9)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 2 && UnityEngine.Random.Range(0f, 1f) <= 0.6)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 3 && UnityEngine.Random.Range(0f, 1f) <= 0.5)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 4 && UnityEngine.Random.Range(0f, 1f) <= 0.25)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 5 && UnityEngine.Random.Range(0f, 1f) <= 0.2)
            {
                return Player.Moves.Hit;
            }
            else if (risk == 0)
            {
                return Player.Moves.Hit;
            }
            else if (win == 1)
            {
                return Player.Moves.Hit;
            }

            if (risk > win)
            {
				if (risk < profile_.MAX_RISK_ACCEPTANCE) {
					return Player.Moves.Hit;
				} else if (win >= profile_.MIN_WIN_ACCEPTANCE) {
                    return Player.Moves.Hit;
				}
			} else {
				// When winning is likelier than busting, the risk ceiling is raised by
				// DARE_FACTOR; with 0.52 and 0.1 the ceiling is 0.572.
				if (risk < profile_.MAX_RISK_ACCEPTANCE * (1+profile_.DARE_FACTOR)) {
                    return Player.Moves.Hit;
				}
			}
		} else {
            if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 0.5)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 1 && UnityEngine.Random.Range(0f, 1f) <= 0.9)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 2 && UnityEngine.Random.Range(0f, 1f) <= 0.6)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 3 && UnityEngine.Random.Range(0f, 1f) <= 0.5)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 4 && UnityEngine.Random.Range(0f, 1f) <= 0.25)
            {
                return Player.Moves.Hit;
            }
            else if (Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false) <= 5 && UnityEngine.Random.Range(0f, 1f) <= 0.2)
            {
                return Player.Moves.Hit;
            }

            bool playerIsFaster = true;
            bool canBeatHim = true;
            int bustedBets = 0;
            int sempersurvivedBets = 0;
            foreach (Player pl in owner_.opponents) {
                 bool firstIsJolly;
                 // An opponent's hand minus its first card is compared with the dealer's full
                 // hand. canBeatHim stays true only if every opponent's value exceeds the
                 // dealer's, and it is also true with no opponents.
                 if (Rules.CalculateHandValue(Players.GetPlayerPool(pl.name), false) - Rules.CalculateCardValue(Players.GetPlayerPool(pl.name).cards[0], out firstIsJolly) > Rules.CalculateHandValue(Players.GetPlayerPool(owner_.name), false))
                 {
                     playerIsFaster = false;
                 }
                 else
                 {
                     canBeatHim = false;
                 }

                 if(Rules.HasBusted(pl))
                 {
                     bustedBets += pl.currentBet;
                 } else
                 {
                     sempersurvivedBets += pl.currentBet;
                 }
            }
            
            // The dealer hits whenever it is behind every opponent.
            if(canBeatHim)
            {
                
                return Player.Moves.Hit;
            } else if (sempersurvivedBets > bustedBets)
            {
                if (risk > profile_.MAX_RISK_ACCEPTANCE)
                {
                    if (win >= profile_.MIN_WIN_ACCEPTANCE) {
                        return Player.Moves.Hit;
                    }
                    return Player.Moves.Stand;
                }
                else
                {
                    return Player.Moves.Hit;
                }
            } else
            {
                // Otherwise the dealer is cautious: the ceiling drops by DARE_FACTOR, so 0.52
                // becomes 0.468.
                if(risk > profile_.MAX_RISK_ACCEPTANCE * (1 - profile_.DARE_FACTOR)) {
                    return Player.Moves.Stand;
                } else
                {
                    return Player.Moves.Hit;
                }
            }
        }
        return Player.Moves.Stand;
    }

    /// <summary>
    /// Calculates the probability to bust, based on the deck contents and
    /// AI knowledge about the cards currently played
    /// </summary>
    /// <returns></returns>
    float CalculateBustProbability() {
        
        // Bust odds are busting cards over remembered deck size. An empty memory deck gives 0/0,
        // which is NaN in float, not an exception.
        float probability = 0;
        int bustingCardsCount = 0;
        
        // Recuperare la mano attuale
        float currentHandValue = Rules.CalculateHandValue(Players.GetPlayerSeat(owner_.name).cardPool, false);
        
        // Contare quante carte che mi fanno sballare ho nel mazzo
        for (int i = 0; i < knowledge_CardsInDeck.Count; i++) {
            bool jollyCard;
            float cardValue = Rules.CalculateCardValue(knowledge_CardsInDeck[i], out jollyCard); 
            if (currentHandValue + cardValue > 7.5) {
                bustingCardsCount++;
            }
        }
        
        // Dividere per il numero di carte nel mazzo 
        probability = (float)bustingCardsCount / knowledge_CardsInDeck.Count;
        
        return probability;
    }
    
    /// <summary>
    /// Calculates the probability to score a perfect score, based on the deck contents and
    /// AI knowledge about the cards currently played
    /// </summary>
    /// <returns></returns>
    float CalculatePerfectScoreProbability() {
        
        float probability = 0;
        int perfectScoreCardsCount = 0;

        // Recuperare la mano attuale
        float currentHandValue = Rules.CalculateHandValue(Players.GetPlayerSeat(owner_.name).cardPool, false);

        // Contare quante carte che mi fanno fare il punteggio  ho nel mazzo
        for (int i = 0; i < knowledge_CardsInDeck.Count; i++) {
            bool isAJollyCard;
            float cardValue = Rules.CalculateCardValue(knowledge_CardsInDeck[i], out isAJollyCard); 
            // Exact float equality is enough here because every card value is a whole number or
            // 0.5.
            if (currentHandValue + cardValue == 7.5) {
                perfectScoreCardsCount++;
            }
        }
        
        // Dividere per il numero di carte nel mazzo 
        probability = (float)perfectScoreCardsCount / knowledge_CardsInDeck.Count;
        
        return probability;
    }
    
    /// <summary>
    /// Peeks at the real top card with probability CHEAT_PROBABILITY; returns null otherwise.
    /// </summary>
    sc_Card ForeseeNextCard()
    {
        // Probability of true foreseeing
        if(new System.Random().NextDouble() <= profile_.CHEAT_PROBABILITY)
        {
            return gameReferee.deck.cardPool.GetFirstCard();
        }

        return null;
    }
    
    /// <summary>
    /// Makes the AI store the current deck in his memory for counting 
    /// cards
    /// </summary>
    /// <param name="deck"></param>
    public void NewDeck(sc_Deck deck) {
        // Copies the deck's list so later removals do not touch the actual deck.
        knowledge_CardsInDeck = new List<sc_Card>(deck.cards);
    }
    
    /// <summary> 
    /// Makes the AI remember... possibly
    /// </summary>
    /// <param name="card"></param>
    /// <param name="considerPlayerSkill"></param>
    public void RemeberPlayedCard (sc_Card card, bool considerPlayerSkill) {
		// With considerPlayerSkill set, the card may be forgotten and stays counted in the memory
		// deck.
		if (!considerPlayerSkill || new System.Random().NextDouble() <= profile_.CARD_REMEMBER_PROBABILITY) {
			knowledge_CardsPlayed.Add(card); // AI remembers it was played
			knowledge_CardsInDeck.Remove(card); // Remove it from the virual memory deck
			// If Skill is considered, the AI can relay forget a played card
		}
    }

	/// <summary>
	/// Steps down AllIn→High→Mid→Low until what others have already bet plus this tier fits in the
	/// owner's money. Min is returned without checking.
	/// </summary>
	Rules.BetValues TryBet(Rules.BetValues maxTry) {
		bool betCorrect = false;
		Rules.BetValues tryValue = maxTry;
      
      int otherPlayersBet = 0;
      for (int i = 0; i < Players.players.Count; i++)
      {
          if (!Players.players[i].isDealer)
          {
              otherPlayersBet += Players.players[i].currentBet;
          }
      }

      while (!betCorrect && tryValue != Rules.BetValues.Min) {
            if (otherPlayersBet + Rules.GetBetValue(tryValue, owner_) <= owner_.money)
            {
                betCorrect = true;
            } else {
				
				switch (tryValue) {
					case Rules.BetValues.AllIn:
						tryValue = Rules.BetValues.High;
						break;
					case Rules.BetValues.High:
						tryValue = Rules.BetValues.Mid;
						break;
					case Rules.BetValues.Mid:
						tryValue = Rules.BetValues.Low;
						break;
					case Rules.BetValues.Low:
						tryValue = Rules.BetValues.Min;
						break;
				}
			}
		}
		return tryValue;
	}
    
    private float getBetK(sc_Card card)
    {
        bool isJJolly;
        float valueOfCard = Rules.CalculateCardValue(card, out isJJolly);
        
        if(isJJolly)
        {
            // The jolly is mapped to a sentinel so it takes the full betK.
            valueOfCard = 1000;
        }
        
        if(valueOfCard == 3 || valueOfCard == 4 || valueOfCard == 5)
        {
            return profile_.betK * 0.1f;
        } else if(valueOfCard == 1 || valueOfCard == 2)
        {
            return profile_.betK * 0.15f;
        } else if(valueOfCard == 0.5 || valueOfCard == 6)
        {
            return profile_.betK * 0.2f;
        } else if(valueOfCard == 7)
        {
            return profile_.betK * 0.3f;
        } else if(valueOfCard == 1000)
        {
            return profile_.betK;
        }

        // Unlisted values such as 0 return 100, which exceeds any rate above and stakes 100× money
        // before clamping.
        return 100;
    }

    /// <summary>
    /// Allows the AI to change the move times
    /// </summary>
    /// <param name="delay"></param>
    /// <param name="range"></param>
	public void ChangeMovementDelayRange(float delay, float range) {
		// Writes to the shared profile, so every brain holding this profile is affected. The
		// current countdown is not redrawn.
		profile_.moveDelay = delay;
		profile_.moveDelay_range = range;
	}

}
