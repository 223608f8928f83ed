/*
 * Records a move on the named player through SetMove, and a Hit also plays the deck sound when
 * sound effects are on. WarpConnector maps Hit to ASK_CARD and Stand to STAY.
 */
using System;

public class Message_PlayerMove : cMessage{
	
	private readonly string MSG_IDENTIFIER="MOVE";
	
	public string playerName;
	public Player.Moves move;
	
	public Message_PlayerMove(string playerName, Player.Moves move){
		this.playerName=playerName;
		this.move=move;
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
		return String.Format("Player Move -> {0} Type: {1} ", playerName, move.ToString());
	}
}
