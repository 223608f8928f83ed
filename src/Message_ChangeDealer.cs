/*
 * Asks MessageManager to make the carried player dealer, or to pick a random dealer when player is
 * null. ToString shows "Random" in that case.
 */
using System;

public class Message_ChangeDealer : cMessage{
	
	private readonly string MSG_IDENTIFIER="DEALER";
	
	public Player player; //If null then we select a random dealer
	
	public Message_ChangeDealer(Player player){
		this.player=player;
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
		return String.Format("Change dealer ({0})", player!=null ? player.name : "Random");
	}
}
