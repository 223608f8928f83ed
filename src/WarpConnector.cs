/*
 * Turns outgoing game messages into a Move JSON payload for the online multiplayer client, and
 * buffers incoming chat events and move strings. SendMessageToWARP sends the payload as a peer
 * update or as a chat. If the send fails, it starts a coroutine that waits for the connection to
 * come back and then resends. ProcessQueue hands at most one chat event and one move string to
 * AppWarpManager.listeners on each call.
 */
using System;
using com.shephertz.app42.gaming.multiplayer.client.events;
using com.shephertz.app42.paas.sdk.csharp.user;
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;
using UnityEngine;

public class WarpConnector {

    /// <summary>
    /// Message payloads go out as UTF-8 bytes through SendUpdatePeers, and Chat payloads go out as
    /// strings through SendChat.
    /// </summary>
    private enum MessageType{Message, Chat}

    public List<ChatEvent> queue_chat = new List<ChatEvent>();
    public List<string> queue_messages = new List<string>(); 

    public int lastReceivedMessageID = -1;

    WarpConnectorCache cache_;
	public WarpConnectorCache cache{get{return cache_;}}
	
	public WarpConnector () {
		cache_ = new WarpConnectorCache();
	}
	
    /// <summary>
    /// Returns the message's GUID, which is also written into the payload as messageGUID. The call
    /// does not wait for a failed send to be retried.
    /// </summary>
    public Guid SendMessageToWARP(cMessage message, string playerOnlineID, bool myMove)
    {
        Guid sequenceNumber = message.GUID;
        Move moveMessage = new Move();
        MessageType messageType = MessageType.Message;
        // A false myMove selects Chat, but the move and next-player cases below override this.
        // Only bets keep the choice, and other message types go out with only messageGUID set.
        if (!myMove)
            messageType = MessageType.Chat;

        moveMessage.messageGUID = sequenceNumber.ToString();

        switch (message.GetType().Name)
        {
            // BET
            case ("Message_PlayerBet"):
                Message_PlayerBet messageBet = (Message_PlayerBet)message;

            	moveMessage.type = Move.Type.BET;
            	// The bet amount is sent as a decimal string, for example 250 becomes "250".
            	moveMessage.move = messageBet.betAmount.ToString();
            	moveMessage.sender_id = playerOnlineID;

                break;

            case ("Message_PlayerMove"):
                Message_PlayerMove messageMove = (Message_PlayerMove)message;
                // Hit maps to ASK_CARD and Stand maps to STAY. Any other move leaves type as the
                // new Move had it.
                if (messageMove.move == Player.Moves.Hit)
                {
                    moveMessage.type = Move.Type.ASK_CARD;
                }
                else if (messageMove.move == Player.Moves.Stand)
                {
                    moveMessage.type = Move.Type.STAY;
                }
            	moveMessage.move = "HIT";
            	moveMessage.sender_id = playerOnlineID;
            	messageType = MessageType.Message;
            	break;

            case ("Message_NextPlayer"):
                Message_NextPlayer messageNext = (Message_NextPlayer)message;

                moveMessage.type = Move.Type.CURR_PLAYER;
                moveMessage.move = "-";
                moveMessage.sender_id = playerOnlineID;
                messageType = MessageType.Chat;
                break;
        }
        Debug.Log("Sending Message (" + messageType + ") to WARP: " + moveMessage.ToString());

        string moveJSON = moveMessage.JSON.ToString();
        Debug.Log("\n" + moveJSON);
        // Any exception from either send is caught. The resend coroutine is tagged "MOVE" or
        // "CHAT" to match the chosen channel.
        try
        {
            if (messageType == MessageType.Message)
                AppWarpManager.WC.SendUpdatePeers(System.Text.Encoding.UTF8.GetBytes(moveJSON));
            else
                AppWarpManager.WC.SendChat(moveJSON);
        }
        catch
        {
            AppWarpManager.Instance.Log("SOCKET EXCEPTION!!!");
            //Networking failed, wait until a connection has been re-established and then resend the message
            if(messageType == MessageType.Message)
                AppWarpManager.WC.StartCoroutine(WaitForConnection("MOVE", moveJSON));
            else
                AppWarpManager.WC.StartCoroutine(WaitForConnection("CHAT", moveJSON));
        }

        return sequenceNumber;
    }

    /// <summary>
    /// Both queues are first in, first out, with at most one entry each per call, so three waiting
    /// chat events need three calls.
    /// </summary>
    public void ProcessQueue()
    {
        //Process WARP messages queue
        if (queue_chat.Count > 0)
        {
            AppWarpManager.listeners.onChatReceived(queue_chat[0]);
            queue_chat.RemoveAt(0);
        }

        //Process game message queue
        if (queue_messages.Count > 0)
        {
            AppWarpManager.listeners.MoveReceived(queue_messages[0]);
            queue_messages.RemoveAt(0);
        }

    }

    /// <summary>
    /// Clears RecoveredConnection, so only a reconnection flagged after this point counts. It then
    /// waits five seconds of level time no matter what, and checks once per frame for up to sixty
    /// more. If the connection has not recovered by then, the message is dropped without a log.
    /// </summary>
    IEnumerator WaitForConnection(string type, string message)
    {
        AppWarpManager.RecoveredConnection = false;
        float startTime = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - startTime < 5.0f)
        {
            yield return new WaitForEndOfFrame();
        }

        startTime = Time.timeSinceLevelLoad;
        while (AppWarpManager.RecoveredConnection == false && (Time.timeSinceLevelLoad - startTime) < 60.0f) //Try for a minute
        {
            yield return new WaitForEndOfFrame();
        }

        if (AppWarpManager.RecoveredConnection == true)
        {
            AppWarpManager.Instance.Log("Recovered connection, resending move (" + type + ")", message);
            if (type.Equals("CHAT") || type.Equals("MOVE"))
            {
                try
                {
                    if (type.Equals("CHAT"))
                        AppWarpManager.WC.SendChat(message);
                    else if (type.Equals("MOVE"))
                        AppWarpManager.WC.sendMove(message);
                }
                catch
                {
                    AppWarpManager.Instance.Log("SOCKET EXCEPTION");
                    // A failed resend starts a new wait on AppWarpManager.Instance, so retries go
                    // on in rounds of up to about 65 seconds.
                    AppWarpManager.Instance.StartCoroutine(WaitForConnection(type, message));
                }
            }
            else
            {
                AppWarpManager.ExplosiveDisconnection("Errore di connessione al server");
            }
        }

    }
	
}
