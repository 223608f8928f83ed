/*
 * Acts as a local hub: each message it receives goes to every registered MessageManager. When this
 * instance hosts a local multiplayer session with connected players, non-ack messages are also
 * forwarded there. RegisterClient links both sides, so a client's acks come back through
 * ReceiveMessage and reach every client, the sender included.
 */
using System;
using System.Collections.Generic;


public class SetteEMezzoServer{
	private List<MessageManager> registeredClients_;
	public List<MessageManager> registeredClients{get{return registeredClients_;}}
	

	public SetteEMezzoServer(){
		// Four is only the starting capacity; more clients can register.
		registeredClients_ = new List<MessageManager>(4);
	}
	
	/// <summary>
	/// Returns the message's GUID, which the acks produced for this message carry as messageGuid.
	/// </summary>
	public Guid ReceiveMessage(cMessage message, bool processImmediately=false){
        NetDebug.Log("*SETTEEMEZZO SERVER* Received Message: " + message.ToString());
		DispatchMessage(message, processImmediately);
		return message.GUID;
	}
	
	public void DispatchMessage(cMessage message, bool processImmediately){
		for(int i=0; i<registeredClients_.Count; i++){
			registeredClients_[i].ReceiveMessage(message, processImmediately);
		}
        // Forwards only when hosting with at least one connection, and acks are never forwarded.
        if (LocalMultiplayerManager.ConnectedPlayers > 0 && LocalMultiplayerManager.ImHost && message.GetMsgIdentifier() != "ACK")
        {
            LocalMultiplayerManager.SendMessage(message);
        }
	}
	
	/// <summary>
	/// Links both ways so the client's acks are routed back through this server.
	/// </summary>
	public void RegisterClient(MessageManager messageManager){
		registeredClients_.Add(messageManager);
		messageManager.RegisterWithServer(this);
	}
	
}
