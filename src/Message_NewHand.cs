/*
 * Carries no data. Outside online games MessageManager clears the bets on every sc_ChipsManager in
 * the scene; in online games it does nothing.
 */
using System;

public class Message_NewHand : cMessage{
	
	private readonly string MSG_IDENTIFIER="NEWHAND";
	
	public Message_NewHand(){}
	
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
		return "New Hand";
	}
}
