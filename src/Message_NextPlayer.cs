/*
 * Advances the turn. With no specificPlayer, MessageManager moves to the next player in order;
 * otherwise it makes that player current. The parameterless constructor leaves specificPlayer
 * null.
 */
using System;

public class Message_NextPlayer : cMessage{
	
	private readonly string MSG_IDENTIFIER="NEXT";

    public Player specificPlayer;
	
	public Message_NextPlayer(){
	}

    public Message_NextPlayer(Player specificPlayer)
    {
        this.specificPlayer = specificPlayer;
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
		return "Next player" + (specificPlayer != null ? specificPlayer.name : String.Empty);
	}
}
