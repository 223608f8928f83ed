/*
 * Sets a named player's currentBet to betAmount, replacing the old value rather than adding to it.
 * In online games MessageManager also animates the matching chips on that player's seat.
 */
using System;

public class Message_PlayerBet : cMessage{
	
	private readonly string MSG_IDENTIFIER="BET";
	
	public string playerName;
	public int betAmount;
	
	public Message_PlayerBet(string playerName, int betAmount){
		this.playerName=playerName;
		this.betAmount=betAmount;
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
		return String.Format("Player Bet -> {0} Bet: {1} ", playerName, betAmount);
	}
}
