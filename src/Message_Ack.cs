/*
 * Acknowledgement that MessageManager.update sends through the server after handling a message. It
 * carries that message's GUID and identifier, and ProcessMessage matches the GUID against
 * ackWaitHandlers entries.
 */
using System;

public class Message_Ack : cMessage{
	
	private readonly string MSG_IDENTIFIER="ACK";
	
	public Guid messageGuid;
	public string messageID;

	public Message_Ack(cMessage message){
		this.messageGuid=message.GUID;
		this.messageID=message.GetMsgIdentifier();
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
		return String.Format("Message Ack -> {0} (Msg ID:{1})", GUID, messageID);
	}
}
