/*
 * Base of every game message. Each message gets a new random GUID when built, acks match on it,
 * and ChangeGUID overwrites it.
 */
using System;

public abstract class cMessage {
	
	private Guid GUID_;
	public Guid GUID{get{return GUID_;}}
	
	public void ChangeGUID(Guid guid){
		GUID_ = guid;
	}
	
	public abstract string GetMsgIdentifier();
	public abstract string Encode();
	public abstract cMessage Decode(string msg);
	
	public cMessage(){
		GUID_ = Guid.NewGuid();
	}
}
