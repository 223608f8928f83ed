/*
 * Applies a signed change to a named player's money, or to their currentBet when toBetPool is
 * true.
 */
using System;

public class Message_PlayerMoneyChange : cMessage{
	
	private readonly string MSG_IDENTIFIER="MONEYCHANGE";
	
	public string playerName;
	public int moneyAmount; //Delta
    public bool toBetPool;
	
	public Message_PlayerMoneyChange(string playerName, int moneyAmount, bool toBetPool = false){
		this.playerName=playerName;
		this.moneyAmount=moneyAmount;
        this.toBetPool = toBetPool;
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
		// The balance is the current value plus the delta. The server logs this before the queued
		// message is processed, so money 500 with delta -100 prints 400.
		return String.Format("Player Money Change -> {0} Delta: {1} New Balance: {2} ", playerName, moneyAmount, (toBetPool ? Players.GetPlayerWithName(playerName).currentBet + moneyAmount : (Players.GetPlayerWithName(playerName).money + moneyAmount)));
	}
}
