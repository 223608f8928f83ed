/*
 * Moves one card into the given pool. MessageManager calls toPool.AddCard with the card, flipCard
 * and delay. The pool reference is used directly rather than looked up by player name.
 */
using System;

public class Message_MoveCard : cMessage{
	
	private readonly string MSG_IDENTIFIER="MOVE";
	
	public sc_Card card;
	public sc_CardPool toPool;
	public bool flipCard;
	public float delay;

	public Message_MoveCard(sc_Card card, sc_CardPool toPool, bool flipCard, float delay){
		this.card=card;
		this.toPool=toPool;
		this.flipCard=flipCard;
		this.delay = delay;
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
		return String.Format("Move card {0} {1} to pool {2}", card.suit, card.symbol, toPool.name);
	}
}
