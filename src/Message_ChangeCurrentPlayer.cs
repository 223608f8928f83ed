/*
 * When processed, MessageManager passes the carried player straight to Players.SetCurrentPlayer.
 * Unlike Message_NextPlayer, it does not flip cards or reset the online send flags.
 */
using System;

public class Message_ChangeCurrentPlayer : cMessage{
	
	private readonly string MSG_IDENTIFIER="CURRPLAYER";
	
	public Player player;
	
	public Message_ChangeCurrentPlayer(Player player){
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
		return String.Format("Change current player ({0})", player.name);
	}
}
