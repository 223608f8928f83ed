/*
 * Carries a deck configuration string. MessageManager passes it to deck.Reset and then gives the
 * reset deck to every player's AI brain.
 */
using System;

public class Message_DeckConfiguration : cMessage{
	
	private readonly string MSG_IDENTIFIER="DECKCONFIG";
	
	public string deckConfig;
	
	public Message_DeckConfiguration(string deckConfig){
		this.deckConfig=deckConfig;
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
		return String.Format("Deck Config: ({0})", deckConfig);
	}
}
