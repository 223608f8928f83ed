/*
 * When processed, MessageManager adds the carried player to the game through Players.Join.
 * ToString gives the player's name and type for the server's debug log.
 */
using System;

public class Message_PlayerJoin : cMessage{
	
	private readonly string MSG_IDENTIFIER="PLAYER JOIN";
	
	public Player player;
	
	public Message_PlayerJoin(Player player){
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
		return String.Format("Player Join -> {0} Type: {1} ", player.name, player.playerType);
	}
}
