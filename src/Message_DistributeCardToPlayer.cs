/*
 * Hands a list of cards to one player. MessageManager adds them to that player's pool in list
 * order, passing flipCards and delayBetweenCards for each card, and a LocalCPU recipient's AI
 * brain records every card.
 */
using System;
using System.Collections.Generic;

public class Message_DistributeCardToPlayer : cMessage{
	
	private readonly string MSG_IDENTIFIER="CARDDISTRIBUTE";
	
	public List<sc_Card> cards;
	public Player toPlayer;
	public bool flipCards;
	public float delayBetweenCards;

	public Message_DistributeCardToPlayer(List<sc_Card> cards, Player toPlayer, bool flipCards, float delayBetweenCards){
		this.cards=cards;
		this.toPlayer=toPlayer;
		this.flipCards=flipCards;
		this.delayBetweenCards = delayBetweenCards;
	}
	
	public override String Encode(){
		throw new NotImplementedException();
	}

	public override cMessage Decode(string msg){
		throw new NotImplementedException();
	}

	public override string GetMsgIdentifier(){
		return MSG_IDENTIFIER;
	}
	
	public override string ToString(){
		// Concatenates each non-null card's encoded suit and then its symbol, with no separator;
		// null entries are skipped.
		String cardsEncoded = String.Empty;
		foreach (sc_Card card in cards) {
			if (card != null) {
				cardsEncoded+=sc_Card.EncodeCardSuit(card);
				cardsEncoded+=sc_Card.EncodeCardSymbol(card);
			}
		}
		return String.Format("Card distribution to player {0}: {1}", toPlayer.name, cardsEncoded);
	}
}
